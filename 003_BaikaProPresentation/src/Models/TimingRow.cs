namespace BaikaPro.Presentation.Models;

/// <summary>暦応用タイミングの一行（ラベルと値）。</summary>
public sealed record TimingRow(string Label, string Value);
