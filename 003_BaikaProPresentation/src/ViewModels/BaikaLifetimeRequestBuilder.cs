/*
 * Assembles the PDF export request for the lifetime reading. Build refuses to run outside the
 * premium edition. It composes the lifetime reading and takes a base request from
 * BaikaPdfRequestFactory, then keeps its summary lines and adds rows after them. The added rows
 * come from BuildLines (guide rows, a per-year table for ages 0–100, decade summaries and an
 * element guide) and from the premium chapter built on the lifetime curve. BuildLines also returns
 * grouped deep-reading passages through an out parameter, and Build appends them to the end of the
 * reading text.
 */
using System.Text;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Pdf;
using BaikaPro.Presentation.Models;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Application.Operations;
using BaikaPro.Text.Library;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>一生鑑定（WPF と CLI が共有する唯一の組み立て口）。</summary>
public static class BaikaLifetimeRequestBuilder
{
    /// <summary>一生鑑定を生成して PDF 入力（末尾「生涯年表」欄を含む）を返す。
    /// 各年の流年卦は <see cref="BaikaReadingComposer.ComposeYear"/> で求める。
    /// 0〜100歳のうち算出できない年は除外する。</summary>
    public static ReportExportRequest Build(
        BaikaReadingComposer composer,
        BaikaTextRepository text, IBaikaMasterProvider master,
        ReadingSubject subject, DateTime birthJst, bool birthTimeKnown,
        BaikaProfile profile, string outputDirectory, bool isTrial,
        PractitionerProfile practitioner, string? designThemeId)
    {
        // サービス境界での防護：プロプレミアム版でしか作成できない。
        // 呼び出し側（WPF/CLI）が UI 上で抑止しない直接経路でも、ここで拒否する。
        if (!Navigation.AppEdition.IsPremium)
        {
            // The check runs before any composing, so a non-premium caller gets no partial work or
            // output.
            throw new InvalidOperationException(
                "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。");
        }
        var life = composer.ComposeLife(subject, birthJst, birthTimeKnown, profile);
        var subjectKey = BaikaSubjectKey.Build(subject, question: "", life.Reading.Input, profile);
        var chart = new ChartPresenter(life);
        // The list keeps four slot entries, and only the first two carry SVG. The last two are
        // passed to the factory as empty strings.
        var slots = new List<string>
        {
            BaikaChartSvgBuilder.ThreeHexagramSvg(chart),
            BaikaChartSvgBuilder.TiYongElementSvg(chart),
            "",
            ""
        };
        var request = BaikaPdfRequestFactory.FromReading(
            life, subjectKey, ReportExportKind.LifetimeReport,
            outputDirectory, slots, isTrial, practitioner, designThemeId);

        // The factory's summary lines come first, and a null list becomes empty. Every row added
        // below follows them in order.
        var rows = new List<ReadingLineDto>(request.SummaryLines ?? []);
        // ageBlockDeep is filled here and read only by the append step below.
        rows.AddRange(BuildLines(composer, text, master, subject, life, birthJst, birthTimeKnown, profile, out var ageBlockDeep));
        // 年表1行目は生年（0歳）で、対象年は0〜100歳 = 101行。
        // 生涯曲線を求め、プレミアム版の章を追加する。
        var curve = BaikaLifetimeCurve.Compute(composer, subject, life.Reading, birthJst.Year, profile);
        rows.AddRange(BaikaPremiumChapterLines.Build(life, master, text, curve));

        // 年齢帯ごとに抽出した本文を、鑑定本文の末尾節として追記する。
        var pdfReadingText = request.ReadingText;
        if (PremiumReadingLibrary.Enabled && ageBlockDeep.Count > 0)
        {
            var bodySb = new StringBuilder(pdfReadingText);
            // This ensures the deep-reading section starts on a new line. An empty body gets no
            // leading newline.
            if (bodySb.Length > 0 && bodySb[^1] != '\n')
            {
                bodySb.Append('\n');
            }
            BaikaDeepReadingSelector.AppendTo(bodySb, ageBlockDeep);
            pdfReadingText = bodySb.ToString();
        }

        // The record copy replaces only the theme, the rows and the body text. All other request
        // fields stay as the factory set them.
        return request with { Theme = "一生鑑定", SummaryLines = rows, ReadingText = pdfReadingText };
    }

    /// <summary>
    /// Joins the fields with a pipe, so P("2000年", "A") gives "2000年|A". The per-year table row
    /// packs eleven fields into its value this way.
    /// </summary>
    private static string P(params object[] f) => string.Join("|", f);

