/*
 * Polishing of a reading text. LlamaServerTextPolisher asks the local llama-server to rewrite the
 * text under a fixed instruction and hands the text to its fallback when the AI is unavailable or
 * gives no answer. OfflineTextPolisher works without AI: it tidies spacing and blank lines and
 * closes the text with a fixed notice.
 */
using System.Text.RegularExpressions;

namespace FortuneKit.LocalAi;

/// <summary>A text produced by the local AI or its offline path; Mode says which path answered.</summary>
public sealed record LocalAiResult(string Text, string Mode);

public interface ILocalTextPolisher
{
    Task<LocalAiResult> PolishAsync(string text, CancellationToken cancellationToken = default);
}

public sealed class LlamaServerTextPolisher(LlamaServerHost host, string systemInstruction, ILocalTextPolisher fallback) : ILocalTextPolisher
{
    public async Task<LocalAiResult> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        var reply = await host.TryChatAsync(systemInstruction, text, cancellationToken);
        return reply is null
            ? await fallback.PolishAsync(text, cancellationToken)
            : new LocalAiResult(reply, "ローカルAIで鑑定文を整えました。");
    }
}

public sealed partial class OfflineTextPolisher(string notice) : ILocalTextPolisher
{
    /// <summary>
    /// Trims each line's trailing spaces, folds runs of blank lines into one, and appends the
    /// notice as the last paragraph unless the text already contains it.
    /// </summary>
    public Task<LocalAiResult> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n').Select(l => l.TrimEnd());
        var tidy = BlankRuns().Replace(string.Join("\n", lines), "\n\n").Trim();
        if (!tidy.Contains(notice, StringComparison.Ordinal))
        {
            tidy += "\n\n" + notice;
        }
        return Task.FromResult(new LocalAiResult(tidy.Replace("\n", Environment.NewLine), "AIを使わずに体裁のみ整えました（オフライン）。"));
    }

    [GeneratedRegex("\n{3,}")]
    private static partial Regex BlankRuns();
}
