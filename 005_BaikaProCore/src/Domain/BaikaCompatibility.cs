namespace BaikaPro.Core.Domain;

/// <summary>
/// 两次梅花易数各自完整解读，加上把两人的核心问题合参成一次联合解读的结果。
/// </summary>
public sealed record BaikaCompatibility(
    string Theme,
    BaikaReading A,
    BaikaReading B,
    TiYongRelation AToB,
    TiYongRelation BToA,
    long Seed,
    BaikaReading Joint);
