/*
 * Settings of the local AI: the llama-server executable, the model file it loads and the port it
 * listens on at 127.0.0.1. Create lets the two environment variables named here replace the
 * executable and model paths, so a machine can point the app at another server or model.
 */
namespace FortuneKit.LocalAi;

/// <summary>
/// Paths and port for <see cref="LlamaServerHost"/>. ModelDownloadUrl, when set, is where the
/// model-download dialog fetches a missing model file from.
/// </summary>
public sealed record LocalAiOptions(string ServerExecutablePath, string ModelPath, int Port)
{
    /// <summary>Environment variable that replaces <see cref="ServerExecutablePath"/> when non-blank.</summary>
    public const string ServerExecutableVariable = "FORTUNEKIT_LLAMA_SERVER";

    /// <summary>Environment variable that replaces <see cref="ModelPath"/> when non-blank.</summary>
    public const string ModelVariable = "FORTUNEKIT_LLAMA_MODEL";

    public string? ModelDownloadUrl { get; init; }

    /// <summary>
    /// Builds the settings from the given defaults; a non-blank environment variable wins over its
    /// default and is trimmed.
    /// </summary>
    public static LocalAiOptions Create(string serverExecutablePath, string modelPath, int port, string? modelDownloadUrl = null)
        => new(Override(ServerExecutableVariable, serverExecutablePath), Override(ModelVariable, modelPath), port)
        {
            ModelDownloadUrl = modelDownloadUrl,
        };

    private static string Override(string variable, string fallback)
        => Environment.GetEnvironmentVariable(variable) is { } value && !string.IsNullOrWhiteSpace(value) ? value.Trim() : fallback;
}
