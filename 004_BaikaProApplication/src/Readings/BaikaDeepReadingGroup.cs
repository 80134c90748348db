/*
 * The deep-reading sections that BaikaDeepReadingSelector builds from the premium text library: a
 * group is one 【heading】 with its passages, an item is one passage's title and body. The heading
 * lists name the sections Build and BuildForCompatibility write, in their order, so callers can
 * pick those sections out of a reading text.
 */
namespace BaikaPro.Application.Readings;

/// <summary>深読みの1節（見出しと項目列）。</summary>
public sealed record BaikaDeepReadingGroup(string Heading, IReadOnlyList<BaikaDeepReadingItem> Items);

/// <summary>深読みの1項目（項目見出しと本文）。</summary>
public sealed record BaikaDeepReadingItem(string Title, string Body);

/// <summary>BaikaDeepReadingSelector が書く節見出し。</summary>
public static class BaikaDeepReadingHeadings
{
    /// <summary>個人鑑定の深読み（Build の8節）。</summary>
    public static readonly IReadOnlyList<string> Personal =
    [
        "本卦と変卦の深読み", "体と用の八卦の深読み", "体用の型の深読み", "互卦と変卦の筋の深読み",
        "体の旺衰段階の深読み", "八卦と人生領域の深読み", "起卦法の深読み", "十応の深読み",
    ];

    /// <summary>相性鑑定の深読み（BuildForCompatibility の3節）。</summary>
    public static readonly IReadOnlyList<string> Compatibility =
    [
        "二人の体の関係の深読み", "共通卦の深読み", "二人の関係と主題の深読み",
    ];
}
