/*
 * Code-behind that only builds the markup-defined rule-set settings layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class RuleSetSettingsView : UserControl
{
    public RuleSetSettingsView()
    {
        InitializeComponent();
    }
}
