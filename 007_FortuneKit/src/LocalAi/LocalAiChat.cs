/*
 * The in-app AI consultation. LocalAiChatService sends the caller's system prompt and question to
 * the local llama-server and returns its answer, or a fixed message when the AI cannot answer.
 */
namespace FortuneKit.LocalAi;

public interface ILocalAiChat
{
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default);
}

public sealed class LocalAiChatService(LlamaServerHost host, string unavailableMessage) : ILocalAiChat
{
    /// <summary>Returns the unavailable message when the server is missing or gives no answer.</summary>
    public async Task<string> AskAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
        => await host.TryChatAsync(systemPrompt, question, cancellationToken) ?? unavailableMessage;
}
