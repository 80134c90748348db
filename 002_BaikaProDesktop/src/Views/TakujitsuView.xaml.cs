/*
 * Code-behind that only builds the markup-defined TakujitsuView layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class TakujitsuView : UserControl
{
    public TakujitsuView()
    {
        InitializeComponent();
    }
}