    /// <summary>
    /// 3 gives "+3", 0 gives "0" and -2 gives "-2", so only positive values gain a sign.
    /// </summary>
    private static string Signed(int v) => v > 0 ? $"+{v}" : v.ToString();

    /// <summary>
    /// Enum.GetValues returns members in ascending value order. That order decides both the listing
    /// order and every tie between equal counts below.
    /// </summary>
    private static readonly TiYongRelation[] RelationOrder = Enum.GetValues<TiYongRelation>();
    private static readonly WangShuai[] StateOrder = Enum.GetValues<WangShuai>();

    /// <summary>年運要約と主要卦表（0〜100歳の流年卦。年齢帯ごと）。</summary>
    public static IReadOnlyList<ReadingLineDto> BuildLines(
        BaikaReadingComposer composer, BaikaTextRepository text, IBaikaMasterProvider master,
        ReadingSubject subject, BaikaReadingDocument life,
        DateTime birthJst, bool birthTimeKnown, BaikaProfile profile) =>
        BuildLines(composer, text, master, subject, life, birthJst, birthTimeKnown, profile, out _);

    /// <summary>年運要約と主要卦表。加えて、10年の年齢帯ごとに抽出した本文を
    /// <paramref name="ageBlockDeep"/> に出力する（BaikaDeepReadingSelector.BuildForLifetimeBlocks）。</summary>
    public static IReadOnlyList<ReadingLineDto> BuildLines(
        BaikaReadingComposer composer, BaikaTextRepository text, IBaikaMasterProvider master,
        ReadingSubject subject, BaikaReadingDocument life,
        DateTime birthJst, bool birthTimeKnown, BaikaProfile profile,
        out IReadOnlyList<BaikaDeepReadingGroup> ageBlockDeep)
    {
        var lines = new List<ReadingLineDto>();
        // Each decade's age range is paired with its most frequent relation. The list feeds the
        // deep-reading selection only.
        var blocks = new List<(int From, int To, TiYongRelation Rel)>();
        var years = new List<(int Age, int Year, BaikaPeriodDocument Doc)>();
        var skipped = 0;
        // 年表1行目は生年（0歳）で、対象年は0〜100歳。
        for (var age = 0; age <= 100; age++)
        {
            // For a birth year of 1990, age 35 maps to 2025.
            var year = birthJst.Year + age;
            // The catch has no filter, so any exception from ComposeYear drops that year. The year
            // is only counted as skipped, and years may therefore hold fewer than 101 entries.
            try
            {
                years.Add((age, year, composer.ComposeYear(subject, life.Reading, year, profile)));
            }
            catch
            {
                // 算出できない年（暦データ範囲外など）は除外する
                skipped++;
            }
        }
        const string Guide = "生涯の前提";
        // G appends one row to lines. The note defaults to empty.
        void G(string g, string l, string v, string n = "") => lines.Add(new ReadingLineDto(g, l, v, n));
        G(Guide, "生年月日", birthJst.ToString("yyyy年M月d日"),
            birthTimeKnown ? $"出生時刻 {birthJst:HH:mm} で終身卦を起卦" : "出生時刻が不明のため正午で終身卦を起卦");
        G(Guide, "年齢の数え方", "西暦年 − 生年", "N歳の行は、生年にN年を足した年の流年卦です");
        G(Guide, "流年卦の起点", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Year, profile.YearBoundary),
            "各年の起点で時間起卦した卦を、終身卦の体と比較します（本製品独自の指標）");
        G(Guide, "終身卦の体", life.TiYong.TiLabel, "終身卦 " + life.Hexagrams.Primary.Name);
        G(Guide, "対象年数", $"{years.Count}年（0〜100歳）",
            skipped > 0 ? $"暦データ範囲外の{skipped}年は除いています（暦の対応は1900〜2100年）" : "全年を算出しました");
        // Count includes only years whose LifeVsPeriodRelation is set, so these totals can add up
        // to less than years.Count.
        var total = Count(years.Select(y => y.Doc));
        G(Guide, "5型の通算", string.Join("・", RelationOrder.Select(r => $"{r.ToJa()}{total.GetValueOrDefault(r)}年")),
            "終身卦の体から見た、各年の流年卦の体の関係");
        foreach (var (age, year, doc) in years)
        {
            // The relation shown in this column is PeriodTiYongRelation. The counts and summaries
            // use LifeVsPeriodRelation instead.
            lines.Add(new ReadingLineDto("生涯年表", $"{age}歳", P($"{year}年", doc.Hexagrams.Primary.Name,
                doc.Hexagrams.Mutual.Name, doc.Hexagrams.Changed.Name, doc.PeriodTiLabel,
                doc.PeriodTiYongRelation?.ToJa() ?? "", doc.RelationLabel, doc.Support, doc.Drain, Signed(doc.Net),
                doc.PeriodTiWangShuai?.ToJa() ?? ""), ""));
        }

