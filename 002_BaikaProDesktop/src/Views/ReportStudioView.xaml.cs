/*
 * Code-behind that only builds the markup-defined report studio layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
