/*
 * Encrypted backup of the app's database file. A backup file is the format's magic in ASCII, a
 * salt, a nonce, the AES-GCM tag and the encrypted database bytes; the key is derived from the
 * format's key phrase and the salt. Restore checks the magic and the tag before the database is
 * replaced, so a file that is not such a backup leaves the database as it was.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>The signature a backup file starts with and the phrase its key is derived from.</summary>
public sealed record BackupFormat(string Magic, string KeyPhrase);

/// <summary>A written or restored backup: the backup file and the database size in bytes.</summary>
public sealed record BackupResult(string BackupPath, long DatabaseBytes);

public interface IApplicationBackupService
{
    BackupResult CreateBackup(string backupPath);

    /// <summary>Throws InvalidDataException, without touching the database, for a file that is not a backup.</summary>
    BackupResult RestoreBackup(string backupPath);
}

public sealed class EncryptedBackupService : IApplicationBackupService
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly string _databasePath;
    private readonly BackupFormat _format;

    public EncryptedBackupService(string databasePath, BackupFormat format)
    {
        _databasePath = databasePath;
        _format = format;
    }

    public BackupResult CreateBackup(string backupPath)
    {
        if (!File.Exists(_databasePath))
        {
            throw new FileNotFoundException("バックアップするデータがまだありません。", _databasePath);
        }
        byte[] plain;
        using (var db = new FileStream(_databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var copy = new MemoryStream())
        {
            db.CopyTo(copy);
            plain = copy.ToArray();
        }

        var magic = Encoding.ASCII.GetBytes(_format.Magic);
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(DeriveKey(salt), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, magic);
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(backupPath))!);
        File.WriteAllBytes(backupPath, [.. magic, .. salt, .. nonce, .. tag, .. cipher]);
        return new BackupResult(backupPath, plain.Length);
    }

    public BackupResult RestoreBackup(string backupPath)
    {
        var data = File.ReadAllBytes(backupPath);
        var magic = Encoding.ASCII.GetBytes(_format.Magic);
        var head = magic.Length + SaltSize + NonceSize + TagSize;
        if (data.Length < head || !data.AsSpan(0, magic.Length).SequenceEqual(magic))
        {
            throw new InvalidDataException("このファイルはバックアップファイルではありません。");
        }

        var salt = data.AsSpan(magic.Length, SaltSize);
        var nonce = data.AsSpan(magic.Length + SaltSize, NonceSize);
        var tag = data.AsSpan(magic.Length + SaltSize + NonceSize, TagSize);
        var plain = new byte[data.Length - head];
        try
        {
            using var aes = new AesGcm(DeriveKey(salt.ToArray()), TagSize);
            aes.Decrypt(nonce, data.AsSpan(head), tag, plain, magic);
        }
        catch (AuthenticationTagMismatchException)
        {
            throw new InvalidDataException("バックアップファイルが壊れているか、このアプリのバックアップではありません。");
        }

        // Pooled connections would keep the old file open, so they are closed before the swap.
        SqliteConnection.ClearAllPools();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_databasePath))!);
        var temp = _databasePath + ".restore";
        File.WriteAllBytes(temp, plain);
        File.Move(temp, _databasePath, overwrite: true);
        return new BackupResult(backupPath, plain.Length);
    }

    private byte[] DeriveKey(byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(_format.KeyPhrase, salt, 100_000, HashAlgorithmName.SHA256, 32);
}
