/*
 * The start route from the stored app state and the stored licence: first run, locked, trial,
 * activated.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;

namespace BaikaPro.Tests.FortuneKit;

public sealed class StartupRouteTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("fk-route-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// The rows give the route after first run. Not activated with no trial goes to Activation.
    /// Trial allowed goes to Dashboard. Activated goes to Dashboard even without trial.
    /// </summary>
    [Theory]
    [InlineData(false, false, StartupRoute.Activation)]
    [InlineData(false, true, StartupRoute.Dashboard)]
    [InlineData(true, false, StartupRoute.Dashboard)]
    public void DiagnosticsUntilFirstRunDoneThenActivationWhileLockedElseDashboard(bool activated, bool allowTrial, StartupRoute later)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var service = new LicenseService();
        var licenses = new LicenseManager(service, key.ExportSubjectPublicKeyInfoPem(), Path.Combine(_dir, "license.token"));
        if (activated)
        {
            // The token carries no machine hashes, so it activates on whatever machine runs the
            // test.
            Assert.True(licenses.Activate(service.IssueToken("BKA-00002", [], key, "batch").Compact).IsActivated);
        }
        var state = new JsonAppStateStore(Path.Combine(_dir, "app-state.json"));
        var route = new GetStartupRouteUseCase(state, licenses);

        // Until FirstRunCompleted is set, the route is Diagnostics whatever the licence.
        Assert.Equal(StartupRoute.Diagnostics, route.Execute(allowTrial));
        // The with expression keeps every other stored state field and sets only
        // FirstRunCompleted.
        state.Save(state.Load() with { FirstRunCompleted = true });
        Assert.Equal(later, route.Execute(allowTrial));
    }
}
