namespace BaikaPro.Core.Domain;

/// <summary>
/// 体用。動爻1-3は上卦が体、4-6は下卦が体。<see cref="TiTrigram"/>は体、
/// <see cref="YongTrigram"/>は用。
/// </summary>
public sealed record TiYong(
    Trigram8 TiTrigram,
    Trigram8 YongTrigram,
    bool TiIsUpper,
    TiYongRelation Relation);
