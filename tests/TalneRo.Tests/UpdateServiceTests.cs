/*
 * Tests UpdateService against a local HTTP backend. A newer served version yields update details
 * and the same version yields null. The latest version comes from one fetch and is reused until a
 * forced refresh. An unreachable backend makes both queries return null. Downloads must write the
 * exact served bytes and report non-decreasing progress that ends at 1.
 */
using TalneRo.Services;

namespace TalneRo.Tests;

public class UpdateServiceTests
{
    /// <summary>
    /// Builds a 200 JSON feed where only latestVersion varies; the $$ raw string keeps single
    /// braces as literal JSON and interpolates {{version}}.
    /// </summary>
    private static (int, byte[]) Feed(string version) => LocalBackend.Json(200, $$"""
        {"latestVersion":"{{version}}","releaseDate":"01/12/2026","fileSize":"256 KB","minOs":"Windows 10",
         "releaseNotes":"Sửa lỗi","downloadUrl":"http://127.0.0.1/update/setup.exe"}
        """);

    /// <summary>
    /// Keeps every progress value in arrival order, so the download test can check ordering and the
    /// final value.
    /// </summary>
    private sealed class Recorder : IProgress<double>
    {
        public List<double> Values { get; } = [];
        public void Report(double value) => Values.Add(value);
    }

    [Fact]
    public async Task NewerFeedGivesTheUpdateFromOneFetchKeptUntilRefreshed()
    {
        // The handler lambda captures this variable, so reassigning it changes what later requests
        // receive.
        string served = "1.1.0";
        using var backend = new LocalBackend(_ => Feed(served));
        var service = new UpdateService();

        var update = await service.CheckForUpdateAsync();
        Assert.NotNull(update);
        Assert.Equal(("1.1.0", "256 KB", "Windows 10"), (update.LatestVersion, update.FileSize, update.MinOs));
        Assert.Equal("1.1.0", await service.GetLatestVersionAsync(false));
        // A single recorded request proves GetLatestVersionAsync(false) reused the earlier fetch.
        Assert.Equal("/update/latest.json", Assert.Single(backend.Received).Path);

        served = "1.2.0";
        // forceRefresh bypasses the kept result, fetching 1.2.0 and adding a second request.
        Assert.Equal("1.2.0", await service.GetLatestVersionAsync(forceRefresh: true));
        Assert.Equal(2, backend.Received.Count);
    }

    [Fact]
    public async Task SameVersionGivesNoUpdateButStillTheLatestVersion()
    {
        using var backend = new LocalBackend(_ => Feed("1.0.0"));
        var service = new UpdateService();

        Assert.Null(await service.CheckForUpdateAsync());
        // The feed serves 1.0.0, which this assertion ties to CurrentVersion.
        Assert.Equal(UpdateService.CurrentVersion, await service.GetLatestVersionAsync(false));
    }

    [Fact]
    public async Task NoFeedGivesNullFromBoth()
    {
        TestEnvironment.UseDeadBackend();
        var service = new UpdateService();

        Assert.Null(await service.CheckForUpdateAsync());
        Assert.Null(await service.GetLatestVersionAsync(false));
    }

    [Fact]
    public async Task DownloadWritesTheServedBytesAndReportsProgressUpToOne()
    {
        // The 200,000 bytes cycle through 0–255, and the test expects more than one progress
        // report for them.
        byte[] installer = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
        using var backend = new LocalBackend(_ => (200, installer));
        var progress = new Recorder();

        string path = await new UpdateService().DownloadInstallerAsync(
            backend.BaseUrl + "update/setup.exe", "1.1.0", progress);

        Assert.Contains("1.1.0", Path.GetFileName(path));
        Assert.Equal(installer, await File.ReadAllBytesAsync(path));
        Assert.True(progress.Values.Count > 1 && progress.Values[0] < 1);
        // Equality with the sorted sequence means the values never decrease.
        Assert.Equal(progress.Values.Order(), progress.Values);
        Assert.Equal(1.0, progress.Values[^1]);
        File.Delete(path);
    }
}
