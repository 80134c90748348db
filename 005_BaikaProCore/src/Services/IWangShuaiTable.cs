/*
 * Looks up an element's seasonal strength for a month branch number.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>旺相表参照。旺/相/休/囚/死の原表名のまま返す。</summary>
public interface IWangShuaiTable
{
    WangShuai Of(FiveElement element, int monthBranchNo);
}
