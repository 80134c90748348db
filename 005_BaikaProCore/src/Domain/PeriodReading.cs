/*
 * Records one period's cast judged against the natal trigram, with element tallies.
 */
namespace BaikaPro.Core.Domain;

/// <summary>一个时间单位（日/月/年）相对于本命体卦的解读结果。</summary>
public sealed record PeriodReading(
    string Label,
    BaikaReading Reading,
    Trigram8 LifeTi,
    TiYongRelation LifeTiVsPeriodTi,
    int Support,
    int Drain,
    int Control,
    IReadOnlyDictionary<FiveElement, int> ElementBalance)
{
    /// <summary>
    /// Control is ignored here; support 3 and drain 1 give 2.
    /// </summary>
    public int Net => Support - Drain;
}
