/*
 * The WPF side of the view model's yes/no question: a message box over the active window.
 */
using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    public bool Confirm(string title, string message)
        => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
}
