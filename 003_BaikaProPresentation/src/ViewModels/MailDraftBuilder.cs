/*
 * Builds a mail draft from reading text by choosing whole sections until their combined length
 * reaches a band around a target character count. Build splits the text into sections, drops empty
 * and excluded ones, then adds sections whose headings match the category's priority keywords, in
 * keyword order. If the total is still short, it fills with the remaining sections in their
 * original order. The chosen sections are then joined back in their original order.
 * ResolveCategoryFromLoose maps free-form topic names to a category, and anything it cannot match
 * falls back to general.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaikaPro.Presentation.ViewModels;

public static class MailDraftBuilder
{
    /// <summary>
    /// Puts the category's own keywords before the shared ones. Repeated keywords are harmless
    /// because sections already used are skipped.
    /// </summary>
    private static string[] Prepend(string[] head, string[] tail) =>
        head.Concat(tail).ToArray();

    /// <summary>
    /// The bare "テーマ別：" entry matches every themed heading, so after the category's own theme,
    /// other theme sections become candidates too.
    /// </summary>
    private static readonly string[] CoreFillerKeywords = new[]
        { "本卦・互卦・変卦", "体用判定", "互変の読み", "旺衰の読み", "応期の目安", "総合所見", "テーマ別：総合", "テーマ別：", "深読み" };

    public sealed record CategoryOption(string Id, string Label, IReadOnlyList<string> PriorityKeywords);

    /// <summary>
    /// Categories[0] must stay "general", because every unresolved id or name falls back to index
    /// 0.
    /// </summary>
    public static readonly IReadOnlyList<CategoryOption> Categories = new[]
    {
        new CategoryOption("general", "総合",       Prepend(new[] { "テーマ別：総合", "総合所見" }, CoreFillerKeywords)),
        new CategoryOption("love",    "恋愛・結婚",  Prepend(new[] { "テーマ別：恋愛", "体用の型の深読み" }, CoreFillerKeywords)),
        new CategoryOption("work",    "仕事・転職",  Prepend(new[] { "テーマ別：仕事", "体用の型の深読み" }, CoreFillerKeywords)),
        new CategoryOption("people",  "対人",       Prepend(new[] { "テーマ別：対人", "体と用の八卦の深読み" }, CoreFillerKeywords)),
        new CategoryOption("money",   "金運",       Prepend(new[] { "テーマ別：金運", "応期の目安" }, CoreFillerKeywords)),
        new CategoryOption("health",  "健康",       Prepend(new[] { "テーマ別：健康", "体の旺衰段階の深読み" }, CoreFillerKeywords)),
    };

    /// <summary>
    /// Sections whose headings contain these keywords are removed before selection, so they never
    /// appear, not even as the fallback pick.
    /// </summary>
    private static readonly string[] ExcludedKeywords = new[] { "起卦の根拠", "外応の読み", "ご利用にあたって" };

    /// <summary>
    /// Matches the id exactly and is case-sensitive. Any unknown id gives general.
    /// </summary>
    public static CategoryOption ResolveCategory(string categoryId) =>
        Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// テンプレ上の日本語カテゴリ名 (「結婚」「転職」など) や、英語ID以外の
    ///   緩い指定を、確実にカテゴリ値へ変換する。AIが別名で返してきても破綻しない。
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Categories[0];
        var trimmed = text.Trim();

        // 1) 英語ID
        var byId = Categories.FirstOrDefault(c => c.Id.Equals(trimmed, StringComparison.OrdinalIgnoreCase));
        // The id check ignores case, so "LOVE" resolves to love.
        if (byId is not null) return byId;

        // 2) ラベルに含まれる（例: "恋愛・結婚" is substring of label or contains label）
        var byLabel = Categories.FirstOrDefault(c =>
            c.Label.Contains(trimmed, StringComparison.Ordinal) || trimmed.Contains(c.Label, StringComparison.Ordinal));
        if (byLabel is not null) return byLabel;

        // 3) テンプレ上の別名
        return trimmed switch
        {
            "結婚" or "恋愛" => Categories.First(c => c.Id == "love"),
            "転職" or "仕事" => Categories.First(c => c.Id == "work"),
            "人間関係" or "relation" => Categories.First(c => c.Id == "people"),
            "お金" => Categories.First(c => c.Id == "money"),
            _ => Categories[0],
        };
    }

    public sealed record MailDraftResult(
        string Text,
        int CharCount,
        int TargetChars,
        int LowerBound,
        int UpperBound,
        IReadOnlyList<string> UsedHeadings);

    public static MailDraftResult Build(string readingText, string categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);
        var sections = BaikaPro.Application.Readings.ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => !ExcludedKeywords.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
            .ToList();

        // Example: a target of 1000 gives a lower bound of 850 and an upper bound of 1150.
        var lowerBound = (int)Math.Floor(targetChars * 0.85);
        var upperBound = (int)Math.Ceiling(targetChars * 1.15);
        var usedIndex = new HashSet<int>();
        var total = 0;

        // A section that would go past the upper bound is skipped, but later, shorter sections can
        // still fit.
        void TryAdd(int i)
        {
            if (usedIndex.Contains(i)) return;
            var add = SectionLength(sections[i]);
            if (total + add > upperBound) return;
            usedIndex.Add(i);
            total += add;
        }

        // priority keywords first (in priority order)
        foreach (var kw in category.PriorityKeywords)
        {
            // The lower-bound check runs only between keywords, so a single keyword can add
            // several matching sections.
            if (total >= lowerBound) break;
            for (int i = 0; i < sections.Count; i++)
            {
                if (usedIndex.Contains(i)) continue;
                if (sections[i].Heading.Contains(kw, StringComparison.Ordinal))
                    TryAdd(i);
            }
        }

        // fill with remaining
        if (total < lowerBound)
        {
            // Fills in document order and stops as soon as the lower bound is reached.
            for (int i = 0; i < sections.Count && total < lowerBound; i++)
                TryAdd(i);
        }

        // safety: at least one section
        if (usedIndex.Count == 0 && sections.Count > 0)
            usedIndex.Add(Enumerable.Range(0, sections.Count).MinBy(i => SectionLength(sections[i])));

        // original order
        var picked = sections.Where((_, i) => usedIndex.Contains(i)).ToList();
        // CharCount is measured on this joined text, so it exceeds the budgeted total by 2 for
        // each extra section. For example, three sections budgeted at 900 produce 904 characters.
        var text = string.Join("\n\n", picked.Select(s => s.Heading + "\n" + s.Body));

        return new MailDraftResult(
            text,
            text.Length,
            targetChars,
            lowerBound,
            upperBound,
            picked.Select(s => s.Heading).ToList());
    }

    // heading + separator + body.
    private static int SectionLength((string Heading, string Body) section) =>
        section.Heading.Length + 1 + section.Body.Length;
}
