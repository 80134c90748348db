/*
 * The small contracts the shell view model hands to the host program: a yes/no confirmation and a
 * folder picker. The WPF host implements them; the view model never shows a window itself.
 */
namespace FortuneKit.Presentation.Services;

/// <summary>確認ダイアログ。</summary>
public interface IConfirmationDialog
{
    /// <summary>はい/いいえを尋ね、はいなら true。</summary>
    bool Confirm(string title, string message);
}

/// <summary>保存先フォルダーの選択。</summary>
public interface ISaveLocationPicker
{
    /// <summary>選ばれたフォルダー。取り消したときは null。</summary>
    string? PickFolder(string title, string? initialFolder);
}
