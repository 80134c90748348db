/*
 * Builds every reference table once, in the constructor, from five CSV resources embedded in this
 * assembly, checks row counts and hexagram line consistency, and indexes trigrams and hexagrams
 * for lookup. The order of loading matters: trigrams must be loaded and indexed by name before
 * hexagrams and ten-response rows, because both resolve trigram names through that index. The
 * lookup methods throw BaikaCalculationException on an unknown key, except TrigramByDirection,
 * which returns null. Nothing is changed after construction.
 */
using System.Reflection;

using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>
/// マスターの全表を埋め込みCSVから起動時に構築する
/// <see cref="IBaikaMasterProvider"/> の標準実装。単体完結のため外部ファイル読込なし。
/// </summary>
public sealed class EmbeddedBaikaMasterProvider : IBaikaMasterProvider
{
    /// <summary>
    /// Returned by Version to identify this table set.
    /// </summary>
    public const string MasterVersion = "baika-master-1.0";

    /// <summary>
    /// Filled by ToDictionary in the constructor, which throws if a CSV holds a duplicate number,
    /// name, line pattern, direction or six-line string.
    /// </summary>
    private readonly Dictionary<int, Trigram8> _trigramByNo;
    private readonly Dictionary<string, Trigram8> _trigramByName;
    private readonly Dictionary<string, Trigram8> _trigramByLines;
    private readonly Dictionary<string, Trigram8> _trigramByDirection;
    private readonly Dictionary<string, Hexagram> _hexByLines;
    private readonly Dictionary<int, Hexagram> _hexByNo;

    /// <summary>時支インデックス（0=子...11=亥）→支名。</summary>
    public static readonly string[] BranchNames =
        { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };

    public EmbeddedBaikaMasterProvider()
    {
        Assembly asm = typeof(EmbeddedBaikaMasterProvider).Assembly;

        // Sorting by XiantianNo makes the Trigrams list follow xiantian order whatever the CSV row
        // order; int.Parse throws FormatException on a non-numeric number.
        Trigrams = EmbeddedCsv.ReadRows(asm, "trigrams_baika.csv")
            .Select(r => new Trigram8(
                r["name"], r["reading"], int.Parse(r["xiantian_no"]),
                FiveElementRules.ParseJa(r["element"]), r["lines3"], r["nature"], r["direction"], r["branches"]))
            .OrderBy(t => t.XiantianNo)
            .ToList();
        // The count is checked before the dictionaries are built, so a short or long file fails
        // here with its row count.
        if (Trigrams.Count != 8)
        {
            throw new InvalidOperationException("trigrams_baika.csv は8行必要です（" + Trigrams.Count + "）。");
        }
        _trigramByNo = Trigrams.ToDictionary(t => t.XiantianNo);
        _trigramByName = Trigrams.ToDictionary(t => t.Name, StringComparer.Ordinal);
        _trigramByLines = Trigrams.ToDictionary(t => t.Lines3, StringComparer.Ordinal);
        _trigramByDirection = Trigrams.ToDictionary(t => t.Direction, StringComparer.Ordinal);

        Hexagrams = EmbeddedCsv.ReadRows(asm, "hexagrams.csv")
            .Select(r =>
            {
                // Uses the dictionary indexer, so an upper or lower name missing from the trigram
                // table throws KeyNotFoundException rather than BaikaCalculationException.
                Trigram8 upper = _trigramByName[r["upper"]];
                Trigram8 lower = _trigramByName[r["lower"]];
                string lines = r["lines"];
                // The six-line string must be the lower trigram's three lines followed by the
                // upper's, e.g. lower "100" and upper "011" require "100011".
                if (lines != lower.Lines3 + upper.Lines3)
                {
                    throw new InvalidOperationException(
                        "hexagrams.csv no=" + r["no"] + " の lines が上下卦と不整合です。");
                }
                return new Hexagram(int.Parse(r["no"]), r["name"], r["reading"], lines,
                    r["keyword"], upper, lower);
            })
            .OrderBy(h => h.No)
            .ToList();
        // Together with the duplicate check in ToDictionary, this ensures that each six-line
        // pattern and number maps to exactly one hexagram.
        if (Hexagrams.Count != 64)
        {
            throw new InvalidOperationException("hexagrams.csv は64行必要です（" + Hexagrams.Count + "）。");
        }
        _hexByLines = Hexagrams.ToDictionary(h => h.Lines6, StringComparer.Ordinal);
        _hexByNo = Hexagrams.ToDictionary(h => h.No);

        // Row order is not relied on here; WangShuaiTable reorders the rows by month branch name.
        WangShuaiRows = EmbeddedCsv.ReadRows(asm, "wangshuai.csv")
            .Select(r => new WangShuaiRow(
                r["month_branch"], r["season"],
                FiveElementRules.ParseJa(r["wang"]), FiveElementRules.ParseJa(r["xiang"]),
                FiveElementRules.ParseJa(r["xiu"]), FiveElementRules.ParseJa(r["qiu"]),
                FiveElementRules.ParseJa(r["si"])))
            .ToList();
        if (WangShuaiRows.Count != 12)
        {
            throw new InvalidOperationException("wangshuai.csv は12行必要です（" + WangShuaiRows.Count + "）。");
        }

        // Each items cell is split on '・' into separate entries.
        Wanwu = EmbeddedCsv.ReadRows(asm, "bagua_wanwu.csv")
            .Select(r => new WanwuEntry(r["trigram"], r["category"],
                r["items"].Split('・')))
            .ToList();

        // An unknown trigram name throws KeyNotFoundException from the indexer.
        TenResponses = EmbeddedCsv.ReadRows(asm, "ten_responses.csv")
            .Select(r => new TenResponseEntry(r["kind"], r["observation"],
                _trigramByName[r["trigram"]]))
            .ToList();
    }

