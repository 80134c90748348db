/*
 * Encrypted backup: a backup restores the database bytes, and a file that is not such a backup
 * is refused while the database stays as it is.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Security;

namespace BaikaPro.Tests.FortuneKit;

public sealed class BackupTests : IDisposable
{
    /// <summary>
    /// The first field is the header tag; the test expects its 15 ASCII bytes to open every backup
    /// file.
    /// </summary>
    private static readonly BackupFormat Format = new("BAIKA_BACKUP_V1", "test phrase");

    /// <summary>
    /// Each test instance gets its own temporary folder, and Dispose deletes it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("fk-backup-").FullName;

    private string DbPath => Path.Combine(_dir, "app.db");

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void BackupRestoresTheSameDatabaseBytes()
    {
        // The content is 5000 bytes of i*7 cut to a byte, so it is not uniform. For example, i =
        // 37 gives 259, which is stored as 3.
        var original = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(DbPath, original);
        var service = new EncryptedBackupService(DbPath, Format);

        var backup = new CreateBackupUseCase(service).Execute(Path.Combine(_dir, "out"));
        Assert.True(File.ReadAllBytes(backup.BackupPath).AsSpan(0, 15).SequenceEqual("BAIKA_BACKUP_V1"u8));
        // The database is replaced with three other bytes, so only a real restore can bring back
        // the original content.
        File.WriteAllBytes(DbPath, [1, 2, 3]);
        new RestoreBackupUseCase(service).Execute(backup.BackupPath);

        Assert.Equal(original, File.ReadAllBytes(DbPath));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(-1)]
    public void ForeignFileIsRefusedAndTheDatabaseKept(int changedByte)
    {
        File.WriteAllBytes(DbPath, [10, 20, 30, 40]);
        var service = new EncryptedBackupService(DbPath, Format);
        var path = service.CreateBackup(Path.Combine(_dir, "b.bak")).BackupPath;
        var bytes = File.ReadAllBytes(path);
        // A changedByte of 0 flips a bit in the first byte, inside the header tag. A value of -1
        // counts from the end and flips the last byte. Both the start and the end of the file are
        // therefore covered.
        bytes[changedByte < 0 ? bytes.Length + changedByte : changedByte] ^= 1;
        File.WriteAllBytes(path, bytes);
        File.WriteAllBytes(DbPath, [9, 9]);

        // The refusal is an InvalidDataException, and the database keeps the two bytes written
        // just before.
        Assert.Throws<InvalidDataException>(() => service.RestoreBackup(path));
        Assert.Equal(new byte[] { 9, 9 }, File.ReadAllBytes(DbPath));
    }
}
