/*
 * Defines a follow-up reminder event and its two kinds; All lists the kinds in a fixed order, year
 * switch first.
 */
namespace BaikaPro.Application.Operations;

/// <summary>
/// お知らせ機能の1件（顧客ID・氏名・日付・種類・件名・詳細）。
/// </summary>
public sealed record FollowUpEvent(
    string CustomerId, string CustomerName, DateOnly Date,
    string Kind, string Title, string Detail);

/// <summary>お知らせの種類の固定表</summary>
public static class FollowUpKinds
{
    public const string YearSwitch = "流年卦の切替";
    public const string Birthday = "誕生日";

    public static readonly IReadOnlyList<string> All = [YearSwitch, Birthday];
}
