/*
 * Decides the screen the app opens on: the diagnostics until the app state records the first run
 * as completed, then the activation screen while the copy is locked (not activated and trial use
 * not allowed), else the dashboard.
 */
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

public enum StartupRoute
{
    Diagnostics,
    Activation,
    Dashboard,
}

public sealed class GetStartupRouteUseCase
{
    private readonly IAppStateStore _appState;
    private readonly ILicenseManager _licenses;

    public GetStartupRouteUseCase(IAppStateStore appState, ILicenseManager licenses)
    {
        _appState = appState;
        _licenses = licenses;
    }

    public StartupRoute Execute(bool allowTrialUsage)
    {
        if (!_appState.Load().FirstRunCompleted)
        {
            return StartupRoute.Diagnostics;
        }
        return _licenses.GetStatus().IsActivated || allowTrialUsage ? StartupRoute.Dashboard : StartupRoute.Activation;
    }
}
