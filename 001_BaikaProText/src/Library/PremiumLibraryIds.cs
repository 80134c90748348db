namespace BaikaPro.Text.Library;

/// <summary>
/// プレミアムライブラリで使われる各種キー一覧を集約しています。
/// </summary>
public static class PremiumLibraryIds
{
    /// <summary>
    /// 卦番号を 2 桁の ID 文字列へ変換して返します。
    /// </summary>
    public static string HexagramNo(int no) => no.ToString("00");

    /// <summary>卦の役割 ID (本卦/之卦の二種類)。</summary>
    public static readonly IReadOnlyList<string> HexagramRole = ["primary", "changed"];

    /// <summary>八卦 ID (乾兌離震巽坎艮坤)。</summary>
    public static readonly IReadOnlyList<string> Trigram =
        ["ken", "da", "ri", "shin", "son", "kan", "gon", "kon"];

    /// <summary>八卦名 (日本語、乾兌離震巽坎艮坤の順)。</summary>
    public static readonly IReadOnlyList<string> TrigramName =
        ["乾", "兌", "離", "震", "巽", "坎", "艮", "坤"];

    /// <summary>体用二卦の役割 (体 / 用 / 体互 / 用互)。</summary>
    public static readonly IReadOnlyList<string> TrigramRole = ["ti", "yong", "tihu", "yonghu"];

    /// <summary>体と相手の五行関係 ID (5 区分)。</summary>
    public static readonly IReadOnlyList<string> Relation =
        ["yongshengti", "bihe", "tikeyong", "tishengyong", "yongketi"];

    /// <summary>占いのテーマ ID (7 区分)。</summary>
    public static readonly IReadOnlyList<string> Theme =
        ["general", "love", "work", "people", "money", "health", "decision"];

    /// <summary>互卦と変卦の役割 ID。</summary>
    public static readonly IReadOnlyList<string> HuHenRole = ["tihu", "yonghu", "chti", "chyong"];

    /// <summary>旺相休囚死 の状態 ID (季節の影響)。</summary>
    public static readonly IReadOnlyList<string> WangShuaiState = ["wang", "xiang", "xiu", "qiu", "si"];

    /// <summary>占い分野 ID。</summary>
    public static readonly IReadOnlyList<string> Domain =
        ["general", "love", "work", "money", "health", "people", "study", "home"];

    /// <summary>占い方法 ID (時間、数字二種、物など計10種)。</summary>
    public static readonly IReadOnlyList<string> CastMethodId =
        ["time", "number2", "number3", "object", "sound", "characters", "measure", "direction", "manual", "random"];

    /// <summary>外応の種類 ID (10 種)。</summary>
    public static readonly IReadOnlyList<string> ExternalKind =
        ["fang", "ri", "ke", "wai", "tianshi", "dili", "renshi", "dongwu", "jingwu", "yanyu"];

    /// <summary>相性のテーマ ID。</summary>
    public static readonly IReadOnlyList<string> CompatTheme = ["overall", "love", "work", "friend", "family"];
}
