/*
 * Decides the screen the app opens on: the first-run diagnostics once, then the activation screen
 * while the copy is locked (not activated and trial use not allowed), else the dashboard.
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

    /// <summary>The first run is recorded as done when its route is handed out, so it is shown once.</summary>
    public StartupRoute Execute(bool allowTrialUsage)
    {
        var state = _appState.Load();
        if (!state.FirstRunCompleted)
        {
            _appState.Save(state with { FirstRunCompleted = true });
            return StartupRoute.Diagnostics;
        }
        return _licenses.GetStatus().IsActivated || allowTrialUsage ? StartupRoute.Dashboard : StartupRoute.Activation;
    }
}
