/*
 * Code-behind that only builds the markup-defined practice layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }
}
