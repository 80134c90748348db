/*
 * Stores session notes as one JSON object that maps each customer ID to an ordered list of
 * entries. Every operation rereads the whole file, changes the map in memory and rewrites it
 * through a temporary file, so nothing is cached between calls. Entries saved without an ID get a
 * deterministic one on every read, which lets Update and Delete address them.
 */
using System.Text.Json;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 鑑定メモ1件（コックピットの鑑定中メモ）。
/// </summary>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");

/// <summary>JSON1ファイル＝顧客ID → メモ列。</summary>
public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive property matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private string _path;

    public JsonCockpitNoteStore(string path) => _path = path;

    /// <summary>
    /// An unknown customer yields a fresh empty list rather than an exception.
    /// </summary>
    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        ReadAll().GetValueOrDefault(customerId, new List<CockpitNoteEntry>());

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        // Copies the stored list before adding, and the new entry also receives an ID if it has
        // none.
        var list = map.TryGetValue(customerId, out var existing) ? new List<CockpitNoteEntry>(existing) : new List<CockpitNoteEntry>();
        list.Add(EnsureId(entry));
        map[customerId] = list;
        WriteAll(map);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        if (!map.TryGetValue(customerId, out var existing)) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        var list = existing.Select(EnsureId).ToList();
        // An entry passed with a blank ID never matches, since every stored entry has an ID after
        // EnsureId, so it throws like a missing entry.
        var index = list.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        list[index] = EnsureId(entry);
        map[customerId] = list;
        WriteAll(map);
    }

    public void Delete(string customerId, string entryId)
    {
        var map = ReadAll();
        // Rewrites the file even when no entry matched the ID, and removes the customer key once
        // its list is empty.
        if (!map.TryGetValue(customerId, out var list)) return;
        map[customerId] = list.Select(EnsureId).Where(x => x.EntryId != entryId).ToList();
        if (map[customerId].Count == 0) map.Remove(customerId);
        WriteAll(map);
    }

    public void DeleteAll(string customerId)
    {
        var map = ReadAll();
        // Writes only when the customer was present.
        if (!map.Remove(customerId)) return;
        WriteAll(map);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        // A missing file is an empty store. A present but malformed or unreadable file throws
        // instead, so the mutating methods never write over it with an empty map.
        if (!File.Exists(_path)) return new Dictionary<string, List<CockpitNoteEntry>>();
        try
        {
            var map = JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(_path), Options)
                      ?? new Dictionary<string, List<CockpitNoteEntry>>();
            return map.ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList());
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            throw new InvalidDataException("鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: " + _path, ex);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        // The sibling temp file is moved over the target with overwrite, so the target is replaced
        // by a complete file rather than written in place.
        var tempPath = _path + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(map, Options));
        File.Move(tempPath, _path, true);
    }

    /// <summary>
    /// The ID is "N-legacy-" plus the first 20 lowercase hex characters of the SHA-256 of the
    /// round-trip timestamp, theme, seconds and text joined by "|". A legacy entry therefore gets
    /// the same ID on every read, and two entries identical in all four fields share one.
    /// </summary>
    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry) => string.IsNullOrWhiteSpace(entry.EntryId)
        ? entry with { EntryId = "N-legacy-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes($"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}"))).ToLowerInvariant()[..20] }
        : entry;
}
