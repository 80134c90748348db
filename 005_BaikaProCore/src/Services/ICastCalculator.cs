/*
 * Derives a cast result from a time input under a profile.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

/// <summary>時刻からの8本卦導出。</summary>
public interface ICastCalculator
{
    CastResult Derive(CastInput input, BaikaProfile profile);
}
