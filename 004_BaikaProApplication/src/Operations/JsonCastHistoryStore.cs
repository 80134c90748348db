/*
 * Keeps cast history in one JSON file as an object keyed by customer id, where each value is a
 * list of entries sorted by CastAt. Every Append reads the whole file, adds one entry and rewrites
 * the file through a temp file. MakeEntryId derives repeatable ids, and Append uses them to skip
 * duplicates. Read failures surface as InvalidDataException instead of an empty history.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BaikaPro.Application.Operations;

/// <summary>過去起卦1件の保存内容。</summary>
/// <param name="Relation">体用関係。</param>
public sealed record BaikaCastHistoryEntry(
    string EntryId,
    DateTimeOffset CastAt,
    string Method,
    string Question,
    string RulesetId,
    int PrimaryNo,
    string PrimaryName,
    string MutualName,
    string ChangedName,
    string TiLabel,
    string YongLabel,
    string Relation,
    string TiWangShuai,
    int Net,
    string LunarLabel);

/// <summary>過去起卦の履歴を顧客ID別にJSONファイルへ保存する。</summary>
public sealed class JsonCastHistoryStore(string path) : ICastHistoryStore
{
    /// <summary>
    /// Web defaults use camelCase property names and read them case-insensitively.
    /// </summary>
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    string path = path;

    /// <summary>ファイル版の履歴読み込み。既存ファイルが壊れていたら黙って消えず例外で止まるので、
    /// 呼出し側で例外を捕捉できるようにすること。</summary>
    public IReadOnlyList<BaikaCastHistoryEntry> Load(string customerId) =>
        ReadAll().GetValueOrDefault(customerId, []);

    /// <summary>ファイルが無くても保存でき、同じEntryIdが記録済みなら何もしない。
    /// 最大件数の切り詰めは行わない。</summary>
    public void Append(string customerId, BaikaCastHistoryEntry entry)
    {
        var map = ReadAll();
        // Works on a new list, so the map's stored list changes only through the reassignment
        // below.
        var list = map.TryGetValue(customerId, out var existing) ? [.. existing] : new List<BaikaCastHistoryEntry>();
        // Duplicates are found by EntryId alone, and the file is not rewritten when one is found.
        if (list.Any(e => e.EntryId == entry.EntryId)) return;
        list.Add(entry);
        // Keeps each customer's list in ascending CastAt order even when an older cast is appended
        // later.
        map[customerId] = [.. list.OrderBy(e => e.CastAt)];
        WriteAll(map);
    }

    /// <summary>作成時刻・設問を含む6軸から重複保存を判定するキーを生成する。</summary>
    public static string MakeEntryId(string customerId, DateTimeOffset castAt, string method, string question, string rulesetId, int primaryNo)
    {
        // UtcTicks gives the same key for the same instant written with different offsets.
        var material = Encoding.UTF8.GetBytes($"{customerId}|{castAt.UtcTicks}|{method}|{question}|{rulesetId}|{primaryNo}");
        // Keeps the first 20 hex characters of the SHA-256 digest, so ids look like "H-" plus 20
        // lowercase hex characters.
        return "H-" + Convert.ToHexString(SHA256.HashData(material)).ToLowerInvariant()[..20];
    }

    Dictionary<string, List<BaikaCastHistoryEntry>> ReadAll()
    {
        // A missing file counts as empty history, which lets the first Append succeed.
        if (!File.Exists(path)) return [];
        // A file holding JSON null also reads as an empty map.
        try { return JsonSerializer.Deserialize<Dictionary<string, List<BaikaCastHistoryEntry>>>(File.ReadAllText(path), Options) ?? []; }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException) { throw new InvalidDataException("過去起卦の履歴ファイルを読み込めません。ファイルを保護したまま復旧してください: " + path, ex); }
    }

    void WriteAll(Dictionary<string, List<BaikaCastHistoryEntry>> map)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path) ?? throw new InvalidOperationException("過去起卦の履歴の保存先が不正です。"));
        // The full JSON is written to a side file and then moved over the target with overwrite.
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(map, Options));
        File.Move(tmp, path, true);
    }
}
