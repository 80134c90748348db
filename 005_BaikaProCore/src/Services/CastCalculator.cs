/*
 * Turns a cast request into a reading. The date is first converted to the lunar calendar under the
 * profile's day and year boundaries. One method-specific routine then reduces the inputs to upper
 * and lower trigram numbers and a moving line, along with readable formula texts. The master data
 * maps those numbers to trigrams and the primary hexagram, and HexagramMath.Derive fills in the
 * related set. Every routine except Manual and RandomCast folds its sums with ModEight and ModSix,
 * so positive inputs always land in 1–8 and 1–6.
 */
using System.Globalization;
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

public sealed class CastCalculator : ICastCalculator
{
    private readonly IBaikaMasterProvider _master;
    private readonly ILunarConverter _lunar;

    public CastCalculator(IBaikaMasterProvider master, ILunarConverter lunar)
    {
        _master = master ?? throw new ArgumentNullException(nameof(master));
        _lunar = lunar ?? throw new ArgumentNullException(nameof(lunar));
    }

    public CastResult Derive(CastInput input, BaikaProfile profile)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(profile);
        var jst = input.Jst;
        var lunar = _lunar.ToLunar(jst, profile.DayBoundary, profile.YearBoundary);
        // A leap month counts as the following month only under the NextMonth mode. For example,
        // leap month 4 becomes 5; otherwise it stays 4.
        var monthNo = lunar.IsLeap && profile.LeapMonth == LeapMonthMode.NextMonth ? lunar.Month + 1 : lunar.Month;
        // Only Time uses the adjusted month number. The other methods work from the hour branch or
        // their own inputs.
        var derivation = input.Method switch
        {
            CastMethod.Time => Time(lunar, monthNo),
            CastMethod.Number2 => NumberCast(input, lunar, 2),
            CastMethod.Number3 => NumberCast(input, lunar, 3),
            CastMethod.ObjectCount => ObjectCount(input, lunar),
            CastMethod.Sound => Sound(input, lunar),
            CastMethod.Characters => Characters(input, lunar),
            CastMethod.Measure => Measure(input, lunar),
            CastMethod.Direction => DirectionCast(input, lunar),
            CastMethod.Manual => Manual(input),
            CastMethod.Random => RandomCast(input),
            _ => throw new BaikaCalculationException($"未対応の起卦法です: {input.Method}")
        };
        var upper = _master.TrigramByNo(derivation.UpperNo);
        var lower = _master.TrigramByNo(derivation.LowerNo);
        var primary = _master.HexagramOf(upper, lower);
        var set = HexagramMath.Derive(_master, primary, derivation.MovingLine);
        // Under SolarTerm the value comes from the converter for the actual date. Otherwise it is
        // (monthNo + 1) mod 12, kept non-negative: month 1 gives 2, month 11 gives 0, and a leap
        // month 12 moved to 13 gives 2.
        var wangShuaiMonthBranchNo = profile.WangShuaiMonth == WangShuaiMonthMode.SolarTerm ? _lunar.SetsuMonthBranch(jst) : ((monthNo + 1) % 12 + 12) % 12;
        return new CastResult(input, lunar, derivation, set, wangShuaiMonthBranchNo);
    }

    private static CastDerivation Time(LunarDateInfo lunar, int monthNo)
    {
        var yearBranch = lunar.YearBranchNo;
        var hourBranch = lunar.HourBranchNo;
        var upperSum = yearBranch + monthNo + lunar.Day;
        var sum = upperSum + hourBranch;
        return new CastDerivation(CastMethod.Time, yearBranch, monthNo, lunar.Day, hourBranch, upperSum, sum,
            HexagramMath.ModEight(upperSum), HexagramMath.ModEight(sum), HexagramMath.ModSix(sum), sum,
            $"上卦=(年支{yearBranch}+月{monthNo}+日{lunar.Day})={upperSum} mod 8", $"下卦=(年支{yearBranch}+月{monthNo}+日{lunar.Day}+時支{hourBranch})={sum} mod 8", $"動爻=({sum}) mod 6", null, []);
    }

    private static IReadOnlyList<int> RequireNumbers(CastInput input, int min, string label)
    {
        var numbers = input.Numbers;
        // Only the first min numbers are checked to be at least 1, and no caller reads further
        // than min entries.
        if (numbers is null || numbers.Count < min) throw new BaikaCalculationException($"{label}には{min}個以上の数が必要です。");
        foreach (var n in numbers.Take(min)) if (n < 1) throw new BaikaCalculationException($"数は1以上で指定してください: {n}");
        return numbers;
    }

    private static CastDerivation Build(CastMethod method, int hourNo, int upperSum, int lowerSum, int movingSum,
        string uf, string lf, string mf, long? seed = null, params string[] notes)
    {
        // Readings built here record zero for year, month and day. The hourNo argument is stored
        // as given and does not itself enter the sums.
        return new CastDerivation(method, 0, 0, 0, hourNo, upperSum, lowerSum,
            HexagramMath.ModEight(upperSum), HexagramMath.ModEight(lowerSum), HexagramMath.ModSix(movingSum), movingSum,
            uf, lf, mf, seed, notes);
    }

    private static CastDerivation NumberCast(CastInput input, LunarDateInfo lunar, int count)
    {
        var n = RequireNumbers(input, count, count == 2 ? "数字起卦（2数）" : "数字起卦（3数）");
        // The sum of all count numbers feeds only the moving line. Upper and lower use the first
        // and second numbers alone, so a third number affects only the moving line.
        var numberSum = n.Take(count).Sum();
        // The hour branch joins the moving sum only when requested. Example: 5 and 9 with hour 3
        // give upper 5, lower 1 and moving 17 mod 6 = 5.
        var hourNo = input.IncludeHourBranch ? lunar.HourBranchNo : 0;
        var movingSum = numberSum + hourNo;
        var numText = string.Join("+", n.Take(count));
        var hourText = input.IncludeHourBranch ? $"+時支{hourNo}" : "";
        var notes = input.IncludeHourBranch ? new[] { "時支を動爻に加算" } : new[] { "時支は加算しない（既定）" };
        return Build(count == 2 ? CastMethod.Number2 : CastMethod.Number3, lunar.HourBranchNo,
            n[0], n[1], movingSum, $"上卦=第1数{n[0]} mod 8", $"下卦=第2数{n[1]} mod 8", $"動爻=({numText}{hourText})={movingSum} mod 6", null, notes);
    }

    private static CastDerivation ObjectCount(CastInput input, LunarDateInfo lunar)
    {
        var n = RequireNumbers(input, 1, "物数起卦");
        var hour = lunar.HourBranchNo;
        // The lower trigram comes from the hour branch alone, and the moving line from the count
        // plus the hour branch.
        return Build(CastMethod.ObjectCount, hour, n[0], hour, n[0] + hour, $"上卦=個数{n[0]} mod 8", $"下卦=時支{hour} mod 8",
            $"動爻=(個数{n[0]}+時支{hour}) mod 6");
    }

    private static CastDerivation Sound(CastInput input, LunarDateInfo lunar)
    {
        var n = RequireNumbers(input, 1, "声音起卦");
        var hour = lunar.HourBranchNo;
        // Unlike ObjectCount, the lower trigram also includes the count, so the lower and moving
        // sums are equal.
        return Build(CastMethod.Sound, hour, n[0], n[0] + hour, n[0] + hour,
            $"上卦=回数{n[0]} mod 8", $"下卦=(回数{n[0]}+時支{hour}) mod 8", $"動爻=(回数{n[0]}+時支{hour}) mod 6", null,
            "下卦・動爻は調査の推奨値（回数+時支数）。流派により下卦=時支数のみとする説もある");
    }

    private static CastDerivation Characters(CastInput input, LunarDateInfo lunar)
    {
        var count = CountCharacters(input.Text ?? throw new BaikaCalculationException("字数起卦には文字列が必要です。"));
        if (count < 2) throw new BaikaCalculationException("字数起卦は2字以上が必要です。");
        // An odd count puts the smaller half on top: 5 characters give upper 2 and lower 3, while
        // 6 give 3 and 3.
        var half = count / 2;
        var lower = count - half;
        var hour = lunar.HourBranchNo;
        return Build(CastMethod.Characters, hour, half, lower, count + hour,
            $"上卦=上の字数{half} mod 8", $"下卦=下の字数{lower} mod 8", $"動爻=(字数{count}+時支{hour}) mod 6", null,
            count % 2 == 0 ? "偶数字: 前半=上卦・後半=下卦" : "奇数字: 少ない側(前)=上卦・多い側(後)=下卦",
            "動爻は調査の推奨値（字数+時支）");
    }

    /// <summary>
    /// Counts text elements rather than UTF-16 code units, so a surrogate pair or a letter with
    /// combining marks counts once. Whitespace elements are skipped, so "a b c" counts 3.
    /// </summary>
    internal static int CountCharacters(string text)
    {
        int count = 0;
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
        {
            var element = (string)enumerator.Current;
            if (string.IsNullOrWhiteSpace(element)) continue;
            count++;
        }
        return count;
    }

    private static CastDerivation Measure(CastInput input, LunarDateInfo lunar)
    {
        var n = RequireNumbers(input, 2, "尺寸（丈尺）起卦");
        var hour = lunar.HourBranchNo;
        // Both measurement numbers and the hour branch add into the moving sum.
        return Build(CastMethod.Measure, hour, n[0], n[1], n[0] + n[1] + hour, $"上卦=第1数{n[0]} mod 8", $"下卦=第2数{n[1]} mod 8",
            $"動爻=({n[0]}+{n[1]}+時支{hour}) mod 6", null,
            "丈尺は(丈,尺)、尺寸は(尺,寸)を渡す。分は不使用");
    }

    private CastDerivation DirectionCast(CastInput input, LunarDateInfo lunar)
    {
        if (string.IsNullOrWhiteSpace(input.Direction)) throw new BaikaCalculationException("方位起卦には方位が必要です。");
        var upperTrigram = _master.TrigramByDirection(input.Direction) ?? throw new BaikaCalculationException("方位を解釈できません: " + input.Direction);
        var hour = lunar.HourBranchNo;
        Trigram8 lowerTrigram;
        string lowerDesc;
        // A second direction, if any, is read from Text. When Text is blank, the lower trigram
        // comes from the hour branch through the master data.
        if (!string.IsNullOrWhiteSpace(input.Text))
        {
            lowerTrigram = _master.TrigramByDirection(input.Text) ?? throw new BaikaCalculationException("下卦の方位を解釈できません: " + input.Text);
            lowerDesc = "下卦=方位" + input.Text.Trim() + "の後天卦" + lowerTrigram.Name;
        }
        else
        {
            lowerTrigram = _master.TrigramByHourBranch(hour);
            lowerDesc = $"下卦=時支{hour}の後天配当{lowerTrigram.Name}";
        }
        // The trigrams re-enter Build as numbers, so they are folded by ModEight again before the
        // lookup in Derive. The moving sum adds both numbers and the hour branch.
        return Build(CastMethod.Direction, hour, upperTrigram.XiantianNo, lowerTrigram.XiantianNo, upperTrigram.XiantianNo + lowerTrigram.XiantianNo + hour,
            $"上卦=方位{input.Direction.Trim()}の後天卦{upperTrigram.Name}", lowerDesc, $"動爻=(上{upperTrigram.XiantianNo}+下{lowerTrigram.XiantianNo}+時支{hour}) mod 6", null,
            "下卦の取り方は調査で未確定のため、第2方位（Text）または時支の後天配当で補完");
    }

    private static CastDerivation Manual(CastInput input)
    {
        var n = RequireNumbers(input, 3, "手動指定");
        // These values are used as given without folding, which is why explicit 1–8 and 1–6 range
        // checks are needed.
        if (n[0] is < 1 or > 8 || n[1] is < 1 or > 8) throw new BaikaCalculationException("手動指定の上卦・下卦は先天数1〜8です。");
        if (n[2] is < 1 or > 6) throw new BaikaCalculationException("手動指定の動爻は1〜6です。");
        return new CastDerivation(CastMethod.Manual, 0, 0, 0, 0, n[0], n[1], n[0], n[1], n[2], n[2],
            $"上卦=先天数{n[0]}（指定）", $"下卦=先天数{n[1]}（指定）", $"動爻={n[2]}（指定）", null, []);
    }

    private static CastDerivation RandomCast(CastInput input)
    {
        // Without a seed, the UTC ticks of input.At serve as the seed. The seed actually used is
        // stored in the derivation and shown in the upper formula text.
        var seed = input.Seed ?? input.At.UtcTicks;
        var rng = new SplitMix64(seed);
        // The three draws consume the generator in the order upper, lower, moving. Reordering them
        // changes the result for the same seed.
        var upperN = rng.NextInt(8) + 1;
        var lowerN = rng.NextInt(8) + 1;
        var movingN = rng.NextInt(6) + 1;
        var notes = input.Seed is null ? new[] { "シード未指定のため起卦日時のティックを使用" } : Array.Empty<string>();
        return new CastDerivation(CastMethod.Random, 0, 0, 0, 0, upperN, lowerN, upperN, lowerN, movingN, movingN,
            $"上卦=乱数{upperN}（シード{seed}）", $"下卦=乱数{lowerN}", $"動爻=乱数{movingN}", seed, notes);
    }
}
