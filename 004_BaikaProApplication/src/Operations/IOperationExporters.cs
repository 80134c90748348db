/*
 * Contracts for the card image exporter, the text report exporter and the layout store. Each
 * exporter maps one request to a result, and the store loads and saves a single
 * ReportLayoutSettings.
 */

namespace BaikaPro.Application.Operations;

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);

    /// <summary>
    /// 指定日を含む週のカードを一括で書き出す。
    /// </summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}

public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();

    void Save(ReportLayoutSettings settings);
}
