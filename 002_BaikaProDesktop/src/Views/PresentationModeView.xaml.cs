/*
 * Code-behind that only builds the markup-defined presentation mode layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    public PresentationModeView()
    {
        InitializeComponent();
    }
}
