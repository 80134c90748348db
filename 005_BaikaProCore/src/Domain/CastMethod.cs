/*
 * Enumerates the ways a cast is made, from time and counted numbers to manual or random entry.
 */
namespace BaikaPro.Core.Domain;

/// <summary>卦の立て方。</summary>
public enum CastMethod
{
    Time,      // 時間法
    Number2,   // 二数法
    Number3,   // 三数法
    ObjectCount, // 物数法
    Sound,     // 音
    Characters,  // 字画
    Measure,   // 寸法
    Direction, // 方位
    Manual,    // 手動
    Random,    // ランダム
}
