/*
 * Defines the five elements, the body/use relations and the five seasonal strength states, each
 * with a Japanese label. Produces and ProducedBy hold the generating cycle in opposite directions,
 * and Controls and ControlledBy do the same for the controlling cycle. Generates and Overcomes
 * test a pair with one lookup in those tables. Relate combines the two tests to classify the body
 * element against another element. Every lookup throws on a value outside the declared enum
 * members.
 */
namespace BaikaPro.Core.Domain;

/// <summary>五行。</summary>
public enum FiveElement { Wood, Fire, Earth, Metal, Water }

/// <summary>体用の関係。</summary>
public enum TiYongRelation
{
    YongShengTi, // 用生体
    BiHe,        // 比和
    TiKeYong,    // 体剋用
    TiShengYong, // 体生用
    /// <summary>
    /// Relate returns this as its fallback, when the other element controls the body.
    /// </summary>
    YongKeTi,    // 用剋体
}

/// <summary>旺相休囚死。</summary>
public enum WangShuai { Wang, Xiang, Xiu, Qiu, Si }

/// <summary>五行の生剋制化の円環規則。</summary>
public static class FiveElementRules
{
    /// <summary>
    /// Pairs with ParseJa, so each label produced here parses back to the same element.
    /// </summary>
    public static string ToJa(this FiveElement e) => e switch
    {
        FiveElement.Wood => "木",
        FiveElement.Fire => "火",
        FiveElement.Earth => "土",
        FiveElement.Metal => "金",
        FiveElement.Water => "水",
        _ => throw new ArgumentOutOfRangeException(nameof(e)),
    };

    /// <summary>日本語の五行字から逆引きする。</summary>
    public static FiveElement ParseJa(string s) => s switch
    {
        "木" => FiveElement.Wood,
        "火" => FiveElement.Fire,
        "土" => FiveElement.Earth,
        "金" => FiveElement.Metal,
        "水" => FiveElement.Water,
        _ => throw new FormatException($"五行を解釈できません: '{s}'"),
    };

    /// <summary>生ずる（生成）。</summary>
    public static bool Generates(FiveElement a, FiveElement b) => ProducedBy(b) == a;

    /// <summary>剋す（剋制）。</summary>
    public static bool Overcomes(FiveElement a, FiveElement b) => Controls(a) == b;

    /// <summary>
    /// Generating cycle: Metal to Water to Wood to Fire to Earth and back to Metal, so
    /// ProducedBy(Produces(e)) always equals e.
    /// </summary>
    public static FiveElement Produces(this FiveElement e) => e switch
    {
        FiveElement.Metal => FiveElement.Water,
        FiveElement.Water => FiveElement.Wood,
        FiveElement.Wood => FiveElement.Fire,
        FiveElement.Fire => FiveElement.Earth,
        FiveElement.Earth => FiveElement.Metal,
        _ => throw new ArgumentOutOfRangeException(nameof(e)),
    };

    public static FiveElement ProducedBy(this FiveElement e) => e switch
    {
        FiveElement.Water => FiveElement.Metal,
        FiveElement.Wood => FiveElement.Water,
        FiveElement.Fire => FiveElement.Wood,
        FiveElement.Earth => FiveElement.Fire,
        FiveElement.Metal => FiveElement.Earth,
        _ => throw new ArgumentOutOfRangeException(nameof(e)),
    };

    /// <summary>
    /// Controlling cycle: Metal over Wood, Wood over Earth, Earth over Water, Water over Fire, Fire
    /// over Metal.
    /// </summary>
    public static FiveElement Controls(this FiveElement e) => e switch
    {
        FiveElement.Metal => FiveElement.Wood,
        FiveElement.Wood => FiveElement.Earth,
        FiveElement.Earth => FiveElement.Water,
        FiveElement.Water => FiveElement.Fire,
        FiveElement.Fire => FiveElement.Metal,
        _ => throw new ArgumentOutOfRangeException(nameof(e)),
    };

    public static FiveElement ControlledBy(this FiveElement e) => e switch
    {
        FiveElement.Wood => FiveElement.Metal,
        FiveElement.Earth => FiveElement.Wood,
        FiveElement.Water => FiveElement.Earth,
        FiveElement.Fire => FiveElement.Water,
        FiveElement.Metal => FiveElement.Fire,
        _ => throw new ArgumentOutOfRangeException(nameof(e)),
    };

    /// <summary>体を ti、他方を other とした関係。</summary>
    public static TiYongRelation Relate(FiveElement ti, FiveElement other)
    {
        // Each element has four others, which it produces, is produced by, controls or is
        // controlled by, so these checks cover every pair. For example, body Wood with Metal fails
        // the three tests below, because ProducedBy(Wood) is Water, ProducedBy(Metal) is Earth and
        // Controls(Wood) is Earth, and it falls through to YongKeTi.
        if (ti == other) return TiYongRelation.BiHe;
        // Body Wood with Water matches here, since ProducedBy(Wood) is Water.
        if (Generates(other, ti)) return TiYongRelation.YongShengTi;
        if (Generates(ti, other)) return TiYongRelation.TiShengYong;
        if (Overcomes(ti, other)) return TiYongRelation.TiKeYong;
        return TiYongRelation.YongKeTi;
    }

    public static string ToJa(this TiYongRelation r) => r switch
    {
        TiYongRelation.YongShengTi => "用生体",
        TiYongRelation.BiHe => "比和",
        TiYongRelation.TiKeYong => "体剋用",
        TiYongRelation.TiShengYong => "体生用",
        TiYongRelation.YongKeTi => "用剋体",
        _ => throw new ArgumentOutOfRangeException(nameof(r)),
    };

    /// <summary>
    /// The strength labels run from strongest to weakest in the same order as the enum.
    /// </summary>
    public static string ToJa(this WangShuai w) => w switch
    {
        WangShuai.Wang => "旺",
        WangShuai.Xiang => "相",
        WangShuai.Xiu => "休",
        WangShuai.Qiu => "囚",
        WangShuai.Si => "死",
        _ => throw new ArgumentOutOfRangeException(nameof(w)),
    };
}
