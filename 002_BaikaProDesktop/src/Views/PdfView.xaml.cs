/*
 * Code-behind that only builds the markup-defined PDF output layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class PdfView : UserControl
{
    public PdfView()
    {
        InitializeComponent();
    }
}
