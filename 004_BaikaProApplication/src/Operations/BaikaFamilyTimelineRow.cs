using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations {
    /// <summary>家族一覧表の年次行 1 年分。</summary>
    public sealed record BaikaFamilyTimelineCell(
        int Year, int? Net, TiYongRelation? Relation, string RelationShort);

    /// <summary>家族一覧表の 1 人分の行。</summary>
    public sealed record BaikaFamilyTimelineRow(
        string Name,
        IReadOnlyList<BaikaFamilyTimelineCell> Cells);
}
