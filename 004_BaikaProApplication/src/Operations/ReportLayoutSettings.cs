/*
 * Holds which report chapters are shown for each report type, plus one custom chapter's title and
 * body.
 */
namespace BaikaPro.Application.Operations;

public sealed record ReportChapterSetting(string Key, bool Enabled);

public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> LifetimeChapters,
    string CustomChapterTitle,
    string CustomChapterBody);
