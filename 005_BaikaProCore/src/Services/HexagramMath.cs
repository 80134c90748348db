/*
 * Builds the five hexagrams related to a primary one from its six-character string of '1' and '0'
 * lines, looking each up through the master provider. It also folds sums into the ranges 1–8 and
 * 1–6.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

public static class HexagramMath
{
    /// <summary>
    /// Takes characters 1–3, then characters 2–4. For "101010" that gives "010" + "101" = "010101".
    /// </summary>
    public static string MutualLines(string lines6) => $"{lines6[1]}{lines6[2]}{lines6[3]}{lines6[2]}{lines6[3]}{lines6[4]}";

    public static string ChangedLines(string lines6, int movingLine)
    {
        if (movingLine is < 1 or > 6) throw new BaikaCalculationException($"動爻は1〜6です: {movingLine}");
        var chars = lines6.ToCharArray();
        chars[movingLine - 1] = chars[movingLine - 1] == '1' ? '0' : '1';
        return new string(chars);
    }

    public static string OppositeLines(string lines6) => new(lines6.Select(c => c == '1' ? '0' : '1').ToArray());

    public static string InvertedLines(string lines6) => new(lines6.Reverse().ToArray());

    public static HexagramSet Derive(IBaikaMasterProvider master, Hexagram primary, int movingLine)
    {
        // The changed hexagram is fetched first because the set's last entry is the mutual of it,
        // not of the primary.
        var changed = master.HexagramByLines(ChangedLines(primary.Lines6, movingLine));
        return new HexagramSet(
            primary,
            master.HexagramByLines(MutualLines(primary.Lines6)),
            changed,
            master.HexagramByLines(OppositeLines(primary.Lines6)),
            master.HexagramByLines(InvertedLines(primary.Lines6)),
            master.HexagramByLines(MutualLines(changed.Lines6)));
    }

    /// <summary>
    /// A zero remainder maps to 8, so 16 gives 8 and 17 gives 1.
    /// </summary>
    public static int ModEight(int sum) => sum % 8 == 0 ? 8 : sum % 8;

    public static int ModSix(int sum) => sum % 6 == 0 ? 6 : sum % 6;
}
