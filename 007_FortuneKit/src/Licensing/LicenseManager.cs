/*
 * Keeps this copy's activation: a token is accepted only when it verifies against the public key
 * the app embeds and names this machine (or no machine); it is then stored at the token path, and
 * the status is read back from that stored token on every start.
 */
namespace FortuneKit.Licensing;

/// <summary>認証状態。Detail は画面とCLIにそのまま出す説明。</summary>
public sealed record LicenseStatus(bool IsActivated, string Detail);

public interface ILicenseManager
{
    /// <summary>The status of the stored token; without one the copy is not activated.</summary>
    LicenseStatus GetStatus();

    /// <summary>Verifies and stores a token, given as its text or as the path of a file holding it.</summary>
    LicenseStatus Activate(string key);
}

public sealed class LicenseManager : ILicenseManager
{
    private readonly ILicenseService _service;
    private readonly string _publicKeyPem;
    private readonly string _tokenPath;

    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath)
    {
        _service = service;
        _publicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
    }

    /// <summary>The machine string is the machine name and user name joined by a bar.</summary>
    private string CurrentMachineHash => _service.ComputeMachineHash(Environment.MachineName + "|" + Environment.UserName);

    public LicenseStatus GetStatus()
    {
        if (!File.Exists(_tokenPath))
        {
            return new LicenseStatus(false, "未認証です（体験版として動作しています）。");
        }
        return Check(File.ReadAllText(_tokenPath));
    }

    public LicenseStatus Activate(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return new LicenseStatus(false, "認証キーを入力してください。");
        }
        var compact = File.Exists(key) ? File.ReadAllText(key).Trim() : key.Trim();
        var status = Check(compact);
        if (status.IsActivated)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_tokenPath))!);
            File.WriteAllText(_tokenPath, compact);
        }
        return status;
    }

    private LicenseStatus Check(string compact)
    {
        var token = _service.Verify(compact, _publicKeyPem);
        if (token is null)
        {
            return new LicenseStatus(false, "認証キーを確認できませんでした。販売者から届いた認証キーをそのまま貼り付けてください。");
        }
        if (!token.IsBoundTo(CurrentMachineHash))
        {
            return new LicenseStatus(false, "この認証キーは別のPC用に発行されています。このPCの申請コードで発行を依頼してください。");
        }
        return new LicenseStatus(true, $"認証済み（ライセンスキー: {token.LicenseKey}）");
    }
}
