/*
 * Code-behind that only loads this control's markup-defined layout.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class EditorView : UserControl
{
    public EditorView()
    {
        InitializeComponent();
    }
}
