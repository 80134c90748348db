/*
 * Background update check. The feed address comes from the FORTUNEKIT_UPDATE_FEED environment
 * variable; without it nothing happens. The feed is a JSON object keyed by product id, each entry
 * {"version": "1.2.0", "url": "<download page>"}. When the entry's version is newer than the running
 * program, the owner window asks whether to open the download page. Failures are silent: the
 * check never blocks or disturbs the window.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Windows;

namespace FortuneKit.Wpf;

public static class UpdatePrompt
{
    /// <summary>更新情報の配信先を与える環境変数。</summary>
    public const string FeedVariable = "FORTUNEKIT_UPDATE_FEED";

    public static void StartBackgroundCheck(Window owner, string productId)
    {
        var feed = Environment.GetEnvironmentVariable(FeedVariable)?.Trim();
        if (string.IsNullOrEmpty(feed)) return;
        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        _ = Task.Run(async () =>
        {
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                var entry = (await http.GetFromJsonAsync<JsonObject>(feed))?[productId];
                if (!Version.TryParse(entry?["version"]?.GetValue<string>(), out var latest) || latest <= current) return;
                var url = entry?["url"]?.GetValue<string>();
                await owner.Dispatcher.InvokeAsync(() =>
                {
                    var answer = MessageBox.Show(owner,
                        $"新しいバージョン {latest} が公開されています（現在 {current}）。\nダウンロードページを開きますか？",
                        "アップデートのお知らせ", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (answer == MessageBoxResult.Yes && !string.IsNullOrWhiteSpace(url))
                    {
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                });
            }
            catch (Exception)
            {
                // 更新確認の失敗は起動と操作に影響させない。
            }
        });
    }
}
