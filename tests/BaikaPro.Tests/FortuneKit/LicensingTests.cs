/*
 * Licence tokens, activation and the manual request code, each test with its own key pair; the
 * product's embedded public key appears only as a key that must refuse such a token.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;
using FortuneKit.Licensing;

namespace BaikaPro.Tests.FortuneKit;

public sealed class LicensingTests : IDisposable
{
    /// <summary>
    /// This public key does not belong to the per-test key pair. A token signed with _key must
    /// therefore fail to verify against it.
    /// </summary>
    private const string EmbeddedPublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAESO4LPcSjWSWPvWjUnDBGazfQF7Zc\nFohz0EH3tnY0DNmDxri8Imhjlho1NaUfj0kV+yJbgOK/MhBWScRGwqsAxQ==\n-----END PUBLIC KEY-----\n";

    private readonly string _dir = Directory.CreateTempSubdirectory("fk-license-").FullName;
    /// <summary>
    /// A new P-256 key pair is made for each test instance. Its public half is passed to
    /// LicenseManager as PEM.
    /// </summary>
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly LicenseService _service = new();

    private string TokenPath => Path.Combine(_dir, "license.token");

    /// <summary>
    /// The machine identity is written as "name|user", the same form the request-code test passes
    /// in.
    /// </summary>
    private static string ThisMachine => Environment.MachineName + "|" + Environment.UserName;

    public void Dispose()
    {
        _key.Dispose();
        Directory.Delete(_dir, true);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void IssuedTokenActivatesAndIsReadBackByANewManager(bool boundToThisMachine)
    {
        // A bound token carries one hash of this machine; an unbound token carries no hashes at
        // all.
        var hashes = boundToThisMachine ? new[] { _service.ComputeMachineHash(ThisMachine) } : Array.Empty<string>();
        var token = _service.IssueToken("BKA-00001", hashes, _key, "batch");
        Assert.DoesNotContain('\t', token.Compact);

        // The token is passed with a leading space and a trailing newline, so activation has to
        // trim it.
        var status = new ActivateLicenseUseCase(new LicenseManager(_service, _key.ExportSubjectPublicKeyInfoPem(), TokenPath))
            .Execute(" " + token.Compact + "\n");

        Assert.True(status.IsActivated, status.Detail);
        // A new manager and service read the stored token, which shows that activation was written
        // to TokenPath.
        var reread = new GetLicenseStatusUseCase(new LicenseManager(new LicenseService(), _key.ExportSubjectPublicKeyInfoPem(), TokenPath)).Execute();
        Assert.True(reread.IsActivated, reread.Detail);
    }

    [Theory]
    [InlineData("embedded key")]
    [InlineData("other machine")]
    [InlineData("changed character")]
    public void TokenIsRefused(string fault)
    {
        // For "other machine", the token is bound only to the hash of a different identity.
        var hashes = fault == "other machine" ? new[] { _service.ComputeMachineHash("OTHER-PC|someone") } : Array.Empty<string>();
        var compact = _service.IssueToken("PRO-LICENSE", hashes, _key, "purchase").Compact;
        if (fault == "changed character")
        {
            // One character halfway through the part before the first '.' is replaced with 'A', or
            // with 'B' if it already was 'A'. The token therefore always changes.
            var i = compact.IndexOf('.') / 2;
            compact = compact[..i] + (compact[i] == 'A' ? 'B' : 'A') + compact[(i + 1)..];
        }
        var publicKey = fault == "embedded key" ? EmbeddedPublicKeyPem : _key.ExportSubjectPublicKeyInfoPem();
        var manager = new LicenseManager(_service, publicKey, TokenPath);

        // A refused activation writes no token file, and the status afterwards still reports the
        // licence as not activated.
        Assert.False(manager.Activate(compact).IsActivated);
        Assert.False(File.Exists(TokenPath));
        Assert.False(manager.GetStatus().IsActivated);
    }

    [Fact]
    public void RequestCodeDecodesToLicenceKeyAndMachineHash()
    {
        var request = new CreateManualActivationRequestUseCase(_service).Execute("PRO-LICENSE", "HOST|user");

        // The request code is base64url-encoded JSON that holds the licence key and the hash of
        // the given machine string.
        using var json = JsonDocument.Parse(Base64Url.DecodeFromChars(request.RequestCode));
        Assert.Equal("PRO-LICENSE", json.RootElement.GetProperty("licenseKey").GetString());
        Assert.Equal(_service.ComputeMachineHash("HOST|user"), json.RootElement.GetProperty("machineHash").GetString());
        // A different user part gives a different hash, so the whole identity string feeds the
        // hash.
        Assert.NotEqual(_service.ComputeMachineHash("HOST|other"), request.MachineHash);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(-1, false)]
    public void TrialWindowIncludesBothEdges(int daysOutside, bool allowed)
    {
        // With 0, both window edges are allowed. With -1, the day before WindowStart and the day
        // after WindowEnd are refused.
        Assert.Equal(allowed, TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowStart.AddDays(daysOutside)));
        Assert.Equal(allowed, TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowEnd.AddDays(-daysOutside)));
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.DefaultDate));
    }
}
