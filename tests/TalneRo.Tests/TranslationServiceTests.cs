/*
 * Checks TranslationService against LocalBackend, built with a handler that gives each reply and
 * read back through Received. The tests cover a reply with segments, the API key header, an error
 * status, a non-JSON body and an unreachable server.
 */
using System.Text.Json;
using TalneRo.Services;

namespace TalneRo.Tests;

public class TranslationServiceTests
{
    /// <summary>
    /// The reply uses camelCase names, matched by the service's web JSON options.
    /// </summary>
    private const string Answer = """
        {"translated":"Tôi yêu trà. Chào!","detectedSource":"en",
         "segments":[{"original":"I love tea.","translation":"Tôi yêu trà."},{"original":"Hello!","translation":"Chào!"}]}
        """;

    [Fact]
    public async Task TranslationComesBackWithDetectedSourceAndSegments()
    {
        using var backend = new LocalBackend(_ => LocalBackend.Json(200, Answer));

        var result = await new TranslationService().TranslateAsync("I love tea. Hello!", "auto", "vi", "");

        Assert.True(result.Success);
        Assert.Equal("Tôi yêu trà. Chào!", result.Translated);
        Assert.Equal("en", result.DetectedSource);
        // Segments become tuples in reply order.
        Assert.Equal([("I love tea.", "Tôi yêu trà."), ("Hello!", "Chào!")], result.Segments!);
        var request = Assert.Single(backend.Received);
        Assert.Equal("/translate", request.Path);
        using var sent = JsonDocument.Parse(request.Body);
        Assert.Equal("I love tea. Hello!", sent.RootElement.GetProperty("text").GetString());
        Assert.Equal("auto", sent.RootElement.GetProperty("source").GetString());
        Assert.Equal("vi", sent.RootElement.GetProperty("target").GetString());
    }

    [Fact]
    public async Task ApiKeyTravelsInTheHeaderOnlyWhenSet()
    {
        using var backend = new LocalBackend(_ => LocalBackend.Json(200, Answer));
        var service = new TranslationService();

        await service.TranslateAsync("hello", "en", "vi", "key-1");
        // A whitespace key counts as unset, so the second request carries no header and Received
        // shows null.
        await service.TranslateAsync("hello", "en", "vi", " ");

        Assert.Equal(["key-1", null], backend.Received.Select(r => r.ApiKey));
    }

    [Fact]
    public async Task ErrorStatusGivesTheServersErrorAndABadAnswerAFailure()
    {
        using (new LocalBackend(_ => LocalBackend.Json(400, """{"error":"Không có văn bản để dịch."}""")))
        {
            // The 400 body's error text becomes result.Error word for word.
            var result = await new TranslationService().TranslateAsync(" ", "auto", "vi", "");
            Assert.False(result.Success);
            Assert.Equal("Không có văn bản để dịch.", result.Error);
        }
        // A 200 with a non-JSON body lands in the JsonException catch and gives a failure, not a
        // throw.
        using (new LocalBackend(_ => LocalBackend.Json(200, "<html>")))
        {
            var result = await new TranslationService().TranslateAsync("hello", "auto", "vi", "");
            Assert.False(result.Success);
            Assert.False(string.IsNullOrWhiteSpace(result.Error));
        }
    }

    [Fact]
    public async Task NoServerGivesAFailureNotAnException()
    {
        // With no server to reach, the connection error or timeout is caught and returned as a
        // failure.
        TestEnvironment.UseDeadBackend();

        var result = await new TranslationService().TranslateAsync("hello", "auto", "vi", "");

        Assert.False(result.Success);
        Assert.False(string.IsNullOrWhiteSpace(result.Error));
    }
}
