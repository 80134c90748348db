namespace BaikaPro.Application.Operations;

/// <summary>講師辞典ヒントDTO</summary>
public sealed record LecturerKitHintDto(string No, string Title, string Formula, string Explanation);
