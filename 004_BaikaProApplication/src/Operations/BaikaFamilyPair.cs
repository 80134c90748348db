using BaikaPro.Application.Compatibility;
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations {
    /// <summary>家族マッチングの 1 ペア分。</summary>
    public sealed record BaikaFamilyPair(
        int IndexA, int IndexB,
        string NameA, string NameB,
        string LifeA, string LifeB,
        string TiA, string TiB,
        string AToBLabel, string BToALabel,
        string RelationText,
        int Overall, int Family, int Love, int Friend);
}
