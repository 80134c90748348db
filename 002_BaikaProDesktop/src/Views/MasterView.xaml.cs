/*
 * Code-behind that only builds the markup-defined master data layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class MasterView : UserControl
{
    public MasterView()
    {
        InitializeComponent();
    }
}
