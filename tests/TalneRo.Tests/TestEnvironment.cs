/*
 * Gives the tests a throwaway profile folder and points API_BASE_URL either at a closed loopback
 * port or at a LocalBackend. The module initializer runs when the assembly loads, so ProfileFile
 * resolves inside the temporary folder before any test uses it. LocalBackend takes a port from
 * FreePort, listens on it, sets API_BASE_URL and answers each request on a background loop until
 * disposed.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

// The services share one profile folder and one API_BASE_URL, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalneRo.Tests;

internal static class TestEnvironment
{
    // ApplicationData is XDG_CONFIG_HOME on Linux: no test touches a real profile.
    [ModuleInitializer]
    internal static void UseTemporaryProfile()
    {
        var home = Directory.CreateTempSubdirectory("talnero-tests");
        // Creating the TALNERO subfolder up front means ProfileFile paths already have an existing
        // parent folder.
        home.CreateSubdirectory("TALNERO");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home.FullName);
    }

    public static string ProfileFile(string name) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNERO", name);

    public static int FreePort()
    {
        // Port 0 asks the operating system for any free port; stopping the probe releases it so
        // the caller can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Points API_BASE_URL at a port of 127.0.0.1 where nothing listens.</summary>
    public static void UseDeadBackend() =>
        Environment.SetEnvironmentVariable("API_BASE_URL", $"http://127.0.0.1:{FreePort()}/");
}

/// <summary>
/// A small HTTP peer on 127.0.0.1 that API_BASE_URL points at while it lives; it records each request.
/// </summary>
internal sealed class LocalBackend : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<string, (int Status, byte[] Body)> _answer;

    public LocalBackend(Func<string, (int Status, byte[] Body)> answer)
    {
        _answer = answer;
        BaseUrl = $"http://127.0.0.1:{TestEnvironment.FreePort()}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        // API_BASE_URL is set only after Start, so it names a port this listener already holds.
        Environment.SetEnvironmentVariable("API_BASE_URL", BaseUrl);
        _ = Task.Run(ServeAsync);
    }

    public string BaseUrl { get; }
    public ConcurrentQueue<(string Path, string? ApiKey, string Body)> Received { get; } = new();

    public static (int, byte[]) Json(int status, string json) => (status, Encoding.UTF8.GetBytes(json));

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            string path = context.Request.Url!.AbsolutePath;
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            // ApiKey is null when a request has no X-Api-Key header.
            Received.Enqueue((path, context.Request.Headers["X-Api-Key"], body));
            // The answer depends on the path alone; for example, Json(500, "{}") sends status 500
            // with a 2-byte body.
            var (status, bytes) = _answer(path);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
