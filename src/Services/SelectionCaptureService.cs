using System.Windows;
namespace TalneRo.Services;
/// <summary>
/// Reads the text selected in the focused program by copying it, leaving the user's clipboard text as it was.
/// </summary>
public class SelectionCaptureService
{
    public async Task<string> CaptureSelectedTextAsync()
    {
        string? previous = null;
        try
        {
            if (Clipboard.ContainsText()) previous = Clipboard.GetText();
            Clipboard.Clear();
        }
        catch { }
        NativeMethods.SendCtrlC();
        string text = "";
        for (int i = 0; i < 10 && text.Length == 0; i++)
        {
            await Task.Delay(40);
            try { if (Clipboard.ContainsText()) text = Clipboard.GetText(); } catch { }
        }
        try { if (previous != null) Clipboard.SetText(previous); } catch { }
        return text;
    }
}
