/*
 * The WPF side of the view model's folder choice: the system folder dialog, opened at the given
 * folder when it exists.
 */
using System.IO;
using Microsoft.Win32;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    public string? PickFolder(string title, string? initialFolder)
    {
        var dialog = new OpenFolderDialog { Title = title };
        if (!string.IsNullOrWhiteSpace(initialFolder) && Directory.Exists(initialFolder))
        {
            dialog.InitialDirectory = initialFolder;
        }
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
