/*
 * Code-behind that only builds the markup-defined settings layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
