/*
 * Builds a Japanese reading report from a plum-blossom divination result. The injected engine
 * produces the reading: a cast, a life hexagram, or a year, month or day reading against the life
 * reading. For cast and life readings, Build maps each part of the reading into a document
 * section. Each section takes its display labels from RationaleLabels and looks up its prose in
 * the text repository by keys made from relations, states and elements. Any lookup that returns
 * null becomes an empty string. The composer keeps only the two injected references and changes no
 * state, so one instance can compose any number of documents.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using BaikaPro.Text.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BaikaPro.Application.Readings;

/*
 * 梅花心易の鑑定文を組み立てる合成器。作者枠の原文ライブラリ（静的データ）だけを読み、
 * ユーザーに文章生成を求めない。指定箇所が未収録なら、項目名と判定値の事実表示へ
 * フォールバックする。採用した流派条件も必ず表示する。
 */
public sealed partial class BaikaReadingComposer
{
    /// <summary>
    /// Every reading in this class comes from this engine. The composer itself never computes
    /// hexagrams, relations or scores.
    /// </summary>
    private readonly IBaikaEngine engine;
    /// <summary>
    /// Holds all prose for the report. The Find methods may return null, and every call site in
    /// this class replaces null with an empty string.
    /// </summary>
    private readonly BaikaTextRepository text;

    public BaikaReadingComposer(IBaikaEngine engine, BaikaTextRepository text) { this.engine = engine; this.text = text; }

    /// <summary>
    /// These four notes are copied word for word into the report, so editing them changes every
    /// generated document.
    /// </summary>
    public const string DisclaimerText = "本鑑定は梅花心易の考え方に基づく傾向の読み物であり、結果や将来をお約束するものではありません。体用の個数スコア・応期の目安・年運月運日運は本ソフト独自の指標です。医療・法律・税務・投資などの判断は、それぞれの専門家にご相談ください。";
    public const string ScoreNoteText = "生助・剋泄の個数は、本卦の用・互卦の体互と用互・変卦の用側の計4枚について、体を生助（用生体・比和）、剋泄（用剋体・体生用）、体が制す（体剋用）に数えた本ソフト独自の指標です。";
    public const string TimingNoteText = "応期は、体を生ずる五行・体と同じ五行の十二支、先天数・爻位数から挙げた本ソフト独自の目安です。時期を断定するものではありません。";
    public const string PeriodNoteText = "年運・月運・日運は、終身卦の体と各期間の卦の生剋を数えた本ソフト独自の指標です。";

    public BaikaReadingDocument Compose(BaikaReadingRequest request)
    {
        // The check comes first because the next line reads Input, Profile and Observations from
        // the request. Subject and Question are not passed to the engine and serve only to label
        // the document.
        ArgumentNullException.ThrowIfNull(request);
        var reading = engine.Reading(new BaikaRequest(request.Input, request.Profile, request.Observations));
        return Build(request.Subject, request.Question, reading);
    }

    public BaikaReadingDocument ComposeLife(ReadingSubject subject, DateTime birthJst, bool birthTimeKnown, BaikaProfile profile)
    {
        // A life reading has no question, so Build receives an empty string and the subject key is
        // built with it.
        var life = engine.LifeHexagram(birthJst, birthTimeKnown, profile);
        return Build(subject, "", life);
    }

    /// <summary>
    /// All three period methods pass the life reading and a period reading to BuildPeriod. Only the
    /// kind string ("year", "month" or "day") and the engine call differ.
    /// </summary>
    public BaikaPeriodDocument ComposeYear(ReadingSubject subject, BaikaReading life, int year, BaikaProfile profile)
        => BuildPeriod("year", subject, life, engine.YearReading(life, year, profile), profile);

    public BaikaPeriodDocument ComposeMonth(ReadingSubject subject, BaikaReading life, int lunarYear, int lunarMonth, bool isLeap, BaikaProfile profile)
        => BuildPeriod("month", subject, life, engine.MonthReading(life, lunarYear, lunarMonth, isLeap, profile), profile);

    public BaikaPeriodDocument ComposeDay(ReadingSubject subject, BaikaReading life, DateOnly day, BaikaProfile profile)
        => BuildPeriod("day", subject, life, engine.DayReading(life, day, profile), profile);

