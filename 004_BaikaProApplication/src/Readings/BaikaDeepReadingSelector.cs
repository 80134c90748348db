/*
 * Turns a computed reading into interpretive passages in four steps: map its values to string
 * keys, look those keys up in the text libraries, group the hits into titled sections, and write
 * the sections as plain text. Each key helper returns null for input it does not know, and every
 * selector treats null as "skip this lookup", so unknown values never throw. Build,
 * BuildForCompatibility and BuildForLifetimeBlocks all reuse the same selectors, and AddGroup
 * silently drops any section that found nothing. The class holds no mutable state between calls,
 * so these methods can be called in any order; AppendTo renders whatever group list it is given.
 */
namespace BaikaPro.Application.Readings;

using System.Text;

/// <summary>鑑定結果から深読み辞書の項目を選び、節ごとにまとめる。</summary>
public static class BaikaDeepReadingSelector
{
    /// <summary>
    /// Theme id added after the basic themes for personal readings. It is also its own library key,
    /// so ThemeKey maps it to itself.
    /// </summary>
    public const string ThemeDecision = "decision";

    /// <summary>個人鑑定で引く主題の順序（基本主題＋決断）。</summary>
    public static readonly IReadOnlyList<string> PersonalThemes =
        [.. BaikaTextKeys.Themes, ThemeDecision];

    /// <summary>
    /// Maps a trigram name to its library key. Any other string, including an empty one, yields
    /// null, and callers then skip that trigram's lookup.
    /// </summary>
    public static string? TrigramKey(string trigramName) => trigramName switch
    {
        "乾" => "ken",
        "兌" => "da",
        "離" => "ri",
        "震" => "shin",
        "巽" => "son",
        "坎" => "kan",
        "艮" => "gon",
        "坤" => "kon",
        _ => null,
    };

    /// <summary>
    /// Library key for a body/use relation. A value outside these five cases gives null, and the
    /// selectors then return no entries for it.
    /// </summary>
    public static string? RelationKey(Core.Domain.TiYongRelation relation) => relation switch
    {
        Core.Domain.TiYongRelation.YongShengTi => "yongshengti",
        Core.Domain.TiYongRelation.BiHe => "bihe",
        Core.Domain.TiYongRelation.TiKeYong => "tikeyong",
        Core.Domain.TiYongRelation.TiShengYong => "tishengyong",
        Core.Domain.TiYongRelation.YongKeTi => "yongketi",
        _ => null,
    };

    /// <summary>
    /// Only the four roles looked up by TrigramRoleEntries have keys here. The changed roles fall
    /// through to null.
    /// </summary>
    public static string? TrigramRoleKey(Core.Domain.TrigramRoleKind kind) => kind switch
    {
        Core.Domain.TrigramRoleKind.Ti => "ti",
        Core.Domain.TrigramRoleKind.Yong => "yong",
        Core.Domain.TrigramRoleKind.TiHu => "tihu",
        Core.Domain.TrigramRoleKind.YongHu => "yonghu",
        _ => null,
    };

    /// <summary>
    /// Accepts only these ids and passes them through unchanged. It acts as a whitelist, so a theme
    /// id not listed here never reaches a library lookup.
    /// </summary>
    public static string? ThemeKey(string themeId) => themeId switch
    {
        "general" => "general",
        "love" => "love",
        "work" => "work",
        "people" => "people",
        "money" => "money",
        "health" => "health",
        ThemeDecision => ThemeDecision,
        _ => null,
    };

    /// <summary>
    /// Unlike TrigramRoleKey, this covers the two changed roles and not Ti or Yong, matching the
    /// four rows built in HuHenPathEntries.
    /// </summary>
    public static string? HuHenRoleKey(Core.Domain.TrigramRoleKind kind) => kind switch
    {
        Core.Domain.TrigramRoleKind.TiHu => "tihu",
        Core.Domain.TrigramRoleKind.YongHu => "yonghu",
        Core.Domain.TrigramRoleKind.ChangedTi => "chti",
        Core.Domain.TrigramRoleKind.ChangedYong => "chyong",
        _ => null,
    };

    /// <summary>
    /// Key for the seasonal strength stage of a trigram, used together with the body trigram key in
    /// WangShuaiEntries.
    /// </summary>
    public static string? WangShuaiKey(Core.Domain.WangShuai state) => state switch
    {
        Core.Domain.WangShuai.Wang => "wang",
        Core.Domain.WangShuai.Xiang => "xiang",
        Core.Domain.WangShuai.Xiu => "xiu",
        Core.Domain.WangShuai.Qiu => "qiu",
        Core.Domain.WangShuai.Si => "si",
        _ => null,
    };

