/*
 * Stand-in for llama.cpp's llama-server, the host program FortuneKit.LocalAi.LlamaServerHost starts.
 * It is not a language model. It takes the same command line (-m <model file> --host <address>
 * --port <port>), refuses to start when the model file is missing, and answers the two endpoints
 * the host calls: GET /health with {"status":"ok"}, and POST /v1/chat/completions with one
 * assistant message that plainly repeats the last user message of the request, marked as coming
 * from this stand-in.
 */
using System.Text.Json.Nodes;

string? Option(params string[] names)
{
    var i = Array.FindIndex(args, a => names.Contains(a));
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
}

var model = Option("-m", "--model");
if (model is null || !File.Exists(model))
{
    Console.Error.WriteLine($"llama-server stand-in: model file not found: {model}");
    return 1;
}
var host = Option("--host") ?? "127.0.0.1";
var port = Option("--port") ?? "8080";

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add($"http://{host}:{port}");

app.MapGet("/health", () => Results.Json(new { status = "ok" }));
app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);
    var messages = body?["messages"]?.AsArray() ?? [];
    var lastUser = messages.LastOrDefault(m => (string?)m?["role"] == "user")?["content"]?.GetValue<string>() ?? "";
    var reply = $"[llama-server stand-in] {lastUser}";
    return Results.Json(new
    {
        @object = "chat.completion",
        model = Path.GetFileName(model),
        choices = new[] { new { index = 0, message = new { role = "assistant", content = reply }, finish_reason = "stop" } },
    });
});

app.Run();
return 0;
