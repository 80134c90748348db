/*
 * Issues and verifies offline licence tokens. A token is the base64url of its UTF-8 JSON payload
 * (licence key, bound machine hashes, reason, issue time), a dot, and the base64url of an ECDSA
 * P-256 / SHA-256 signature over the payload text, so Compact is one line without tabs. Only the
 * seller's private key can issue; the app verifies with the public key it embeds.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>署名付きライセンストークンの発行と検証。</summary>
public interface ILicenseService
{
    /// <summary>Signs a token; an empty machine list binds it to no machine (PC非固定).</summary>
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason);

    /// <summary>Null when the text is not a token or its signature does not match the public key.</summary>
    LicenseToken? Verify(string compact, string publicKeyPem);

    /// <summary>The hash that stands for a machine string such as "HOST|user".</summary>
    string ComputeMachineHash(string machine);
}

/// <summary>A signed token and the payload it carries.</summary>
public sealed record LicenseToken(string LicenseKey, IReadOnlyList<string> MachineHashes, string Reason, DateTimeOffset IssuedAt, string Compact)
{
    /// <summary>True when the token names no machine or names this machine hash.</summary>
    public bool IsBoundTo(string machineHash) => MachineHashes.Count == 0 || MachineHashes.Contains(machineHash);
}

public sealed class LicenseService : ILicenseService
{
    private sealed record Payload(string LicenseKey, string[] MachineHashes, string Reason, DateTimeOffset IssuedAt);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason)
    {
        var payload = new Payload(licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        var body = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(payload, Json));
        var signature = privateKey.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256);
        return ToToken(payload, body + "." + Base64Url.EncodeToString(signature));
    }

    public LicenseToken? Verify(string compact, string publicKeyPem)
    {
        var parts = compact.Trim().Split('.');
        if (parts.Length != 2)
        {
            return null;
        }
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKeyPem);
            if (!key.VerifyData(Encoding.ASCII.GetBytes(parts[0]), Base64Url.DecodeFromChars(parts[1]), HashAlgorithmName.SHA256))
            {
                return null;
            }
            var payload = JsonSerializer.Deserialize<Payload>(Base64Url.DecodeFromChars(parts[0]), Json);
            return payload is null ? null : ToToken(payload, compact.Trim());
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or ArgumentException)
        {
            return null;
        }
    }

    public string ComputeMachineHash(string machine) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machine))).ToLowerInvariant();

    private static LicenseToken ToToken(Payload p, string compact) =>
        new(p.LicenseKey ?? "", p.MachineHashes ?? [], p.Reason ?? "", p.IssuedAt, compact);
}