    /// <summary>
    /// Every listed cast method has its own key. An unlisted value gives null, and
    /// CastMethodEntries then returns an empty list.
    /// </summary>
    public static string? CastMethodKey(Core.Domain.CastMethod method) => method switch
    {
        Core.Domain.CastMethod.Time => "time",
        Core.Domain.CastMethod.Number2 => "number2",
        Core.Domain.CastMethod.Number3 => "number3",
        Core.Domain.CastMethod.ObjectCount => "object",
        Core.Domain.CastMethod.Sound => "sound",
        Core.Domain.CastMethod.Characters => "characters",
        Core.Domain.CastMethod.Measure => "measure",
        Core.Domain.CastMethod.Direction => "direction",
        Core.Domain.CastMethod.Manual => "manual",
        Core.Domain.CastMethod.Random => "random",
        _ => null,
    };

    /// <summary>
    /// Maps an external omen kind label to its key. Labels outside these ten, such as a response
    /// whose Kind was never filled, give null and are skipped.
    /// </summary>
    public static string? ExternalKindKey(string kind) => kind switch
    {
        "方応" => "fang",
        "日応" => "ri",
        "刻応" => "ke",
        "外応" => "wai",
        "天時応" => "tianshi",
        "地理応" => "dili",
        "人事応" => "renshi",
        "動物応" => "dongwu",
        "静物応" => "jingwu",
        "言語応" => "yanyu",
        _ => null,
    };

