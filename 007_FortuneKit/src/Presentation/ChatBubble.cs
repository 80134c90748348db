/*
 * One bubble of the AI assistant screen: who wrote it and its text.
 */
namespace FortuneKit.Presentation.Models;

/// <summary>AI アシスタント画面の吹き出し 1 件。</summary>
public sealed class ChatBubble
{
    public bool IsUser { get; init; }

    /// <summary>最初の案内の吹き出し。</summary>
    public bool IsWelcome { get; init; }

    public string Text { get; init; } = "";
}
