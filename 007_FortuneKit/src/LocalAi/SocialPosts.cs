/*
 * Drafts of an SNS announcement post about the current reading. The llama-server generator asks
 * the local AI for the body and falls back to the offline composer when the AI is unavailable,
 * gives no answer, or uses a forbidden term. Both paths end the post with the hashtag seeds, and
 * neither lets a forbidden term (client names, the question, assertive words) into the draft.
 */
namespace FortuneKit.LocalAi;

/// <summary>What a post is about, the tags it starts from, and the words it must not contain.</summary>
public sealed record SocialPostRequest(string TopicSummary, IReadOnlyList<string> HashtagSeeds, IReadOnlyList<string> ForbiddenTerms);

public interface ISocialPostGenerator
{
    Task<LocalAiResult> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default);
}

public sealed class OfflineSocialPostComposer
{
    /// <summary>
    /// Builds the post from fixed sentences around the topic summary; a forbidden term that still
    /// occurs (for example inside the topic) is cut out.
    /// </summary>
    public LocalAiResult Compose(SocialPostRequest request)
    {
        var body = request.TopicSummary.Trim() + "\n"
            + "今日の卦から、物事の流れと向き合い方を静かに読み解いています。\n"
            + "※占いは傾向を知るための参考情報としてお楽しみください。";
        return new LocalAiResult(Finish(body, request), "AIを使わずに定型文で投稿案を作成しました。");
    }

    /// <summary>Removes every forbidden term from the body and appends the hashtag line.</summary>
    internal static string Finish(string body, SocialPostRequest request)
    {
        foreach (var term in request.ForbiddenTerms.Where(t => !string.IsNullOrWhiteSpace(t)))
        {
            body = body.Replace(term, "", StringComparison.Ordinal);
        }
        var tags = string.Join(" ", request.HashtagSeeds.Select(s => "#" + string.Concat(s.Where(c => !char.IsWhiteSpace(c)))));
        return (body.Trim() + "\n\n" + tags).Replace("\n", Environment.NewLine);
    }
}

public sealed class LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer offline) : ISocialPostGenerator
{
    public async Task<LocalAiResult> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        var instruction = "あなたは占い師のSNS告知投稿を書く日本語の編集者です。渡された鑑定の主題をもとに、"
            + "140字程度の投稿本文を1つだけ書いてください。個人名・相談内容は書かず、未来や成果を断定しないこと。"
            + "ハッシュタグと前置きは付けず、本文のみを出力すること。次の語は使わないこと: "
            + string.Join("、", request.ForbiddenTerms);
        var reply = await host.TryChatAsync(instruction, request.TopicSummary, cancellationToken);
        if (reply is null || request.ForbiddenTerms.Any(t => !string.IsNullOrWhiteSpace(t) && reply.Contains(t, StringComparison.Ordinal)))
        {
            return offline.Compose(request);
        }
        return new LocalAiResult(OfflineSocialPostComposer.Finish(reply, request), "ローカルAIで投稿案を作成しました。");
    }
}