    public string Version => MasterVersion;

    public IReadOnlyList<Trigram8> Trigrams { get; }

    public IReadOnlyList<Hexagram> Hexagrams { get; }

    public IReadOnlyList<WangShuaiRow> WangShuaiRows { get; }

    public IReadOnlyList<WanwuEntry> Wanwu { get; }

    public IReadOnlyList<TenResponseEntry> TenResponses { get; }

    /// <summary>
    /// The lookups below turn a missing key into BaikaCalculationException carrying the bad value.
    /// </summary>
    public Trigram8 TrigramByNo(int xiantianNo) =>
        _trigramByNo.TryGetValue(xiantianNo, out Trigram8? t)
            ? t
            : throw new BaikaCalculationException("先天数は1〜8です: " + xiantianNo);

    public Trigram8 TrigramByName(string name) =>
        _trigramByName.TryGetValue(name, out Trigram8? t)
            ? t
            : throw new BaikaCalculationException("八卦名が不正です: " + name);

    public Trigram8 TrigramByLines(string lines3) =>
        _trigramByLines.TryGetValue(lines3, out Trigram8? t)
            ? t
            : throw new BaikaCalculationException("3爻が不正です: " + lines3);

    public Trigram8? TrigramByDirection(string direction) =>
        _trigramByDirection.TryGetValue(direction.Trim(), out Trigram8? t) ? t : null;

    /// <summary>
    /// branchNo is 1-based (1=子 to 12=亥), unlike the 0-based month branch in WangShuaiTable. For
    /// example, 1 gives "子", and the first trigram whose Branches text contains "子" is returned;
    /// First throws InvalidOperationException if no trigram contains it.
    /// </summary>
    public Trigram8 TrigramByHourBranch(int branchNo)
    {
        if (branchNo < 1 || branchNo > 12)
        {
            throw new BaikaCalculationException("時支数は1〜12です: " + branchNo);
        }
        string name = BranchNames[branchNo - 1];
        return Trigrams.First(t => t.Branches.Contains(name, StringComparison.Ordinal));
    }

    public Hexagram HexagramByLines(string lines6) =>
        _hexByLines.TryGetValue(lines6, out Hexagram? h)
            ? h
            : throw new BaikaCalculationException("6爻が不正です: " + lines6);

    public Hexagram HexagramByNo(int no) =>
        _hexByNo.TryGetValue(no, out Hexagram? h)
            ? h
            : throw new BaikaCalculationException("卦番号は1〜64です: " + no);

    /// <summary>6爻は下卦3爻＋上卦3爻の順（lines6=lower3+upper3）。</summary>
    public Hexagram HexagramOf(Trigram8 upper, Trigram8 lower) =>
        HexagramByLines(lower.Lines3 + upper.Lines3);
}
