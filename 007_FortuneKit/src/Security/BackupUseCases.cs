/*
 * The backup steps the view model calls. They stand beside the operations the screens already
 * import; the encryption itself is FortuneKit.Security's.
 */
using FortuneKit.Security;

namespace FortuneKit.Application.Operations;

/// <summary>データのバックアップを、選ばれたフォルダへ日時入りのファイル名で書き出す。</summary>
public sealed class CreateBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public CreateBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public BackupResult Execute(string folder) =>
        _backup.CreateBackup(Path.Combine(folder, $"backup-{DateTime.Now:yyyyMMdd_HHmmss}.bak"));
}

/// <summary>バックアップファイルからデータを戻す。</summary>
public sealed class RestoreBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public RestoreBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public BackupResult Execute(string backupPath) => _backup.RestoreBackup(backupPath);
}