    /// <summary>指定した旧暦年の1月から12月まで（閏月を除く）を順に鑑定する。</summary>
    public BaikaMonthlySeries ComposeMonthlySeries(ReadingSubject subject, BaikaReading life, int lunarYear, BaikaProfile profile)
    {
        // Months run from 1 to 12, each with isLeap false, so a leap month is never included.
        // ToList runs all twelve engine calls before the series is returned.
        var months = Enumerable.Range(1, 12).Select(m => ComposeMonth(subject, life, lunarYear, m, false, profile)).ToList();
        // The series key uses an empty question and the life reading's own input and the given
        // profile.
        return new BaikaMonthlySeries(BaikaSubjectKey.Build(subject, "", life.Input, profile), lunarYear, months);
    }

    private BaikaReadingDocument Build(ReadingSubject subject, string question, BaikaReading reading)
    {
        // Every section is derived from the same reading. The AI summary is computed here once and
        // stored. Deep readings depend on the static PremiumReadingLibrary.Enabled flag and are an
        // empty array when it is off.
        return new BaikaReadingDocument
        {
            Subject = subject,
            Question = question,
            SubjectKey = BaikaSubjectKey.Build(subject, question, reading.Input, reading.Profile),
            Reading = reading,
            Cast = BuildCast(reading),
            Hexagrams = BuildHexagrams(reading.Hexagrams),
            TiYong = BuildTiYong(reading),
            HuHen = BuildHuHen(reading),
            WangShuai = BuildWangShuai(reading),
            Themes = BuildThemes(reading),
            External = BuildExternal(reading),
            Timing = BuildTiming(reading),
            Disclaimer = DisclaimerText,
            AiSummary = BuildAiSummaryCore(reading),
            DeepReadings = PremiumReadingLibrary.Enabled
                ? BaikaDeepReadingSelector.Build(reading)
                : Array.Empty<BaikaDeepReadingGroup>()
        };
    }

    private BaikaCastSection BuildCast(BaikaReading r)
    {
        var deriv = r.Derivation;
        // IsTimeCast is true only for CastMethod.Time. The year, month, day and hour numbers and
        // the formulas are copied whatever the method.
        var isTime = deriv.Method == CastMethod.Time;
        return new BaikaCastSection
        {
            MethodLabel = RationaleLabels.Method(deriv.Method),
            CastAtJst = r.Input.Jst,
            LunarLabel = RationaleLabels.Lunar(r.Lunar),
            YearBranchLabel = RationaleLabels.BranchByNo(r.Lunar.YearBranchNo),
            HourBranchLabel = RationaleLabels.BranchByNo(r.Lunar.HourBranchNo),
            IsTimeCast = isTime,
            YearNo = deriv.YearNo,
            MonthNo = deriv.MonthNo,
            DayNo = deriv.DayNo,
            HourNo = deriv.HourNo,
            UpperSum = deriv.UpperSum,
            LowerSum = deriv.LowerSum,
            UpperNo = deriv.UpperNo,
            LowerNo = deriv.LowerNo,
            MovingLine = deriv.MovingLine,
            MovingLineLabel = RationaleLabels.MovingLine(deriv.MovingLine),
            UpperFormula = deriv.UpperFormula,
            LowerFormula = deriv.LowerFormula,
            MovingFormula = deriv.MovingFormula,
            Notes = deriv.Notes,
            SchoolAxes = r.Profile.DescribeAxes(),
            ProfileDisplayName = r.Profile.DisplayName,
            RulesetId = r.Profile.Id,
            RulesetVersion = r.Profile.Version
        };
    }

    /// <summary>
    /// PureMutualNote stays null unless IsPureMutual is set. When set, it points the reader to the
    /// changed hexagram's mutual by name.
    /// </summary>
    private BaikaHexagramSection BuildHexagrams(HexagramSet set)
        => new()
        {
            Primary = HexView("本卦", set.Primary),
            Mutual = HexView("互卦", set.Mutual),
            Changed = HexView("変卦", set.Changed),
            OppositeName = set.Opposite.Name,
            InvertedName = set.Inverted.Name,
            PureMutualNote = set.IsPureMutual ? "本卦が純卦のため互卦は本卦と同じ形になります。変卦の互卦（" + set.ChangedMutual.Name + "）を併せてご覧ください。" : null
        };

    /// <summary>
    /// The brief text is looked up by hexagram number and falls back to an empty string.
    /// </summary>
    private BaikaHexagramView HexView(string role, Hexagram h)
        => new(role, h.No, h.Name, h.Reading, RationaleLabels.Trigram(h.Upper), RationaleLabels.Trigram(h.Lower), h.Keyword, text.FindHexagramBrief(h.No) ?? "");

