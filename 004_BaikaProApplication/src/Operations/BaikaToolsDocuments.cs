/*
 * Immutable records pairing each of two PDF jobs, a yearly almanac and a day-range guide, with the
 * outcome each one reports.
 */
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>
/// The optional trailing parameters default to no practitioner, non-trial and no theme, so callers
/// may omit them.
/// </summary>
public sealed record BaikaTechoPdfRequest(
    string CustomerName,
    int Year,
    BaikaToolsSubject Subject,
    BaikaProfile Profile,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record BaikaTechoPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// The guide covers Days days counted from FromDate, and these records do no range check.
/// </summary>
public sealed record BaikaTakujitsuPdfRequest(
    string CustomerName,
    DateOnly FromDate,
    int Days,
    BaikaToolsSubject Subject,
    BaikaProfile Profile,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// Adds CandidateCount to the fields of the almanac result.
/// </summary>
public sealed record BaikaTakujitsuPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CandidateCount,
    DateTimeOffset CreatedAt,
    string Message);
