/*
 * A reading request bundles the subject, question, cast input, profile and optional observations.
 * Its subject key joins these fields with "|" and is recomputed on every access.
 */
using FortuneKit.Domain;
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Readings;

public sealed record ReadingSubject(
    string DisplayName,
    string? CustomerId = null,
    DateOnly? BirthDate = null,
    Gender Gender = Gender.Unknown);

public sealed record BaikaReadingRequest(
    ReadingSubject Subject,
    string Question,
    CastInput Input,
    BaikaProfile Profile,
    IReadOnlyList<ExternalObservation>? Observations = null)
{
    public string SubjectKey => BaikaSubjectKey.Build(Subject, Question, Input, Profile);
}

public static class BaikaSubjectKey
{
    public static string Build(ReadingSubject s, string question, CastInput input, BaikaProfile profile)
    {
        // A null Numbers gives an empty segment, so it keys the same as an empty list; for
        // example, [3, 8] becomes "3/8".
        var nums = input.Numbers is null ? "" : string.Join("/", input.Numbers);
        // A null BirthDate formats as empty, and "O" gives yyyy-MM-dd. UtcTicks makes the same
        // instant key alike under any offset. Observations are not part of the key.
        return
            $"{s.CustomerId ?? "-"}|{s.DisplayName}|{s.BirthDate:O}|{s.Gender}|{question}|" +
            $"{input.Method}|{input.At.UtcTicks}|{nums}|{input.Text}|{input.Direction}|{input.Seed}|{profile.Id}";
    }
}
