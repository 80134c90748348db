/*
 * What the program remembers between runs apart from the licence and the data stores: the PDF
 * settings and whether the first-run diagnostics are done. Kept as one small JSON file.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Application.Startup;

/// <summary>起動をまたいで保つ状態。</summary>
public sealed record AppStateData(
    string? LastPdfFolder = null,
    bool AskPdfLocationEachTime = false,
    string? DesignThemeId = null,
    bool FirstRunCompleted = false);

/// <summary>アプリ状態の保存先。</summary>
public interface IAppStateStore
{
    /// <summary>保存された状態（ファイルがない・読めないときは既定値）。</summary>
    AppStateData Load();
    void Save(AppStateData state);
    /// <summary>最後に PDF を保存したフォルダーを記録する。</summary>
    void SetLastPdfFolder(string folder);
}

/// <summary>アプリ状態を JSON ファイルに保存する。</summary>
public sealed class JsonAppStateStore(string path) : IAppStateStore
{
    public AppStateData Load() => JsonFile.Read<AppStateData>(path) ?? new AppStateData();

    public void Save(AppStateData state) => JsonFile.Write(path, state);

    public void SetLastPdfFolder(string folder) => Save(Load() with { LastPdfFolder = folder });
}
