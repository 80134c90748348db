/*
 * Runs llama.cpp's llama-server as a child process and talks to it over HTTP. The server is
 * started on 127.0.0.1 at the first request, the host waits until /health answers, and every
 * request goes to the OpenAI-style /v1/chat/completions endpoint. Dispose stops the process. One
 * host is shared by the polisher, the chat service and the social-post generator.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace FortuneKit.LocalAi;

public sealed class LlamaServerHost : IDisposable
{
    private static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(2);

    private readonly LocalAiOptions _options;
    private readonly HttpClient _http;
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private Process? _process;

    public LlamaServerHost(LocalAiOptions options)
    {
        _options = options;
        _http = new HttpClient
        {
            BaseAddress = new Uri($"http://127.0.0.1:{options.Port}/"),
            Timeout = TimeSpan.FromMinutes(5),
        };
    }

    /// <summary>True when both the server executable and the model file exist.</summary>
    public bool IsAvailable()
        => File.Exists(_options.ServerExecutablePath) && File.Exists(_options.ModelPath);

    /// <summary>
    /// Sends one system and one user message and returns the reply text, or null when the AI is
    /// unavailable, the server does not come up, or the request fails.
    /// </summary>
    public async Task<string?> TryChatAsync(string systemPrompt, string userText, CancellationToken cancellationToken = default)
    {
        if (!IsAvailable())
        {
            return null;
        }
        try
        {
            await EnsureStartedAsync(cancellationToken);
            var body = new JsonObject
            {
                ["messages"] = new JsonArray(
                    new JsonObject { ["role"] = "system", ["content"] = systemPrompt },
                    new JsonObject { ["role"] = "user", ["content"] = userText }),
                ["temperature"] = 0.3,
                ["stream"] = false,
            };
            using var response = await _http.PostAsJsonAsync("v1/chat/completions", body, cancellationToken);
            response.EnsureSuccessStatusCode();
            var reply = await response.Content.ReadFromJsonAsync<JsonObject>(cancellationToken);
            var text = reply?["choices"]?[0]?["message"]?["content"]?.GetValue<string>();
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return null;
        }
    }

    private async Task EnsureStartedAsync(CancellationToken cancellationToken)
    {
        await _startLock.WaitAsync(cancellationToken);
        try
        {
            if (_process is { HasExited: false })
            {
                return;
            }
            _process?.Dispose();
            var start = new ProcessStartInfo(_options.ServerExecutablePath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            foreach (var arg in new[] { "-m", _options.ModelPath, "--host", "127.0.0.1", "--port", _options.Port.ToString() })
            {
                start.ArgumentList.Add(arg);
            }
            _process = Process.Start(start) ?? throw new InvalidOperationException("llama-server did not start.");

            // llama-server answers /health with 503 while the model loads and with 200 once ready.
            var deadline = DateTime.UtcNow + StartTimeout;
            while (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                try
                {
                    using var health = await _http.GetAsync("health", cancellationToken);
                    if (health.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (HttpRequestException)
                {
                    // Not listening yet.
                }
                await Task.Delay(250, cancellationToken);
            }
            Stop();
            throw new TimeoutException("llama-server did not become ready.");
        }
        finally
        {
            _startLock.Release();
        }
    }

    private void Stop()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
        }
        _process?.Dispose();
        _process = null;
    }

    public void Dispose()
    {
        Stop();
        _http.Dispose();
        _startLock.Dispose();
    }
}
