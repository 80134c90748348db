/*
 * Asks the in-app AI assistant one question under the system prompt the screen builds (usage
 * rules, glossary rows, the current chart), and returns its answer or the unavailable message.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

public sealed class AskAiAssistantUseCase(ILocalAiChat chat)
{
    public Task<string> ExecuteAsync(string systemPrompt, string question, CancellationToken cancellationToken = default)
        => chat.AskAsync(systemPrompt, question, cancellationToken);
}
