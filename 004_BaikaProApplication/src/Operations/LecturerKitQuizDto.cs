namespace BaikaPro.Application.Operations;

/// <summary>講師辞典クイズ選択肢DTO</summary>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>講師辞典クイズDTO</summary>
public sealed record LecturerKitQuizDto(string No, string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices, string AnswerText, string Explanation);
