/*
 * Sends one JSON POST to translate, relative to the backend base URI, and turns the reply into a
 * TranslationResult. Web defaults write request fields in camelCase and match reply fields
 * case-insensitively. Network errors, timeouts and malformed JSON become fixed messages; a
 * non-success status uses the server's error field when present, else a message with the status
 * code.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using TalneRo.Models;
namespace TalneRo.Services;
/// <summary>
/// Translates through the backend's POST translate. A failure comes back as a result, never as an exception.
/// </summary>
public class TranslationService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// One client per service instance, with the 20 second timeout from ApiEndpoint; a timeout
    /// surfaces as TaskCanceledException.
    /// </summary>
    private readonly HttpClient _http = ApiEndpoint.CreateClient();
    public async Task<TranslationResult> TranslateAsync(string text, string source, string target, string apiKey)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "translate")
            {
                Content = JsonContent.Create(new { text, source, target }, options: JsonOptions)
            };
            // A blank or whitespace key sends no header at all.
            if (!string.IsNullOrWhiteSpace(apiKey)) request.Headers.Add("X-Api-Key", apiKey);
            using var response = await _http.SendAsync(request);
            string body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                string? error = null;
                // An error body that is not JSON is ignored, so the status-code message is used
                // instead.
                try { error = JsonSerializer.Deserialize<Reply>(body, JsonOptions)?.Error; } catch (JsonException) { }
                return Failed(string.IsNullOrWhiteSpace(error) ? $"Máy chủ dịch báo lỗi {(int)response.StatusCode}." : error);
            }
            var reply = JsonSerializer.Deserialize<Reply>(body, JsonOptions);
            // A success reply without translated counts as invalid; detectedSource and segments
            // are optional.
            if (reply?.Translated == null) return Failed("Máy chủ dịch trả về dữ liệu không hợp lệ.");
            return new TranslationResult
            {
                Success = true,
                Translated = reply.Translated,
                DetectedSource = reply.DetectedSource ?? "",
                Segments = reply.Segments?.Select(s => (s.Original ?? "", s.Translation ?? "")).ToList()
            };
        }
        catch (HttpRequestException) { return Failed("Không thể kết nối tới máy chủ dịch."); }
        catch (TaskCanceledException) { return Failed("Máy chủ dịch không phản hồi kịp."); }
        catch (JsonException) { return Failed("Máy chủ dịch trả về dữ liệu không hợp lệ."); }
    }
    private static TranslationResult Failed(string error) => new() { Success = false, Error = error };
    private sealed record Reply(string? Translated, string? DetectedSource, List<Segment>? Segments, string? Error);
    private sealed record Segment(string? Original, string? Translation);
}
