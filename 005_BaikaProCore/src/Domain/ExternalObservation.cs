namespace BaikaPro.Core.Domain;

/// <summary>
/// 外部编码响应的观察结果。
/// </summary>
/// <param name="Kind">观察类型。</param>
/// <param name="Observation">观察内容。</param>
public sealed record ExternalObservation(string Kind, string Observation);
