/*
 * The licence steps the app and its view model call: the manual (offline) activation request,
 * activation with a key, and the current status.
 */
using System.Buffers.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>A request: the code the customer sends to the seller, and what it carries.</summary>
public sealed record ManualActivationRequest(string LicenseKey, string MachineHash, string RequestCode);

/// <summary>手動認証（オフライン認証）の申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase
{
    private readonly ILicenseService _service;

    public CreateManualActivationRequestUseCase(ILicenseService service) => _service = service;

    /// <summary>RequestCode is the base64url of UTF-8 JSON {"licenseKey","machineHash"}.</summary>
    public ManualActivationRequest Execute(string licenseKey, string machine)
    {
        var machineHash = _service.ComputeMachineHash(machine);
        var json = JsonSerializer.SerializeToUtf8Bytes(new { licenseKey, machineHash });
        return new ManualActivationRequest(licenseKey, machineHash, Base64Url.EncodeToString(json));
    }
}

public sealed class ActivateLicenseUseCase
{
    private readonly ILicenseManager _manager;

    public ActivateLicenseUseCase(ILicenseManager manager) => _manager = manager;

    public LicenseStatus Execute(string key) => _manager.Activate(key);
}

public sealed class GetLicenseStatusUseCase
{
    private readonly ILicenseManager _manager;

    public GetLicenseStatusUseCase(ILicenseManager manager) => _manager = manager;

    public LicenseStatus Execute() => _manager.GetStatus();
}
