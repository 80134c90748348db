using BaikaPro.Application.Compatibility;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 家族表に並ぶ 1 名。
/// </summary>
/// <param name="DisplayName">表示名。</param>
/// <param name="LifeHexagram">終身卦の名。</param>
/// <param name="TiLabel">体。</param>
/// <param name="BirthDate">生年月日。</param>
/// <param name="Person">相性判定に使う相談者。</param>
public sealed record BaikaFamilyMember(
    string DisplayName,
    string LifeHexagram,
    string TiLabel,
    DateOnly BirthDate,
    BaikaCompatibilityPerson Person);
