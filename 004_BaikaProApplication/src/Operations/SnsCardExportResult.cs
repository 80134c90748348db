/*
 * Carries the written file's path, width, height and byte size after a card export.
 */
namespace BaikaPro.Application.Operations;

public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes);
