/*
 * Holds the user's preferences as one mutable object that SettingsService stores as JSON; a
 * property missing from the file keeps the default set here.
 */
namespace TalneRo.Models;

public class AppSettings
{
    public bool TranslationEnabled { get; set; } = true;
    public int DragThreshold { get; set; } = 10;
    public string SourceLang { get; set; } = "auto";
    public string TargetLang { get; set; } = "vi";
    /// <summary>
    /// An empty or whitespace key makes TranslationService send no X-Api-Key header.
    /// </summary>
    public string ApiKey { get; set; } = "";
    public string Theme { get; set; } = "Light";
    public bool AutoStart { get; set; }
    public bool EnableTts { get; set; } = true;
    public bool ShowOriginalText { get; set; } = true;
    public bool AutoResizePopup { get; set; }
    public bool SaveHistory { get; set; } = true;
    public int MaxHistoryItems { get; set; } = 50;
}
