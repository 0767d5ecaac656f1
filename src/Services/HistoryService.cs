/*
 * Keeps a newest-first list of translation history in memory and mirrors it to a JSON file under
 * the roaming application data folder. The constructor loads the file once, and Add and Clear
 * change the list and then rewrite the whole file through Save. Any read or write error is
 * swallowed, and a read failure leaves an empty list.
 */
using System.IO;
using System.Text.Json;
using TalneRo.Models;
namespace TalneRo.Services;
public class HistoryService
{
    private static readonly string HistoryPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNERO", "history.json");
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly SettingsService _settings;
    private List<HistoryEntry> _entries = [];
    private bool _loadFailed;
    public IReadOnlyList<HistoryEntry> Entries => _entries;
    public HistoryService(SettingsService settings)
    {
        _settings = settings;
        Load();
    }
    private void Load()
    {
        try
        {
            if (File.Exists(HistoryPath))
            {
                string json = File.ReadAllText(HistoryPath);
                _entries = JsonSerializer.Deserialize<List<HistoryEntry>>(json) ?? [];
            }
        }
        catch { _entries = []; _loadFailed = true; }
    }
    public void Add(HistoryEntry entry)
    {
        if (!_settings.Settings.SaveHistory) return;
        if (string.IsNullOrWhiteSpace(entry.SourceText)) return;
        _entries.Insert(0, entry);
        // Clamped to at least 1, so a zero or negative setting keeps only the newest entry; with a
        // limit of 50 and 51 entries after the insert, the entry at index 50 is dropped.
        int max = Math.Max(1, _settings.Settings.MaxHistoryItems);
        if (_entries.Count > max) _entries.RemoveRange(max, _entries.Count - max);
        Save();
    }
    public void Clear()
    {
        _entries.Clear();
        Save();
    }
    private void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryPath)!);
            // A file that could not be read at start is kept as history.json.bak, not written over.
            if (_loadFailed && File.Exists(HistoryPath)) File.Copy(HistoryPath, HistoryPath + ".bak", true);
            _loadFailed = false;
            File.WriteAllText(HistoryPath, JsonSerializer.Serialize(_entries, JsonOptions));
        }
        catch { }
    }
}
