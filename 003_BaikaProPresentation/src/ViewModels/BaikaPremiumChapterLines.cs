/*
 * Builds the premium chapter's display lines, which are shared with the PDF, and returns nothing
 * unless the edition is premium. Sections are appended in a fixed order: the optional life curve,
 * then an eight-trigram guide and a five-relation guide, then one reading per domain. Trigram
 * correspondences all come through Cat, which looks them up in the master's Wanwu entries. The
 * Domains table drives both the domain section and DomainIds.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Application.Operations;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// 上級機能章で表示する行（PDFと共通）。
/// </summary>
public static class BaikaPremiumChapterLines
{
    /// <summary>
    /// Ids come out in the order of the Domains table, and a new list is built on every access.
    /// </summary>
    public static IReadOnlyList<string> DomainIds => Domains.Select(d => d.Id).ToList();

    /// <param name="doc">鑑定データ。</param>
    /// <param name="master">マスター（類象を引く場合）。</param>
    /// <param name="text">本文サプリ（体用5型の解説）。</param>
    public static IReadOnlyList<ReadingLineDto> Build(
        BaikaReadingDocument doc,
        IBaikaMasterProvider master,
        BaikaTextRepository text,
        IReadOnlyList<BaikaCurvePoint>? curve)
    {
        // In non-premium editions no section is produced, whatever the inputs are.
        if (!AppEdition.IsPremium)
        {
            return Array.Empty<ReadingLineDto>();
        }

        var lines = new List<ReadingLineDto>();
        // A null or empty curve skips only the curve section; the guides and domain readings are
        // still added.
        if (curve is { Count: > 0 })
        {
            AddLifeCurve(lines, curve);
        }

        AddCompleteGuide(lines, doc, master, text);
        AddDomainReading(lines, doc, master);
        return lines;
    }

    // --- 体用カーブ章 ---

    private static void AddLifeCurve(List<ReadingLineDto> lines, IReadOnlyList<BaikaCurvePoint> curve)
    {
        const string group = "体用カーブ図";
        const string sub = "独自指標";
        lines.Add(new ReadingLineDto(group, "人生体用カーブ", "", BaikaChartSvgBuilder.LifetimeCurveSvg(curve)));
        lines.Add(new ReadingLineDto(
            "体用カーブ注記",
            "この図の読み方",
            sub,
            "折れ線は、各年の流年卦（本卦・互卦・変卦の6経卦）のうち終身卦の体を生助する数から剋泄する数を引いた「差引」で、本ソフト独自の指標です。下の帯は、終身卦の体から見た流年卦の体の関係（体用5型）を年ごとに示します。吉凶や将来を断定するものではありません。"));
        // Equal Net values are ordered by the younger age first. Take(5) yields fewer entries when
        // the curve has fewer than five points.
        lines.Add(new ReadingLineDto(
            "体用カーブ注記",
            "差引の高い年（上位5件）",
            "",
            YearsText(curve.OrderByDescending(p => p.Net).ThenBy(p => p.Age).Take(5))));
        lines.Add(new ReadingLineDto(
            "体用カーブ注記",
            "差引の低い年（下位5件）",
            "",
            YearsText(curve.OrderBy(p => p.Net).ThenBy(p => p.Age).Take(5))));
        // Each block must contain at least one curve point in its age range, because First() and
        // pts[0] require a non-empty list.
        foreach (var b in BaikaLifetimeCurve.Blocks(curve))
        {
            // pts keeps curve order, so pts[0] and pts[^1] give the first and last year only if
            // the curve is stored in age order.
            var pts = curve.Where(p => p.Age >= b.StartAge && p.Age <= b.EndAge).ToList();
            var max = pts.OrderByDescending(p => p.Net).ThenBy(p => p.Age).First();
            var min = pts.OrderBy(p => p.Net).ThenBy(p => p.Age).First();
            var dom = b.Dominant is { } rel
                ? $"終身卦の体から見て最も多い型は{FiveElementRules.ToJa(rel)}（{b.DominantCount}年）です。"
                : "";
            lines.Add(new ReadingLineDto(
                "体用カーブ期",
                $"{b.StartAge}〜{b.EndAge}歳",
                $"平均{b.AverageNet:+0.0;-0.0;0.0}",
                $"{pts[0].Year}〜{pts[^1].Year}年（{pts.Count}年）。差引が最も高いのは{max.Year}年（{max.Age}歳・{Signed(max.Net)}）、"
                + $"最も低いのは{min.Year}年（{min.Age}歳・{Signed(min.Net)}）です。{dom}"));
        }
    }

    /// <summary>
    /// An explicit "+" is added only above zero: 3 becomes "+3", 0 stays "0", and -2 is "-2".
    /// </summary>
    private static string Signed(int v) => v > 0 ? "+" + v : v.ToString();

    private static string YearsText(IEnumerable<BaikaCurvePoint> pts)
        => string.Join("・", pts.Select(p => $"{p.Year}年（{p.Age}歳・{Signed(p.Net)}）"));

    private static string Cat(IBaikaMasterProvider master, string trigram, string category)
    {
        // Only the first entry matching both trigram and category is used. When there is no match
        // the result is an empty string, which callers use to drop that category.
        var e = master.Wanwu.FirstOrDefault(w => w.TrigramName == trigram && w.Category == category);
        return e is null ? "" : string.Join("・", e.Items);
    }

    // --- 八卦類象ガイド ---

    private static readonly string[] GuideCategories =
        ["人物", "身体", "天時", "時序", "動物", "色", "数目", "人事・性情", "味", "地理"];

    private static void AddCompleteGuide(List<ReadingLineDto> lines, BaikaReadingDocument doc, IBaikaMasterProvider master, BaikaTextRepository text)
    {
        var ti = doc.Reading.Analysis.TiYong.TiTrigram;
        var yong = doc.Reading.Analysis.TiYong.YongTrigram;
        foreach (var tri in master.Trigrams.OrderBy(t => t.XiantianNo))
        {
            // When the body and use trigrams are the same, the combined tag wins over the single
            // ones.
            var tag = tri.Name == ti.Name && tri.Name == yong.Name ? "　（今回の体・用）" : tri.Name == ti.Name ? "　（今回の体）" : tri.Name == yong.Name ? "　（今回の用）" : "";
            var nature = Cat(master, tri.Name, "自然");
            // Categories without an entry are filtered out. The "自然" value appears in the title
            // rather than in this list.
            var cats = GuideCategories
                .Select(c => (c, value: Cat(master, tri.Name, c)))
                .Where(x => x.value.Length > 0)
                .Select(x => $"{x.c}：{x.value}");
            lines.Add(new ReadingLineDto("八卦類象ガイド", $"{tri.Name}（{nature}）{tag}",
                $"{FiveElementRules.ToJa(tri.Element)}・{tri.Direction}・先天数{tri.XiantianNo}", string.Join("／", cats)));
        }

        var tiEl = ti.Element;
        // The profile decides the order of the relation types, and the rank shown is the position
        // i plus one.
        var order = JudgementTable.OrderOf(doc.Reading.Profile);
        var chosen = doc.Reading.Analysis.TiYong.Relation;
        for (var i = 0; i < order.Count; i++)
        {
            var rel = order[i];
            // Every five-element value is tested against the body's element, and those that give
            // this relation are listed as the use elements that would produce it.
            var yongEls = Enum.GetValues<FiveElement>().Where(el => FiveElementRules.Relate(tiEl, el) == rel).Select(FiveElementRules.ToJa).ToList();
            var mapping = $"今回の体は{ti.Name}（{FiveElementRules.ToJa(tiEl)}）なので、用の五行が{string.Join("・", yongEls)}のときにこの型になります。";
            // If no general theme text exists, the line simply ends after the mapping sentence.
            var detail = text.FindTiYongTheme(BaikaTextKeys.Relation(rel), "general") ?? "";
            lines.Add(new ReadingLineDto("体用5型ガイド",
                FiveElementRules.ToJa(rel) + (rel == chosen ? "　（今回の型）" : ""), $"序列{i + 1}位",
                RationaleLabels.RelationMeaning(rel) + "。" + mapping + detail));
        }
    }

    // --- 領域別鑑定 ---

    private static readonly (string Id, string Label, string Lead, string[] Categories)[] Domains =
    [
        ("general", "総合", "人生全体の流れ", ["自然", "人事・性情"]),
        ("love", "恋愛・結婚", "ご縁と関係の築き方", ["人物", "人事・性情"]),
        ("work", "仕事・転職", "仕事の進め方と時期の選び方", ["時序", "人事・性情"]),
        ("money", "金運", "お金の入りと出", ["色", "数目"]),
        ("health", "健康", "心身の養生", ["身体", "味"]),
        ("people", "対人", "人との距離の取り方", ["人物", "動物"]),
        ("study", "学業", "学びの進め方", ["自然", "数目"]),
        ("home", "住まい", "住まいと居場所の整え方", ["後天方位", "地理"]),
    ];

    private static void AddDomainReading(List<ReadingLineDto> lines, BaikaReadingDocument doc, IBaikaMasterProvider master)
    {
        var a = doc.Reading.Analysis;
        var ti = a.TiYong.TiTrigram;
        var yong = a.TiYong.YongTrigram;
        // support is the element that produces the body's element. Trigrams with that element are
        // listed in XiantianNo order.
        var support = FiveElementRules.ProducedBy(ti.Element);
        var supporting = master.Trigrams.Where(t => t.Element == support).OrderBy(t => t.XiantianNo).ToList();
        var rel = a.TiYong.Relation;
        var relationSentence = $"体用は{FiveElementRules.ToJa(rel)}（{RationaleLabels.RelationMeaning(rel)}）";
        var tiState = doc.WangShuai.TiStateLabel;

        foreach (var d in Domains)
        {
            // These local functions capture the current domain d, so they are redefined on every
            // pass of the loop.
            string ByRole(Trigram8 t) => string.Join("／", d.Categories.Select(c => (c, v: Cat(master, t.Name, c))).Where(x => x.v.Length > 0).Select(x => $"{x.c}：{x.v}"));
            IEnumerable<string> Pairs(Trigram8 t) => d.Categories.Select(c => (t.Name, c, v: Cat(master, t.Name, c))).Where(x => x.v.Length > 0).Select(x => $"{x.Name}の{x.c}：{x.v}");
            var supportPairs = string.Join("／", supporting.SelectMany(Pairs));
            var lead = d.Categories[0];
            // The third field joins three parts with '|': the body, the use and the supporting
            // pairs. Any part can be empty, and an empty lead lookup leaves "（）" in the sentence.
            lines.Add(new ReadingLineDto("領域読み", d.Label,
                string.Join('|', $"{ti.Name}　{ByRole(ti)}", $"{yong.Name}　{ByRole(yong)}", supportPairs),
                $"{d.Lead}は、体の{ti.Name}（{FiveElementRules.ToJa(ti.Element)}）を主に、用の{yong.Name}（{FiveElementRules.ToJa(yong.Element)}）を相手や環境として読みます。"
                + $"{relationSentence}、体の旺衰は{tiState}です。体の{lead}（{Cat(master, ti.Name, lead)}）と用の{lead}（{Cat(master, yong.Name, lead)}）の対比に注目し、"
                + $"体を生ずる{FiveElementRules.ToJa(support)}（{string.Join("・", supporting.Select(t => t.Name))}）の類象を日常に取り入れると、支えを得やすい目安です。"));
        }
    }
}
