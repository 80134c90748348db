using BaikaPro.Core;
using BaikaPro.Rulesets;
using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

/// <summary>
/// MailReading PDFの生成結果（不可変レコード）。
/// </summary>
public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// SNSタイルカードの書き出し要求（不可変レコード）。
/// </summary>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    BaikaProfile Ruleset,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Practitioner,
    string OutputDirectory);
