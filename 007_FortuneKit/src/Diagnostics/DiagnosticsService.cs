/*
 * First-run diagnostics: one line per machine fact and the AI mode this machine is recommended to
 * use. A local model wants memory, cores and disk space for its file; below that the app answers
 * with its offline texts.
 */
namespace FortuneKit.Diagnostics;

/// <summary>The lines shown on the first-run screen and the recommended AI mode.</summary>
public sealed record DiagnosticsReport(IReadOnlyList<string> Lines, string RecommendedAiMode);

public interface IDiagnosticsService
{
    DiagnosticsReport Run();
}

public sealed class DiagnosticsService : IDiagnosticsService
{
    private const long GiB = 1024L * 1024 * 1024;
    private const string Offline = "オフライン（AIなし・定型文で応答）";

    private readonly IEnvironmentProbe _probe;

    public DiagnosticsService(IEnvironmentProbe probe) => _probe = probe;

    public DiagnosticsReport Run()
    {
        var memory = _probe.TotalMemoryBytes;
        var cores = _probe.ProcessorCount;
        var free = _probe.FreeDiskBytes;
        var mode = free is < 4 * GiB ? Offline
            : memory >= 16 * GiB && cores >= 8 ? "ローカルAI（標準）"
            : memory >= 8 * GiB && cores >= 4 ? "ローカルAI（軽量）"
            : Offline;
        var lines = new List<string>
        {
            "OS: " + _probe.OperatingSystem,
            $"メモリ: {memory / (double)GiB:0.0} GB",
            $"CPUコア数: {cores}",
            "データ保存先: " + _probe.DataFolder,
            free is { } f ? $"空き容量: {f / (double)GiB:0.0} GB" : "空き容量: 取得できませんでした",
            "推奨AIモード: " + mode,
        };
        return new DiagnosticsReport(lines, mode);
    }
}

/// <summary>初回起動時の環境診断。</summary>
public sealed class RunFirstDiagnosticsUseCase
{
    private readonly IDiagnosticsService _diagnostics;

    public RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics) => _diagnostics = diagnostics;

    public DiagnosticsReport Execute() => _diagnostics.Run();
}
