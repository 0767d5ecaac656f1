/*
 * Keeps one AppSettings in memory and persists it as indented JSON under the roaming application
 * data folder. Settings holds defaults until Load runs; both methods ignore any exception.
 */
using System.IO;
using System.Text.Json;
using TalneRo.Models;
namespace TalneRo.Services;
public class SettingsService
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNERO", "settings.json");
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    public AppSettings Settings { get; private set; } = new();
    public void Load()
    {
        try
        {
            // A file holding the JSON literal null deserializes to null and gets defaults, like a
            // missing or unreadable file.
            Settings = File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new()
                : new();
        }
        catch { Settings = new(); }
    }
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Settings, JsonOptions));
        }
        catch { }
    }
}
