// Stand-in for the vendor's web service (translation, speech, update feed), which can't be had here.
// It computes every answer from the request: translation through a short English-Vietnamese word list,
// speech through Debian's espeak-ng, and an update feed announcing the version given by --latest.
// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--latest 1.1.0]
using System.Diagnostics;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
string latestVersion = app.Configuration["latest"] ?? "1.1.0";
// A small generated file stands in for the installer.
byte[] installer = new byte[256 * 1024];
"MZ"u8.CopyTo(installer);

app.MapPost("/translate", (TranslateRequest request) =>
{
    if (string.IsNullOrWhiteSpace(request.Text))
        return Results.BadRequest(new { error = "Không có văn bản để dịch." });
    string source = request.Source is null or "" or "auto" ? WordList.Detect(request.Text) : request.Source;
    string target = request.Target ?? "vi";
    var segments = Regex.Split(request.Text.Trim(), @"(?<=[.!?])\s+")
        .Select(sentence => new { original = sentence, translation = WordList.Translate(sentence, source, target) })
        .ToList();
    return Results.Ok(new
    {
        translated = string.Join(" ", segments.Select(s => s.translation)),
        detectedSource = source,
        segments
    });
});

app.MapGet("/tts", async (string text, string? lang) =>
{
    // Written to a file rather than to stdout, so the WAV header carries the real sizes.
    string wavPath = Path.GetTempFileName();
    var start = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true };
    foreach (var arg in new[] { "-v", string.IsNullOrWhiteSpace(lang) ? "en" : lang, "-w", wavPath, "--stdin" })
        start.ArgumentList.Add(arg);
    try
    {
        using var process = Process.Start(start)!;
        await process.StandardInput.WriteAsync(text);
        process.StandardInput.Close();
        await process.WaitForExitAsync();
        byte[] wav = await File.ReadAllBytesAsync(wavPath);
        return process.ExitCode == 0 && wav.Length > 44
            ? Results.File(wav, "audio/wav")
            : Results.Json(new { error = $"espeak-ng could not speak '{lang}'." }, statusCode: 500);
    }
    catch (System.ComponentModel.Win32Exception)
    {
        return Results.Json(new { error = "espeak-ng is not installed (apt-get install espeak-ng)." }, statusCode: 503);
    }
    finally
    {
        File.Delete(wavPath);
    }
});

app.MapGet("/update/latest.json", (HttpRequest request) => Results.Ok(new
{
    latestVersion,
    releaseDate = DateTime.UtcNow.ToString("dd/MM/yyyy"),
    fileSize = $"{installer.Length / 1024} KB",
    minOs = "Windows 10",
    releaseNotes = $"Phiên bản {latestVersion} từ máy chủ thay thế.",
    downloadUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/update/setup.exe"
}));

app.MapGet("/update/setup.exe", () => Results.File(installer, "application/octet-stream", "setup.exe"));

app.Run();

record TranslateRequest(string? Text, string? Source, string? Target);

static class WordList
{
    private const string VietnameseLetters = "ăâđêôơưàáảãạằắẳẵặầấẩẫậèéẻẽẹềếểễệìíỉĩịòóỏõọồốổỗộờớởỡợùúủũụừứửữựỳýỷỹỵ";

    private static readonly Dictionary<string, string> EnglishToVietnamese = new()
    {
        ["i"] = "tôi", ["you"] = "bạn", ["love"] = "yêu", ["like"] = "thích", ["eat"] = "ăn",
        ["drink"] = "uống", ["rice"] = "cơm", ["water"] = "nước", ["tea"] = "trà", ["cat"] = "mèo",
        ["dog"] = "chó", ["book"] = "sách", ["house"] = "nhà", ["good"] = "tốt", ["big"] = "lớn",
        ["small"] = "nhỏ", ["red"] = "đỏ", ["and"] = "và", ["is"] = "là", ["not"] = "không",
        ["go"] = "đi", ["read"] = "đọc", ["hello"] = "chào", ["beautiful"] = "đẹp", ["very"] = "rất"
    };

    private static readonly Dictionary<string, string> VietnameseToEnglish =
        EnglishToVietnamese.ToDictionary(pair => pair.Value, pair => pair.Key);

    public static string Detect(string text) =>
        text.ToLowerInvariant().Any(VietnameseLetters.Contains) ? "vi" : "en";

    public static string Translate(string sentence, string source, string target)
    {
        var words = (source, target) switch
        {
            ("en", "vi") => EnglishToVietnamese,
            ("vi", "en") => VietnameseToEnglish,
            _ => null
        };
        if (words == null) return sentence;
        return Regex.Replace(sentence, @"\p{L}+", match =>
        {
            if (!words.TryGetValue(match.Value.ToLowerInvariant(), out var word)) return match.Value;
            return char.IsUpper(match.Value[0]) ? char.ToUpperInvariant(word[0]) + word[1..] : word;
        });
    }
}
