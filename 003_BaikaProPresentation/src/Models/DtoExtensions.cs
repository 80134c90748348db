/*
 * Wraps customer items with an observable selection flag for picking group members, beside an
 * immutable row for one scored pair.
 */
namespace BaikaPro.Presentation.Models;

public sealed record GroupPairRow(string NameA, string NameB, int Score, string Label, string RelationText);

public sealed partial class SelectableMember : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    /// <summary>
    /// The toolkit generates a notifying IsSelected property from this field.
    /// </summary>
    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    private bool _isSelected;

    public SelectableMember(CustomerListItem customer)
    {
        Customer = customer;
    }

    public CustomerListItem Customer { get; }
    public string DisplayName => Customer.DisplayName;
    /// <summary>
    /// Joins date and gender with a full-width dot; the slashes follow the current culture's date
    /// separator.
    /// </summary>
    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";
}
