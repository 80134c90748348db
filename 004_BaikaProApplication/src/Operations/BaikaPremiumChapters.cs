/*
 * Gathers the constants the premium chapters share: stable chapter keys, group names, the domain
 * count, the premium-only notice and the curve caption. Because they are const, their values are
 * copied into the calling code at build time, so changing one needs those callers rebuilt.
 */
namespace BaikaPro.Application.Operations;

public static class BaikaPremiumChapters
{
    /// <summary>体用カーブ折れ線図の完成ドキュメント上の安定キー。</summary>
    public const string KeyLifeCurve = "life-curve";

    /// <summary>完全・永久命式の解説の章キー。</summary>
    public const string KeyCompleteGuide = "complete-guide";

    /// <summary>領域別読みの章キー。</summary>
    public const string KeyDomainReading = "domain-reading";

    /// <summary>
    /// Unlike the ASCII chapter keys above, these group names are Japanese display text.
    /// </summary>
    public const string GroupCurveSvg = "体用カーブ図";
    public const string GroupCurveBlock = "体用カーブ期";
    public const string GroupCurveNote = "体用カーブ注記";
    public const string GroupTrigramGuide = "八卦類象ガイド";
    public const string GroupRelationGuide = "体用5型ガイド";
    public const string GroupDomainReading = "領域読み";

    /// <summary>領域読みの対象領域数。</summary>
    public const int DomainFieldCount = 3;

    /// <summary>
    /// Each of the two long texts is a single literal, so any line breaks depend on where it is
    /// displayed.
    /// </summary>
    public const string PremiumOnlyMessage = "この章はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    /// <summary>図キャプション。</summary>
    public const string CurveCaption = "折れ線は、各年の流年卦（本卦・互卦・変卦の6経卦）のうち終身卦の体を生助する数から剋泄する数を引いた「差引」で、本ソフト独自の指標です。下の帯は、終身卦の体から見た流年卦の体の関係（体用5型）を年ごとに示します。吉凶や将来を断定するものではありません。";
}
