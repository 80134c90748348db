/*
 * Where the desktop app keeps its files and which settings it hands to FortuneKit. Every data file
 * (database, JSON stores, licence token, local AI model) lives under one data root:
 * %LOCALAPPDATA%\BaikaPro\Data, or the trimmed BAIKA_PRO_DATA_DIR when it is set, the same rule
 * ShellViewModel uses for its external notes. Paths are read on every access, so a variable set
 * before the container is built is honoured.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace BaikaPro.Desktop;

public static class BaikaAppPlatform
{
    /// <summary>データフォルダーを差し替える環境変数（検証・テスト用）。</summary>
    public const string DataDirVariable = "BAIKA_PRO_DATA_DIR";

    /// <summary>AIモデルのダウンロード元を与える環境変数。未設定ならダウンロードは案内しない。</summary>
    public const string ModelDownloadUrlVariable = "FORTUNEKIT_LLAMA_MODEL_URL";

    /// <summary>データの置き場所（データベース・設定・ライセンス）。</summary>
    public static string LocalAppDataRoot
        => Environment.GetEnvironmentVariable(DataDirVariable) is { } dir && !string.IsNullOrWhiteSpace(dir)
            ? dir.Trim()
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BaikaPro", "Data");

    public static string LicenseTokenPath => InData("license.token");
    public static string UserRulesetPath => InData("user-ruleset.json");
    public static string ReportLayoutPath => InData("report-layout.json");
    public static string CockpitNotesPath => InData("cockpit-notes.json");
    public static string CastHistoryPath => InData("cast-history.json");
    public static string MailTemplatesPath => InData("mail-templates.json");
    public static string PractitionerProfilePath => InData("practitioner-profile.json");
    public static string AppStatePath => InData("app-state.json");

    /// <summary>
    /// ローカルAI: llama-server はアプリと同じフォルダーの llama 以下、モデルはデータフォルダーの
    /// models 以下。どちらも FORTUNEKIT_LLAMA_SERVER / FORTUNEKIT_LLAMA_MODEL で差し替えられる。
    /// </summary>
    public static LocalAiOptions LocalAi => LocalAiOptions.Create(
        Path.Combine(AppContext.BaseDirectory, "llama", "llama-server.exe"),
        InData(Path.Combine("models", "baika-assistant.gguf")),
        18089,
        Environment.GetEnvironmentVariable(ModelDownloadUrlVariable) is { } url && !string.IsNullOrWhiteSpace(url) ? url.Trim() : null);

    /// <summary>鑑定者プロフィールが未保存のときの屋号・免責文。</summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        "梅花心易プロ鑑定", "", "", "#1F2A30", "梅",
        "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>暗号化バックアップの形式（先頭の署名と鍵の元になる句）。</summary>
    public static BackupFormat BackupFormat { get; } = new("BAIKA_BACKUP_V1", "BaikaPro/Backup/V1");

    /// <summary>顧客・予約のデータベース。呼ぶたびに新しい設定を返す。</summary>
    public static SqliteDataOptions CreateDataOptions() => new() { DatabasePath = InData("baikapro.db") };

    private static string InData(string fileName) => Path.Combine(LocalAppDataRoot, fileName);
}
