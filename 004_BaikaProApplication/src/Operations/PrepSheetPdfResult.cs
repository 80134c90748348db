/*
 * Describes a saved PDF: path, byte count, pages, creation time and message.
 */
namespace BaikaPro.Application.Operations;

public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
