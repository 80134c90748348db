/*
 * Converts a JST moment into a lunar date plus year and hour branch numbers by looking them up in
 * two embedded CSV tables: one row per civil day, and one row per solar term. Both tables load
 * lazily on first use and are then shared by every instance. ToLunar shifts the civil date when
 * the late-zi boundary applies and checks it against the day table's range. It then reads the day
 * row by offset and takes the branch year from either the lunar year or the 立春 moment in the term
 * table. SetsuMonthBranch and RisshunAt read only the term table.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

/// <summary>日本標準時 → 旧暦変換（決定論的）。
/// 入力は「日本標準時」→ 意味は ToLunar に集約。
/// 対応日付範囲: 1900-01-01 ～ 2100-12-31（JST）。</summary>
public sealed class LunarConverter : ILunarConverter
{
    private const string LunarResource = "lunar_calendar_jst.csv";

    /// <summary>表示/配布用の出典表記。</summary>
    public const string SourceName = "lunar_calendar_jst.csv（JST朔基準・1900-01-01〜2100-12-31）";

    /// <summary>
    /// The factory runs once; callers on other threads wait for the same table instead of loading
    /// their own copy.
    /// </summary>
    private static readonly Lazy<LunarTable> Table = new(LoadLunar);
    private static readonly Lazy<SolarTerm24Table> Terms = new(() => SolarTerm24Table.LoadEmbedded());

    /// <summary>
    /// Reading MinDate or MaxDate forces the day table to load, so a missing or malformed resource
    /// surfaces here as an exception.
    /// </summary>
    public static DateOnly MinDate => Table.Value.Min;
    public static DateOnly MaxDate => Table.Value.Max;

    public LunarDateInfo ToLunar(
        DateTime jst,
        DayBoundary dayBoundary,
        YearBoundary yearBoundary = YearBoundary.LunarNewYear)
    {
        var t = Table.Value;
        var d = DateOnly.FromDateTime(jst);
        // With LateZiNextDay, 23:00–23:59 already belongs to the next day, so 2024-05-10 23:30 is
        // looked up as 2024-05-11; the range check uses this shifted date, so the table's last day
        // at 23:00 is rejected.
        if (dayBoundary == DayBoundary.LateZiNextDay && jst.Hour >= 23) d = d.AddDays(1);
        if (d < t.Min || d > t.Max)
            throw new BaikaCalculationException($"日付が対応範囲外です（{t.Min:yyyy-MM-dd}〜{t.Max:yyyy-MM-dd}）: {d:yyyy-MM-dd}");

        // The offset is valid only because the loader rejects gaps, so row i is always Min plus i
        // days.
        var day = t.Days[d.DayNumber - t.Min.DayNumber];
        // The solar boundary uses the unshifted jst year, so a moment before that year's 立春 counts
        // as the previous year, and a year missing from the term table throws; branch year 2020
        // gives ((2016 % 12) + 12) % 12 + 1 = 1, and the double modulo keeps years below 4
        // non-negative.
        var branchYear = yearBoundary == YearBoundary.LunarNewYear
            ? day.LunarYear
            : (jst >= RisshunAt(jst.Year) ? jst.Year : jst.Year - 1);
        // 年支番号 1..12（子=1）。BranchYear - 4 を 12 で割った余りで正規化。
        var yearBranchNo = ((branchYear - 4) % 12 + 12) % 12 + 1;
        // The hour branch uses the raw jst hour regardless of the day shift, so 23:xx and 00:xx
        // both give 1 and 01:xx gives 2.
        return new LunarDateInfo(
                day.LunarYear,
                day.LunarMonth,
                day.LunarDayOfMonth,
                day.IsLeapMonth,
                yearBranchNo,
                HourBranchNo(jst),
                SourceName)
            {
                BranchYear = branchYear,
                EffectiveDate = d,
            };
    }

    /// <summary>旧正月（1月1日）の日付。テーブル参照（1900-2100のみ値あり）。</summary>
    public DateOnly? LunarNewYear(int lunarYear) => MonthStart(lunarYear, 1, false);

    public DateTime RisshunAt(int year) => Terms.Value.Risshun(year);

    /// <summary>朔日（月初日）取得 — 検証用。</summary>
    public DateOnly? MonthStart(int lunarYear, int month, bool isLeap)
        => Table.Value.MonthStarts.TryGetValue((lunarYear, month, isLeap), out var d) ? d : null;

    /// <summary>時支番号 1..12（子=1 … 亥=12）。(HH+1)/2 mod 12 +1。</summary>
    public int HourBranchNo(DateTime jst) => ((jst.Hour + 1) / 2) % 12 + 1;

    /// <summary>節月支番号 0..11（子=0 … 亥=11）— 節気基準月。
    /// 12節（立春・啓蟄・清明・立夏・芒種・小暑・立秋・白露・寒露・立冬・大雪・小寒）を境界とし、
    /// 旧暦月の境が内部の中気（雨水・春分など）に有っても、節月は直前の12節に従う。</summary>
    public int SetsuMonthBranch(DateTime jst) => Terms.Value.SetsuMonthBranch(jst);

    // ── 埋め込みCSVローダ ─────────────────────
    private static LunarTable LoadLunar()
    {
        var asm = typeof(LunarConverter).Assembly;
        // SingleOrDefault also throws if two resource names end with the same file name.
        var resName = asm.GetManifestResourceNames()
            .SingleOrDefault(n => n.EndsWith("." + LunarResource, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"埋め込みリソース {LunarResource} が見つかりません。");
        using var stream = asm.GetManifestResourceStream(resName)!;
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var days = new List<(int LunarYear, int LunarMonth, int LunarDayOfMonth, bool IsLeapMonth)>(73_500);
        var starts = new Dictionary<(int, int, bool), DateOnly>();
        DateOnly? min = null;
        DateOnly max = default;
        bool header = true;
        string? line;
        while ((line = reader.ReadLine()) is not null)
        {
            // The first line is always skipped as a header, whatever it contains.
            if (header) { header = false; continue; }
            if (string.IsNullOrWhiteSpace(line)) continue;
            var f = line.Split(',');
            if (f.Length < 5) throw new InvalidOperationException("lunar_calendar_jst.csv の列数が不足: '" + line + "'");
            var d = DateOnly.ParseExact(f[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None);
            // The first data row fixes Min, and every later row must be exactly one day after the
            // previous one, so unordered, duplicated or gapped dates abort loading.
            if (min is null) min = d;
            else if (d.DayNumber != max.DayNumber + 1)
                throw new InvalidOperationException("lunar_calendar_jst.csv が連続していません: " + f[0]);
            max = d;
            var ly = int.Parse(f[1], CultureInfo.InvariantCulture);
            var lm = int.Parse(f[2], CultureInfo.InvariantCulture);
            var lod = int.Parse(f[3], CultureInfo.InvariantCulture);
            var leap = bool.Parse(f[4]);
            days.Add((ly, lm, lod, leap));
            // Only day-1 rows become month starts, and the leap flag keeps a leap month apart from
            // its regular month; TryAdd keeps the first date if a key repeats.
            if (lod == 1) starts.TryAdd((ly, lm, leap), d);
        }
        // A file that holds only a header or blank lines throws here.
        if (min is null) throw new InvalidOperationException("lunar_calendar_jst.csv が空です。");
        return new LunarTable(min.Value, max, days.ToArray(), starts);
    }

    private sealed record LunarTable(
        DateOnly Min,
        DateOnly Max,
        (int LunarYear, int LunarMonth, int LunarDayOfMonth, bool IsLeapMonth)[] Days,
        Dictionary<(int, int, bool), DateOnly> MonthStarts);
}

/// <summary>二十四節気テーブル（節名から節支を引く）。</summary>
internal sealed class SolarTerm24Table
{
    private const string Resource = "solar_terms_24_jst_1900_2100.csv";
    /// <summary>
    /// The four patterns accept one- or two-digit month, day and hour in slash-separated dates.
    /// </summary>
    private static readonly string[] Formats =
    {
        "yyyy/M/d H:mm", "yyyy/MM/dd HH:mm", "yyyy/M/d HH:mm", "yyyy/MM/dd H:mm"
    };

    /// <summary>節名→節支（子=0…亥=11）。
    /// 12節: 立春(寅=2)・啓蟄(卯=3)・清明(辰=4)・立夏(巳=5)・芒種(午=6)・小暑(未=7)・立秋(申=8)・白露(酉=9)・寒露(戌=10)・立冬(亥=11)・大雪(子=0)・小寒(丑=1)。
    /// 24節の中気（雨水・春分・穀雨・小満・夏至・大暑・処暑・秋分・霜降・小雪・冬至・大寒）は節月を動かさない。</summary>
    private static readonly Dictionary<string, int> SetsuBranch = new(StringComparer.Ordinal)
    {
        ["立春"] = 2, ["啓蟄"] = 3, ["清明"] = 4, ["立夏"] = 5, ["芒種"] = 6,
        ["小暑"] = 7, ["立秋"] = 8, ["白露"] = 9, ["寒露"] = 10, ["立冬"] = 11,
        ["大雪"] = 0, ["小寒"] = 1,
    };

    /// <summary>
    /// Holds only the twelve 節 rows, sorted by moment across all years, so the binary search can
    /// cross year boundaries.
    /// </summary>
    private readonly (int Year, string Name, DateTime At)[] _setsu;
    private readonly Dictionary<int, DateTime> _risshun;

    private SolarTerm24Table((int Year, string Name, DateTime At)[] setsu, Dictionary<int, DateTime> risshun)
    {
        _setsu = setsu;
        _risshun = risshun;
    }

    public static SolarTerm24Table LoadEmbedded()
    {
        var asm = typeof(SolarTerm24Table).Assembly;
        var resName = asm.GetManifestResourceNames()
            .SingleOrDefault(n => n.EndsWith("." + Resource, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"埋め込みリソース {Resource} が見つかりません。");
        using var stream = asm.GetManifestResourceStream(resName)!;
        using var reader = new StreamReader(stream, Encoding.UTF8, true);
        var setsu = new List<(int, string, DateTime)>();
        var risshun = new Dictionary<int, DateTime>();
        bool header = true;
        string? line;
        while ((line = reader.ReadLine()) is not null)
        {
            if (header) { header = false; continue; }
            if (string.IsNullOrWhiteSpace(line)) continue;
            var f = line.Split(',');
            if (f.Length < 4) throw new InvalidOperationException("solar_terms_24_jst_1900_2100.csv の列数が不足: '" + line + "'");
            var year = int.Parse(f[0], CultureInfo.InvariantCulture);
            // Names are trimmed so a padded cell still matches a SetsuBranch key; 中気 rows are
            // dropped before their moment is parsed.
            var name = f[1].Trim();
            // 節月判定に必要（12節のみ採用。中気は節月を動かさない）。
            if (!SetsuBranch.ContainsKey(name)) continue;
            var at = DateTime.ParseExact(f[2].Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            setsu.Add((year, name, at));
            // If a year has more than one 立春 row, the last one read wins.
            if (name == "立春") risshun[year] = at;
        }
        if (setsu.Count == 0) throw new InvalidOperationException("solar_terms_24_jst_1900_2100.csv に節がありません。");
        return new SolarTerm24Table(setsu.OrderBy(s => s.Item3).ToArray(), risshun);
    }

    public DateTime Risshun(int year)
        => _risshun.TryGetValue(year, out var at) ? at : throw new BaikaCalculationException($"立春が24節気マスタの範囲外です: {year}年");

    /// <summary>JSTが属する節月支（子=0…亥=11）。
    /// <paramref name="jst"/>以前の直近12節を二分探索し、その節名の支を返す。
    /// マスタ先頭の節より前は例外。</summary>
    public int SetsuMonthBranch(DateTime jst)
    {
        // 二分探索: jst以前の直近ノード = At <= jst を満たす最大添字。
        int lo = 0, hi = _setsu.Length - 1, ans = -1;
        // With moments A<B<C, a jst between B and C ends with ans at B; a jst exactly equal to B
        // also picks B, because a 節 takes effect at its own minute.
        while (lo <= hi)
        {
            int mi = (lo + hi) / 2;
            if (_setsu[mi].At <= jst) { ans = mi; lo = mi + 1; }
            else hi = mi - 1;
        }
        // ans stays -1 only when jst precedes the first 節 in the table.
        if (ans < 0)
            throw new BaikaCalculationException($"節月が24節気マスタの範囲外です: {jst:yyyy-MM-dd HH:mm}");
        // The lookup cannot miss, because the loader kept only names present in SetsuBranch.
        return SetsuBranch[_setsu[ans].Name];
    }
}
