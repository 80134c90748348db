/*
 * Six single-method contracts, one for each premium PDF export, each turning its own request type
 * into its own result type. With one interface per document, callers can depend on a single
 * exporter at a time, and tests can replace one at a time.
 */

namespace BaikaPro.Application.Operations;

public interface IBaikaCalendarPdfExporter
{
    BaikaCalendarPdfResult Export(BaikaCalendarPdfRequest request);
}

public interface IBaikaDiffPdfExporter
{
    BaikaDiffPdfResult Export(BaikaDiffPdfRequest request);
}

public interface IBaikaMonthlyDeepReportPdfExporter
{
    BaikaMonthlyDeepReportPdfResult Export(BaikaMonthlyDeepReportPdfRequest request);
}

public interface IBaikaRuleSetPdfExporter
{
    BaikaRuleSetPdfResult Export(BaikaRuleSetPdfRequest request);
}

public interface IBaikaTakujitsuPdfExporter
{
    BaikaTakujitsuPdfResult Export(BaikaTakujitsuPdfRequest request);
}

public interface IBaikaTechoPdfExporter
{
    BaikaTechoPdfResult Export(BaikaTechoPdfRequest request);
}
