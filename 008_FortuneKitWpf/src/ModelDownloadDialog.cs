/*
 * First-start check of the local AI model. When the model file is missing and the settings carry a
 * download address, the user is asked whether to fetch it now or to go on without AI; a small
 * window shows the download, which is written beside the model as a .part file and moved into place
 * when complete. Closing the window cancels. The app's ShutdownMode is held at OnExplicitShutdown
 * meanwhile, so closing this window before the main window exists does not end the app.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

public static class ModelDownloadDialog
{
    /// <summary>モデルがなくダウンロード元があるときだけ、取得するか AI なしで続けるかを尋ねる。</summary>
    public static void EnsureModel(LocalAiOptions options)
    {
        if (File.Exists(options.ModelPath) || string.IsNullOrWhiteSpace(options.ModelDownloadUrl)) return;
        var app = System.Windows.Application.Current;
        var mode = app.ShutdownMode;
        app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        try
        {
            var answer = MessageBox.Show(
                "AI機能で使うモデルファイルがこのPCにありません。\n今ダウンロードしますか？\n\n「いいえ」を選ぶとAIなしで起動します（あとから再起動すれば取得できます）。",
                "AIモデルの確認", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Yes)
            {
                Download(options.ModelDownloadUrl, options.ModelPath);
            }
        }
        finally
        {
            app.ShutdownMode = mode;
        }
    }

    private static void Download(string url, string modelPath)
    {
        var status = new TextBlock { Text = "ダウンロードを準備しています…", Margin = new Thickness(0, 0, 0, 8) };
        var bar = new ProgressBar { Height = 16, Minimum = 0, Maximum = 100 };
        var window = new Window
        {
            Title = "AIモデルのダウンロード",
            Width = 420,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new StackPanel { Margin = new Thickness(16), Children = { status, bar } },
        };
        using var cancel = new CancellationTokenSource();
        string? error = null;
        window.Closing += (_, _) => cancel.Cancel();
        window.Loaded += async (_, _) =>
        {
            try
            {
                await FetchAsync(url, modelPath, (done, total) =>
                {
                    bar.IsIndeterminate = total is null;
                    if (total is > 0) bar.Value = done * 100.0 / total.Value;
                    status.Text = $"ダウンロード中… {done / 1048576} MB" + (total is > 0 ? $" / {total.Value / 1048576} MB" : "");
                }, cancel.Token);
            }
            catch (Exception ex) when (!cancel.IsCancellationRequested)
            {
                error = ex.Message;
            }
            catch (OperationCanceledException)
            {
            }
            if (!cancel.IsCancellationRequested) window.Close();
        };
        window.ShowDialog();
        if (error is not null)
        {
            MessageBox.Show("モデルを取得できませんでした。AIなしで起動します。\n" + error, "AIモデルのダウンロード",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static async Task FetchAsync(string url, string modelPath, Action<long, long?> progress, CancellationToken token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(modelPath))!);
        var part = modelPath + ".part";
        using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();
        var total = response.Content.Headers.ContentLength;
        await using (var source = await response.Content.ReadAsStreamAsync(token))
        await using (var target = File.Create(part))
        {
            var buffer = new byte[1 << 16];
            long done = 0;
            var lastShown = 0L;
            int read;
            while ((read = await source.ReadAsync(buffer, token)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), token);
                done += read;
                if (done - lastShown >= 1 << 20)
                {
                    progress(done, total);
                    lastShown = done;
                }
            }
        }
        File.Move(part, modelPath, overwrite: true);
    }
}
