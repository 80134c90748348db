/*
 * Bundles the primary, mutual and changed views with related names; all members are required, so a
 * section cannot be created with any of them unset.
 */
namespace BaikaPro.Application.Readings;

/// <summary>卦名辞と三つの卦派生（体・互・変）完全一覧を表す理論・参考セクション。</summary>
public sealed record BaikaHexagramSection
{
    public required BaikaHexagramView Primary { get; init; }
    public required BaikaHexagramView Mutual { get; init; }
    public required BaikaHexagramView Changed { get; init; }
    public required string OppositeName { get; init; }
    public required string InvertedName { get; init; }
    public required string? PureMutualNote { get; init; }
}

/// <summary>
/// Each parameter becomes an init-only property, and record equality compares all eight values.
/// </summary>
public sealed record BaikaHexagramView(
    string Role,
    int No,
    string Name,
    string Reading,
    string UpperLabel,
    string LowerLabel,
    string Keyword,
    string Brief);
