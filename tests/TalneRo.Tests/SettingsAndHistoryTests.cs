/*
 * Round-trips AppSettings and history through the files on disk. The constructor deletes both
 * files, and xUnit builds a new instance for each test, so every test starts without them. Each
 * HistoryService shares _settings, and the tests expect changes such as MaxHistoryItems or
 * SaveHistory to take effect on later Add calls.
 */
using TalneRo.Models;
using TalneRo.Services;

namespace TalneRo.Tests;

public class SettingsAndHistoryTests
{
    private readonly SettingsService _settings = new();

    public SettingsAndHistoryTests()
    {
        File.Delete(TestEnvironment.ProfileFile("settings.json"));
        File.Delete(TestEnvironment.ProfileFile("history.json"));
    }

    private static HistoryEntry Entry(string text) =>
        new() { SourceText = text, TranslatedText = "dịch " + text, SourceLang = "en", TargetLang = "vi" };

    private static string[] Texts(HistoryService history) => history.Entries.Select(e => e.SourceText).ToArray();

    [Fact]
    public void SavedSettingsComeBackOnTheNextStart()
    {
        _settings.Load();
        _settings.Settings.TranslationEnabled = false;
        _settings.Settings.SourceLang = "en";
        _settings.Settings.TargetLang = "ja";
        _settings.Settings.ApiKey = "key-1";
        _settings.Settings.Theme = "Dark";
        _settings.Settings.EnableTts = false;
        _settings.Settings.AutoResizePopup = true;
        _settings.Save();

        var next = new SettingsService();
        next.Load();

        Assert.Equal("Dark", next.Settings.Theme);
        // A strict Equivalent compares every public property, so one that Save drops or Load does
        // not restore fails here.
        Assert.Equivalent(_settings.Settings, next.Settings, strict: true);
    }

    [Fact]
    public void MissingOrBrokenSettingsFileGivesDefaults()
    {
        _settings.Load();
        Assert.Equivalent(new AppSettings(), _settings.Settings, strict: true);
        Assert.Equal(("auto", "vi", 50), (_settings.Settings.SourceLang, _settings.Settings.TargetLang, _settings.Settings.MaxHistoryItems));

        _settings.Settings.Theme = "Dark";
        // Truncated JSON makes Load fall back to defaults, discarding the Theme set in memory just
        // before.
        File.WriteAllText(TestEnvironment.ProfileFile("settings.json"), "{ \"Theme\": ");
        _settings.Load();
        Assert.Equivalent(new AppSettings(), _settings.Settings, strict: true);
    }

    [Fact]
    public void HistoryIsNewestFirstTrimmedToMaxAndReadBackFromDisk()
    {
        // With a limit of 2, adding three entries keeps the two newest, newest first, and a
        // reopened service must read the same order from disk.
        _settings.Settings.MaxHistoryItems = 2;
        var history = new HistoryService(_settings);
        history.Add(Entry("one"));
        history.Add(Entry("two"));
        history.Add(Entry("three"));

        Assert.Equal(["three", "two"], Texts(history));
        var reopened = new HistoryService(_settings);
        Assert.Equal(["three", "two"], Texts(reopened));
        Assert.Equal("dịch three", reopened.Entries[0].TranslatedText);
    }

    [Fact]
    public void HistorySkipsBlankTextAndAllEntriesWhenSaveHistoryIsOff()
    {
        var history = new HistoryService(_settings);
        // Text made only of spaces counts as blank and is not added.
        history.Add(Entry("  "));
        Assert.Empty(history.Entries);

        _settings.Settings.SaveHistory = false;
        history.Add(Entry("hello"));
        Assert.Empty(history.Entries);
        Assert.False(File.Exists(TestEnvironment.ProfileFile("history.json")));
    }

    [Fact]
    public void ClearEmptiesHistoryOnDisk()
    {
        var history = new HistoryService(_settings);
        history.Add(Entry("hello"));
        history.Clear();

        Assert.Empty(history.Entries);
        // A fresh HistoryService reads the file, so this proves Clear also wrote the empty list to
        // disk.
        Assert.Empty(new HistoryService(_settings).Entries);
    }
}
