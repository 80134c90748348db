/*
 * Lays out the lifetime report. It has a cover, keyed chapters reordered by the lifetime chapter
 * settings, and then fixed deep-reading, age-period narrative, custom-chapter and closing pages.
 * Its tables take rows from the request's summary lines by group name and pass them to
 * IndexedTable. IndexedTable splits each row value on '|' and fills each cell through a
 * column-to-position map. The age-period pages match year rows to each period by parsing age
 * numbers out of the row labels.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

public sealed partial class BaikaPdfReportExporter
{
    // ---------------- 一生鑑定書 ----------------

    private static Document BuildLifetime(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        var all = BuildLifetimeChapterDescriptors(r, c);
        // Uses LifetimeChapters, a list separate from the standard report's, so each report keeps
        // its own order and visibility.
        var ordered = ApplyChapterLayout(all, layout?.LifetimeChapters);
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "一生鑑定書　生涯の体用");
            foreach (var ch in ordered) ch.Render(doc);
            DeepReadingPages(doc, c, name, text);
            // Unlike the standard report, an age-period narrative page comes before the custom
            // chapter. Narrative adds no page when the reading text has no matching heading.
            Narrative(doc, c, name, text, "年齢期ごとの深読み（解説文庫）", "各年齢期に最も多い体用の型を、人生段階のテーマで詳しく読む", new[] { "年齢期の深読み：" });
            AppendCustomChapterIfPresent(doc, c, name, layout);
            Closing(doc, c, name, text, "総合所見");
        });
    }

    /// <summary>一生鑑定書の各章ページ群（キーは章の並べ替え設定と照合する）。</summary>
    private static List<ChapterDescriptor> BuildLifetimeChapterDescriptors(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        return new List<ChapterDescriptor>
        {
            new ChapterDescriptor("life-hexagram", d =>
            {
                TablePage(d, c, name, "終身卦の起卦の根拠", "生年月日時の時間起卦（旧暦・各数・和・余り・動爻と採用した流派軸）", r, "起卦", "起卦の数");
                HexagramPage(d, r, c, name, "終身卦の本卦・互卦・変卦", "生涯を通じて基準になる三つの卦と、体・用の位置");
            }),
            new ChapterDescriptor("life-tiyong", d =>
            {
                TiYongPage(d, r, c, name);
                ElementPage(d, r, c, name);
                // The wangshuai narrative is left off here because the overall narrative right
                // after it already selects the 旺衰の読み heading, which would otherwise print twice.
                WangShuaiPage(d, r, c, name, false);
                Narrative(d, c, name, text, "生涯を通じた総合の読み", "旺衰と終身卦の体用から見た全体の傾向", new[] { "旺衰の読み", "テーマ別：総合" });
            }),
            new ChapterDescriptor("year-table", d => LifeYearTablePages(d, r, c, name)),
            new ChapterDescriptor("age-blocks", d => LifeBlockPages(d, r, c, name)),
            new ChapterDescriptor("ti-element", d => LifeElementPage(d, r, c, name)),
            new ChapterDescriptor("life-curve", d => LifeCurvePages(d, r, c, name)),
            new ChapterDescriptor("complete-guide", d => CompleteGuidePages(d, r, c, name)),
            new ChapterDescriptor("domain-reading", d => DomainReadingPages(d, r, c, name)),
        };
    }

    private static void LifeYearTablePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        // Rows come from the 生涯年表 group, the same group that LifeBlockPages filters per period.
        var rows = Rows(r, "生涯年表");
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "0〜100歳の流年卦表", "各年の流年卦と、終身卦の体との関係（生助・剋泄・差引は本製品独自の指標です）");
                col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupLifeFacts)));
                // Each row's value must be '|'-separated in the order LifeYearColumnIndex expects;
                // positions past the end print empty.
                col.Item().PaddingTop(12f).Element(e => IndexedTable(e, c, rows, LifeYearColumns, LifeYearColumnIndex, 8f));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>年齢期（10年ごと）のページ。各年齢期の要約と、その期間の流年卦の表を並べる。</summary>
    private static void LifeBlockPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var p = c.Palette;
        var yearRows = Rows(r, "生涯年表");
        var blocks = Rows(r, "生涯期要約");
        // One page per period summary row, in summary-line order.
        foreach (var block in blocks)
        {
            // ラベル「20〜29歳」から年齢の範囲を取る
            var parts = block.Label.Replace("歳", "").Split('〜');
            // A label that does not split into exactly two integers after removing 歳 is skipped
            // without a page, for example a label with no 〜.
            if (parts.Length != 2 || !int.TryParse(parts[0], out var age0) || !int.TryParse(parts[1], out var age1)) continue;
            // A year row belongs to the period when its label without 歳 parses as an integer
            // inside the inclusive range. For 20〜29歳 that keeps the rows labelled 20歳 through 29歳.
            var rows = yearRows.Where(x => int.TryParse(x.Label.Replace("歳", ""), out var a) && a >= age0 && a <= age1).ToList();
            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    // The heading shows the period label, and the subheading starts with the
                    // period row's value.
                    PdfReportComponents.AddHeading(col, c, "年齢期　" + block.Label, block.Value + "　体用の推移・互変の経過と結末・旺衰");
                    // The period note sits in a shaded box that ShowEntire keeps on one page.
                    col.Item().PaddingTop(10f).ShowEntire().Background(p.Washi).Border(1f).BorderColor(p.Line).Padding(10f)
                        .Text(block.Note).FontSize(10f).LineHeight(1.6f);
                    col.Item().PaddingTop(12f).Element(e => IndexedTable(e, c, rows, LifeBlockColumns, LifeBlockColumnIndex, 8.5f));
                });
                PdfReportComponents.AddFooter(page, c);
            });
        }
    }

    /// <summary>体を養う五行ページ（各行の値の区切り順に列を並べる）。</summary>
    private static void LifeElementPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var rows = Rows(r, "体五行指針");
        (string Header, float Width)[] cols =
        [
            ("体との関係", 74f), ("五行", 30f), ("八卦と類象（方位／色／味／時序）", -3f), ("十二支", 40f), ("読み", -4f),
        ];
        // Positions are label, split values 0, 1 and 2, then the note. The widths -3 and -4 make
        // those two columns relative with weights 3 and 4.
        int[] idx = [-1, 0, 1, 2, -2];
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "体の五行を養う指針", "体の五行を軸に、生ずる・同じ・剋す・泄らす・剋される五行と、その八卦・類象");
                col.Item().PaddingTop(10f).Element(e => IndexedTable(e, c, rows, cols, idx, 8.5f));
                col.Item().PaddingTop(10f).Text("※ 類象は八卦万物類象のマスタ、関係の読みは体用5型の意味づけにもとづく目安です。").FontSize(9f).FontColor(c.Palette.SubInk);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>列のタプル（Width＞0は固定幅、それ以外は相対幅で負値はその絶対値を比率に使う）と、各列に出す
    /// 値の位置（-1＝ラベル、-2＝注記、それ以外はrowの値を区切った位置）を受ける汎用表。
    /// 流年卦表・年齢期の表・体の五行の表はここを使う。</summary>
    private static void IndexedTable(IContainer container, PdfReportContext c, IReadOnlyList<ReadingLineDto> rows,
        (string Header, float Width)[] columns, int[] columnIndex, float fontSize)
    {
        var p = c.Palette;
        container.Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                foreach (var col in columns)
                {
                    // A zero width falls back to relative weight 1; a negative width uses its
                    // absolute value as the weight.
                    if (col.Width > 0) cd.ConstantColumn(col.Width);
                    else cd.RelativeColumn(col.Width < 0 ? -col.Width : 1f);
                }
            });
            t.Header(h =>
            {
                foreach (var col in columns)
                    h.Cell().Background(p.Navy).Padding(3f).AlignMiddle()
                        .Text(col.Header).FontSize(8f).SemiBold().FontColor("#FFFFFF");
            });

            // With no rows, one cell spanning all columns replaces the body; the header row is
            // still drawn.
            if (rows.Count == 0)
            {
                t.Cell().ColumnSpan((uint)columns.Length)
                    .BorderBottom(1f)
                    .BorderColor(p.Line)
                    .Padding(6f)
                    .Text("該当データなし")
                    .FontSize(9.5f);
                return;
            }

            var index = 0;
            foreach (var row in rows)
            {
                // Split keeps empty entries, so positions stay aligned even when a field is blank.
                var values = row.Value.Split('|');
                // Odd rows are shaded only when the context enables premium inner pages; otherwise
                // every row is white.
                var backgroundColor = c.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                for (var k = 0; k < columns.Length; k++)
                {
                    var position = columnIndex[k];
                    // A position past the split values prints empty instead of throwing. For
                    // example, position 10 on a row with eight values gives an empty cell.
                    var text = position == -1 ? row.Label
                        : position == -2 ? row.Note
                        : position < values.Length ? values[position] : "";
                    var cell = t.Cell()
                        .Background(backgroundColor)
                        .BorderBottom(0.8f)
                        .BorderColor(p.Line)
                        .Padding(3f)
                        .AlignMiddle()
                        .Text(text)
                        .FontSize(fontSize);
                    // Only the label column is set in semi-bold, whatever its position in the
                    // column list.
                    if (position == -1) cell.SemiBold();
                }
                index++;
            }
        });
    }
}
