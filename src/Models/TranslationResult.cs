/*
 * Outcome of one translation call; on failure only Error is set and Translated stays empty.
 */
namespace TalneRo.Models;

public class TranslationResult
{
    public bool Success { get; init; }
    public string Translated { get; init; } = "";
    public string DetectedSource { get; init; } = "";
    public string? Error { get; init; }
    public IReadOnlyList<(string Original, string Translation)>? Segments { get; init; }
}
