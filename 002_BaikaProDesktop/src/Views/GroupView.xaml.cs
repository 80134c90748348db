/*
 * Code-behind that only builds the markup-defined group layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class GroupView : UserControl
{
    public GroupView()
    {
        InitializeComponent();
    }
}
