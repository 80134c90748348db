/*
 * Lists the schools (流派) a reading can be read under: the two presets and the user-defined set,
 * which is read from the user store and read again on Refresh. The user store saves that one
 * profile as indented JSON at a path; a missing or unreadable file reads as nothing saved.
 */
using System.Text.Json;

namespace BaikaPro.Rulesets;

/// <summary>ユーザー定義流派の保存先。</summary>
public interface IUserRulesetStore
{
    /// <summary>保存済みのユーザー定義流派。未保存なら null。</summary>
    BaikaProfile? Load();

    void Save(BaikaProfile profile);
}

/// <summary>ユーザー定義流派をJSONファイルに保存するストア。</summary>
public sealed class JsonUserRulesetStore : IUserRulesetStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonUserRulesetStore(string path) => _path = path;

    public BaikaProfile? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            return JsonSerializer.Deserialize<BaikaProfile>(File.ReadAllText(_path), Options);
        }
        catch
        {
            return null;
        }
    }

    public void Save(BaikaProfile profile)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}

/// <summary>選べる流派の一覧（標準・立春晩子時・ユーザー定義）。</summary>
public sealed class BaikaRulesetCatalog
{
    private readonly IUserRulesetStore _store;
    private BaikaProfile _user;

    public BaikaRulesetCatalog(IUserRulesetStore store)
    {
        _store = store;
        _user = ReadUser();
    }

    public IEnumerable<BaikaProfile> GetAll() => [BaikaProfilePresets.Standard, BaikaProfilePresets.RisshunLateZi, _user];

    public BaikaProfile GetRequired(string id)
        => GetAll().FirstOrDefault(p => p.Id == id) ?? throw new KeyNotFoundException("流派が見つかりません: " + id);

    /// <summary>保存後にユーザー定義流派を読み直す。</summary>
    public void Refresh() => _user = ReadUser();

    private BaikaProfile ReadUser() => _store.Load() ?? BaikaProfilePresets.UserDefined();
}
