/*
 * Request and result records for writing a monthly deep report to a file: the request carries
 * customer, year, built data and output folder, and the result reports path, size, pages and time.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

public sealed record BaikaMonthlyDeepReportPdfRequest(
    string CustomerName, int Year, BaikaMonthlyDeepData Data, string OutputDirectory, PractitionerProfile? Profile = null,
    bool IsTrial = false, string? DesignThemeId = null);

public sealed record BaikaMonthlyDeepReportPdfResult(string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);
