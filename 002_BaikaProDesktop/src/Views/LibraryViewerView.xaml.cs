/*
 * Code-behind that only builds the markup-defined library viewer layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView()
    {
        InitializeComponent();
    }
}
