namespace BaikaPro.Core.Domain;

/// <summary>
/// 应期提示。
/// </summary>
/// <param name="SupportElement">生体的五行。</param>
/// <param name="SameElement">比和五行。</param>
/// <param name="SupportBranches">生体地支。</param>
/// <param name="SameBranches">比和地支。</param>
/// <param name="NumberHints">数量提示。</param>
/// <param name="MovingLine">动爻位置。</param>
public sealed record TimingHint(
    FiveElement SupportElement,
    FiveElement SameElement,
    IReadOnlyList<string> SupportBranches,
    IReadOnlyList<string> SameBranches,
    IReadOnlyList<int> NumberHints,
    int MovingLine);
