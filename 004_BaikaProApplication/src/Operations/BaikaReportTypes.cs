using System;
using System.Collections.Generic;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 宅卦月占（その月の本卦・互卦・之卦、体用関係、月令五行、旺衰、簡潔な占断）。
/// </summary>
public sealed record BaikaTechoMonth(
    int LunarMonth,
    string RangeLabel,
    System.DateOnly Start,
    System.DateOnly End,
    string HexagramName,
    string MutualName,
    string ChangedName,
    string TiLabel,
    string YongLabel,
    string TiYongRelation,
    string LifeRelation,
    int Support,
    int Drain,
    int Net,
    string WangShuai,
    string Balance,
    string FortuneText,
    bool HasLeapAfter);

/// <summary>
/// 択日レポート（命卦、体の五行、生扶する五行と地支、候補日）。
/// </summary>
public sealed record BaikaTakujitsuReport(
    string LifeHexagram,
    string TiLabel,
    string TiElement,
    string SupportElement,
    string SupportBranches,
    string SameBranches,
    System.DateOnly From,
    int Days,
    int SupportDayCount,
    int SameDayCount,
    IReadOnlyList<BaikaTakujitsuDay> Candidates,
    string Axes,
    string Note);
