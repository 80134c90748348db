/*
 * Carries where a report export was written, its size, time and message.
 */
namespace BaikaPro.Application.Operations;

public sealed record TextReportExportResult(string OutputPath, long BytesWritten, DateTimeOffset CreatedAt, string Message);
