/*
 * Fetches update/latest.json, caches the first feed with a non-blank version for the instance's
 * lifetime, and compares it with the running assembly's version. CheckForUpdateAsync returns the
 * feed only when it is newer; GetLatestVersionAsync returns its version regardless.
 * DownloadInstallerAsync streams the installer to the temp folder, reporting progress from 0 to 1.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using TalneRo.Models;
namespace TalneRo.Services;
/// <summary>
/// Reads the update feed (update/latest.json) once, until asked to refresh, and downloads the installer.
/// </summary>
public class UpdateService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http = ApiEndpoint.CreateClient();
    private UpdateInfo? _latest;
    public static string CurrentVersion { get; } = FormatVersion(Assembly.GetExecutingAssembly().GetName().Version);
    private static string FormatVersion(Version? v) => v == null ? "0.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
    public async Task<UpdateInfo?> CheckForUpdateAsync(bool forceRefresh = false, CancellationToken ct = default)
    {
        var latest = await FetchLatestAsync(forceRefresh, ct);
        // Example: feed 1.1.0 against current 1.0.0 returns the feed; 1.0.0, or an unparsable
        // string such as "v1.1", gives null.
        return latest != null && Version.TryParse(latest.LatestVersion, out var version)
            && version > Version.Parse(CurrentVersion) ? latest : null;
    }
    public async Task<string?> GetLatestVersionAsync(bool forceRefresh = false, CancellationToken ct = default) =>
        (await FetchLatestAsync(forceRefresh, ct))?.LatestVersion;
    private async Task<UpdateInfo?> FetchLatestAsync(bool forceRefresh, CancellationToken ct)
    {
        // Only a successful fetch is cached, so a failed one is retried on the next call.
        if (_latest != null && !forceRefresh) return _latest;
        // Errors become null, except when the caller's token is cancelled; then the cancellation
        // propagates.
        try
        {
            var info = await _http.GetFromJsonAsync<UpdateInfo>("update/latest.json", JsonOptions, ct);
            if (string.IsNullOrWhiteSpace(info?.LatestVersion)) return null;
            return _latest = info;
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            return null;
        }
    }
    public async Task<string> DownloadInstallerAsync(string url, string version, IProgress<double> progress, CancellationToken ct = default)
    {
        string path = Path.Combine(Path.GetTempPath(), $"TALNERO-Setup-{version}.exe");
        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        // ContentLength is null when the server sends no length; progress is then reported only
        // once, as 1.0 at the end.
        long? total = response.Content.Headers.ContentLength;
        await using (var input = await response.Content.ReadAsStreamAsync(ct))
        await using (var output = File.Create(path))
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, ct)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct);
                done += read;
                if (total > 0) progress.Report((double)done / total.Value);
            }
        }
        progress.Report(1.0);
        return path;
    }
}
