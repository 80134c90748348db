/*
 * Turns one reading document into display-ready values for a chart view. Section properties read
 * through to the document on each access. The header, trigram, hexagram, score and ruleset lines,
 * along with the element and relation values used for colouring and line drawing, are computed
 * once from the constructor argument, so a new document needs a new presenter. For example, the
 * ruleset line keeps only the text after the last hyphen, so a version "std-3" shows as "版 3". The
 * three hexagram cards and the ordered reasoning steps combine the display sections with the
 * underlying Reading model.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// 梅花心易の本局（<see cref="BaikaReadingDocument"/>）を表示用に整える層。
/// </summary>
/// <param name="document">梅花心易の本局。</param>
public sealed class ChartPresenter(BaikaReadingDocument document)
{
    /// <summary>本局。</summary>
    public BaikaReadingDocument Document { get; } = document;

    /// <summary>起卦。</summary>
    public BaikaCastSection Cast => Document.Cast;

    /// <summary>卦群。</summary>
    public BaikaHexagramSection Hexagrams => Document.Hexagrams;

    /// <summary>体用。</summary>
    public BaikaTiYongSection TiYong => Document.TiYong;

    /// <summary>互変。</summary>
    public BaikaHuHenSection HuHen => Document.HuHen;

    /// <summary>旺衰。</summary>
    public BaikaWangShuaiSection WangShuai => Document.WangShuai;

    /// <summary>テーマ別。</summary>
    public IReadOnlyList<BaikaThemeSection> Themes => Document.Themes;

    /// <summary>外応篇。</summary>
    public BaikaExternalSection External => Document.External;

    /// <summary>時占。</summary>
    public BaikaTimingSection Timing => Document.Timing;

    /// <summary>免責文。</summary>
    public string Disclaimer => Document.Disclaimer;

    /// <summary>見出し行（方法・年月日時・旧暦）。</summary>
    public string HeaderLine { get; } =
        $"{document.Cast.MethodLabel}　{document.Cast.CastAtJst:yyyy年M月d日 H時mm分}" +
        $"（{document.Cast.LunarLabel}）";

    /// <summary>体・用の行。</summary>
    public string TiYongLine { get; } =
        $"体 {document.TiYong.TiLabel}　用 {document.TiYong.YongLabel}　{document.TiYong.RelationLabel}";

    /// <summary>三卦の行。</summary>
    public string HexagramLine { get; } =
        $"本卦 {document.Hexagrams.Primary.Name} → 互卦 {document.Hexagrams.Mutual.Name} → 変卦 {document.Hexagrams.Changed.Name}";

    /// <summary>動爻の行。</summary>
    public string MovingLineText { get; } = "動爻 " + document.Cast.MovingLineLabel;

    /// <summary>採用条件名。</summary>
    public string SchoolAxesLine { get; } = document.Cast.ProfileDisplayName + "　" + document.Cast.SchoolAxes;

    /// <summary>根拠のバージョン行。</summary>
    public string RulesetLine { get; } = document.Cast.ProfileDisplayName + "　" +
        (document.Cast.RulesetVersion.Contains('-')
            ? "版 " + document.Cast.RulesetVersion[(document.Cast.RulesetVersion.LastIndexOf('-') + 1)..]
            : document.Cast.RulesetVersion);

    /// <summary>体の五行（色の素）。</summary>
    public FiveElement TiElement { get; } = document.Reading.Analysis.TiYong.TiTrigram.Element;

    /// <summary>用の五行（色の素）。</summary>
    public FiveElement YongElement { get; } = document.Reading.Analysis.TiYong.YongTrigram.Element;

    /// <summary>体用の関係（線描きの種別。文言は <see cref="BaikaTiYongSection.RelationLabel"/>）。</summary>
    public TiYongRelation Relation { get; } = document.Reading.Analysis.TiYong.Relation;

    /// <summary>互変の計数行。（独自指標。）</summary>
    public string ScoreLine { get; } =
        $"生助 {document.HuHen.ScoreSupport}　剋泄 {document.HuHen.ScoreDrain}　体が制す {document.HuHen.ScoreControl}　差引 {document.HuHen.ScoreNet}（独自指標）";

    /// <summary>旺衰の行。</summary>
    public string WangShuaiLine { get; } =
        $"{document.WangShuai.MonthBranchLabel}（{document.WangShuai.BasisLabel}）　体は{document.WangShuai.TiStateLabel}";

    /// <summary>卦カード（本卦・互卦・変卦）。</summary>
    public IReadOnlyList<HexagramCardModel> HexagramCards { get; } = BuildCards(document);

    /// <summary>QA 式根拠の手順。</summary>
    public IReadOnlyList<RationaleStep> RationaleSteps { get; } = BuildSteps(document);

    /// <summary>
    /// Always returns three cards in the order primary, mutual, changed. Each card pairs the
    /// display view (number, name, labels) with the domain hexagram, which supplies the line
    /// pattern.
    /// </summary>
    private static IReadOnlyList<HexagramCardModel> BuildCards(BaikaReadingDocument doc)
    {
        var hexagrams = doc.Reading.Hexagrams;
        var moving = doc.Reading.Derivation.MovingLine;
        // Decides which trigram gets the 体 labels, and is also passed into every card.
        var tiUpper = doc.Reading.Analysis.TiYong.TiIsUpper;
        // Each character of Lines6 equal to '1' becomes true and any other character becomes
        // false, so "101000" gives true, false, true, false, false, false.
        HexagramCardModel Card(BaikaHexagramView v, Core.Domain.Hexagram h, int marked,
            string upperRole, string lowerRole) =>
            new(v.Role, v.No, v.Name, v.Reading, v.Keyword, v.Brief, [.. h.Lines6.Select(c => c == '1')],
                marked, v.UpperLabel, v.LowerLabel, upperRole, lowerRole, tiUpper);
        // h shadows nothing here, but it is the display section, while hexagrams is the domain
        // model; the two are indexed in parallel.
        var h = doc.Hexagrams;
        // The mutual card receives 0 instead of the moving line, while the primary and changed
        // cards share the same moving line. With tiUpper true, the upper and lower roles are 体/用,
        // 体互/用互 and 体側/用側; with tiUpper false, each pair is swapped.
        return
        [
            Card(h.Primary, hexagrams.Primary, moving, tiUpper ? "体" : "用", tiUpper ? "用" : "体"),
            Card(h.Mutual, hexagrams.Mutual, 0, tiUpper ? "体互" : "用互", tiUpper ? "用互" : "体互"),
            Card(h.Changed, hexagrams.Changed, moving, tiUpper ? "体側" : "用側", tiUpper ? "用側" : "体側"),
        ];
    }

    /// <summary>
    /// The list order is the display order. It always opens with the cast and lunar steps and
    /// always ends with 採用条件; the number step and the note steps appear only when their conditions
    /// hold.
    /// </summary>
    private static IReadOnlyList<RationaleStep> BuildSteps(BaikaReadingDocument doc)
    {
        var c = doc.Cast;
        var steps = new List<RationaleStep>
        {
            new("起卦", $"{c.MethodLabel}　{c.CastAtJst:yyyy年M月d日 H時mm分}（日本時間）"),
            new("旧暦", $"{c.LunarLabel}　年支 {c.YearBranchLabel}　時支 {c.HourBranchLabel}"),
        };

        // Only time casts show the year, month, day and hour numbers; other methods go straight to
        // the upper trigram formula.
        if (c.IsTimeCast)
        {
            steps.Add(new RationaleStep("各数", $"年 {c.YearNo}　月 {c.MonthNo}　日 {c.DayNo}　時 {c.HourNo}"));
        }

        steps.Add(new RationaleStep("上卦", $"{c.UpperFormula} → 先天数 {c.UpperNo}"));
        steps.Add(new RationaleStep("下卦", $"{c.LowerFormula} → 先天数 {c.LowerNo}"));
        steps.Add(new RationaleStep("動爻", c.MovingFormula + " → " + c.MovingLineLabel));
        steps.Add(new RationaleStep("三卦",
            $"本卦 {doc.Hexagrams.Primary.Name}／互卦 {doc.Hexagrams.Mutual.Name}／変卦 {doc.Hexagrams.Changed.Name}"));
        steps.Add(new RationaleStep("体用",
            $"{doc.TiYong.TiPositionLabel}（体 {doc.TiYong.TiLabel}・用 {doc.TiYong.YongLabel}）→ {doc.TiYong.RelationLabel}"));
        steps.Add(new RationaleStep("序列", doc.TiYong.RankPosition));
        // The three labels must equal RoleLabel strings in TiYong.Roles exactly; a label with no
        // match prints "－".
        steps.Add(new RationaleStep("互変",
            $"体互 {Role(doc, "体互")}／用互 {Role(doc, "用互")}／変卦の用側 {Role(doc, "変卦の用側")}"));
        steps.Add(new RationaleStep("旺衰",
            $"{doc.WangShuai.MonthBranchLabel}（{doc.WangShuai.BasisLabel}）で体は{doc.WangShuai.TiStateLabel}"));
        // Unlike ScoreLine, this step lists support, drain and control without the net value.
        steps.Add(new RationaleStep("個数", $"生助 {doc.HuHen.ScoreSupport}・剋泄 {doc.HuHen.ScoreDrain}" +
                                           $"・体が制す {doc.HuHen.ScoreControl}（独自指標）"));
        // Null, empty and whitespace-only notes are skipped; each remaining note becomes its own
        // 補足 step, in the order the notes are stored.
        foreach (var note in c.Notes.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            steps.Add(new RationaleStep("補足", note));
        }

        steps.Add(new RationaleStep("採用条件", c.SchoolAxes));
        return steps;
    }

    /// <summary>
    /// Finds the first role row whose label is ordinally equal to roleLabel. Found rows render as
    /// the trigram label followed by the relation in full-width parentheses.
    /// </summary>
    private static string Role(BaikaReadingDocument doc, string roleLabel)
    {
        var row = doc.TiYong.Roles.FirstOrDefault(r => r.RoleLabel == roleLabel);
        return row is null ? "－" : $"{row.TrigramLabel}（{row.RelationLabel}）";
    }
}
