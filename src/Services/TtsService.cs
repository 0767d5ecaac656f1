/*
 * Builds a tts URL with lang and text escaped as query values and gives it to a WPF MediaPlayer,
 * which fetches and plays the audio. The returned task completes when playback ends, fails or is
 * stopped, and never faults.
 */
using System.Windows.Media;
namespace TalneRo.Services;
/// <summary>
/// Speaks text by playing the backend's tts answer; a new play stops the one before.
/// </summary>
public class TtsService
{
    private readonly Uri _baseUri = ApiEndpoint.BaseUri();
    private MediaPlayer? _player;
    private TaskCompletionSource? _playing;
    public Task PlayAsync(string text, string lang)
    {
        // Stopping first completes the previous caller's task, so an earlier await resumes instead
        // of hanging.
        Stop();
        var player = new MediaPlayer();
        var playing = new TaskCompletionSource();
        player.MediaEnded += (_, _) => playing.TrySetResult();
        player.MediaFailed += (_, _) => playing.TrySetResult();
        _player = player;
        _playing = playing;
        player.Open(new Uri(_baseUri, $"tts?lang={Uri.EscapeDataString(lang)}&text={Uri.EscapeDataString(text)}"));
        player.Play();
        return playing.Task;
    }
    public void Stop()
    {
        _player?.Stop();
        _player?.Close();
        _player = null;
        _playing?.TrySetResult();
        _playing = null;
    }
}
