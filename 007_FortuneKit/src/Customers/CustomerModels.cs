/*
 * Requests and rows of the customer store: customers with their birth data, and the reading
 * sessions recorded for them.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客検索の条件（空文字は全件）。</summary>
public sealed record CustomerSearchQuery(string Text, int Limit, int Offset);

/// <summary>顧客一覧の1行。LastReadingTheme は最新の鑑定セッションの題目（未実行なら null）。</summary>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme);

/// <summary>顧客の新規登録。ID はストアが採番する。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>鑑定セッションの記録依頼（Theme は一覧に出す題目）。</summary>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string Question,
    string InputJson,
    string ResultJson,
    string Summary,
    string Memo);

/// <summary>記録された鑑定セッション。CreatedAt はストアが記録した時刻。</summary>
public sealed record ReadingSessionDto(
    string SessionId,
    string CustomerId,
    string RuleSetId,
    string Theme,
    DateTimeOffset CreatedAt);
