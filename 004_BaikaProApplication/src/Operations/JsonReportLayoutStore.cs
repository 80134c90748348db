/*
 * Saves the report layout as indented JSON at one path and reads it back, returning null whenever
 * no readable file exists.
 */
using System.Text.Json;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 報告書のチャプター配置をJSONファイルに保存するストア。
/// </summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    public ReportLayoutSettings? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            return JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options);
        }
        catch
        {
            // Unreadable or malformed files are treated the same as a missing file.
            return null;
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
