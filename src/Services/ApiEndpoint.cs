using System.Net.Http;
namespace TalneRo.Services;
/// <summary>
/// The one setting for the backend: the API_BASE_URL environment variable, else the vendor's service.
/// </summary>
internal static class ApiEndpoint
{
    private const string DefaultBaseUrl = "https://vendor.example/api/";
    public static Uri BaseUri()
    {
        string url = Environment.GetEnvironmentVariable("API_BASE_URL") is { Length: > 0 } set ? set : DefaultBaseUrl;
        return new Uri(url.EndsWith('/') ? url : url + "/");
    }
    public static HttpClient CreateClient() => new() { BaseAddress = BaseUri(), Timeout = TimeSpan.FromSeconds(20) };
}
