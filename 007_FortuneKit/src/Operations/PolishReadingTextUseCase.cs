/*
 * Polishes a reading text for the editor through the local text polisher (AI, or its offline
 * fallback). The result's Mode tells the status line which path answered.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

public sealed class PolishReadingTextUseCase(ILocalTextPolisher polisher)
{
    public Task<LocalAiResult> ExecuteAsync(string text, CancellationToken cancellationToken = default)
        => polisher.PolishAsync(text, cancellationToken);
}
