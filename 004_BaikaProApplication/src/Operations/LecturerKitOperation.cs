/*
 * Records that turn a finished worksheet into a PDF request and carry the outcome back. The
 * worksheet passes on its own field, hint and quiz lists, and ToPdfRequest adds the cast time and
 * label from a reading document.
 */
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateTime CastAtJst,
    string RulesetLabel,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitFieldDto> Fields,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCellCount,
    DateTimeOffset CreatedAt,
    string Message);

public sealed record LecturerKitWorksheet(
    IReadOnlyList<LecturerKitFieldDto> Fields,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz)
{
    /// <summary>
    /// Counted afresh on each read, so it follows any change in the Fields list; an empty list
    /// gives 0.
    /// </summary>
    public int MaskedCellCount => Fields.Count(f => f.IsMasked);

    public int TotalCellCount => Fields.Count;

    /// <summary>
    /// The cast's ProfileDisplayName fills RulesetLabel, and IsTrial is always false when a request
    /// is built here.
    /// </summary>
    public LecturerKitPdfRequest ToPdfRequest(
        string materialLabel,
        BaikaReadingDocument doc,
        LecturerKitLevel level,
        string outputDirectory,
        PractitionerProfile? practitioner = null,
        string? designThemeId = null) =>
        new(
            materialLabel,
            doc.Cast.CastAtJst,
            doc.Cast.ProfileDisplayName,
            level,
            Fields,
            HintSteps,
            Quiz,
            outputDirectory,
            practitioner,
            false,
            designThemeId);
}
