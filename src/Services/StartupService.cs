/*
 * IsEnabled treats startup as on whenever the value exists as a string, whatever path it holds;
 * SetEnabled writes the executable path or removes the value.
 */
using Microsoft.Win32;
namespace TalneRo.Services;
/// <summary>
/// Starts the app with Windows through the current user's Run key.
/// </summary>
public static class StartupService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "TALNERO";
    public static bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
        return key?.GetValue(ValueName) is string;
    }
    public static void SetEnabled(bool enabled)
    {
        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        // The quotes keep a path containing spaces as one command.
        if (enabled) key.SetValue(ValueName, $"\"{Environment.ProcessPath}\"");
        else key.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}
