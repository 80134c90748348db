/*
 * The summary-line groups the premium chapters of the reading report read, under the names the
 * page builders use. Each points at the group name BaikaPremiumChapters holds, so producer and
 * report agree on one string.
 */
using BaikaPro.Application.Operations;

namespace BaikaPro.Pdf;

/// <summary>人生体用カーブ章の行グループ。</summary>
public static class BaikaLifeProfileRows
{
    public const string GroupPhaseNotes = BaikaPremiumChapters.GroupCurveNote;
    public const string GroupAgeBlocks = BaikaPremiumChapters.GroupCurveBlock;
}

/// <summary>完全ガイド章の行グループ。</summary>
public static class BaikaCompleteGuideRows
{
    public const string GroupTrigram = BaikaPremiumChapters.GroupTrigramGuide;
    public const string GroupRelation = BaikaPremiumChapters.GroupRelationGuide;
}

/// <summary>領域リーディング章の行グループ。</summary>
public static class BaikaPremiumTableRows
{
    public const string GroupDomain = BaikaPremiumChapters.GroupDomainReading;
}
