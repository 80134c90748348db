/*
 * A seeded deterministic generator: NextUInt64 advances one 64-bit state by a fixed step and mixes
 * it, and NextInt maps outputs to a range by rejection, so the same seed always yields the same
 * sequence.
 */
namespace BaikaPro.Core.Services;

/// <summary>シード指定の SplitMix64 擬似乱数生成器。</summary>
internal sealed class SplitMix64
{
    private ulong _state;

    public SplitMix64(long seed)
    {
        _state = unchecked((ulong)seed);
    }

    public ulong NextUInt64()
    {
        _state += 0x9E3779B97F4A7C15UL;
        ulong z = _state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }

    /// <summary>0以上 <paramref name="maxExclusive"/> 未満の偏りのない整数。</summary>
    public int NextInt(int maxExclusive)
    {
        if (maxExclusive <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxExclusive));
        }
        ulong bound = (ulong)maxExclusive;
        // threshold equals 2^64 mod bound; rejecting smaller values leaves a multiple of bound,
        // e.g. bound 3 rejects only 0.
        ulong threshold = (ulong.MaxValue - bound + 1) % bound;
        ulong value;
        do
        {
            value = NextUInt64();
        }
        while (value < threshold);
        return (int)(value % bound);
    }
}
