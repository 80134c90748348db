/*
 * Turns domain values into fixed Japanese display strings. Most mappings are switch expressions
 * that fall back to a generic label for unknown values, while element, relation and strength names
 * come from FiveElementRules.ToJa. Lookups by number check the range first and return an "unknown"
 * label instead of throwing. RankPosition reads a profile's judgement order from JudgementTable
 * and reports where a relation sits in it, together with the whole order.
 */
using FortuneKit.Domain;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Readings;

/// <summary>
/// 卦メタデータを日本語の表示ラベルへ変換する。個人入力や鑑定結論は生成しない。
/// 専門用語や5型の判定順を表示するためにアプリケーション層へ置き、純Core層は固定的な知識を保つ。
/// </summary>
public static class RationaleLabels
{
    /// <summary>起卦方法の日本語ラベルを返す。未知値は汎用起卦として扱う。</summary>
    public static string Method(CastMethod m) => m switch
    {
        CastMethod.Time => "時間起卦",
        CastMethod.Number2 => "数字起卦（2数）",
        CastMethod.Number3 => "数字起卦（3数）",
        CastMethod.ObjectCount => "物数起卦",
        CastMethod.Sound => "声音起卦",
        CastMethod.Characters => "字数起卦",
        CastMethod.Measure => "尺寸起卦",
        CastMethod.Direction => "方位起卦",
        CastMethod.Manual => "手動起卦",
        CastMethod.Random => "乱数起卦",
        _ => "起卦"
    };

    /// <summary>体用関係の省略名。</summary>
    public static string Relation(TiYongRelation r) => FiveElementRules.ToJa(r);

    /// <summary>判定補助の意味を短く返す。断定表現は避ける。</summary>
    public static string RelationMeaning(TiYongRelation r) => r switch
    {
        TiYongRelation.YongShengTi => "用が体を生ずる（支えを得やすい）",
        TiYongRelation.BiHe => "体と用が同じ五行（調和しやすい）",
        TiYongRelation.TiKeYong => "体が用を剋す（成るが遅い）",
        TiYongRelation.TiShengYong => "体が用を生ずる（力が外へ流れやすい）",
        TiYongRelation.YongKeTi => "用が体を剋す（負荷を感じやすい）",
        _ => FiveElementRules.ToJa(r)
    };

    /// <summary>五行の省略名を返す。</summary>
    public static string Element(FiveElement e) => FiveElementRules.ToJa(e);

    /// <summary>旺相休囚死の省略名。値自体に吉凶を付けない。</summary>
    public static string WangShuaiLabel(WangShuai w) => FiveElementRules.ToJa(w);

    /// <summary>八卦名と五行を並べた名称を返す。</summary>
    public static string Trigram(Trigram8 t) => t.Name + FiveElementRules.ToJa(t.Element);

    /// <summary>卦の役割の日本語名。</summary>
    public static string Role(TrigramRoleKind kind) => kind switch
    {
        TrigramRoleKind.Ti => "体",
        TrigramRoleKind.Yong => "用",
        TrigramRoleKind.TiHu => "体互",
        TrigramRoleKind.YongHu => "用互",
        TrigramRoleKind.ChangedTi => "変卦の体側",
        TrigramRoleKind.ChangedYong => "変卦の用側",
        _ => "経卦"
    };

    /// <summary>
    /// Indexed 0 to 5 from the bottom line. MovingLine subtracts 1 from a 1-based line number, so 1
    /// gives 初爻 and 6 gives 上爻, and any value outside 1 to 6 gives 動爻不明.
    /// </summary>
    static readonly string[] LineNames = ["初爻", "二爻", "三爻", "四爻", "五爻", "上爻"];

    /// <summary>BaikaReading.MovingLines と同じ初爻=1からの値を扱う。</summary>
    public static string MovingLine(int line) =>
        line is < 1 or > 6 ? "動爻不明" : LineNames[line - 1];

    /// <summary>EmbeddedBaikaMasterProvider の枝名を0起点の値で返す。</summary>
    public static string Branch(int branchIndex) =>
        branchIndex is < 0 or > 11 ? "不明" : EmbeddedBaikaMasterProvider.BranchNames[branchIndex];

    /// <summary>1=子起点の値を扱う。</summary>
    public static string BranchByNo(int branchNo) => Branch(branchNo - 1);

    /// <summary>旧暦日の年月日の日本語表示。閏月は値の意味を変えず明示する。</summary>
    public static string Lunar(LunarDateInfo l) =>
        $"旧暦{l.Year}年{(l.IsLeap ? "閏" : "")}{l.Month}月{l.Day}日";

    /// <summary>テーマIDの日本語名。未知値は総合として扱う。</summary>
    public static string Theme(string themeId) => themeId switch
    {
        "general" => "総合",
        "love" => "恋愛・結婚",
        "work" => "仕事・転職",
        "people" => "対人",
        "money" => "金運",
        "health" => "健康",
        _ => "総合"
    };

    /// <summary>流派の判定順における体用関係の順位と判定順全体を返す。</summary>
    public static string RankPosition(BaikaProfile profile, TiYongRelation relation)
    {
        // The relations in the ranked order that this profile uses.
        var order = JudgementTable.OrderOf(profile);
        // If the relation is not in the order, index stays 0 and the text reports 第1位.
        var index = 0;
        // The loop does not break, so a relation that appears more than once is ranked by its last
        // position; a match at i = 2 gives 第3位.
        for (var i = 0; i < order.Count; ++i) if (order[i] == relation) index = i;
        // Adds 1 to make the rank 1-based, then lists every relation in order, joined with " ＞ ".
        return $"5型中 第{index + 1}位（{string.Join(" ＞ ", order.Select(o => FiveElementRules.ToJa(o)))}）";
    }

    /// <summary>性別設定の表示名。</summary>
    public static string GenderLabel(Gender g) => g switch
    {
        Gender.Male => "男性",
        Gender.Female => "女性",
        _ => "未設定"
    };
}
