/*
 * Turns a report request into a QuestPDF document, either written to disk as a PDF or rendered as
 * PNG page images for preview. Both public entry points validate the request, check for
 * cancellation, build a shared page context (font registration, profile, design theme, trial
 * stamp) and then pick a page builder by request kind. The standard report is assembled from keyed
 * chapter descriptors, which ApplyChapterLayout can reorder or hide; they render between a fixed
 * cover and fixed closing pages. Requests for the lifetime report return early with a message or
 * an empty page list, and no document is built for them.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>梅花心易の鑑定書を QuestPDF で PDF・画像に出力する（FortuneKit.Pdf の共通部品＋梅花用レイアウト）。</summary>
public sealed partial class BaikaPdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// Family name under which the bundled font files are registered and by which every page refers
    /// to them.
    /// </summary>
    private const string FontName = "BaikaMincho";
    private const bool IsPremiumBuild = false;
    /// <summary>
    /// Files looked up under resources/fonts in the application base directory; BuildContext
    /// registers all three under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    /// <summary>
    /// Used when the request carries no Profile, so the header brand, the disclaimer printed on the
    /// closing page and the other profile fields always have values.
    /// </summary>
    private static readonly PractitionerProfile FallbackProfile = new(
        "梅花心易プロ鑑定ソフト",
        "",
        "",
        "#7A2E4A",
        "梅",
        "本書は梅花心易に基づく鑑定の参考資料です。結果を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");

    private readonly IReportLayoutStore? _layoutStore;

    public BaikaPdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// True only for a casting-detail request whose Theme is exactly the lifetime theme string. The
    /// kind alone is not enough, so casting-detail requests with other themes get the normal
    /// casting-detail layout.
    /// </summary>
    private static bool IsLifetime(ReportExportRequest r)
        => r.Kind == ReportExportKind.CastDetail && r.Theme == "一生鑑定";

    private ReportLayoutSettings? LoadLayoutSettings() => null;

    /// <inheritdoc />
    public Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // Validation runs before the cancellation check, so an invalid request fails with
        // ArgumentException even when the token is already cancelled.
        Validate(request);
        cancellationToken.ThrowIfCancellationRequested();
        // 一生鑑定書はプロプレミアム版限定。この版ではPDFを作らない
        // （何も返すだけだと「成功メッセージ＋出力先なし」に見えるため、理由を返す）。
        if (IsLifetime(request))
            return Task.FromResult(new ReportExportResultDto(
                "", 0L, DateTimeOffset.Now,
                "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。"));
        // The output folder is created when missing; CreateDirectory has no effect on a folder
        // that already exists.
        Directory.CreateDirectory(request.OutputDirectory);
        var (title, tag) = IsLifetime(request) ? ("一生鑑定書", "一生") : LabelOf(request.Kind);
        // The name joins the cleaned customer name, the kind tag and a local timestamp to the
        // second. Two exports for the same customer and kind within one second therefore produce
        // the same file name.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{SafeName(request.CustomerName)}_梅花心易鑑定_{tag}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        // The context is built only after the lifetime early return, so font registration happens
        // only when a document is really produced.
        var ctx = BuildContext(request);
        var layout = LoadLayoutSettings();
        var doc = BuildDocument(request, ctx, layout);
        // GeneratePdf writes synchronously; the method does no asynchronous work and only wraps
        // its results in completed tasks.
        doc.GeneratePdf(filePath);
        // The size is read back from the file that was just written, and the message combines the
        // kind title with a fixed suffix.
        return Task.FromResult(new ReportExportResultDto(filePath, new FileInfo(filePath).Length, DateTimeOffset.Now, title + "（PDF）を作成しました。"));
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // A preview writes nothing to disk, so only the customer name is required.
        Validate(request, needDir: false);
        cancellationToken.ThrowIfCancellationRequested();
        // 一生鑑定書はプロプレミアム版限定：画面プレビューも作らない。
        if (IsLifetime(request))
            return Task.FromResult<IReadOnlyList<byte[]>>(Array.Empty<byte[]>());
        var ctx = BuildContext(request);
        var layout = LoadLayoutSettings();
        var doc = BuildDocument(request, ctx, layout);
        // Pages are rasterised at 150 DPI as PNG. GenerateImages yields one byte array per page,
        // and ToList materialises them before the task is returned.
        var settings = new ImageGenerationSettings { RasterDpi = 150, ImageFormat = ImageFormat.Png, ImageCompressionQuality = ImageCompressionQuality.High };
        return Task.FromResult<IReadOnlyList<byte[]>>(doc.GenerateImages(settings).ToList());
    }

    /// <summary>
    /// Throws ArgumentException (parameter r) when the customer name is null or whitespace. It also
    /// throws when the output directory is null or whitespace, unless needDir is false.
    /// </summary>
    private static void Validate(ReportExportRequest r, bool needDir = true)
    {
        if (string.IsNullOrWhiteSpace(r.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(r));
        if (needDir && string.IsNullOrWhiteSpace(r.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(r));
    }

    private static PdfReportContext BuildContext(ReportExportRequest r)
    {
        // Fonts are resolved relative to the application base directory, not the current working
        // directory.
        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Runs on every export and preview, before any page that uses FontName is composed.
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);
        var profile = r.Profile ?? FallbackProfile;
        var stamp = "体験版　SAMPLE";
        var watermark = "【体験版・SAMPLE】 ";
        // The trial stamp and watermark strings are passed on every request together with
        // r.IsTrial. The design theme is resolved from the request's theme id.
        return new PdfReportContext(profile, r.IsTrial, FontName, BaikaPremiumDesignThemes.Resolve(r.DesignThemeId), stamp, watermark);
    }

    /// <summary>
    /// Maps a kind to the title used in the result message and the short tag used in the file name.
    /// Any kind not listed, including the standard one, falls through to the standard labels.
    /// </summary>
    private static (string Title, string Tag) LabelOf(ReportExportKind k) => k switch
    {
        ReportExportKind.FourPillarsSoshu => ("要約鑑定書", "要約"),
        ReportExportKind.CastDetail => ("起卦詳解鑑定書", "起卦詳解"),
        ReportExportKind.Compatibility => ("相性鑑定書", "相性"),
        _ => ("標準鑑定書", "標準"),
    };

    /// <summary>
    /// Removes full-width and half-width spaces and every 様, and turns both ampersand forms into
    /// underscores. Example: "A &amp; B 様" becomes "A&amp;B様", then "A&amp;B", then "A_B".
    /// </summary>
    private static string SafeName(string s) => s.Replace("　", "").Replace(" ", "").Replace("様", "").Replace("＆", "_").Replace("&", "_");

    private static Document BuildDocument(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout)
    {
        // Checked before the switch because lifetime requests share the CastDetail kind and would
        // otherwise get the casting-detail layout.
        if (IsLifetime(r)) return BuildLifetime(r, c, layout);
        return r.Kind switch
        {
            ReportExportKind.FourPillarsSoshu => BuildSummary(r, c),
            ReportExportKind.CastDetail => BuildCastDetail(r, c),
            ReportExportKind.Compatibility => BuildCompatibility(r, c),
            _ => BuildStandard(r, c, layout),
        };
    }

    // ---------------- 標準版 ----------------

    private static Document BuildStandard(ReportExportRequest r, PdfReportContext c, ReportLayoutSettings? layout)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        // Chapters are built as deferred render actions, so ApplyChapterLayout can reorder or drop
        // them before any page exists.
        var all = BuildStandardChapterDescriptors(r, c);
        var ordered = ApplyChapterLayout(all, layout?.StandardChapters);
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "標準版　総合鑑定");
            foreach (var ch in ordered) ch.Render(doc);
            DeepReadingPages(doc, c, name, text);
            AppendCustomChapterIfPresent(doc, c, name, layout);
            Closing(doc, c, name, text, "総合所見");
        });
    }

    /// <summary>章ページ群を、保存済みの順番・表示フラグで並べ直す。設定のキーが実在の章と
    /// 一致しないものはスキップし、まだ設定に登録されていない章は順番の後ろに
    /// そのまま付ける。設定が空（null／要素なし）ならそのまま返す。</summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(List<ChapterDescriptor> all, IReadOnlyList<ReportChapterSetting>? settings)
    {
        if (settings is null || settings.Count == 0) return all;
        // ToDictionary throws on a duplicate key, so every descriptor key must be unique.
        var byKey = all.ToDictionary(d => d.Key);
        var used = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        // Example: settings [element, cast (disabled), element, foo] over the eleven standard
        // chapters give element first. Cast is dropped entirely, the second element and the
        // unknown foo are ignored, and the other nine chapters follow in their built order.
        foreach (var s in settings)
        {
            if (!used.Add(s.Key)) continue;          // 重複キーは先勝ち
            // The key was already recorded in used above, so a disabled chapter is not added back
            // by the trailing loop either.
            if (!s.Enabled) continue;                // 表示しない章は飛ばす
            if (byKey.TryGetValue(s.Key, out var d)) ordered.Add(d);
        }
        foreach (var d in all)
            if (used.Add(d.Key)) ordered.Add(d);     // 設定に無い章はそのまま最後に
        return ordered;
    }

    /// <summary>鑑定士メモ（ユーザー追加章）が設定されていれば、1章分のページを既存章の後ろに追加する。</summary>
    private static void AppendCustomChapterIfPresent(IDocumentContainer doc, PdfReportContext c, string name, ReportLayoutSettings? layout)
    {
        if (layout is null) return;
        var t = (layout.CustomChapterTitle ?? "").Trim();
        var b = (layout.CustomChapterBody ?? "").Trim();
        // Both title and body must be non-blank after trimming; otherwise no page is added.
        if (t.Length == 0 || b.Length == 0) return;
        // CRLF is normalised first, so each remaining non-empty line becomes one paragraph with
        // its own spacing, and blank lines disappear.
        var paragraphs = b.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, t, "鑑定士からのメッセージ");
                foreach (var para in paragraphs.Length == 0 ? new[] { b } : paragraphs)
                    col.Item().PaddingTop(14f).Text(para).LineHeight(1.7f).FontSize(10.5f).FontColor(c.Palette.Ink);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>標準版の各章ページ群（キーは章の並べ替え設定と照合する）。</summary>
    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        // Saved layout settings refer to these keys. If a key is renamed, its stored order and
        // visibility no longer match, and the chapter is appended at the end.
        return new List<ChapterDescriptor>
        {
            new ChapterDescriptor("cast", d => TablePage(d, c, name, "起卦の根拠", "旧暦・各数・和・余り・動爻と採用した流派軸", r, "起卦")),
            new ChapterDescriptor("hexagram", d => HexagramPage(d, r, c, name, "本卦・互卦・変卦", "三つの卦と、体・用の位置")),
            new ChapterDescriptor("tiyong", d => TiYongPage(d, r, c, name)),
            new ChapterDescriptor("element", d => ElementPage(d, r, c, name)),
            new ChapterDescriptor("wangshuai", d => WangShuaiPage(d, r, c, name)),
            new ChapterDescriptor("themes", d => Narrative(d, c, name, text, "テーマ別の鑑定", "総合・恋愛・仕事・対人・金運・健康", new[] { "テーマ別：" })),
            new ChapterDescriptor("external", d => ExternalPage(d, r, c, name)),
            new ChapterDescriptor("timing", d => TimingPage(d, r, c, name)),
            new ChapterDescriptor("life-curve", d => LifeCurvePages(d, r, c, name)),
            new ChapterDescriptor("complete-guide", d => CompleteGuidePages(d, r, c, name)),
            new ChapterDescriptor("domain-reading", d => DomainReadingPages(d, r, c, name)),
        };
    }

    /// <summary>人生体用カーブのページ（流年卦の差引のカーブと、注記・年齢期の平均の表）。</summary>
    private static void LifeCurvePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var p = c.Palette;
        // The curve comes from the comparison centre rows and the premium series. Either may be
        // null; both are passed to BuildLifeCurve as they are.
        var svg = BaikaPremiumCharts.BuildLifeCurve(r.Compare?.CenterRows, r.PremiumSeries);
        var notes = Rows(r, BaikaLifeProfileRows.GroupPhaseNotes);
        // 年齢期（10年ごと）の平均
        var blocks = Rows(r, BaikaLifeProfileRows.GroupAgeBlocks);

        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "人生体用カーブ", "0〜100歳の流年卦の生助−剋泄（差引）と、終身卦の体から見た体用5型（本製品独自の指標です）");
                // ShowEntire keeps the framed chart from being split across a page break.
                col.Item()
                    .PaddingTop(10f)
                    .ShowEntire()
                    .Background(p.Washi)
                    .Border(1f).BorderColor(p.Line)
                    .Padding(6f)
                    .AlignCenter()
                    .Width(480f)
                    .Svg(svg);
                // Phase notes use a 120-point label column and a 54-point category column, and the
                // note column takes the rest.
                col.Item().PaddingTop(10f).Element(e => ThreeColumnTable(e, c, notes, "項目", "区分", "内容", 120, 54));
                col.Item().PaddingTop(12f).Text("年齢期（10年ごと）の平均").FontSize(11f).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(4f).Element(e => ThreeColumnTable(e, c, blocks, "年齢期", "平均差引", "内訳", 60, 56));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>完全ガイド（八卦万物類象の8卦と体用5型の表）のページ。</summary>
    private static void CompleteGuidePages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var p = c.Palette;
        var trigrams = Rows(r, BaikaCompleteGuideRows.GroupTrigram);
        var relations = Rows(r, BaikaCompleteGuideRows.GroupRelation);

        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "完全ガイド", "八卦万物類象の8卦と、体用5型");
                col.Item().PaddingTop(10f).Text("八卦万物類象の完全ガイド").FontSize(11f).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(4f).Element(e => ThreeColumnTable(e, c, trigrams, "八卦", "五行・方位・先天数", "類象（人物・身体・天時・時序・動物・色・数目・性情・味・地理）", 92, 92, 8f));
                col.Item().PaddingTop(16f).Text("体用5型の完全ガイド").FontSize(11f).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(4f).Element(e => ThreeColumnTable(e, c, relations, "型", "序列", "意味・今回の体での具体例・総合の読み", 84, 46, 8.5f));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>領域リーディング（8つの人生領域×体卦・用卦の類象の対照表）のページ。</summary>
    private static void DomainReadingPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        var rows = Rows(r, BaikaPremiumTableRows.GroupDomain);
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "領域リーディング（八卦×人生領域）", "体卦・用卦の類象で、8つの人生領域を読む");
                // PackedTable puts the label in the first column, DomainFieldCount split values
                // after it, and the note in the next column if one is left.
                col.Item().PaddingTop(10f).Element(e => PackedTable(e, c, rows, BaikaPremiumChapters.DomainFieldCount, DomainColumns, 8f));
                col.Item().PaddingTop(8f).Text("※ 類象は八卦万物類象のマスタ、体用の関係と旺衰は本鑑定の結果にもとづく目安です。解説文庫の「八卦と人生領域の深読み」とは別の、類象の早見です。").FontSize(9f).FontColor(c.Palette.SubInk);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>
    /// Column sets for PackedTable. A positive width is fixed in points; zero columns share the
    /// remaining width equally.
    /// </summary>
    private static readonly (string Header, float Width)[] RoleColumns =
    [
        ("役割", 70f), ("経卦", 64f), ("体から見た関係", 80f), ("旺衰", 44f), ("読み", 0f),
    ];
    private static readonly (string Header, float Width)[] ExternalColumns =
    [
        ("種別", 56f), ("観測", 90f), ("経卦", 56f), ("関係", 64f), ("旺衰", 40f), ("読み", 0f),
    ];
    private static readonly (string Header, float Width)[] MonthColumns =
    [
        ("月", 52f), ("本卦", 72f), ("差引", 34f), ("生助", 34f), ("剋泄", 34f), ("制", 28f), ("関係", 70f), ("読み", 0f),
    ];
    private static readonly (string Header, float Width)[] ScoreColumns =
    [
        ("テーマ", 64f), ("点", 40f), ("基礎点", 48f), ("共通卦補正", 64f), ("流れ補正", 56f), ("相性起卦", 0f),
    ];
    private static readonly (string Header, float Width)[] DomainColumns =
    [
        ("領域", 50f), ("体卦の類象", 96f), ("用卦の類象", 96f), ("体を養う類象", 0f), ("読み", 0f),
    ];

    /// <summary>人生体用表（0〜100歳順）の列。1行の値は同じ順に詰めてある。</summary>
    private static readonly (string Header, float Width)[] LifeYearColumns =
    [
        ("年齢", 34f), ("西暦", 38f), ("本卦", 56f), ("体用", 44f),
        ("終身体との関係", 56f), ("生助", 30f), ("剋泄", 30f), ("差引", 30f), ("旺衰", 30f), ("流年卦の体", 0f)
    ];
    /// <summary>
    /// Maps each LifeYearColumns column to a position. -1 prints the row label, so the ten columns
    /// read: label, then split values 0, 1, 5, 6, 7, 8, 9, 10 and 4. This array must be at least as
    /// long as the column list.
    /// </summary>
    private static readonly int[] LifeYearColumnIndex = [-1, 0,1,5,6,7,8,9,10,4];  // -1=label, -2=note

    /// <summary>年齢期（10年ごと）の表の列。</summary>
    private static readonly (string Header, float Width)[] LifeBlockColumns =
    [
        ("年齢", 34f), ("西暦", 38f), ("流年卦の体", 52f), ("体用", 42f), ("経過 互卦", 60f),
        ("結末 変卦", 60f), ("終身体との関係", 52f), ("旺衰", 28f), ("差引", 28f)
    ];
    /// <summary>
    /// Same scheme for LifeBlockColumns: label, then split values 0, 4, 5, 2, 3, 6, 10 and 9, nine
    /// entries for nine columns.
    /// </summary>
    private static readonly int[] LifeBlockColumnIndex = [-1, 0,4,5,2,3,6,10,9];

    /// <summary>
    /// Pairs a chapter's layout key with the action that writes its pages; one action may add
    /// several pages, which are then moved or hidden together.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);
}
