namespace BaikaPro.Core.Domain;

/// <summary>
/// 单卦相对于体用的角色。
/// </summary>
/// <param name="Kind">角色类型。</param>
/// <param name="Trigram">单卦。</param>
/// <param name="RelationToTi">该单卦相对体卦的五行关系。</param>
/// <param name="WangShuai">该单卦的旺衰状态。</param>
public sealed record TrigramRole(
    TrigramRoleKind Kind,
    Trigram8 Trigram,
    TiYongRelation RelationToTi,
    WangShuai WangShuai);
