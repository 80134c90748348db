/*
 * Scores and reads the compatibility of two people, and also defines the person, subject, theme
 * and request records that the scoring uses. Compose first computes each person's life hexagram.
 * For every theme in All it asks the engine for a compatibility cast, derives a 0–100 score and
 * composes a full reading of the joint cast. The first theme's result supplies the relation
 * labels, the relation text and the notes. The document is assembled first, then the deep readings
 * are attached, and last the summary is built from the finished document.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Domain;

namespace BaikaPro.Application.Compatibility;

/// <summary>
/// 相性鑑定のアプリケーション窓口。
/// 2名の終身卦から体の関係を求め、テーマ別スコアを算出し、
/// テーマごとの結合卦（相性起卦）の鑑定と、関係文を組み立てる。
/// </summary>
public sealed class BaikaCompatibilityComposer : IBaikaCompatibilityComposer
{
    /// <summary>スコアの根拠表示。</summary>
    public const string ScoreNoteText =
        "相性スコアは、両者の終身卦の体の五行の関係で基礎点（用生体=90／比和=80／体剋用=65／体生用=50／用剋体=35。両方向の平均）を定め、相性起卦の体用5型で±10（用生体+10／比和+5／体剋用0／体生用−5／用剋体−10）、互卦・変卦が体を生助すれば各+5・剋泄すれば各−5を加減して0〜100に丸めた、本ソフト独自の指標です。";

    private readonly IBaikaEngine _engine;
    private readonly BaikaReadingComposer _readingComposer;
    private readonly BaikaTextRepository _text;

    public BaikaCompatibilityComposer(
        IBaikaEngine engine,
        BaikaReadingComposer readingComposer,
        BaikaTextRepository text)
    {
        _engine = engine;
        _readingComposer = readingComposer;
        _text = text;
    }

    /// <summary>体の五行の関係による基礎点。</summary>
    private static int BasePoints(TiYongRelation r) => r switch
    {
        TiYongRelation.YongShengTi => 90,     // 用が体を生じる
        TiYongRelation.BiHe => 80,          // 比和
        TiYongRelation.TiKeYong => 65,      // 体が用を剋す
        TiYongRelation.TiShengYong => 50,   // 体が用を生じる
        TiYongRelation.YongKeTi => 35,      // 用が体を剋す
        _ => 50,
    };

    /// <summary>結合卦の体用5型による加減。</summary>
    private static int JointPoints(TiYongRelation r) => r switch
    {
        TiYongRelation.YongShengTi => 10,
        TiYongRelation.BiHe => 5,
        TiYongRelation.TiKeYong => 0,
        TiYongRelation.TiShengYong => -5,
        TiYongRelation.YongKeTi => -10,
        _ => 0,
    };

    /// <summary>互卦・変卦の、結合卦の体への流れによる加減（各+5／−5）。</summary>
    private static int FlowPoints(TiYongRelation r) => r switch
    {
        TiYongRelation.YongShengTi or TiYongRelation.BiHe => 5,
        TiYongRelation.YongKeTi or TiYongRelation.TiShengYong => -5,
        _ => 0,
    };

    /// <inheritdoc />
    public BaikaCompatibilityDocument Compose(BaikaCompatibilityRequest request)
    {
        // A null request fails here, before any engine call is made.
        ArgumentNullException.ThrowIfNull(request);

        var profile = request.Profile;

        // 1) それぞれの終身卦
        var lifeA = _engine.LifeHexagram(request.PersonA.BirthJst, request.PersonA.BirthTimeKnown, profile);
        var lifeB = _engine.LifeHexagram(request.PersonB.BirthJst, request.PersonB.BirthTimeKnown, profile);

        // 2) テーマごとの結合卦（同じ入力なら同じ卦）
        var scores = new List<BaikaCompatibilityThemeScore>();
        var jointReadings = new Dictionary<string, BaikaReadingDocument>();

        BaikaCompatibility? overall = null;

        int baseScore = 0;

        foreach (var theme in BaikaCompatibilityThemes.All)
        {
            var c = _engine.Compatibility(lifeA, lifeB, theme, request.AtJst, profile);
            // Only the first theme's result is kept; All lists Overall first, so the document's
            // relation labels come from the overall cast.
            overall ??= c;

            // 基礎点は両方向の平均
            baseScore = (int)Math.Round((BasePoints(c.AToB) + BasePoints(c.BToA)) / 2.0, MidpointRounding.AwayFromZero);

            var analysis = c.Joint.Analysis;
            int joint = JointPoints(analysis.TiYong.Relation);
            // FlowPoints scores TiKeYong and any unlisted relation as 0, so the flow adjustment
            // ranges from −10 to +10.
            int flow = FlowPoints(analysis.YongHu.RelationToTi) + FlowPoints(analysis.ChangedYong.RelationToTi);

            // Continuing the example, 63 + 10 (joint YongSheng) + 5 + 5 gives 83. The raw sum
            // ranges from 15 to 110, so only the upper bound is ever clipped, to 100.
            int score = Math.Clamp(baseScore + joint + flow, 0, 100);
            scores.Add(new BaikaCompatibilityThemeScore(
                ThemeId: theme,
                Label: BaikaCompatibilityThemes.Label(theme),
                Score: score,
                BaseScore: baseScore,
                JointAdjust: joint,
                FlowAdjust: flow,
                JointHexagramName: c.Joint.Hexagrams.Primary.Name,
                JointRelationLabel: RationaleLabels.Relation(analysis.TiYong.Relation),
                JointMovingLine: c.Joint.Derivation.MovingLine));

            // Keys the reading by theme id and reuses the joint cast's own input, so the composed
            // reading restates the same hexagram that was scored.
            jointReadings[theme] = _readingComposer.Compose(new BaikaReadingRequest(
                Subject: new ReadingSubject($"{request.PersonA.DisplayName}・{request.PersonB.DisplayName}"),
                Question: $"相性（{BaikaCompatibilityThemes.Label(theme)}）",
                Input: c.Joint.Input,
                Profile: profile));
        }

        // All is never empty, so the loop runs at least once and overall is set by this point.
        var ov = overall!;
        var subject = new BaikaCompatibilitySubject(request.PersonA, request.PersonB, request.AtJst, profile.Id);

        // 3) 関係文
        var relationKey = BaikaTextKeys.Relation(ov.AToB);

        var doc = new BaikaCompatibilityDocument
        {
            Subject = subject,
            SubjectKey = subject.SubjectKey,
            PersonALifeHexagram = lifeA.Hexagrams.Primary.Name,
            PersonBLifeHexagram = lifeB.Hexagrams.Primary.Name,
            PersonATiLabel = RationaleLabels.Trigram(lifeA.Analysis.TiYong.TiTrigram),
            PersonBTiLabel = RationaleLabels.Trigram(lifeB.Analysis.TiYong.TiTrigram),
            AToBLabel = RationaleLabels.Relation(ov.AToB),
            BToALabel = RationaleLabels.Relation(ov.BToA),
            RelationText = _text.FindRelation(relationKey) ?? "",
            BaseScore = baseScore,
            Scores = scores,
            JointReadings = jointReadings,
            Notes = BuildNotes(lifeA, lifeB, ov, profile),
            ScoreNote = ScoreNoteText,
            Disclaimer = Disclaimer,
            AiSummary = "",
        };

        // 深読み文は、文章ライブラリが有効な場合のみ、体の関係と総合テーマの結合卦から引く。
        var deep = BaikaPro.Text.Library.PremiumReadingLibrary.Enabled
            ? BaikaDeepReadingSelector.BuildForCompatibility(
                ov.AToB, ov.BToA, jointReadings.TryGetValue("overall", out var o) ? o.Reading : null)
            : Array.Empty<BaikaPro.Application.Readings.BaikaDeepReadingGroup>();

        doc = doc with { DeepReadings = deep };
        // The summary runs last because it reads the labels and scores that the finished document
        // carries.
        return doc with { AiSummary = BuildAiSummary(doc) };
    }

    private static IReadOnlyList<string> BuildNotes(
        BaikaReading a, BaikaReading b, BaikaCompatibility c, BaikaProfile profile)
    {
        return
        [
            $"{RationaleLabels.Trigram(a.Analysis.TiYong.TiTrigram)}（Aの体）と{RationaleLabels.Trigram(b.Analysis.TiYong.TiTrigram)}（Bの体）の五行の関係は、Aから見て{RationaleLabels.Relation(c.AToB)}、Bから見て{RationaleLabels.Relation(c.BToA)}です。",
            "相性起卦は、両者の起卦日時とテーマから決まる固定のシードで立てるため、同じ入力なら同じ卦になります。",
            $"採用条件: {profile.DescribeAxes()}",
        ];
    }

    /// <summary>免責文。</summary>
    private const string Disclaimer =
        "本鑑定は梅花心易の考え方に基づく傾向の読み物であり、結果や将来をお約束するものではありません。" +
        "体用の個数スコア・応期の目安・年運月運日運は本ソフト独自の指標です。" +
        "医療・法律・税務・投資などの判断は、それぞれの専門家にご相談ください。";

    /// <summary>
    /// Writes four lines (a heading, both life hexagrams with their body trigrams, the relation and
    /// base score, and the theme scores joined with 、); TrimEnd drops the final line break.
    /// </summary>
    public static string BuildAiSummary(BaikaCompatibilityDocument d)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"【梅花心易 相性サマリー】");
        sb.AppendLine($"Aの終身卦 {d.PersonALifeHexagram}（体 {d.PersonATiLabel}）、Bの終身卦 {d.PersonBLifeHexagram}（体 {d.PersonBTiLabel}）");
        sb.AppendLine($"体の関係: Aから見て{d.AToBLabel}／Bから見て{d.BToALabel}、基礎点 {d.BaseScore}");
        sb.AppendLine($"テーマ別スコア（独自指標）: " + string.Join("、", d.Scores.Select(s => $"{s.Label} {s.Score}")));
        return sb.ToString().TrimEnd();
    }
}

/// <summary>相性鑑定の一人分。</summary>
public sealed record BaikaCompatibilityPerson(
    string DisplayName,
    string? CustomerId,
    DateTime BirthJst,
    bool BirthTimeKnown,
    Gender Gender = default)
{
    /// <summary>
    /// Keeps only the date part of the birth moment and discards the time of day.
    /// </summary>
    public ReadingSubject ToSubject() =>
        new(DisplayName, CustomerId, DateOnly.FromDateTime(BirthJst), Gender);
}

/// <summary>相性鑑定の対象。</summary>
public sealed record BaikaCompatibilitySubject(
    BaikaCompatibilityPerson PersonA,
    BaikaCompatibilityPerson PersonB,
    DateTime AtJst,
    string ProfileId)
{
    /// <summary>
    /// Joins each person's id, name and round-trip birth timestamp with ':', and the parts with
    /// '|'. A missing customer id becomes "-", so the same people, moment and profile always give
    /// the same key.
    /// </summary>
    public string SubjectKey =>
        $"{PersonA.CustomerId ?? "-"}:{PersonA.DisplayName}:{PersonA.BirthJst:O}" +
        $"|{PersonB.CustomerId ?? "-"}:{PersonB.DisplayName}:{PersonB.BirthJst:O}" +
        $"|{AtJst:O}|{ProfileId}";
}

/// <summary>相性起卦のテーマ。</summary>
public static class BaikaCompatibilityThemes
{
    public const string Overall = "overall";
    public const string Love = "love";
    public const string Work = "work";
    public const string Friend = "friend";
    public const string Family = "family";

    /// <summary>
    /// The order is significant, because Compose takes its overall relation from the first entry.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [Overall, Love, Work, Friend, Family];

    /// <summary>
    /// Any unknown id is labelled 総合, the same label as Overall.
    /// </summary>
    public static string Label(string id) => id switch
    {
        Overall => "総合",
        Love => "恋愛",
        Work => "仕事",
        Friend => "友情",
        Family => "家族",
        _ => "総合",
    };
}

/// <summary>相性鑑定の要求。</summary>
public sealed record BaikaCompatibilityRequest(
    BaikaCompatibilityPerson PersonA,
    BaikaCompatibilityPerson PersonB,
    DateTime AtJst,
    BaikaProfile Profile);
