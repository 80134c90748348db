/*
 * Code-behind that only builds the markup-defined mail reading pack layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }
}
