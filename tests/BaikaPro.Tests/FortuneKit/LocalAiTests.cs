/*
 * FortuneKit.LocalAi with the llama-server stand-in as the server, and without any server: the
 * polish, chat and social-post jobs take their answer from the server when it runs and from the
 * offline paths when it does not, and the host stops the server process on dispose.
 */
using System.Net;
using System.Net.Sockets;
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;

namespace BaikaPro.Tests.FortuneKit;

public sealed class LocalAiTests : IDisposable
{
    /// <summary>
    /// The offline polisher appends this notice to the text.
    /// </summary>
    private const string Notice = "本鑑定は梅花心易上の傾向整理としてお読みください。";
    /// <summary>
    /// The executable is expected beside the test binaries, with ".exe" added only on Windows.
    /// </summary>
    private static readonly string StandIn = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server");
    /// <summary>
    /// The seeds become the trailing hashtags. "梅花 易数" comes out as "#梅花易数", so the space is
    /// removed.
    /// </summary>
    private static readonly string[] Seeds = { "梅花心易", "梅花 易数" };
    private readonly string _dir = Directory.CreateTempSubdirectory("localai-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private (LlamaServerHost Host, int Port) Host(string executable)
    {
        var model = Path.Combine(_dir, "model.gguf");
        // The model file is empty, so its path exists for the host.
        File.WriteAllText(model, "");
        // Binding to port 0 lets the system choose a free loopback port. The port is released so
        // the server can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return (new LlamaServerHost(new LocalAiOptions(executable, model, port)), port);
    }

    /// <summary>
    /// Each use case wraps the same host with its own fallback: the offline polisher with the
    /// notice, a fixed chat message, or the offline composer.
    /// </summary>
    private static (PolishReadingTextUseCase, AskAiAssistantUseCase, GenerateSocialPostUseCase) UseCases(LlamaServerHost host)
        => (new PolishReadingTextUseCase(new LlamaServerTextPolisher(host, "整えてください。", new OfflineTextPolisher(Notice))),
            new AskAiAssistantUseCase(new LocalAiChatService(host, "AIは利用できません。")),
            new GenerateSocialPostUseCase(new LlamaServerSocialPostGenerator(host, new OfflineSocialPostComposer())));

    [Fact]
    public async Task WithTheServer_AnswersComeFromIt_AndDisposeStopsIt()
    {
        var (host, port) = Host(StandIn);
        var (polish, ask, social) = UseCases(host);
        Assert.True(host.IsAvailable());

        var polished = await polish.ExecuteAsync("【本卦】乾為天");
        // The server's reply is the input behind its bracketed prefix. The Mode text shows that
        // the answer came from the local AI.
        Assert.Equal("[llama-server stand-in] 【本卦】乾為天", polished.Text);
        Assert.Contains("ローカルAI", polished.Mode);
        Assert.Equal("[llama-server stand-in] 体用って何？", await ask.ExecuteAsync("用語を説明してください。", "体用って何？"));
        // The reply contains neither forbidden term, so it is kept. The seed hashtags are added at
        // its end.
        var post = await social.ExecuteAsync("梅花心易｜本卦 乾為天｜比和", Seeds, new[] { "絶対", "花子" });
        Assert.StartsWith("[llama-server stand-in] 梅花心易｜本卦 乾為天｜比和", post.Text);
        Assert.EndsWith("#梅花心易 #梅花易数", post.Text);
        Assert.Contains("ローカルAI", post.Mode);

        // A server answer that holds a forbidden term is dropped for the offline draft.
        var guarded = await social.ExecuteAsync("花子さんの本卦 乾為天", Seeds, new[] { "花子" });
        Assert.DoesNotContain("花子", guarded.Text);
        Assert.DoesNotContain("stand-in", guarded.Text);

        // After Dispose, connecting to the port throws, which shows the server process has
        // stopped.
        host.Dispose();
        using var client = new TcpClient();
        await Assert.ThrowsAnyAsync<SocketException>(() => client.ConnectAsync(IPAddress.Loopback, port));
    }

    [Fact]
    public async Task WithoutTheExecutable_TheOfflinePathsAnswer()
    {
        // The path points to a file that does not exist, so IsAvailable is false and every job
        // takes its offline path.
        using var host = Host(Path.Combine(_dir, "missing-llama-server")).Host;
        var (polish, ask, social) = UseCases(host);
        Assert.False(host.IsAvailable());

        var polished = await polish.ExecuteAsync("【本卦】乾為天  \n\n\n\n【体用】比和");
        // Offline polishing trims trailing spaces and collapses runs of blank lines into one. It
        // joins the lines with Environment.NewLine and appends the notice after a blank line.
        Assert.Equal(string.Join(Environment.NewLine, "【本卦】乾為天", "", "【体用】比和", "", Notice), polished.Text);
        Assert.Contains("オフライン", polished.Mode);
        // With no server, chat answers with the configured message.
        Assert.Equal("AIは利用できません。", await ask.ExecuteAsync("用語を説明してください。", "体用って何？"));
        var post = await social.ExecuteAsync("梅花心易｜本卦 乾為天｜比和", Seeds, new[] { "比和" });
        Assert.StartsWith("梅花心易｜本卦 乾為天｜", post.Text);
        // The offline composer removes the forbidden "比和" but keeps the text up to its last "｜",
        // then adds the hashtags.
        Assert.DoesNotContain("比和", post.Text);
        Assert.EndsWith("#梅花心易 #梅花易数", post.Text);
    }

    [Fact]
    public async Task OfflinePolisher_AddsTheNoticeOnlyOnce()
    {
        // Text that already ends with the notice is returned unchanged, with no second copy added.
        var text = "【本卦】乾為天" + Environment.NewLine + Environment.NewLine + Notice;
        Assert.Equal(text, (await new OfflineTextPolisher(Notice).PolishAsync(text)).Text);
    }

    [Theory]
    [InlineData(" /opt/llama/llama-server ", "/opt/llama/llama-server")]
    [InlineData("  ", "default-server")]
    public void Options_TheEnvironmentVariableReplacesTheExecutable(string value, string expected)
    {
        // The environment variable is process-wide, so the finally block clears it again.
        Environment.SetEnvironmentVariable(LocalAiOptions.ServerExecutableVariable, value);
        try
        {
            // The value is trimmed. A value of only spaces falls back to the default path passed
            // to Create.
            Assert.Equal(expected, LocalAiOptions.Create("default-server", "model.gguf", 8080).ServerExecutablePath);
        }
        finally
        {
            Environment.SetEnvironmentVariable(LocalAiOptions.ServerExecutableVariable, null);
        }
    }
}