    private BaikaRoleRow RoleRow(TrigramRole role)
        => new(
            RationaleLabels.Role(role.Kind),
            RationaleLabels.Trigram(role.Trigram),
            RationaleLabels.Relation(role.RelationToTi),
            RationaleLabels.WangShuaiLabel(role.WangShuai),
            text.FindTrigramRole(role.Trigram.Name, BaikaTextKeys.Role(role.Kind)) ?? "");

    /// <summary>
    /// The array order (Ti, Yong, TiHu, YongHu, ChangedTi, ChangedYong) sets the row order of both
    /// the Ti/Yong table and the seasonal-strength table.
    /// </summary>
    private static IEnumerable<TrigramRole> AllRoles(TiYongAnalysis a)
        => new[] { a.Ti, a.Yong, a.TiHu, a.YongHu, a.ChangedTi, a.ChangedYong };

    private BaikaTiYongSection BuildTiYong(BaikaReading r)
    {
        var a = r.Analysis;
        var ty = a.TiYong;
        return new BaikaTiYongSection
        {
            TiLabel = RationaleLabels.Trigram(ty.TiTrigram),
            YongLabel = RationaleLabels.Trigram(ty.YongTrigram),
            TiPositionLabel = ty.TiIsUpper ? "動爻は下卦にあるため、下卦が用・上卦が体" : "動爻は上卦にあるため、上卦が用・下卦が体",
            RelationLabel = RationaleLabels.Relation(ty.Relation),
            RelationMeaning = RationaleLabels.RelationMeaning(ty.Relation),
            RankPosition = RationaleLabels.RankPosition(r.Profile, ty.Relation),
            Roles = AllRoles(a).Select(RoleRow).ToList()
        };
    }

    private BaikaHuHenSection BuildHuHen(BaikaReading r)
    {
        var a = r.Analysis;
        return new BaikaHuHenSection
        {
            MutualTiText = text.FindHuHen("mutual", BaikaTextKeys.Relation(a.TiHu.RelationToTi)) ?? "",
            MutualYongText = text.FindHuHen("mutual", BaikaTextKeys.Relation(a.YongHu.RelationToTi)) ?? "",
            ChangedText = text.FindHuHen("changed", BaikaTextKeys.Relation(a.ChangedYong.RelationToTi)) ?? "",
            ScoreSupport = a.ScoreSupport,
            ScoreDrain = a.ScoreDrain,
            ScoreControl = a.ScoreControl,
            ScoreNet = a.ScoreNet,
            ScoreNote = ScoreNoteText
        };
    }

    private BaikaWangShuaiSection BuildWangShuai(BaikaReading r)
    {
        var a = r.Analysis;
        var stateKey = BaikaTextKeys.State(a.Ti.WangShuai);
        return new BaikaWangShuaiSection
        {
            MonthBranchLabel = RationaleLabels.Branch(a.MonthBranchNo) + "月",
            BasisLabel = r.Profile.WangShuaiMonth == WangShuaiMonthMode.SolarTerm ? "節月（二十四節気）" : "旧暦月",
            TiStateLabel = RationaleLabels.WangShuaiLabel(a.Ti.WangShuai),
            TiStateText = text.FindWangShuai(stateKey) ?? "",
            Rows = AllRoles(a).Select(role => new BaikaRoleRow(
                RationaleLabels.Role(role.Kind),
                RationaleLabels.Trigram(role.Trigram),
                RationaleLabels.Relation(role.RelationToTi),
                RationaleLabels.WangShuaiLabel(role.WangShuai),
                text.FindWangShuai(BaikaTextKeys.State(role.WangShuai)) ?? "")).ToList()
        };
    }

    private IReadOnlyList<BaikaThemeSection> BuildThemes(BaikaReading r)
    {
        var relationKey = BaikaTextKeys.Relation(r.Analysis.TiYong.Relation);
        // There is one section per entry in BaikaTextKeys.Themes. All of them use the same Ti–Yong
        // relation key and differ only by theme.
        return BaikaTextKeys.Themes
            .Select(t => new BaikaThemeSection(t, RationaleLabels.Theme(t), text.FindTiYongTheme(relationKey, t) ?? ""))
            .ToList();
    }

