/*
 * FromReading and FromCompatibility first reject documents whose subject keys differ from the
 * caller's keys, then walk the document's sections in a fixed order. Each method fills two local
 * accumulators through its nested helpers. Line adds a table row of group, label, value and note.
 * Body appends a bracketed heading and the trimmed text to one StringBuilder, and skips blank
 * text. The order of the Line and Body calls is the order of rows and sections in the request, and
 * shared helpers format version labels, pipe-joined cells, signed numbers and a fixed four-slot
 * SVG list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;

namespace BaikaPro.Pdf;

/// <summary>
/// 梅花心易鑑定書PDF用のリクエストを組み立てます。
/// </summary>
/// <remarks>
/// 鑑定文は組み立て済みの文をそのまま入れます。ここで AI 清書は行いません。
/// </remarks>
public static class BaikaPdfRequestFactory
{
    /// <summary>
    /// 鑑定書をPDF出力リクエストに変換します。
    /// </summary>
    /// <param name="doc">鑑定文書。</param>
    /// <param name="expectedSubjectKey">画面側の対象者キー。<paramref name="doc"/> の対象者と一致しなければ出力しません。</param>
    /// <param name="kind">出力する鑑定書の種類。<c>Compatibility</c> は別入口なので受け付けません。</param>
    /// <param name="outputDirectory">PDFの出力先ディレクトリ。</param>
    /// <param name="chartSvgs">表示済みのSVG図解。省略時は空。</param>
    /// <param name="isTrial">体験版（試し刷り）出力にするか。</param>
    /// <param name="profile">鑑定者情報。</param>
    /// <param name="designThemeId">テーマ名。null/空なら PDF の既定テーマ（本朱）。</param>
    /// <param name="year">流年文書（<paramref name="kind"/> が <see cref="ReportExportKind.LifeYear"/> のとき必須）。</param>
    /// <param name="months">流年の12月分。<paramref name="year"/> に対応する系列を渡す（12件）。</param>
    /// <param name="expectedLifeKey">終身の入力キー（<c>BaikaSubjectKey.Build</c> の戻り値）。
    /// 流年・流月を渡すときは必須で、それらが同じ終身の入力から作られたものかをここで確かめます。</param>
    public static ReportExportRequest FromReading(
        BaikaReadingDocument doc,
        string expectedSubjectKey,
        ReportExportKind kind,
        string outputDirectory,
        IReadOnlyList<string>? chartSvgs,
        bool isTrial = false,
        PractitionerProfile? profile = null,
        string? designThemeId = null,
        BaikaPeriodDocument? year = null,
        BaikaMonthlySeries? months = null,
        string? expectedLifeKey = null)
    {
        // Ordinal comparison, so the keys must match exactly, including case, and a mismatch stops
        // the method before any row is built.
        if (!string.Equals(doc.SubjectKey, expectedSubjectKey, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "鑑定書の対象者が現在の入力と一致しません。鑑定を再実行してください。");
        }

        // Compatibility rows need a BaikaCompatibilityDocument, so that kind is rejected as a bad
        // argument rather than a bad state.
        if (kind == ReportExportKind.Compatibility)
        {
            throw new ArgumentException("相性は FromCompatibility を使用してください。", nameof(kind));
        }

        // 流年・流月のどちらかを渡したなら、同じ終身の入力から作られた文書でなければ拒む。
        if (year != null || months != null)
        {
            // Passing year or months without a life key is a caller error, and it is checked
            // before either key comparison.
            if (expectedLifeKey == null)
            {
                throw new ArgumentException(
                    "流年・流月を渡すときは expectedLifeKey が必要です。",
                    nameof(expectedLifeKey));
            }
            // The year key only has to begin with the life key, so the life key plus any suffix
            // passes, while the monthly series key below must equal the life key exactly.
            if (year != null && !year.SubjectKey.StartsWith(expectedLifeKey, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    "流年の対象者が現在の入力と一致しません。鑑定を再実行してください。");
            }
            if (months != null && !string.Equals(months.SubjectKey, expectedLifeKey, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    "流月の対象者が現在の入力と一致しません。鑑定を再実行してください。");
            }
        }

        // The rows collected by Line and the text collected by Body are captured by the nested
        // helpers at the end of this method.
        var lines = new List<ReadingLineDto>();
        var sb = new StringBuilder();
        var c = doc.Cast;

        // 起卦
        Line("起卦", "起卦法", c.MethodLabel, c.ProfileDisplayName);
        // Fixed Japanese date pattern: minutes are zero-padded, so 14:05 prints as 14時05分, while
        // month, day and hour are not padded.
        Line("起卦", "起卦日時（日本時間）", c.CastAtJst.ToString("yyyy年M月d日 H時mm分"), c.HourBranchLabel);
        Line("起卦", "旧暦", c.LunarLabel, c.YearBranchLabel);
        Line("起卦", "上卦", $"{c.UpperNo}", c.UpperFormula);
        Line("起卦", "下卦", $"{c.LowerNo}", c.LowerFormula);
        Line("起卦", "動爻", c.MovingLineLabel, c.MovingFormula);
        // VersionLabel shortens the ruleset version into a 版 label that is shown as the note.
        Line("起卦", "採用した流派軸", c.SchoolAxes, VersionLabel(c.RulesetVersion));
        // The calculation rows go into the same list right after the cast rows, so they print
        // directly below the 起卦 group.
        AddCastNumbers(lines, c);

        // 三卦
        var h = doc.Hexagrams;
        // One row per hexagram, always in the order primary, mutual, changed. The value holds
        // number, name and reading, and the note holds trigrams, keyword and brief.
        foreach (var hex in new[] { h.Primary, h.Mutual, h.Changed })
        {
            Line("三卦", hex.Role, $"第{hex.No}卦 {hex.Name}（{hex.Reading}）",
                $"上卦 {hex.UpperLabel}・下卦 {hex.LowerLabel}。{hex.Keyword}\u3000{hex.Brief}");
        }
        Line("錯卦綜卦", "錯卦（陰陽を反転）", h.OppositeName, "参考表示");
        Line("錯卦綜卦", "綜卦（上下を逆さに）", h.InvertedName, "参考表示");
        // The note row is added only when there is note text, so readings without a note get no
        // empty row.
        if (!string.IsNullOrWhiteSpace(h.PureMutualNote))
        {
            Line("錯卦綜卦", "互卦の注記", "", h.PureMutualNote);
        }

        // 体用
        var ty = doc.TiYong;
        Line("体用", "体", ty.TiLabel, ty.TiPositionLabel);
        Line("体用", "用", ty.YongLabel, "");
        Line("体用", "体から見た用の関係", ty.RelationLabel, ty.RelationMeaning);
        Line("体用", "5型での位置", ty.RankPosition, "");
        foreach (var r in ty.Roles)
        {
            // Pack joins trigram, relation and strength with '|' into one cell, giving a value
            // like a|b|c.
            Line("経卦の役割", r.RoleLabel, Pack(r.TrigramLabel, r.RelationLabel, r.WangShuaiLabel), r.Text);
        }

        // 互変
        var hh = doc.HuHen;
        // The four score rows print the raw integers, and ScoreNote is attached only to the net
        // row.
        Line("互変", "生助（体を助ける数）", $"{hh.ScoreSupport}", "本製品独自の指標です");
        Line("互変", "剋泄（体を弱める数）", $"{hh.ScoreDrain}", "本製品独自の指標です");
        Line("互変", "体が制す数", $"{hh.ScoreControl}", "本製品独自の指標です");
        Line("互変", "差引（生助−剋泄）", $"{hh.ScoreNet}", hh.ScoreNote);

        // 旺衰・外応・応期
        var ws = doc.WangShuai;
        Line("旺衰", "月支", ws.MonthBranchLabel, ws.BasisLabel);
        Line("旺衰", "体の旺衰", ws.TiStateLabel, ws.TiStateText);
        foreach (var r in ws.Rows)
        {
            Line("旺衰の行", r.RoleLabel, Pack(r.TrigramLabel, r.RelationLabel, r.WangShuaiLabel), r.Text);
        }
        // One row per external observation, so an empty Rows list adds nothing to the 外応 group.
        foreach (var o in doc.External.Rows)
        {
            Line("外応", o.Kind, Pack(o.Observation, o.TrigramLabel, o.RelationLabel, o.WangShuaiLabel), o.Text);
        }
        var tm = doc.Timing;
        Line("応期", "体を生ずる五行", tm.SupportElementLabel, tm.SupportBranchesLabel);
        Line("応期", "体と同じ五行", tm.SameElementLabel, tm.SameBranchesLabel);
        Line("応期", "目安の数", tm.NumberHintsLabel, "本製品独自の目安です");

        // 流年（流年の卦 + 五行傾向 + 互卦 + 6経卦の観点）
        if (year != null)
        {
            // Year rows appear only when a year document was passed and passed the key check
            // above.
            Line("流年", "対象", year.Label, year.Cast.LunarLabel);
            Line("流年", "流年の卦",
                year.Hexagrams.Primary.Name + " → " + year.Hexagrams.Changed.Name,
                "互卦 " + year.Hexagrams.Mutual.Name);
            Line("流年", "終身卦の体", year.LifeTiLabel, "");
            Line("流年", "期間の体", year.PeriodTiLabel, year.RelationLabel);
            Line("流年", "生助 / 剋泄 / 制",
                $"{year.Support} / {year.Drain} / {year.Control}",
                $"差引 {year.Net}\u3000本製品独自の指標です");
            // The two parts of each balance pair are run together, and pairs are separated by an
            // ideographic space.
            Line("流年", "五行バランス",
                string.Join("\u3000", year.ElementBalance.Select(x => $"{x.Element}{x.Count}")),
                "本・互・変の6経卦");
        }

        // 12か月（月の卦 + 生助・剋泄 + 経卦観点）
        if (months != null)
        {
            // One row per month, in the series' order. The value cell holds hexagram name, net,
            // support, drain, control and relation, always in that position order.
            foreach (var m in months.Months)
            {
                Line("流月", m.Label,
                    Pack(m.Hexagrams.Primary.Name, m.Net, m.Support, m.Drain, m.Control, m.RelationLabel),
                    m.FortuneText);
            }
        }

        // 本文（鑑定文はこのまま入れる。清書はしない）
        Body("体用判定", $"体は{ty.TiLabel}、用は{ty.YongLabel}です。{ty.RelationLabel}――{ty.RelationMeaning}。{ty.RankPosition}。");
        // Only non-blank parts are joined, so missing texts leave no empty lines, and if every
        // part is blank Body skips the whole section.
        Body("互変の読み", string.Join("\n", new[] { hh.MutualTiText, hh.MutualYongText, hh.ChangedText, hh.ScoreNote }
            .Where(x => !string.IsNullOrWhiteSpace(x))));
        Body("旺衰の読み", ws.TiStateText);
        foreach (var t in doc.Themes)
        {
            Body("テーマ別：" + t.Label, t.Text);
        }
        Body("外応の読み", doc.External.Note);
        // If both parts are blank, the combined string is just a newline, which Body treats as
        // blank and skips. Otherwise Trim removes a dangling newline at either end.
        Body("応期の目安", tm.Text + "\n" + tm.Note);
        if (year != null)
        {
            Body("流年の読み", year.FortuneText + "\n" + year.Note);
        }
        if (months != null)
        {
            // Month notes are de-duplicated, so a note that repeats every month appears once in
            // this section.
            Body("流月の読み", string.Join("\n", months.Months.Select(m => m.Note).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct()));
        }
        // The shared builder is passed here, so any deep-reading text it appends sits after the
        // fixed sections and before the summary.
        BaikaDeepReadingSelector.AppendTo(sb, doc.DeepReadings);
        // 総合所見は AiSummary があればそれを、なければ最初のテーマの文をそのまま使う。
        string summary = !string.IsNullOrWhiteSpace(doc.AiSummary)
            ? doc.AiSummary!
            : doc.Themes.FirstOrDefault()?.Text ?? "";
        Body("総合所見", summary);
        Body("ご利用にあたって", doc.Disclaimer);

        // The question becomes the document title, and a blank question falls back to the default
        // title.
        var name = string.IsNullOrWhiteSpace(doc.Question) ? "梅花心易鑑定" : doc.Question!;
        var practitioner = doc.Cast.ProfileDisplayName + "\u3000" + VersionLabel(doc.Cast.RulesetVersion);
        // Normalize always supplies four SVG slots. The practitioner line joins the profile name
        // and the version label with an ideographic space.
        return new ReportExportRequest(
            doc.Subject.DisplayName, name, practitioner,
            sb.ToString(), lines, outputDirectory, kind, profile,
            Normalize(chartSvgs), isTrial, designThemeId: designThemeId);

        // The note defaults to empty, so rows without a note can omit that argument.
        void Line(string g, string l, string v, string n = "")
        {
            lines.Add(new ReadingLineDto(g, l, v, n));
        }

        void Body(string heading, string? body)
        {
            // Whitespace-only text adds nothing, so a section with no content never shows its
            // heading.
            if (!string.IsNullOrWhiteSpace(body))
            {
                sb.Append('【').Append(heading).Append("】\n").Append(body.Trim()).Append("\n\n");
            }
        }
    }

    /// <summary>
    /// For a version like x-y-3, the last hyphen precedes 3, which gives 版 3. With no hyphen, or a
    /// hyphen as the last character, the input is returned unchanged.
    /// </summary>
    internal static string VersionLabel(string version)
    {
        // 最後のハイフン以降を版表記として取り出す。
        var i = version.LastIndexOf('-');
        return i < 0 || i + 1 >= version.Length ? version : "版 " + version[(i + 1)..];
    }

    /// <summary>
    /// 相性鑑定書をPDF出力リクエストに変換します（別入口）。
    /// </summary>
    /// <param name="doc">相性鑑定書。</param>
    /// <param name="expectedSubjectKey">画面側の入力キー。<paramref name="doc"/> と一致しなければ出力しません。</param>
    /// <param name="outputDirectory">PDFの出力先ディレクトリ。</param>
    /// <param name="chartSvgs">表示済みのSVG図解。省略時は空。</param>
    /// <param name="isTrial">体験版（試し刷り）出力にするか。</param>
    /// <param name="profile">鑑定者情報。</param>
    /// <param name="designThemeId">テーマ名。null/空なら PDF の既定テーマ（本朱）。</param>
    public static ReportExportRequest FromCompatibility(
        BaikaCompatibilityDocument doc,
        string expectedSubjectKey,
        string outputDirectory,
        IReadOnlyList<string>? chartSvgs,
        bool isTrial = false,
        PractitionerProfile? profile = null,
        string? designThemeId = null)
    {
        // Both the document's key and its subject's key must equal the expected key, and a
        // mismatch in either stops the export.
        if (!string.Equals(doc.SubjectKey, expectedSubjectKey, StringComparison.Ordinal) ||
            !string.Equals(doc.Subject.SubjectKey, expectedSubjectKey, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "相性鑑定書の対象者が現在の入力と一致しません。相性鑑定を再実行してください。");
        }

        var lines = new List<ReadingLineDto>();
        var sb = new StringBuilder();
        var a = doc.Subject.PersonA;
        var b = doc.Subject.PersonB;

        // 鑑定対象
        Line("相性", "お名前A", a.DisplayName + " 様", a.BirthJst.ToString("yyyy年M月d日"));
        Line("相性", "Aの終身卦", doc.PersonALifeHexagram, "体 " + doc.PersonATiLabel);
        Line("相性", "お名前B", b.DisplayName + " 様", b.BirthJst.ToString("yyyy年M月d日"));
        Line("相性", "Bの終身卦", doc.PersonBLifeHexagram, "体 " + doc.PersonBTiLabel);
        Line("相性", "相性起卦の日時", doc.Subject.AtJst.ToString("yyyy年M月d日 H時mm分"), "日本時間");

        // 卦同士の関係（A→B は「Aから見たBの体」、B→A は「Bから見たAの体」）
        Line("相性関係", "Aの体から見たBの体", doc.AToBLabel, "");
        Line("相性関係", "Bの体から見たAの体", doc.BToALabel, "");
        // The base score is printed with 点, and its note says it is the average of both
        // directions.
        Line("相性関係", "基礎点", $"{doc.BaseScore}点", "両方向の基礎点の平均（本製品独自の指標です）");

        // テーマ別スコア（本・互・変）
        foreach (var s in doc.Scores)
        {
            // The value cell reads score|base|joint adjust|flow adjust, with the adjustments
            // signed, for example 72|70|+3|-1.
            Line("相性スコア", s.Label,
                string.Join('|', s.Score, s.BaseScore, Signed(s.JointAdjust), Signed(s.FlowAdjust)),
                $"{s.JointHexagramName}・{s.JointRelationLabel}・動爻{s.JointMovingLine}");
        }

        // 本文
        Body("相性の傾向", string.Join("\n", new[] { doc.RelationText }.Concat(doc.Notes).Where(x => !string.IsNullOrWhiteSpace(x))));
        BaikaDeepReadingSelector.AppendTo(sb, doc.DeepReadings);

        // Without an AI summary, the summary has one label：score点 line per theme score.
        string summary = !string.IsNullOrWhiteSpace(doc.AiSummary)
            ? doc.AiSummary!
            : string.Join("\n", doc.Scores.Select(s => $"{s.Label}：{s.Score}点"));
        if (doc.DeepReadings.Count > 0)
        {
            // 深層の読みがあるときは、「【」で始まる見出し行を要約から除く
            var kept = summary.Replace("\r\n", "\n").Split('\n').Where(l => !l.StartsWith('【'));
            summary = string.Join("\n", kept);
        }
        Body("相性の総合所見", summary);
        // If both parts are empty, the lone newline counts as blank and the section is skipped.
        Body("ご利用にあたって", doc.ScoreNote + "\n" + doc.Disclaimer);

        // The practitioner field holds both persons' names joined with ・, and the export kind is
        // always Compatibility.
        var practitioner = doc.Subject.PersonA.DisplayName + "・" + doc.Subject.PersonB.DisplayName;
        return new ReportExportRequest(
            a.DisplayName + "様＆" + b.DisplayName + "様", "相性鑑定", practitioner,
            sb.ToString(), lines, outputDirectory, ReportExportKind.Compatibility,
            profile, Normalize(chartSvgs), isTrial, designThemeId: designThemeId);

        void Line(string g, string l, string v, string n = "")
        {
            lines.Add(new ReadingLineDto(g, l, v, n));
        }

        void Body(string heading, string? body)
        {
            if (!string.IsNullOrWhiteSpace(body))
            {
                sb.Append('【').Append(heading).Append("】\n").Append(body.Trim()).Append("\n\n");
            }
        }
    }

    private static string Signed(int v)
    {
        // Only positive values gain a sign: 5 gives +5, 0 gives 0, and -3 gives -3.
        return v > 0 ? $"+{v}" : v.ToString();
    }

    private static void AddCastNumbers(List<ReadingLineDto> lines, BaikaCastSection c)
    {
        const string g = "起卦の数";
        // Year, month, day and hour numbers are listed only for time-based casts, but every cast
        // gets the sum and moving-line rows.
        if (c.IsTimeCast)
        {
            lines.Add(new ReadingLineDto(g, "年数", $"{c.YearNo}", c.YearBranchLabel));
            lines.Add(new ReadingLineDto(g, "月数", $"{c.MonthNo}", c.LunarLabel));
            lines.Add(new ReadingLineDto(g, "日数", $"{c.DayNo}", ""));
            lines.Add(new ReadingLineDto(g, "時数", $"{c.HourNo}", c.HourBranchLabel));
        }
        // Each sum row shows the raw sum and the trigram number it yields as S → 上卦 N, with the
        // formula as the note.
        lines.Add(new ReadingLineDto(g, "上卦の和", $"{c.UpperSum} → 上卦 {c.UpperNo}", c.UpperFormula));
        lines.Add(new ReadingLineDto(g, "下卦の和", $"{c.LowerSum} → 下卦 {c.LowerNo}", c.LowerFormula));
        lines.Add(new ReadingLineDto(g, "動爻", $"{c.MovingLine} → {c.MovingLineLabel}", c.MovingFormula));
        // Blank notes are skipped, and each remaining note becomes its own 補足 row with an empty
        // value.
        foreach (var x in c.Notes.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            lines.Add(new ReadingLineDto(g, "補足", "", x));
        }
    }

    /// <summary>
    /// Always returns exactly four entries. Missing slots and null entries become empty strings and
    /// extras beyond four are dropped, so two SVGs give [s0, s1, "", ""] and null input gives four
    /// empty strings.
    /// </summary>
    private static List<string> Normalize(IReadOnlyList<string>? svgs)
    {
        var list = new List<string>(RequiredSvgSlots);
        for (var i = 0; i < RequiredSvgSlots; i++)
        {
            list.Add(svgs != null && i < svgs.Count ? svgs[i] ?? "" : "");
        }

        return list;
    }

    /// <summary>
    /// PDF に渡すSVG図解の枠数。
    /// </summary>
    private const int RequiredSvgSlots = 4;

    internal static string Pack(params object?[] f)
    {
        // Values are joined by their string forms and nulls print as empty, so Pack("a", null, 3)
        // gives a||3.
        return string.Join('|', f);
    }
}
