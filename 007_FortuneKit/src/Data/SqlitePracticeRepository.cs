/*
 * The practice store on SQLite: the appointments table. Dates keep their offset as ISO 8601 text,
 * and ordering goes through julianday so that rows with different offsets still sort by instant.
 */
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary><see cref="IPracticeRepository"/> の SQLite 実装。</summary>
public sealed class SqlitePracticeRepository(ISqliteConnectionFactory connections) : IPracticeRepository
{
    /// <summary>
    /// Appointments refer to a customer only by name text, with no foreign key to the customers
    /// table. scheduled_at holds the ISO text from Iso, including its offset, and fee is an
    /// integer.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS appointments (
            appointment_id TEXT PRIMARY KEY,
            customer_name  TEXT NOT NULL,
            scheduled_at   TEXT NOT NULL,
            fee            INTEGER NOT NULL DEFAULT 0,
            theme          TEXT NOT NULL DEFAULT '',
            status         TEXT NOT NULL DEFAULT '',
            memo           TEXT NOT NULL DEFAULT '',
            created_at     TEXT NOT NULL);
        """;

    /// <summary>
    /// Creates the table if it is missing. Call it before the other methods.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync(Schema, cancellationToken);
    }

    /// <summary>
    /// The returned DTO is built first from the new ID and the request values. created_at is taken
    /// from UtcNow at insert time and is only stored, never returned.
    /// </summary>
    public async Task<AppointmentDto> CreateAppointmentAsync(CreateAppointmentRequest request, CancellationToken cancellationToken = default)
    {
        var r = request;
        var dto = new AppointmentDto(SqliteCommands.NewId("A-"), r.CustomerName, r.ScheduledAt, r.Fee, r.Theme, r.Status, r.Memo);
        await using var db = await connections.OpenAsync(cancellationToken);
        await db.ExecuteAsync("""
            INSERT INTO appointments (appointment_id, customer_name, scheduled_at, fee, theme, status, memo, created_at)
            VALUES (@id, @name, @at, @fee, @theme, @status, @memo, @created)
            """, cancellationToken,
            ("@id", dto.AppointmentId), ("@name", r.CustomerName), ("@at", SqliteCommands.Iso(r.ScheduledAt)), ("@fee", r.Fee),
            ("@theme", r.Theme), ("@status", r.Status), ("@memo", r.Memo), ("@created", SqliteCommands.Iso(DateTimeOffset.UtcNow)));
        return dto;
    }

    /// <summary>
    /// julianday converts each stored time to one UTC-based number before sorting. For example,
    /// 10:00 at +09:00 (01:00 UTC) sorts as earlier than 02:00 at +00:00, whereas comparing the
    /// text would put it later. ParseIso restores each row's original offset in the result.
    /// </summary>
    public async Task<IReadOnlyList<AppointmentDto>> ListAppointmentsAsync(int limit, CancellationToken cancellationToken = default)
    {
        await using var db = await connections.OpenAsync(cancellationToken);
        return await db.QueryAsync("""
            SELECT appointment_id, customer_name, scheduled_at, fee, theme, status, memo
            FROM appointments ORDER BY julianday(scheduled_at) DESC, rowid DESC LIMIT @limit
            """,
            x => new AppointmentDto(x.GetString(0), x.GetString(1), SqliteCommands.ParseIso(x.GetString(2)), x.GetInt32(3),
                x.GetString(4), x.GetString(5), x.GetString(6)),
            cancellationToken, ("@limit", limit));
    }
}