    private BaikaExternalSection BuildExternal(BaikaReading r)
    {
        var rows = new List<BaikaExternalRow>();
        foreach (var external in r.ExternalResponses)
        {
            // An observation counts as unmatched if its flag is false or any of its three values
            // is null. This guarantees that the .Value reads below never meet a null.
            if (!external.Recognized || external.Trigram == null || external.RelationToTi == null || external.WangShuai == null)
            {
                // 対応づけられない観測は捨てず、項目名と「対応なし」の事実として示す。
                rows.Add(new BaikaExternalRow(external.Kind, external.Observation, "対応なし", "補正なし", "－", text.FindExternalRelation("Unrecognized") ?? ""));
                continue;
            }
            // The row text is the kind text followed by the relation text. Either may be empty, so
            // the result may be only one of them, or an empty string.
            var primary = text.FindExternalKind(external.Kind) ?? "";
            var rel = text.FindExternalRelation(BaikaTextKeys.Relation(external.RelationToTi.Value)) ?? "";
            rows.Add(new BaikaExternalRow(
                external.Kind,
                external.Observation,
                RationaleLabels.Trigram(external.Trigram),
                RationaleLabels.Relation(external.RelationToTi.Value),
                RationaleLabels.WangShuaiLabel(external.WangShuai.Value),
                primary + rel));
        }
        return new BaikaExternalSection
        {
            Rows = rows,
            Note = rows.Count == 0 ? "外応（十応）の観測は入力されていません。外応ノートに記録すると補正文が加わります。" : "外応は観測を八卦に対応させ、体との生剋で補う補助的な読みです。"
        };
    }

    private BaikaTimingSection BuildTiming(BaikaReading r)
    {
        // The prose is chosen by the supporting element only. The same-element data appears only
        // in the labels.
        var hint = r.Timing;
        return new BaikaTimingSection
        {
            SupportElementLabel = RationaleLabels.Element(hint.SupportElement),
            SameElementLabel = RationaleLabels.Element(hint.SameElement),
            SupportBranchesLabel = string.Join("・", hint.SupportBranches),
            SameBranchesLabel = string.Join("・", hint.SameBranches),
            NumberHintsLabel = string.Join("・", hint.NumberHints),
            Text = text.FindTiming(BaikaTextKeys.Element(hint.SupportElement)) ?? "",
            Note = TimingNoteText
        };
    }

    /// <summary>
    /// The summary is rebuilt from the stored reading, so it matches the document's AiSummary as
    /// long as that reading has not been replaced.
    /// </summary>
    public string BuildAiSummary(BaikaReadingDocument document) => BuildAiSummaryCore(document.Reading);

    /// <summary>
    /// The summary is static and uses no repository text, so adding to the text library never
    /// changes it. It gives four lines, and the last is appended without a newline, so the string
    /// has no trailing line break.
    /// </summary>
    private static string BuildAiSummaryCore(BaikaReading r)
    {
        var set = r.Hexagrams;
        var ty = r.Analysis.TiYong;
        var sb = new StringBuilder();
        sb.AppendLine($"本卦 {set.Primary.Name}（上卦 {set.Primary.Upper.Name}・下卦 {set.Primary.Lower.Name}）、動爻 {RationaleLabels.MovingLine(r.Derivation.MovingLine)}、体 {RationaleLabels.Trigram(ty.TiTrigram)}・用 {RationaleLabels.Trigram(ty.YongTrigram)}、{RationaleLabels.Relation(ty.Relation)}");
        sb.AppendLine($"互卦 {set.Mutual.Name}、変卦 {set.Changed.Name}。体互 {RationaleLabels.Trigram(r.Analysis.TiHu.Trigram)}（{RationaleLabels.Relation(r.Analysis.TiHu.RelationToTi)}）、用互 {RationaleLabels.Trigram(r.Analysis.YongHu.Trigram)}（{RationaleLabels.Relation(r.Analysis.YongHu.RelationToTi)}）、変卦の用側 {RationaleLabels.Trigram(r.Analysis.ChangedYong.Trigram)}（{RationaleLabels.Relation(r.Analysis.ChangedYong.RelationToTi)}）");
        sb.AppendLine($"体の旺衰 {RationaleLabels.WangShuaiLabel(r.Analysis.Ti.WangShuai)}（{RationaleLabels.Branch(r.Analysis.MonthBranchNo)}月）、生助 {r.Analysis.ScoreSupport}・剋泄 {r.Analysis.ScoreDrain}（独自指標）");
        sb.Append($"採用条件: {r.Profile.DescribeAxes()}");
        return sb.ToString();
    }

    /// <summary>
    /// Produces "梅花心易｜本卦 " + the primary hexagram name + "｜" + the Ti–Yong relation label. No other
    /// part of the document is used.
    /// </summary>
    public string BuildSocialPostTopicSummary(BaikaReadingDocument document)
        => "梅花心易｜本卦 " + document.Reading.Hexagrams.Primary.Name + "｜" + RationaleLabels.Relation(document.Reading.Analysis.TiYong.Relation);
}
