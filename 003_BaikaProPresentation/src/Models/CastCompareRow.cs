namespace BaikaPro.Presentation.Models;

/// <summary>周易占法比較の一行（手法1つの結果要約）。</summary>
public sealed record CastCompareRow(
    string MethodLabel,
    string PrimaryName,
    string MovingLine,
    string TiYongLabel,
    string RelationLabel,
    string Note,
    bool Succeeded);
