/*
 * Stores a cast's inputs with the moment as an offset time; Jst converts it back to Japan
 * wall-clock time, and the factories wrap a JST wall-clock value for Time or Random casts.
 */
namespace BaikaPro.Core.Domain;

/// <summary>
/// 八卦占卦の入力値。
/// </summary>
public sealed record CastInput(
    CastMethod Method,
    DateTimeOffset At,
    IReadOnlyList<int>? Numbers = null,
    string? Text = null,
    string? Direction = null,
    long? Seed = null,
    bool IncludeHourBranch = false)
{
    /// <summary>JST (+09:00) で解釈する前提。</summary>
    public static readonly TimeSpan JstOffset = TimeSpan.FromHours(9);

    /// <summary>At を JST に換算した日時。</summary>
    public DateTime Jst => At.ToOffset(JstOffset).DateTime;

    public static CastInput FromTime(DateTime jst)
    {
        // Clearing the kind stops the constructor from rejecting Utc or Local values, whose
        // offsets would not match +09:00.
        var at = new DateTimeOffset(DateTime.SpecifyKind(jst, DateTimeKind.Unspecified), JstOffset);
        return new CastInput(CastMethod.Time, at);
    }

    public static CastInput FromRandom(DateTime jst, long seed)
    {
        var at = new DateTimeOffset(DateTime.SpecifyKind(jst, DateTimeKind.Unspecified), JstOffset);
        return new CastInput(CastMethod.Random, at, Seed: seed);
    }
}
