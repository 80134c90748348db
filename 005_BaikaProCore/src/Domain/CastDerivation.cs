namespace BaikaPro.Core.Domain;

/// <summary>
/// 八卦占卦の導出済み不変結果。
/// 上卦・下卦・動爻の数と式、および注記キーを保持する。
/// </summary>
public sealed record CastDerivation(
    CastMethod Method,
    int YearNo,
    int MonthNo,
    int DayNo,
    int HourNo,
    int UpperSum,
    int LowerSum,
    int UpperNo,
    int LowerNo,
    int MovingLine,
    int MovingSum,
    string UpperFormula,
    string LowerFormula,
    string MovingFormula,
    long? Seed,
    IReadOnlyList<string> Notes);
