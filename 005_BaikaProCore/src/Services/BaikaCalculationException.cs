/*
 * Signals an out-of-range date or year from the calendar lookups.
 */
namespace BaikaPro.Core.Services;

/// <summary>算出処理のエラー（対応範囲外など）。</summary>
public sealed class BaikaCalculationException : Exception
{
    public BaikaCalculationException(string message) : base(message) { }
}
