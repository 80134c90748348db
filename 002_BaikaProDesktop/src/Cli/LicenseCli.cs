/*
 * Seller-side licence commands run from the terminal. GenerateKeys writes a fresh P-256 key pair
 * as PEM files. IssueToken decodes a customer's request code into a licence key and machine hash
 * and asks LicenseService for a token bound to that hash, using the seller's private key.
 * GenerateBatch does the same for numbered keys with no machine hashes and writes them to a TSV.
 * Bad arguments are logged and the command returns without throwing, and every message goes
 * through Log.
 */
using System.Text.Json;
using FortuneKit.Licensing;

namespace BaikaPro.Desktop.Cli;

/// <summary>
/// 販売者用のライセンス発行コマンド（サーバ不要）。GUIを開かず、ターミナルから次の3つを実行する。
///   --license-generate-keys            署名鍵ペア(ECDSA P-256 PEM)を生成して書き出す（初回のみ）
///   --license-issue --key &lt;秘密鍵&gt; --request &lt;申請コード&gt; [--reason &lt;事由&gt;] [--out &lt;認証キー書き出し先&gt;]
///   --license-issue-batch --key &lt;秘密鍵&gt; --count &lt;件数&gt; [--license-prefix &lt;英数&gt;] [--out &lt;tsv書き出し先&gt;]
///        汎用ライセンスキーを一括生成（PC非固定・オフライン認証）。Gumroadの手動納品向け。
/// 運用フロー: 顧客が申請コード→販売者が認証キー発行→顧客へ返送。
/// </summary>
internal static class LicenseCli
{
    /// <summary>
    /// A relative dir resolves against the current directory, and files already there with the same
    /// names are overwritten.
    /// </summary>
    public static void GenerateKeys(string dir)
    {
        Directory.CreateDirectory(Path.GetFullPath(dir));
        // The private key is written as PKCS#8 and the public key as SubjectPublicKeyInfo, both in
        // PEM.
        using var key = System.Security.Cryptography.ECDsa.Create(System.Security.Cryptography.ECCurve.NamedCurves.nistP256);
        var privatePem = key.ExportPkcs8PrivateKeyPem();
        var publicPem = key.ExportSubjectPublicKeyInfoPem();
        var privatePath = Path.Combine(dir, "license-private-key.pem");
        var publicPath = Path.Combine(dir, "license-public-key.pem");
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);
        Log("秘密鍵を書き出しました（販売者のみ保管・配布禁止）: " + privatePath);
        Log("公開鍵を書き出しました（アプリへ埋め込む）: " + publicPath);
        Log("");
        Log("=== 公開鍵PEM（BaikaLicensing.PublicKeyPem へ貼り付け）===");
        Log(publicPem);
    }

    public static void IssueToken(string privateKeyPath, string requestCode, string reason, string outPath)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        // No curve is given here; the imported PEM decides it. An unreadable key or a malformed
        // request code throws instead of being logged.
        using var key = System.Security.Cryptography.ECDsa.Create();
        key.ImportFromPem(File.ReadAllText(privateKeyPath));
        var (licenseKey, machineHash) = DecodeRequest(requestCode.Trim());

        var service = new LicenseService();
        var token = service.IssueToken(licenseKey, new[] { machineHash }, key, reason);

        // The token is written to a file only when an output path is given, but it is always
        // printed.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, token.Compact);
            Log("認証キーを書き出しました: " + outPath);
        }

        Log("=== 認証キー（顧客へ返送）===");
        Log(token.Compact);
        Log("");
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    public static void GenerateBatch(string privateKeyPath, int count, string outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        // The serial uses five digits, so with prefix ABC the seventh key is ABC-00007; only a
        // count of 100000 reaches six digits.
        if (count <= 0 || count > 100_000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var key = System.Security.Cryptography.ECDsa.Create();
        key.ImportFromPem(File.ReadAllText(privateKeyPath));

        var service = new LicenseService();
        var rows = new System.Collections.Generic.List<string> { "serial\tlicense_key" };
        for (var i = 1; i <= count; i++)
        {
            var licenseKey = $"{prefix}-{i:D5}";
            // An empty machine-hash array and the fixed reason "batch" are passed for every key.
            var token = service.IssueToken(licenseKey, Array.Empty<string>(), key, "batch");
            rows.Add(licenseKey + "\t" + token.Compact);
        }

        // Without an output path the TSV goes to the temp folder, named with the local time down
        // to the second.
        var outFinal = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        // The file is the header row followed by one row per key, each ending in a newline.
        File.WriteAllText(outFinal, string.Join(Environment.NewLine, rows) + Environment.NewLine);

        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log("書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: " + outFinal);
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        var json = System.Text.Encoding.UTF8.GetString(FromBase64Url(requestCode));
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var licenseKey = GetProp(root, "licenseKey", "LicenseKey");
        var machineHash = GetProp(root, "machineHash", "MachineHash");
        return (licenseKey, machineHash);
    }

    /// <summary>
    /// Names are tried in order, so camelCase wins over PascalCase. A missing or non-string value
    /// gives an empty string rather than an error.
    /// </summary>
    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString() ?? "";
            }
        }

        return "";
    }

    /// <summary>
    /// Converts base64url back to standard Base64 and pads to a multiple of four: a 22-character
    /// code gets (4 − 2) % 4 = 2 padding characters, and a 24-character code gets none.
    /// </summary>
    private static byte[] FromBase64Url(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        padded = padded.PadRight(padded.Length + ((4 - padded.Length % 4) % 4), '=');
        return Convert.FromBase64String(padded);
    }

    /// <summary>
    /// Each message is appended to a log file in the temp folder before it is written to the
    /// console.
    /// </summary>
    private static void Log(string message)
    {
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "baika-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