    /// <summary>
    /// Returns at most two entries, primary first and then changed. A hexagram number with no
    /// library entry simply leaves its slot out.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> HexagramRoleEntries(Core.Domain.BaikaReading reading)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var hexagrams = reading.Hexagrams;
        AddIfFound(entries, Text.Library.HexagramRoleLibrary.Find(hexagrams.Primary.No, "primary"));
        AddIfFound(entries, Text.Library.HexagramRoleLibrary.Find(hexagrams.Changed.No, "changed"));
        return entries;
    }

    public static IReadOnlyList<Text.Library.PremiumReadingEntry> TrigramRoleEntries(Core.Domain.BaikaReading reading)
    {
        var analysis = reading.Analysis;
        var entries = new List<Text.Library.PremiumReadingEntry>();

        // The order Ti, Yong, TiHu, YongHu fixes the order of items in the section.
        foreach (var role in new[] { analysis.Ti, analysis.Yong, analysis.TiHu, analysis.YongHu })
        {
            var trigram = TrigramKey(role.Trigram.Name);
            var kind = TrigramRoleKey(role.Kind);
            // A trigram name or role with no key skips only that role; the other roles are still
            // looked up.
            if (trigram is null || kind is null)
            {
                continue;
            }

            AddIfFound(entries, Text.Library.TrigramRoleLibrary.Find(trigram, kind));
        }

        return entries;
    }

    /// <summary>
    /// Entries follow the order of themeIds. Ids rejected by ThemeKey and themes with no text for
    /// this relation are dropped.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> TiYongThemeEntries(
        Core.Domain.TiYongRelation relation,
        IEnumerable<string> themeIds)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var relationKey = RelationKey(relation);
        // An unmapped relation means no library text can match, so the themes are not scanned.
        if (relationKey is null)
        {
            return entries;
        }

        foreach (var themeId in themeIds)
        {
            var theme = ThemeKey(themeId);
            if (theme is not null)
            {
                AddIfFound(entries, Text.Library.TiYongThemeLibrary.Find(relationKey, theme));
            }
        }

        return entries;
    }

    /// <summary>
    /// Each row pairs a role with a relation to the body trigram, and both must map to keys before
    /// the lookup runs.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> HuHenPathEntries(Core.Domain.BaikaReading reading)
    {
        var analysis = reading.Analysis;
        var entries = new List<Text.Library.PremiumReadingEntry>();

        foreach (var (kind, relation) in new[]
        {
            (Core.Domain.TrigramRoleKind.TiHu, analysis.TiHu.RelationToTi),
            (Core.Domain.TrigramRoleKind.YongHu, analysis.YongHu.RelationToTi),
            (Core.Domain.TrigramRoleKind.ChangedTi, analysis.ChangedTi.RelationToTi),
            (Core.Domain.TrigramRoleKind.ChangedYong, analysis.ChangedYong.RelationToTi),
        })
        {
            var role = HuHenRoleKey(kind);
            var relationKey = RelationKey(relation);
            if (role is not null && relationKey is not null)
            {
                AddIfFound(entries, Text.Library.HuHenPathLibrary.Find(role, relationKey));
            }
        }

        return entries;
    }

    /// <summary>
    /// Yields at most one entry: the text for the body trigram's name combined with its strength
    /// stage.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> WangShuaiEntries(Core.Domain.BaikaReading reading)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var trigram = TrigramKey(reading.Analysis.Ti.Trigram.Name);
        var state = WangShuaiKey(reading.Analysis.Ti.WangShuai);
        // Both keys are required because the library is looked up by the pair.
        if (trigram is not null && state is not null)
        {
            AddIfFound(entries, Text.Library.WangShuaiTrigramLibrary.Find(state, trigram));
        }

        return entries;
    }

    /// <summary>
    /// One lookup per id in the library's domain list, in that list's order. The body trigram alone
    /// selects the texts.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> DomainEntries(Core.Domain.BaikaReading reading)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var trigram = TrigramKey(reading.Analysis.Ti.Trigram.Name);
        if (trigram is null)
        {
            return entries;
        }

        // Domains with no text for this trigram are skipped, so the result can be shorter than the
        // domain list.
        foreach (var domain in Text.Library.PremiumLibraryIds.Domain)
        {
            AddIfFound(entries, Text.Library.TrigramDomainLibrary.Find(trigram, domain));
        }

        return entries;
    }

    /// <summary>
    /// At most one entry, describing how the hexagram was cast.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> CastMethodEntries(Core.Domain.BaikaReading reading)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var method = CastMethodKey(reading.Derivation.Method);
        if (method is not null)
        {
            AddIfFound(entries, Text.Library.CastMethodLibrary.Find(method));
        }

        return entries;
    }

    /// <summary>
    /// Looks up text only for responses that were recognized and have a relation to the body
    /// trigram. Several responses can hit the same kind and relation pair.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> ExternalResponseEntries(Core.Domain.BaikaReading reading)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        foreach (var response in reading.ExternalResponses)
        {
            // A response lacking either condition has no (kind, relation) pair to look up.
            if (!response.Recognized || !response.RelationToTi.HasValue)
            {
                continue;
            }

            var kind = ExternalKindKey(response.Kind);
            var relation = RelationKey(response.RelationToTi.Value);
            if (kind is not null && relation is not null)
            {
                AddIfFound(entries, Text.Library.ExternalResponseLibrary.Find(kind, relation));
            }
        }

        // Distinct removes the repeats produced when two responses share a kind and relation,
        // using the entry type's equality.
        return entries.Distinct().ToList();
    }

    /// <summary>
    /// One lookup per compatibility theme id, in that list's order, all for a single relation.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> CompatibilityPatternEntries(Core.Domain.TiYongRelation relation)
    {
        var entries = new List<Text.Library.PremiumReadingEntry>();
        var relationKey = RelationKey(relation);
        if (relationKey is null)
        {
            return entries;
        }

        // A missing text for a theme skips only that theme.
        foreach (var theme in Text.Library.PremiumLibraryIds.CompatTheme)
        {
            AddIfFound(entries, Text.Library.CompatibilityPatternLibrary.Find(relationKey, theme));
        }

        return entries;
    }

    /// <summary>
    /// Every personal selector in Build's section order, flattened into one list. Distinct removes
    /// any entry that appears in more than one selector's output.
    /// </summary>
    public static IReadOnlyList<Text.Library.PremiumReadingEntry> RelatedEntries(Core.Domain.BaikaReading reading)
        => HexagramRoleEntries(reading)
            .Concat(TrigramRoleEntries(reading))
            .Concat(TiYongThemeEntries(reading.Analysis.TiYong.Relation, PersonalThemes))
            .Concat(HuHenPathEntries(reading))
            .Concat(WangShuaiEntries(reading))
            .Concat(DomainEntries(reading))
            .Concat(CastMethodEntries(reading))
            .Concat(ExternalResponseEntries(reading))
            .Distinct()
            .ToList();

    /// <summary>鑑定結果から引いた深読みを節ごとに組み立てる。</summary>
    public static IReadOnlyList<BaikaDeepReadingGroup> Build(Core.Domain.BaikaReading reading)
    {
        // Empty selector results add no group, so the list holds at most eight sections, always in
        // the order below.
        var groups = new List<BaikaDeepReadingGroup>();

        // 本卦と変卦
        AddGroup(groups, "本卦と変卦の深読み", HexagramRoleEntries(reading));

        // 体用の八卦意味
        AddGroup(groups, "体と用の八卦の深読み", TrigramRoleEntries(reading));

        // 体用の型
        AddGroup(groups, "体用の型の深読み", TiYongThemeEntries(reading.Analysis.TiYong.Relation, PersonalThemes));

        // 互卦変卦の筋
        AddGroup(groups, "互卦と変卦の筋の深読み", HuHenPathEntries(reading));

        // 体の旺衰
        AddGroup(groups, "体の旺衰段階の深読み", WangShuaiEntries(reading));

        // 八卦と生活分野
        AddGroup(groups, "八卦と人生領域の深読み", DomainEntries(reading));

        // 起卦法
        AddGroup(groups, "起卦法の深読み", CastMethodEntries(reading));

        // 十応
        AddGroup(groups, "十応の深読み", ExternalResponseEntries(reading));

        // Can be empty when none of the selectors found text.
        return groups;
    }

    /// <summary>相性の深読み：体の関係（A→B／B→Aの両向き）、共通卦（本卦変卦）、関係と主題の型を節に組み立てる。</summary>
    public static IReadOnlyList<BaikaDeepReadingGroup> BuildForCompatibility(
        Core.Domain.TiYongRelation aToB,
        Core.Domain.TiYongRelation bToA,
        Core.Domain.BaikaReading? jointOverall)
    {
        // At most three groups result: the relation themes, the joint hexagrams when a joint
        // reading exists, and the relation patterns.
        var groups = new List<BaikaDeepReadingGroup>();
        // aToB is always looked up first, so its texts lead each section.
        var relations = new List<Core.Domain.TiYongRelation> { aToB };
        // When both directions share the same relation, a second pass would only repeat the same
        // lookups, so the relation is listed once.
        if (bToA != aToB)
        {
            relations.Add(bToA);
        }

        // Only the general and people themes are used for a pair, unlike the full PersonalThemes
        // list used for one person.
        var themeEntries = new List<Text.Library.PremiumReadingEntry>();
        foreach (var relation in relations)
        {
            themeEntries.AddRange(TiYongThemeEntries(relation, ["general", "people"]));
        }

        // Distinct drops overlap between the two directions before the group is built; AddGroup
        // skips the section if it is empty.
        AddGroup(groups, "二人の体の関係の深読み", themeEntries.Distinct().ToList());

        // No joint reading means no shared hexagram section at all, not an empty one.
        if (jointOverall is not null)
        {
            AddGroup(groups, "共通卦の深読み", HexagramRoleEntries(jointOverall));
        }

        var patternEntries = new List<Text.Library.PremiumReadingEntry>();
        foreach (var relation in relations)
        {
            patternEntries.AddRange(CompatibilityPatternEntries(relation));
        }

        // Same dedup as the theme section, applied to the pattern texts gathered for both
        // relations.
        AddGroup(groups, "二人の関係と主題の深読み", patternEntries.Distinct().ToList());

        return groups;
    }

    /// <summary>一生運勢の年齢期ごとの深読み：各期の体用関係から、期ごとに別の主題を優先して未使用の項目を1つ選び、
    /// 体の八卦が分かればその期に対応する人生領域の項目を添える。</summary>
    public static IReadOnlyList<BaikaDeepReadingGroup> BuildForLifetimeBlocks(
        IReadOnlyList<(int FromYears, int ToYears, Core.Domain.TiYongRelation Relation)> blocks,
        string? lifeTiTrigramKey = null)
    {
        // Produces one group per block that yields a theme entry, titled with its age range;
        // blocks yielding none are left out.
        var groups = new List<BaikaDeepReadingGroup>();
        // Shared across all blocks so that no theme text is used for two age periods within one
        // call.
        var seenKeys = new HashSet<string>();
        // Same rule for domain texts, tracked separately from theme keys.
        var seenDomainKeys = new HashSet<string>();
        for (var i = 0; i < blocks.Count; i++)
        {
            // The loop index i, not the ages, selects the preferred theme and domain; from and to
            // appear only in the heading.
            var (from, to, relation) = blocks[i];
            // A block whose relation has no key is skipped, but i still advances, so later blocks
            // keep their stage positions.
            var relationKey = RelationKey(relation);
            if (relationKey is null)
            {
                continue;
            }

            // The search cycles through the same list used for personal readings.
            var themes = PersonalThemes;
            // Index is clamped to the last stage theme. With ten stage themes, block 12 uses index
            // min(12, 9) = 9, which gives "general".
            var preferred = LifeStageThemes[Math.Min(i, LifeStageThemes.Length - 1)];
            // If the preferred theme is missing from PersonalThemes, IndexOf returns -1 and the
            // search starts at position 0.
            var start = Math.Max(0, themes.ToList().IndexOf(preferred));
            Text.Library.PremiumReadingEntry? chosen = null;
            // Tries each theme once, starting at the preferred one and wrapping around. It stops
            // at the first entry not yet used by an earlier block.
            for (var t = 0; t < themes.Count && chosen is null; t++)
            {
                // The modulo wraps the index: with 7 themes and start 5, the order tried is 5, 6,
                // 0, 1, 2, 3, 4.
                var key = ThemeKey(themes[(start + t) % themes.Count]);
                var entry = key is null ? null : Text.Library.TiYongThemeLibrary.Find(relationKey, key);
                // HashSet.Add returns false for a key already taken, so a repeated entry is passed
                // over and the next theme is tried.
                if (entry is not null && seenKeys.Add(entry.Key))
                {
                    chosen = entry;
                }
            }

            // Once every theme text for this relation is used up, the block gets no group, even
            // when a domain text would be available.
            if (chosen is null)
            {
                continue;
            }

            // The theme text always comes first, and the optional domain text follows it.
            var items = new List<BaikaDeepReadingItem> { new(chosen.Title, chosen.Body) };

            // 体の八卦について、その期に対応する人生領域。
            if (lifeTiTrigramKey is not null && i < LifeStageDomains.Length)
            {
                // Only the first eight blocks get a domain, since the stage domain list has eight
                // entries. The trigram key is passed as given, not through TrigramKey.
                var domainEntry = Text.Library.TrigramDomainLibrary.Find(lifeTiTrigramKey, LifeStageDomains[i]);
                if (domainEntry is not null && seenDomainKeys.Add(domainEntry.Key))
                {
                    items.Add(new BaikaDeepReadingItem(domainEntry.Title, domainEntry.Body));
                }
            }

            // Heading reads, for example, "年齢期の深読み：0〜9歳" for a block covering 0 to 9 years.
            groups.Add(new BaikaDeepReadingGroup($"年齢期の深読み：{from}〜{to}歳", items));
        }

        return groups;
    }

    /// <summary>
    /// Library lookups return null on a miss; this keeps nulls out of every entry list.
    /// </summary>
    private static void AddIfFound(List<Text.Library.PremiumReadingEntry> list, Text.Library.PremiumReadingEntry? entry)
    {
        if (entry is not null)
        {
            list.Add(entry);
        }
    }

    private static void AddGroup(
        List<BaikaDeepReadingGroup> groups,
        string heading,
        IReadOnlyList<Text.Library.PremiumReadingEntry> entries)
    {
        // Prevents a heading with no items from being written.
        if (entries.Count == 0)
        {
            return;
        }

        // Only the title and body are carried into the item; the entry's key is not copied.
        groups.Add(new BaikaDeepReadingGroup(
            heading,
            entries.Select(e => new BaikaDeepReadingItem(e.Title, e.Body)).ToList()));
    }

    /// <summary>グループ列を【見出し】+■項目見出し+本文の形で追記する。</summary>
    public static void AppendTo(StringBuilder sb, IEnumerable<BaikaDeepReadingGroup> groups)
    {
        // Groups and items are written in the order given, with no sorting.
        foreach (var group in groups)
        {
            // Each section heading goes on its own line inside 【】 brackets.
            sb.Append('【').Append(group.Heading).Append("】\n");
            foreach (var item in group.Items)
            {
                sb.Append('■').Append(item.Title).Append('\n');
                // Trimming removes leading and trailing whitespace in the body text, so the layout
                // stays one title line plus one body block per item.
                sb.Append(item.Body.Trim()).Append('\n');
            }

            // An empty line separates sections, including after the last one.
            sb.Append('\n');
        }
    }

    /// <summary>年齢期ごとに優先する主題。これを超える期は末尾の主題で受ける。</summary>
    private static readonly string[] LifeStageThemes =
    [
        "general", "people", "love", "work", ThemeDecision,
        "money", "work", "health", "people", "general",
    ];

    /// <summary>年齢期ごとに添える人生領域。これを超える期には添えない。</summary>
    private static readonly string[] LifeStageDomains =
    [
        "general", "study", "love", "work",
        "home", "money", "people", "health",
    ];
}
