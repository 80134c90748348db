/*
 * Where the single SQLite database file lives, and the factory that opens connections to it for
 * both repositories. The database folder is created on first use.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>SQLite データベースの設定。</summary>
public sealed class SqliteDataOptions
{
    /// <summary>データベースファイルのフルパス。</summary>
    public required string DatabasePath { get; init; }
}

/// <summary>開いた SQLite 接続を返す。</summary>
public interface ISqliteConnectionFactory
{
    Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// <see cref="SqliteDataOptions.DatabasePath"/> への接続を開く。外部キー（削除の連鎖）を有効にし、
/// バックアップ・復元でファイルを置き換えられるよう接続はプールしない。
/// </summary>
public sealed class SqliteConnectionFactory(SqliteDataOptions options) : ISqliteConnectionFactory
{
    /// <summary>
    /// Creates the database folder if needed, then opens and returns the connection. The caller
    /// owns the connection and must dispose it; every caller here uses await using, so each
    /// repository call opens and closes its own connection.
    /// </summary>
    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken = default)
    {
        // Resolves a relative DatabasePath against the current directory before taking its folder.
        // For example, "data/fortune.db" gives "<current dir>/data". GetDirectoryName returns null
        // for a root path, which is why the next line checks for it.
        var folder = Path.GetDirectoryName(Path.GetFullPath(options.DatabasePath));
        // CreateDirectory does nothing when the folder already exists, so this can run on every
        // open.
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        // ForeignKeys = true turns on SQLite's foreign-key enforcement for this connection.
        // Without it, the ON DELETE CASCADE on reading_sessions would not delete a customer's
        // sessions, and inserts would not check customer_id.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            ForeignKeys = true,
            Pooling = false,
        }.ToString());
        await connection.OpenAsync(cancellationToken);
        return connection;
    }
}

/// <summary>SQL の実行とパラメーター付与の小さな共通部。</summary>
internal static class SqliteCommands
{
    /// <summary>
    /// Builds a command with named parameters. A null value is bound as DBNull.Value so that it is
    /// stored as SQL NULL, which is how a missing birth time ends up in a NULL column.
    /// </summary>
    public static SqliteCommand Command(this SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }

    /// <summary>
    /// Microsoft.Data.Sqlite runs every statement in CommandText. This is how each Schema string
    /// creates several tables and indexes in a single call.
    /// </summary>
    public static async Task ExecuteAsync(this SqliteConnection connection, string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
    {
        await using var command = connection.Command(sql, parameters);
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Calls map once per row while the reader sits on that row, and collects the results into a
    /// list. The list is complete before the reader and command are disposed. A query that matches
    /// nothing returns an empty list.
    /// </summary>
    public static async Task<IReadOnlyList<T>> QueryAsync<T>(this SqliteConnection connection, string sql, Func<SqliteDataReader, T> map, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
    {
        await using var command = connection.Command(sql, parameters);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var rows = new List<T>();
        while (await reader.ReadAsync(cancellationToken)) rows.Add(map(reader));
        return rows;
    }

    /// <summary>ストアが採番する ID（接頭辞＋12桁の16進）。</summary>
    public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    /// <summary>時刻は往復可能な ISO 8601（オフセット付き）で保存する。</summary>
    public static string Iso(DateTimeOffset value) => value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads back text written by Iso. RoundtripKind keeps the stored offset, so values saved from
    /// UtcNow come back with a +00:00 offset.
    /// </summary>
    public static DateTimeOffset ParseIso(string value) => DateTimeOffset.Parse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
}
