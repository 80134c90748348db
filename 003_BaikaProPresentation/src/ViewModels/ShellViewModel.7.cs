/*
 * Holds the main screen's bindable state as source-generated observable properties: divination
 * inputs and results, customer selection and entry form, history and alert text, compatibility,
 * appointment, revenue and fortune-period values. For each partial property, CommunityToolkit.Mvvm
 * generates a backing field and a setter that raises change notifications only when the value
 * actually changes.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    [ObservableProperty] public partial string UserLeap { get; set; }
    [ObservableProperty] public partial string UserWangShuai { get; set; }
    [ObservableProperty] public partial string UserJudgement { get; set; }
    /// <summary>
    /// The five order results are separate string properties rather than a collection, so each
    /// binds to its own field.
    /// </summary>
    [ObservableProperty] public partial string UserOrder1 { get; set; }
    [ObservableProperty] public partial string UserOrder2 { get; set; }
    [ObservableProperty] public partial string UserOrder3 { get; set; }
    [ObservableProperty] public partial string UserOrder4 { get; set; }
    [ObservableProperty] public partial string UserOrder5 { get; set; }
    [ObservableProperty] public partial string UserRuleSetStatus { get; set; }
    /// <summary>
    /// Nothing in this class links SelectedScreen with SelectedNavItem; each raises its own
    /// notification.
    /// </summary>
    [ObservableProperty] public partial AppScreen SelectedScreen { get; set; }
    [ObservableProperty] public partial NavItem SelectedNavItem { get; set; }
    /// <summary>
    /// Null means no customer is selected.
    /// </summary>
    [ObservableProperty] public partial CustomerListItem? SelectedCustomer { get; set; }
    [ObservableProperty] public partial string NewCustomerDisplayName { get; set; }
    [ObservableProperty] public partial string NewCustomerKana { get; set; }
    /// <summary>
    /// Birth date, time and gender are kept as raw text, so the form can hold partial input;
    /// nothing here parses or validates it.
    /// </summary>
    [ObservableProperty] public partial string NewCustomerBirthDateText { get; set; }
    [ObservableProperty] public partial string NewCustomerBirthTimeText { get; set; }
    [ObservableProperty] public partial string NewCustomerGenderText { get; set; }
    [ObservableProperty] public partial string NewCustomerMemo { get; set; }
    [ObservableProperty] public partial string ReadingHistoryStatus { get; set; }
    [ObservableProperty] public partial string AlertSummary { get; set; }
    /// <summary>
    /// Null until a second customer is chosen; LastCompatibility stays null until a result is
    /// assigned.
    /// </summary>
    [ObservableProperty] public partial CustomerListItem? SelectedCompatibilityCustomerB { get; set; }
    [ObservableProperty] public partial BaikaCompatibilityDocument? LastCompatibility { get; set; }
    [ObservableProperty] public partial string GroupSummary { get; set; }
    /// <summary>
    /// Carries SVG markup as a plain string.
    /// </summary>
    [ObservableProperty] public partial string CompatibilitySvg { get; set; }
    [ObservableProperty] public partial string NewAppointmentName { get; set; }
    [ObservableProperty] public partial string NewAppointmentDate { get; set; }
    /// <summary>
    /// The fee is text, not a number, so a parse step is needed before any arithmetic.
    /// </summary>
    [ObservableProperty] public partial string NewAppointmentFee { get; set; }
    [ObservableProperty] public partial string NewAppointmentTheme { get; set; }
    [ObservableProperty] public partial string RevenueSummaryText { get; set; }
    /// <summary>
    /// Plain ints; the setters apply no range check to year or month.
    /// </summary>
    [ObservableProperty] public partial int FortuneYear { get; set; }
    [ObservableProperty] public partial int FortuneMonth { get; set; }
    [ObservableProperty] public partial string FortuneStatus { get; set; }
    [ObservableProperty] public partial string LifeHexagramSummary { get; set; }
}
