namespace BaikaPro.Application.Operations;

/// <summary>講師辞典の表示項目DTO</summary>
public sealed record LecturerKitFieldDto(string Label, string Answer, bool IsMasked);
