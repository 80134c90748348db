/*
 * The birth dates a 体験版 may enter: one fixed window, both ends included, and the texts that
 * tell the user about it.
 */
using System.Globalization;

namespace FortuneKit.Licensing;

public static class TrialInputPolicy
{
    public static DateOnly WindowStart { get; } = new(1990, 1, 1);

    public static DateOnly WindowEnd { get; } = new(1990, 12, 31);

    /// <summary>The birth date a trial intake starts from; it lies inside the window.</summary>
    public static DateOnly DefaultDate => WindowStart;

    public static bool IsAllowed(DateOnly date) => date >= WindowStart && date <= WindowEnd;

    private static readonly string Range =
        $"{WindowStart.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}〜{WindowEnd.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}";

    public static string OutOfRangeMessage { get; } =
        $"体験版で鑑定できる生年月日は {Range} の範囲です。製品版ではすべての生年月日を鑑定できます。";

    public static string RangeNotice { get; } =
        $"（体験版の生年月日は {Range} の範囲でお試しいただけます）";
}
