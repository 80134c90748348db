/*
 * Holds one editable observation record row. The identifying fields are fixed at construction. The
 * memo, outcome and use-in-reading flag are observable fields, which CommunityToolkit generates
 * into Memo, Outcome and UseInReading properties that raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BaikaPro.Presentation.Models;

/// <summary>
/// 周易観測記録の一行。外部から聴いた事象とユーザーの記録（メモ・結果表記・採用可否）を編集する。
/// アプリは占断を自動判定しない。
/// </summary>
public sealed partial class ExternalNoteRow : ObservableObject
{
    public ExternalNoteRow(string id, string recordedAt, string readingSummary, string kind,
        string observation, string memo, string outcome, bool useInReading)
    {
        Id = id;
        RecordedAt = recordedAt;
        ReadingSummary = readingSummary;
        Kind = kind;
        Observation = observation;
        // Assigning the backing fields directly sets the starting values without raising
        // PropertyChanged, because no listener is attached during construction.
        _memo = memo;
        _outcome = outcome;
        _useInReading = useInReading;
    }

    public string Id { get; }
    public string RecordedAt { get; }
    public string ReadingSummary { get; }
    public string Kind { get; }
    public string Observation { get; }

    [ObservableProperty]
    private string _memo;

    [ObservableProperty]
    private string _outcome;

    [ObservableProperty]
    private bool _useInReading;
}
