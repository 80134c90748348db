namespace BaikaPro.Core.Domain;

/// <summary>
/// 外部响应解析结果。
/// </summary>
/// <param name="Kind">结果类型。</param>
/// <param name="Observation">观察内容。</param>
/// <param name="Recognized">是否被系统识别。</param>
/// <param name="Trigram">识别出的单卦。</param>
/// <param name="RelationToTi">相对体的关系。</param>
/// <param name="WangShuai">旺衰状态。</param>
public sealed record ExternalResponseResult(string Kind, string Observation, bool Recognized,
    Trigram8 Trigram, TiYongRelation? RelationToTi, WangShuai? WangShuai);
