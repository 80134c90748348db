/*
 * Code-behind that only builds the markup-defined intake layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class IntakeView : UserControl
{
    public IntakeView()
    {
        InitializeComponent();
    }
}
