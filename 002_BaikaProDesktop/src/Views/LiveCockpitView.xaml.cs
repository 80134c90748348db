/*
 * Ticks the live cockpit once per second on the UI thread while this control is loaded, and stops
 * both timers when it unloads.
 */
using BaikaPro.Presentation.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BaikaPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    private readonly DispatcherTimer _timer;

    public LiveCockpitView()
    {
        InitializeComponent();
        _timer = new DispatcherTimer { Interval = System.TimeSpan.FromSeconds(1) };
        _timer.Tick += (_, _) =>
        {
            // The tick is skipped whenever the DataContext is not a ShellViewModel.
            if (DataContext is ShellViewModel shell) shell.LiveCockpit.Tick();
        };
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) =>
        {
            _timer.Stop();
            // Also stops the view model's own timer through its command.
            if (DataContext is ShellViewModel shell) shell.LiveCockpit.StopTimerCommand.Execute(null);
        };
    }
}
