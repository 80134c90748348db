using BaikaPro.Rulesets;

namespace BaikaPro.Core.Domain;

/// <summary>
/// 一次流派感知的梅花易数推演请求：外部输入 + 流派策略。
/// </summary>
public sealed record BaikaRequest(
    CastInput Input,
    BaikaProfile Profile,
    IReadOnlyList<ExternalObservation>? Observations = null);
