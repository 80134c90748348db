/*
 * Drafts an SNS announcement post from the topic summary of the current reading, starting from
 * the hashtag seeds and keeping the forbidden terms out. The result's Mode is the status text.
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

public sealed class GenerateSocialPostUseCase(ISocialPostGenerator generator)
{
    public Task<LocalAiResult> ExecuteAsync(string topicSummary, IReadOnlyList<string> hashtagSeeds, IReadOnlyList<string> forbiddenTerms, CancellationToken cancellationToken = default)
        => generator.GenerateAsync(new SocialPostRequest(topicSummary, hashtagSeeds, forbiddenTerms), cancellationToken);
}
