namespace BaikaPro.Application.Operations;

/// <summary>準備シートの「変化の時系列」1行。</summary>
public sealed record PrepSheetChange(DateOnly Date, string Kind, string Title, bool IsUpcoming);
