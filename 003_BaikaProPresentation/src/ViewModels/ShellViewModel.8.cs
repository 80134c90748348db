/*
 * Declares the shell's bindable state for intake, casting, chart preview, case notes and symbol
 * search as private fields. The CommunityToolkit.Mvvm source generator turns each
 * [ObservableProperty] field into a public property, such as FortuneMonthlySvg. Its setter raises
 * PropertyChanged and calls generated partial OnXxxChanging/OnXxxChanged hooks, which other parts
 * of this partial class can implement.
 */
using System.Collections.Generic;
using BaikaPro.Presentation.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// The generated setter compares old and new values with the default equality comparer and
    /// raises nothing when they are equal, so assigning identical text again causes no view update.
    /// </summary>
    [ObservableProperty]
    private string _fortuneMonthlySvg;

    [ObservableProperty]
    private string _lifetimeCurveSvg;

    [ObservableProperty]
    private string _intakeDisplayName;

    [ObservableProperty]
    private string _intakeBirthDateText;

    [ObservableProperty]
    private string _intakeBirthTimeText;

    [ObservableProperty]
    private string _intakeGenderText;

    [ObservableProperty]
    private string _intakeQuestion;

    [ObservableProperty]
    private string _selectedCastMethodLabel;

    [ObservableProperty]
    private bool _intakeUseNow;

    // 暦基準日時
    [ObservableProperty]
    private string _intakeCastDateText;

    [ObservableProperty]
    private string _intakeCastTimeText;

    [ObservableProperty]
    private string _castNumbersText;

    [ObservableProperty]
    private string _castText;

    [ObservableProperty]
    private string _castDirectionText;

    [ObservableProperty]
    private string _castDirectionLowerText;

    [ObservableProperty]
    private bool _castIncludeHourBranch;

    /// <summary>
    /// Nullable, unlike most fields here, so bindings must cope with a null presenter.
    /// </summary>
    [ObservableProperty]
    private ChartPresenter? _presenter;

    [ObservableProperty]
    private string? _previewText;

    [ObservableProperty]
    private string? _readingEditorText;

    [ObservableProperty]
    private string _nowCastSummary;

    /// <summary>
    /// For list properties that comparison is by reference, so a view sees a change only when a new
    /// list instance is assigned, since IReadOnlyList offers no mutators.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<string> _castMethodOptions;

    [ObservableProperty]
    private IReadOnlyList<WanwuRow> _tiYongWanwuRows;

    [ObservableProperty]
    private bool _isPreviewBusy;

    // プレビュー状態
    [ObservableProperty]
    private string? _previewStatus;

    // ノート入力：種別
    [ObservableProperty]
    private string _newNoteKind;

    [ObservableProperty]
    private string _newNoteObservation;

    [ObservableProperty]
    private string _newNoteMemo;

    [ObservableProperty]
    private IReadOnlyList<string> _newNoteObservationOptions;

    [ObservableProperty]
    private string _externalNoteStatus;

    [ObservableProperty]
    private string _externalNoteStats;

    // 万物象の検索文
    [ObservableProperty]
    private string _wanwuQuery;

    [ObservableProperty]
    private string _wanwuSummary;

    // 比較ステータス
    [ObservableProperty]
    private string _castCompareStatus;
}
