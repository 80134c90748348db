/*
 * The gender recorded for a customer or a reading subject. Unknown is 0, so a default value means
 * "not known"; the names go into stored keys through ToString.
 */
namespace FortuneKit.Domain;

/// <summary>性別。</summary>
public enum Gender
{
    /// <summary>不明（既定値）。</summary>
    Unknown = 0,
    Male = 1,
    Female = 2,
    Other = 3,
    /// <summary>指定しない（比較用など、人物を特定しない鑑定）。</summary>
    Unspecified = 4,
}
