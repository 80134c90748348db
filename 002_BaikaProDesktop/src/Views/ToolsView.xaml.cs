/*
 * Code-behind that only builds the markup-defined tools layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
