/*
 * Code-behind that only builds the markup-defined first-run layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class FirstRunView : UserControl
{
    public FirstRunView()
    {
        InitializeComponent();
    }
}
