/*
 * Holds the inputs and outputs of the comparison report and one display row per rule set, and
 * builds its fixed-format text through static helpers.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

public sealed record BaikaDiffPdfRequest(
    string CustomerName,
    DateOnly FromDate,
    IReadOnlyList<BaikaCastHistoryEntry> Entries,
    bool HasPriorReading,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record BaikaDiffPdfResult(string OutputPath, long BytesWritten, int PageCount, int ChangeCount, DateTimeOffset CreatedAt, string Message);

public static class BaikaSignedText
{
    /// <summary>
    /// Only positive values get an explicit plus, so 3 gives "+3", 0 gives "0" and -2 keeps its own
    /// minus as "-2".
    /// </summary>
    public static string Signed(int v) => v > 0 ? $"+{v}" : v.ToString();

    /// <summary>
    /// A null document yields the caller's unavailable text; otherwise the label, hexagrams,
    /// relation and net (formatted by Signed) are joined with full-width spaces.
    /// </summary>
    public static string Period(BaikaPeriodDocument? d, string unavailable) =>
        d is null
            ? unavailable
            : $"{d.Label}　{d.Hexagrams.Primary.Name}（互 {d.Hexagrams.Mutual.Name}・変 {d.Hexagrams.Changed.Name}）　終身体との関係 {d.RelationLabel}　差引{Signed(d.Net)}";

    /// <summary>
    /// Null or any unlisted relation maps to an empty string.
    /// </summary>
    public static string RelationShort(TiYongRelation? r) => r switch
    {
        TiYongRelation.YongShengTi => "用生",
        TiYongRelation.BiHe => "比和",
        TiYongRelation.TiKeYong => "体剋",
        TiYongRelation.TiShengYong => "体生",
        TiYongRelation.YongKeTi => "用剋",
        _ => "",
    };
}

/// <summary>
/// IsBaseline marks the row that the others are compared against.
/// </summary>
public sealed record BaikaRuleSetPdfEntry(
    string RuleSetId,
    string DisplayName,
    string AxisDescription,
    string LifeLine,
    string TiYongLine,
    string WangShuaiLine,
    string YearLine,
    string DayLine,
    string DifferenceMemo,
    bool IsBaseline);
