/*
 * Runs every reading end to end on its own embedded master data and calendar: cast, body/use
 * analysis, external responses and timing. Period readings are casts at the start of a year, a
 * lunar month or at noon of a day, counted against the life 体; compatibility adds the relations
 * both ways and a joint cast whose seed is a stable hash of both cast moments and the theme.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

/// <summary>梅花心易の鑑定エンジン（起卦・体用・外応・応期・期間運・相性）。</summary>
public sealed class BaikaEngine : IBaikaEngine
{
    private readonly IBaikaMasterProvider _master;
    private readonly ILunarConverter _lunar;
    private readonly ICastCalculator _calculator;
    private readonly IWangShuaiTable _wangShuai;
    private readonly ITiYongAnalyzer _analyzer;

    public BaikaEngine()
    {
        _master = new EmbeddedBaikaMasterProvider();
        _lunar = new LunarConverter();
        _calculator = new CastCalculator(_master, _lunar);
        _wangShuai = new WangShuaiTable(_master);
        _analyzer = new TiYongAnalyzer(_wangShuai);
    }

    public BaikaReading Reading(BaikaRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var cast = _calculator.Derive(request.Input, request.Profile);
        var analysis = _analyzer.Analyze(cast.Hexagrams, cast.Derivation.MovingLine, cast.WangShuaiMonthBranchNo);
        var ti = analysis.TiYong.TiTrigram;
        // An observation is recognised only when the omen table has its exact kind and text; an
        // unrecognised one is kept with no trigram, relation or strength.
        var externals = (request.Observations ?? []).Select(o =>
        {
            var hit = _master.TenResponses.FirstOrDefault(e => e.Kind == o.Kind && e.Observation == o.Observation);
            return hit is null
                ? new ExternalResponseResult(o.Kind, o.Observation, false, null!, null, null)
                : new ExternalResponseResult(o.Kind, o.Observation, true, hit.Trigram,
                    FiveElementRules.Relate(ti.Element, hit.Trigram.Element),
                    _wangShuai.Of(hit.Trigram.Element, cast.WangShuaiMonthBranchNo));
        }).ToList();
        return new BaikaReading(cast.Input, cast.Lunar, cast.Derivation, cast.Hexagrams, analysis, externals,
            TimingAdvisor.Advise(analysis, cast.Derivation), request.Profile);
    }

    /// <summary>出生時刻が不明のときは正午で起卦する。</summary>
    public BaikaReading LifeHexagram(DateTime birthJst, bool birthTimeKnown, BaikaProfile profile)
        => TimeCast(birthTimeKnown ? birthJst : birthJst.Date.AddHours(12), profile);

    /// <summary>年の切替（旧正月の正午、または立春の時刻）で起卦する。</summary>
    public PeriodReading YearReading(BaikaReading life, int year, BaikaProfile profile)
    {
        var at = profile.YearBoundary == YearBoundary.Risshun
            ? _lunar.RisshunAt(year)
            : Noon(_lunar.LunarNewYear(year), $"{year}年の旧正月");
        return Period($"{year}年", life, TimeCast(at, profile));
    }

    /// <summary>旧暦の月の朔日の正午で起卦する。</summary>
    public PeriodReading MonthReading(BaikaReading life, int lunarYear, int lunarMonth, bool isLeap, BaikaProfile profile)
    {
        var label = $"旧暦{lunarYear}年{(isLeap ? "閏" : "")}{lunarMonth}月";
        return Period(label, life, TimeCast(Noon(_lunar.MonthStart(lunarYear, lunarMonth, isLeap), label), profile));
    }

    /// <summary>その日の正午で起卦する。</summary>
    public PeriodReading DayReading(BaikaReading life, DateOnly day, BaikaProfile profile)
        => Period($"{day:yyyy年M月d日}", life, TimeCast(day.ToDateTime(new TimeOnly(12, 0)), profile));

    public BaikaCompatibility Compatibility(BaikaReading a, BaikaReading b, string theme, DateTime atJst, BaikaProfile profile)
    {
        var seed = StableSeed($"{a.Input.At.UtcTicks}|{b.Input.At.UtcTicks}|{theme}");
        var joint = Reading(new BaikaRequest(CastInput.FromRandom(atJst, seed), profile));
        var tiA = a.Analysis.TiYong.TiTrigram.Element;
        var tiB = b.Analysis.TiYong.TiTrigram.Element;
        return new BaikaCompatibility(theme, a, b, FiveElementRules.Relate(tiA, tiB), FiveElementRules.Relate(tiB, tiA), seed, joint);
    }

    private BaikaReading TimeCast(DateTime jst, BaikaProfile profile)
        => Reading(new BaikaRequest(CastInput.FromTime(jst), profile));

    private static DateTime Noon(DateOnly? day, string what)
        => day?.ToDateTime(new TimeOnly(12, 0)) ?? throw new BaikaCalculationException($"暦データの範囲外です: {what}");

    /// <summary>
    /// Counts the six trigrams of the period's 本卦・互卦・変卦 against the life 体: support is
    /// 用生体 and 比和, drain 用剋体 and 体生用, control 体剋用.
    /// </summary>
    private static PeriodReading Period(string label, BaikaReading life, BaikaReading period)
    {
        var lifeTi = life.Analysis.TiYong.TiTrigram;
        var set = period.Hexagrams;
        var trigrams = new[] { set.Primary, set.Mutual!, set.Changed! }.SelectMany(h => new[] { h.Upper, h.Lower }).ToList();
        var relations = trigrams.Select(t => FiveElementRules.Relate(lifeTi.Element, t.Element)).ToList();
        int Count(params TiYongRelation[] rs) => relations.Count(rs.Contains);
        var balance = Enum.GetValues<FiveElement>().ToDictionary(e => e, e => trigrams.Count(t => t.Element == e));
        return new PeriodReading(label, period, lifeTi,
            FiveElementRules.Relate(lifeTi.Element, period.Analysis.TiYong.TiTrigram.Element),
            Count(TiYongRelation.YongShengTi, TiYongRelation.BiHe),
            Count(TiYongRelation.YongKeTi, TiYongRelation.TiShengYong),
            Count(TiYongRelation.TiKeYong),
            balance);
    }

    /// <summary>SHA-256 の先頭8バイト。プロセスごとに変わる string.GetHashCode は使わない。</summary>
    private static long StableSeed(string text)
        => BinaryPrimitives.ReadInt64LittleEndian(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
}
