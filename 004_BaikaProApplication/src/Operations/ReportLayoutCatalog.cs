namespace BaikaPro.Application.Operations;

/// <summary>
/// 報告書に挿入できるチャプターの情報。
/// </summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>
/// 選択した型の報告書に挿入できるチャプター一覧と、既定の配置を返す。
/// </summary>
public static class ReportLayoutCatalog
{
    /// <summary>
    /// 通常の鑑定書に挿入できるチャプター。
    /// </summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new("cast", "起卦の根拠", "旧暦・各数・和・余り・動爻と採用した流派軸"),
        new("hexagram", "本卦・互卦・変卦", "三つの卦と体・用の位置（三卦図を含む）"),
        new("tiyong", "体用判定", "体と用の五行の関係（5型）と、体に対する各経卦の役割"),
        new("element", "五行生剋と互変", "体・用・互・変の五行の生剋と、生助/剋泄のスコア"),
        new("wangshuai", "旺衰", "月による五行の強弱（旺・相・休・囚・死）"),
        new("themes", "テーマ別の鑑定", "総合・恋愛・仕事・対人・金運・健康"),
        new("external", "外応", "起卦の場で観測した物事（十応）による補正"),
        new("timing", "応期の目安", "事の動きやすい時期の目安"),
        new("life-curve", "人生体用カーブ", "0〜100歳の流年卦の生助−剋泄の折れ線と、体用5型の帯（本ソフト独自の指標。生年月日が必要）"),
        new("complete-guide", "完全ガイド（八卦類象・体用5型）", "八卦万物類象の8卦と、体用5型の完全ガイド"),
        new("domain-reading", "領域リーディング（八卦×人生領域）", "体卦・用卦の類象で、8つの人生領域を読む"),
    ];

    /// <summary>
    /// 一生鑑定書に挿入できるチャプター（時間起卦の根拠・終身卦の体用・流年表）。
    /// </summary>
    public static IReadOnlyList<ReportChapterInfo> LifetimeChapters { get; } =
    [
        new("life-hexagram", "終身卦と三卦", "生年月日時の時間起卦の根拠と、本卦・互卦・変卦（三卦図を含む）"),
        new("life-tiyong", "終身卦の体用総論", "体用の5型・各経卦の役割・五行生剋図・互変のスコア・旺衰と読み"),
        new("year-table", "0〜100歳の流年卦表", "各年の流年卦と、体用5型・生助/剋泄のスコア（本ソフト独自の指標）"),
        new("age-blocks", "年齢期ブロック（10年ごと×10）", "体用の推移・互変の経過と結末・旺衰を10年ごとにまとめる"),
        new("ti-element", "体の五行を養う指針", "体の五行を軸に、生ずる・同じ・泄らす・剋す・剋される五行の八卦と類象"),
        new("life-curve", "人生体用カーブ", "0〜100歳の流年卦の生助−剋泄の折れ線と、体用5型の帯（本ソフト独自の指標）"),
        new("complete-guide", "完全ガイド（八卦類象・体用5型）", "八卦万物類象の8卦と、体用5型の完全ガイド"),
        new("domain-reading", "領域リーディング（八卦×人生領域）", "終身卦の体卦・用卦の類象で、8つの人生領域を読む"),
    ];

    /// <summary>
    /// 全チャプターが表示される既定の配置を作る。
    /// </summary>
    public static ReportLayoutSettings CreateDefault() =>
        new(
            StandardChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
            LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
            "",
            "");
}
