/*
 * The customer store on SQLite: the customers table and the reading sessions recorded for each
 * customer. Sessions go with their customer when it is deleted (foreign key with cascade).
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary><see cref="ICustomerRepository"/> の SQLite 実装。</summary>
public sealed class SqliteCustomerRepository(ISqliteConnectionFactory connections) : ICustomerRepository
{
    /// <summary>
    /// Every statement uses IF NOT EXISTS, so InitializeAsync can run on each start without
    /// touching existing data. The index on (customer_id, created_at) serves the newest-session
    /// lookups in SearchAsync and ListReadingSessionsAsync. Birth date and time are stored as text
    /// in the formats below, and gender as the integer value of the enum.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS customers (
            customer_id  TEXT PRIMARY KEY,
            display_name TEXT NOT NULL,
            kana         TEXT NOT NULL DEFAULT '',
            birth_date   TEXT NOT NULL,
            birth_time   TEXT NULL,
            gender       INTEGER NOT NULL DEFAULT 0,
            contact      TEXT NOT NULL DEFAULT '',
            memo         TEXT NOT NULL DEFAULT '',
            created_at   TEXT NOT NULL,
            updated_at   TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS reading_sessions (
            session_id   TEXT PRIMARY KEY,
            customer_id  TEXT NOT NULL REFERENCES customers(customer_id) ON DELETE CASCADE,
            ruleset_id   TEXT NOT NULL,
            theme        TEXT NOT NULL,
            question     TEXT NOT NULL DEFAULT '',
            input_json   TEXT NOT NULL DEFAULT '',
            result_json  TEXT NOT NULL DEFAULT '',
            summary      TEXT NOT NULL DEFAULT '',
            memo         TEXT NOT NULL DEFAULT '',
            created_at   TEXT NOT NULL);
        CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions(customer_id, created_at);
        """;

    /// <summary>
    /// Fields uses this format to write birth dates and ParseDate uses it to read them back, so the
    /// two must stay identical or existing rows fail to parse.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";
    /// <summary>
    /// Stores times to the second only; a fractional part is dropped. For example, 09:30:15.5 is
    /// stored as 09:30:15.
    /// </summary>
    private const string TimeFormat = "HH:mm:ss";

    /// <summary>
    /// Creates both tables. It must run before any other method, which all assume the tables exist.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync(Schema, cancellationToken);
    }

    /// <summary>
    /// Text is null-coalesced to "" and trimmed, so whitespace-only text lists everyone. instr does
    /// a plain substring match. The rowid tie-break keeps the order stable for rows with the same
    /// created_at. Column 6 is NULL for a customer with no sessions, so the last theme comes back
    /// as null. Offset is clamped to at least 0; in SQLite a negative LIMIT means no upper bound.
    /// </summary>
    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        // Empty text lists everyone; otherwise the text must appear in the name or the kana. Newest
        // customers come first, and the last theme is that of the newest session.
        return await db.QueryAsync("""
            SELECT c.customer_id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender,
                   (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.customer_id
                    ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1)
            FROM customers c
            WHERE @text = '' OR instr(c.display_name, @text) > 0 OR instr(c.kana, @text) > 0
            ORDER BY c.created_at DESC, c.rowid DESC
            LIMIT @limit OFFSET @offset
            """,
            r => new CustomerListItemDto(r.GetString(0), r.GetString(1), r.GetString(2), ParseDate(r.GetString(3)),
                ParseTime(r.IsDBNull(4) ? null : r.GetString(4)), (Gender)r.GetInt32(5), r.IsDBNull(6) ? null : r.GetString(6)),
            cancellationToken,
            ("@text", (query.Text ?? "").Trim()), ("@limit", query.Limit), ("@offset", Math.Max(query.Offset, 0)));
    }

    /// <summary>
    /// The ID is generated in code before the insert. The returned item echoes the request values
    /// as given, with a null last theme, since a new customer has no sessions yet.
    /// </summary>
    public async Task<CustomerListItemDto> CreateAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        var id = SqliteCommands.NewId("C-");
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync("""
            INSERT INTO customers (customer_id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at, updated_at)
            VALUES (@id, @name, @kana, @date, @time, @gender, @contact, @memo, @now, @now)
            """, cancellationToken, Fields(id, request));
        return new CustomerListItemDto(id, request.DisplayName, request.Kana, request.BirthDate, request.BirthTime, request.Gender, null);
    }

    /// <summary>
    /// Shares Fields with CreateAsync. It rewrites every editable column and sets updated_at to
    /// now, leaving created_at unchanged. An unknown ID matches no row and raises nothing.
    /// </summary>
    public async Task UpdateAsync(string customerId, CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync("""
            UPDATE customers SET display_name = @name, kana = @kana, birth_date = @date, birth_time = @time,
                gender = @gender, contact = @contact, memo = @memo, updated_at = @now
            WHERE customer_id = @id
            """, cancellationToken, Fields(customerId, request));
    }

    /// <summary>
    /// Deleting the customer row also deletes its reading sessions through the cascade, which works
    /// only because the factory enables foreign keys.
    /// </summary>
    public async Task DeleteAsync(string customerId, CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync("DELETE FROM customers WHERE customer_id = @id", cancellationToken, ("@id", customerId));
    }

    /// <summary>
    /// The session's created time is taken once from UtcNow. That same value is stored and
    /// returned. With foreign keys on, a CustomerId that has no customer row makes the insert fail.
    /// </summary>
    public async Task<ReadingSessionDto> CreateReadingSessionAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default)
    {
        var r = request;
        var session = new ReadingSessionDto(SqliteCommands.NewId("S-"), r.CustomerId, r.RuleSetId, r.Theme, DateTimeOffset.UtcNow);
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync("""
            INSERT INTO reading_sessions (session_id, customer_id, ruleset_id, theme, question, input_json, result_json, summary, memo, created_at)
            VALUES (@id, @customer, @ruleset, @theme, @question, @input, @result, @summary, @memo, @created)
            """, cancellationToken,
            ("@id", session.SessionId), ("@customer", r.CustomerId), ("@ruleset", r.RuleSetId), ("@theme", r.Theme),
            ("@question", r.Question), ("@input", r.InputJson), ("@result", r.ResultJson), ("@summary", r.Summary),
            ("@memo", r.Memo), ("@created", SqliteCommands.Iso(session.CreatedAt)));
        return session;
    }

    /// <summary>
    /// Lists a customer's sessions, newest first, with rowid breaking ties between equal
    /// timestamps. At most limit rows are returned.
    /// </summary>
    public async Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        return await db.QueryAsync("""
            SELECT session_id, customer_id, ruleset_id, theme, created_at
            FROM reading_sessions WHERE customer_id = @id
            ORDER BY created_at DESC, rowid DESC LIMIT @limit
            """,
            r => new ReadingSessionDto(r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3), SqliteCommands.ParseIso(r.GetString(4))),
            cancellationToken, ("@id", customerId), ("@limit", limit));
    }

    private static (string, object?)[] Fields(string id, CreateCustomerRequest r) =>
    [
        ("@id", id), ("@name", r.DisplayName), ("@kana", r.Kana ?? ""), ("@date", r.BirthDate.ToString(DateFormat, CultureInfo.InvariantCulture)),
        ("@time", r.BirthTime?.ToString(TimeFormat, CultureInfo.InvariantCulture)), ("@gender", (int)r.Gender),
        ("@contact", r.Contact ?? ""), ("@memo", r.Memo ?? ""), ("@now", SqliteCommands.Iso(DateTimeOffset.UtcNow)),
    ];

    /// <summary>
    /// ParseExact throws FormatException for any stored text not in yyyy-MM-dd form.
    /// </summary>
    private static DateOnly ParseDate(string s) => DateOnly.ParseExact(s, DateFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// A NULL column, passed in as null, maps to no birth time. Any other text must match HH:mm:ss
    /// exactly.
    /// </summary>
    private static TimeOnly? ParseTime(string? s) => s is null ? null : TimeOnly.ParseExact(s, TimeFormat, CultureInfo.InvariantCulture);
}
