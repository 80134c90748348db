namespace BaikaPro.Presentation.Navigation;

/// <summary>
/// 本鑑定リーダーの見せ方。
/// </summary>
public enum FortuneEditionKind
{
    /// <summary>Pro 向けの見せ方。</summary>
    Pro = 0,

    /// <summary>フル版（Premium）向けの見せ方。</summary>
    Premium = 1
}
