/*
 * Maps a date to its place in the 60-day stem-and-branch cycle, then derives the branch or the
 * full stem-branch name from it.
 */
using System.Collections.Generic;

namespace BaikaPro.Application.Operations;

public static class BaikaDayBranch
{
    public static readonly IReadOnlyList<string> Branches = ["子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"];
    private static readonly string[] Stems = { "甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸" };
    private static readonly DateOnly KinoeNe = new(2000, 1, 7);

    /// <summary>暦日 0-59 の干支番号（甲子=0）。2000-01-07=甲子 を基準とする。</summary>
    public static int SexagenaryIndex(DateOnly date)
        => ((date.DayNumber - KinoeNe.DayNumber) % 60 + 60) % 60;

    public static int BranchIndex(DateOnly date) => SexagenaryIndex(date) % 12;

    public static string BranchName(DateOnly date) => Branches[BranchIndex(date)];

    /// <summary>
    /// For 2000-01-06, the index is 59, so the stem is 59%10=9 (癸) and the branch is 59%12=11 (亥),
    /// giving 癸亥.
    /// </summary>
    public static string Ganzhi(DateOnly date)
    {
        var n = SexagenaryIndex(date);
        return Stems[n % 10] + Branches[n % 12];
    }
}
