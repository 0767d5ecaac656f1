/*
 * One translation kept in history: the text before and after, and the language pair used.
 */
namespace TalneRo.Models;

public class HistoryEntry
{
    public string SourceText { get; set; } = "";
    public string TranslatedText { get; set; } = "";
    public string SourceLang { get; set; } = "";
    public string TargetLang { get; set; } = "";
}
