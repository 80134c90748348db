/*
 * Reads the facts of this machine that the first-run diagnostics report: OS, memory, processor
 * cores, and the data folder under LocalApplicationData with the free space of its drive.
 */
namespace FortuneKit.Diagnostics;

public interface IEnvironmentProbe
{
    string OperatingSystem { get; }

    long TotalMemoryBytes { get; }

    int ProcessorCount { get; }

    string DataFolder { get; }

    /// <summary>Free bytes on the data folder's drive; null when the drive cannot be read.</summary>
    long? FreeDiskBytes { get; }
}

public sealed class SystemEnvironmentProbe : IEnvironmentProbe
{
    public SystemEnvironmentProbe(string appFolderName)
    {
        DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appFolderName);
    }

    public string OperatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;

    public long TotalMemoryBytes => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

    public int ProcessorCount => Environment.ProcessorCount;

    public string DataFolder { get; }

    public long? FreeDiskBytes
    {
        get
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(DataFolder))!).AvailableFreeSpace;
            }
            catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
