/*
 * The main window. It follows ShellViewModel.SelectedScreen: a screen with a view file shows that
 * view (created once, then kept), the other screens show their DataTemplate from
 * Views/InlineScreens.xaml with the shell as data. SelectTab reaches the fortune view's tabs, and
 * RenderToPng lays the window's content out at a fixed width without showing it and writes a PNG.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BaikaPro.Desktop.Views;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Presentation.ViewModels;

namespace BaikaPro.Desktop;

public partial class MainWindow : Window
{
    /// <summary>RenderToPng の描画幅。</summary>
    private const double RenderWidth = 1280;

    private readonly ShellViewModel _viewModel;
    private readonly Dictionary<AppScreen, UserControl> _views = new();

    public MainWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ShellViewModel.SelectedScreen)) ShowScreen(viewModel.SelectedScreen);
        };
        ShowScreen(viewModel.SelectedScreen);
    }

    /// <summary>運勢画面のタブを位置で選ぶ（画面がまだ開かれていなくても効く）。</summary>
    public void SelectTab(int index) => ((FortuneView)ViewOf(AppScreen.Fortune)!).SelectTab(index);

    /// <summary>ウィンドウを表示せずに幅 1280 × height で配置し、PNG に書き出す。</summary>
    public void RenderToPng(string path, double height)
    {
        Width = RenderWidth;
        Height = height;
        var size = new Size(RenderWidth, height);
        Layout(size);
        // Lets bindings, item containers and templates settle, then lays out once more.
        Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
        Layout(size);

        var bitmap = new RenderTargetBitmap((int)RenderWidth, (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(Root);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        var fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        using var stream = File.Create(fullPath);
        encoder.Save(stream);
    }

    private void Layout(Size size)
    {
        Root.Measure(size);
        Root.Arrange(new Rect(size));
        Root.UpdateLayout();
    }

    private void ShowScreen(AppScreen screen)
    {
        // プレゼンモードはナビを隠して全面に出す。
        Sidebar.Visibility = screen == AppScreen.PresentationMode ? Visibility.Collapsed : Visibility.Visible;
        if (ViewOf(screen) is { } view)
        {
            ScreenHost.ContentTemplate = null;
            ScreenHost.Content = view;
        }
        else
        {
            ScreenHost.ContentTemplate = (DataTemplate)FindResource(screen + "Screen");
            ScreenHost.Content = _viewModel;
        }
    }

    /// <summary>画面の view（view ファイルのない画面は null）。</summary>
    private UserControl? ViewOf(AppScreen screen)
    {
        if (_views.TryGetValue(screen, out var existing)) return existing;
        UserControl? view = screen switch
        {
            AppScreen.FirstRun => new FirstRunView(),
            AppScreen.Intake => new IntakeView(),
            AppScreen.Fortune => new FortuneView(),
            AppScreen.Group => new GroupView(),
            AppScreen.Editor => new EditorView(),
            AppScreen.Pdf => new PdfView(),
            AppScreen.Practice => new PracticeView(),
            AppScreen.Takujitsu => new TakujitsuView(),
            AppScreen.Tools => new ToolsView(),
            AppScreen.RuleSetSettings => new RuleSetSettingsView(),
            AppScreen.Master => new MasterView(),
            AppScreen.Settings => new SettingsView(),
            AppScreen.ReportStudio => new ReportStudioView(),
            AppScreen.LibraryViewer => new LibraryViewerView(),
            AppScreen.LiveCockpit => new LiveCockpitView(),
            AppScreen.MailReadingPack => new MailReadingPackView(),
            AppScreen.PresentationMode => new PresentationModeView(),
            _ => null,
        };
        if (view is not null) _views[screen] = view;
        return view;
    }
}
