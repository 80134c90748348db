/*
 * The start route from the stored app state and the stored licence: first run, locked, activated.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;

namespace BaikaPro.Tests.FortuneKit;

public sealed class StartupRouteTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("fk-route-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Theory]
    [InlineData(false, false, StartupRoute.Activation)]
    [InlineData(false, true, StartupRoute.Dashboard)]
    [InlineData(true, false, StartupRoute.Dashboard)]
    public void FirstRunThenActivationWhileLockedElseDashboard(bool activated, bool allowTrial, StartupRoute later)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var service = new LicenseService();
        var licenses = new LicenseManager(service, key.ExportSubjectPublicKeyInfoPem(), Path.Combine(_dir, "license.token"));
        if (activated)
        {
            Assert.True(licenses.Activate(service.IssueToken("BKA-00002", [], key, "batch").Compact).IsActivated);
        }
        var statePath = Path.Combine(_dir, "app-state.json");

        Assert.Equal(StartupRoute.Diagnostics, new GetStartupRouteUseCase(new JsonAppStateStore(statePath), licenses).Execute(allowTrial));
        Assert.Equal(later, new GetStartupRouteUseCase(new JsonAppStateStore(statePath), licenses).Execute(allowTrial));
    }
}