        // 10年の年齢帯ごとに要約を作る。
        for (var block = 0; block < 10; block++)
        {
            // The age ranges come from BlockAges, and the loop asks for blocks 0 through 9.
            var (from, to) = BaikaLifetimeReport.BlockAges(block);
            var rows = years.Where(y => y.Age >= from && y.Age <= to).ToList();
            // A decade with no computed years gets neither a summary row nor an entry in blocks.
            if (rows.Count == 0)
            {
                continue;
            }
            G("生涯期要約", $"{from}〜{to}歳", $"{rows[0].Year}〜{rows[^1].Year}年",
                BlockSummary(text, life, rows));
            // 年齢帯の代表関係（最多の関係。同数なら列挙順で先のもの）。
            var blockCounts = Count(rows.Select(r => r.Doc));
            // OrderByDescending is stable, so when two relations both have 4 years, the one
            // earlier in RelationOrder wins. If no year carries a relation, every count is zero
            // and the first enum value is chosen.
            blocks.Add((from, to, RelationOrder.OrderByDescending(r => blockCounts.GetValueOrDefault(r)).First()));
        }
        // When the library is disabled, the caller receives an empty list and the blocks list goes
        // unused.
        ageBlockDeep = !PremiumReadingLibrary.Enabled
            ? []
            : BaikaDeepReadingSelector.BuildForLifetimeBlocks(blocks, BaikaDeepReadingSelector.TrigramKey(life.Reading.Analysis.Ti.Trigram.Name));
        AddElementGuide(lines, text, master, life);
        return lines;
    }

    /// <summary>
    /// A year without a relation adds no key. Lookups therefore use GetValueOrDefault and read a
    /// missing relation as 0.
    /// </summary>
    private static Dictionary<TiYongRelation, int> Count(IEnumerable<BaikaPeriodDocument> docs)
    {
        var d = new Dictionary<TiYongRelation, int>();
        foreach (var doc in docs)
        {
            if (doc.LifeVsPeriodRelation is { } r)
            {
                d[r] = d.GetValueOrDefault(r) + 1;
            }
        }
        return d;
    }

    /// <summary>年齢帯の解釈（年運本文を組成）。</summary>
    private static string BlockSummary(BaikaTextRepository text, BaikaReadingDocument life,
        List<(int Age, int Year, BaikaPeriodDocument Doc)> rows)
    {
        var counts = Count(rows.Select(r => r.Doc));
        // This uses the same stable tie rule as the decade selection in BuildLines. The callers
        // only pass non-empty rows.
        var dominant = RelationOrder.OrderByDescending(r => counts.GetValueOrDefault(r)).First();
        var sb = new StringBuilder();
        sb.Append($"{rows[0].Year}〜{rows[^1].Year}年（{rows.Count}年間）の流年卦は、終身卦の体（{life.TiYong.TiLabel}）から見て、")
          .Append(string.Join("・", RelationOrder.Select(r => $"{r.ToJa()}{counts.GetValueOrDefault(r)}年")))
          .Append("でした。");
        sb.Append($"最も多いのは{dominant.ToJa()}の年（{counts.GetValueOrDefault(dominant)}年）です。")
          .Append(text.FindFortune("year", BaikaTextKeys.Relation(dominant)) ?? "");
        var sum = rows.Sum(r => r.Doc.Net);
        // rows are in ascending age order and the sort is stable, so ties pick the earliest year.
        // For example, if two years share the highest Net, the younger age is reported as best.
        var best = rows.OrderByDescending(r => r.Doc.Net).First();
        var worst = rows.OrderBy(r => r.Doc.Net).First();
        // The average uses three format sections: a sum of 7 over 10 rows prints "+0.7", -3 over
        // 10 prints "-0.3", and 0 prints "0.0". rows is never empty here, so the division is
        // defined.
        sb.Append($"生助−剋泄の差引は合計{Signed(sum)}（年平均{sum / (double)rows.Count:+0.0;-0.0;0.0}）。");
        sb.Append($"差引が最も高いのは{best.Year}年（{best.Age}歳・{Signed(best.Doc.Net)}）、最も低いのは{worst.Year}年（{worst.Age}歳・{Signed(worst.Doc.Net)}）です。");
        // Only years whose state is set are counted. When none are set, the whole state sentence
        // is left out.
        var states = rows.Where(r => r.Doc.PeriodTiWangShuai is not null)
            .GroupBy(r => r.Doc.PeriodTiWangShuai!.Value).ToDictionary(x => x.Key, x => x.Count());
        if (states.Count > 0)
        {
            // Ties between states resolve to the earlier member in StateOrder.
            var dom = StateOrder.OrderByDescending(s => states.GetValueOrDefault(s)).First();
            sb.Append("流年卦の体の旺衰は、")
              .Append(string.Join("・", StateOrder.Select(s => $"{s.ToJa()}{states.GetValueOrDefault(s)}年")))
              .Append($"でした。最も多い{dom.ToJa()}について、")
              .Append(text.FindWangShuai(BaikaTextKeys.State(dom)) ?? "");
        }
        sb.Append("互変の経過（互卦）と結末（変卦）は下表のとおりです。");
        return sb.ToString();
    }

    /// <summary>体の五行から五種（体を生ずる・体と同じ・体が剋す・体が生ずる・体を剋す）を分類する。</summary>
    private static void AddElementGuide(List<ReadingLineDto> lines, BaikaTextRepository text,
        IBaikaMasterProvider master, BaikaReadingDocument life)
    {
        // The element of the lifetime body trigram is the base from which all five related
        // elements are derived.
        var te = life.Reading.Analysis.TiYong.TiTrigram.Element;
        var t = life.Timing;
        // Each row's value packs the element name, its per-trigram correspondences and a branch
        // label. The note starts with the relation's meaning text.
        void Add(string label, TiYongRelation rel, FiveElement e, string branches, string note) =>
            lines.Add(new ReadingLineDto("体五行指針", label, P(e.ToJa(), TrigramsWithMarks(e), branches),
                RationaleLabels.RelationMeaning(rel) + "。" + note));

        // Only the producing element and the same element get branch labels from the timing data.
        // The other three pass an empty string.
        Add("体を生ずる五行（用生体）", TiYongRelation.YongShengTi, te.ProducedBy(),
            t.SupportBranchesLabel, $"この五行の気を日常に取り入れると支えを得やすくなります。{text.FindTiming(BaikaTextKeys.Element(te.ProducedBy()))}");
        Add("体と同じ五行（比和）", TiYongRelation.BiHe, te,
            t.SameBranchesLabel, "同じ気が重なる場面では調和と安定を保ちやすくなります。");
        Add("体が剋す五行（体剋用）", TiYongRelation.TiKeYong, te.Controls(), "",
            "この五行に関わる事柄は、体の側が主導しやすい反面、形になるまでに時間がかかる傾向を意識して進めます。");
        Add("体が生ずる五行（体生用）", TiYongRelation.TiShengYong, te.Produces(), "",
            "この五行に関わる事柄では、力が外へ流れて消耗しやすいため、引き受ける範囲と休息の配分を意識します。");
        Add("体を剋す五行（用剋体）", TiYongRelation.YongKeTi, te.ControlledBy(), "",
            "この五行の気が強まる場面では、負荷や制約を感じやすいため、無理を避けて早めに調整します。");

        // Lists every trigram of the given element. Each shows its correspondences for four
        // categories, in the fixed order direction, colour, taste and season.
        string TrigramsWithMarks(FiveElement e)
        {
            var ideas = new List<string>();
            // 同じ五行の八卦ごとに、万物類象（後天方位・色・味・時序）を並べる。
            foreach (var t in master.Trigrams.Where(t => t.Element == e))
            {
                // A category with no entry yields an empty string and is filtered out. A trigram
                // with entries only for colour and taste therefore shows just those two, separated
                // by ／.
                var marks = new[]
                {
                    Look(t, "後天方位"), Look(t, "色"), Look(t, "味"), Look(t, "時序")
                }.Where(x => x.Length > 0);
                ideas.Add(t.Name + "（" + string.Join("／", marks) + "）");
            }
            // The trigrams are separated by an ideographic space.
            return string.Join("\u3000", ideas);

            string Look(Trigram8 t, string c)
            {
                // Only the first matching entry per trigram and category is used. Its items are
                // joined with ・.
                var w = master.Wanwu.FirstOrDefault(w => w.TrigramName == t.Name && w.Category == c);
                return w is null ? "" : string.Join("・", w.Items);
            }
        }
    }
}
