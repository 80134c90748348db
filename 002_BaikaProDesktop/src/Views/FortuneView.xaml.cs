/*
 * Loads a tabbed layout and lets callers switch the shown tab by its position.
 */
using System.Windows.Controls;

namespace BaikaPro.Desktop.Views;

public partial class FortuneView : UserControl
{
    public FortuneView()
    {
        InitializeComponent();
    }

    /// <summary>指定位置のタブを選ぶ（範囲外や非表示のタブは選ばない）。</summary>
    public void SelectTab(int index)
    {
        if (index < 0 || index >= Tabs.Items.Count) return;
        if (Tabs.Items[index] is TabItem { Visibility: System.Windows.Visibility.Collapsed }) return;
        // Setting SelectedIndex makes the TabControl raise its usual selection change.
        Tabs.SelectedIndex = index;
    }
}
