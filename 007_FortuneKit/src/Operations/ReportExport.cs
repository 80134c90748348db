/*
 * The reading-report contracts: the request a PDF report is made from, its kinds, the result,
 * the exporter and previewer ports that the product implements, and the export use case.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の要約表の1行。Value は | で区切った複数の欄を持つことがある。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);

/// <summary>
/// 鑑定書の種類。製品ごとの呼び名が同じ4種類の版面に集まるため、別名は同じ値を持つ。
/// </summary>
public enum ReportExportKind
{
    /// <summary>標準版（完成鑑定書）。</summary>
    ReadingComplete = 0,
    /// <summary>
    /// Detailed has the same value as ReadingComplete (0), so code cannot tell the two names apart:
    /// a switch cannot give each its own case label, and Enum.ToString may return either name.
    /// </summary>
    Detailed = ReadingComplete,
    /// <summary>要約版。</summary>
    ReadingSummary = 1,
    /// <summary>
    /// Summary and FourPillarsSoshu both equal 1, so any of the three names selects the summary
    /// layout.
    /// </summary>
    Summary = ReadingSummary,
    FourPillarsSoshu = ReadingSummary,
    /// <summary>補助版（起卦詳解・一生鑑定）。</summary>
    ReadingAuxiliary = 2,
    /// <summary>
    /// CastDetail, LifeYear and LifetimeReport all equal 2, so they share the auxiliary layout. A
    /// layout that must stay separate needs a new number, such as 4, because reusing 2 would merge
    /// it into this one.
    /// </summary>
    CastDetail = ReadingAuxiliary,
    LifeYear = ReadingAuxiliary,
    LifetimeReport = ReadingAuxiliary,
    /// <summary>相性鑑定書。</summary>
    Compatibility = 3,
}

/// <summary>比較の中心になる行（製品が使うときだけ設定する）。</summary>
public sealed record ReportCompareData(IReadOnlyList<ReadingLineDto> CenterRows);

/// <summary>鑑定書1部の作成依頼。</summary>
public sealed record ReportExportRequest
{
    /// <summary>
    /// The last three parameters are optional. Because every property is init, a copy with one
    /// change can be made with a with expression, for example request with { Kind =
    /// ReportExportKind.Summary }.
    /// </summary>
    public ReportExportRequest(
        string customerName, string theme, string ruleSetName, string readingText,
        IReadOnlyList<ReadingLineDto>? summaryLines, string outputDirectory, ReportExportKind kind,
        PractitionerProfile? profile, IReadOnlyList<string>? chartSvgs, bool isTrial,
        ReportCompareData? compare = null, IReadOnlyList<ReadingLineDto>? premiumSeries = null, string? designThemeId = null)
    {
        // Each parameter is stored as given, with no checks, and the lists are kept as the same
        // references. A property added to the record must also be added here, or it keeps its
        // default value.
        CustomerName = customerName; Theme = theme; RuleSetName = ruleSetName; ReadingText = readingText;
        SummaryLines = summaryLines; OutputDirectory = outputDirectory; Kind = kind; Profile = profile;
        ChartSvgs = chartSvgs; IsTrial = isTrial; Compare = compare; PremiumSeries = premiumSeries; DesignThemeId = designThemeId;
    }

    public string CustomerName { get; init; }
    /// <summary>鑑定の題目（表紙の表題）。</summary>
    public string Theme { get; init; }
    /// <summary>流派・版の表示。</summary>
    public string RuleSetName { get; init; }
    public string ReadingText { get; init; }
    public IReadOnlyList<ReadingLineDto>? SummaryLines { get; init; }
    public string OutputDirectory { get; init; }
    public ReportExportKind Kind { get; init; }
    public PractitionerProfile? Profile { get; init; }
    /// <summary>図の SVG（位置ごとに意味を持つ）。</summary>
    public IReadOnlyList<string>? ChartSvgs { get; init; }
    /// <summary>体験版（透かし入り）。</summary>
    public bool IsTrial { get; init; }
    public ReportCompareData? Compare { get; init; }
    public IReadOnlyList<ReadingLineDto>? PremiumSeries { get; init; }
    /// <summary>デザインテーマの ID（null は既定）。</summary>
    public string? DesignThemeId { get; init; }
}

/// <summary>鑑定書の作成結果。</summary>
public sealed record ReportExportResultDto(string OutputPath, long BytesWritten, DateTimeOffset CreatedAt, string Message);

/// <summary>鑑定書を PDF に書き出す。</summary>
public interface IReadingReportExporter
{
    /// <summary>
    /// The result carries the written file's path and its size in bytes, along with a message.
    /// </summary>
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書の各ページを画像（PNG）にする。</summary>
public interface IReadingReportPreviewer
{
    /// <summary>
    /// The previewer takes the same ReportExportRequest as ExportAsync, so one request can be used
    /// both to preview and to export.
    /// </summary>
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書を PDF に書き出す。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    /// <summary>
    /// No CancellationToken is passed, so the exporter gets its default and an export started here
    /// cannot be cancelled through this use case.
    /// </summary>
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request) => exporter.ExportAsync(request);
}

/// <summary>鑑定書のデザインテーマの選択肢。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);
