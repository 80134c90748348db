namespace BaikaPro.Application.Operations;

/// <summary>
/// 一生鑑定書の共通定数と、10年ごとブロックの年齢範囲。
/// </summary>
public static class BaikaLifetimeReport
{
    /// <summary>機能名。</summary>
    public const string Theme = "一生鑑定";

    /// <summary>プロ限定のメッセージ。</summary>
    public const string PremiumOnlyMessage =
        "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    /// <summary>10年ごとブロックの件数（0〜9・10〜19・…・90〜100）。</summary>
    public const int BlockCount = 10;

    /// <summary>最大年齢。</summary>
    public const int MaxAge = 100;

    /// <summary>指定ブロックの年齢範囲（開始年、終了年）。0〜9・…・90〜100。</summary>
    public static (int StartAge, int EndAge) BlockAges(int blockIndex)
        => (blockIndex * BlockCount, blockIndex == BlockCount - 1 ? MaxAge : blockIndex * BlockCount + 9);
}
