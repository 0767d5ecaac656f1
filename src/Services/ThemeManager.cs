/*
 * Switches between a dark and a light palette by replacing four frozen brushes in the application
 * resources. Windows that hold resource references, as ApplyToWindow sets, pick up the new brushes
 * at once.
 */
using System.Windows;
using System.Windows.Media;
namespace TalneRo.Services;
public static class ThemeManager
{
    public static void Apply(string theme)
    {
        // Any value other than exactly "Dark", including "dark", gives the light palette.
        bool dark = theme == "Dark";
        var resources = Application.Current.Resources;
        resources["AppBackgroundBrush"] = Frozen(dark ? Color.FromRgb(0x20, 0x20, 0x20) : Colors.White);
        resources["AppForegroundBrush"] = Frozen(dark ? Color.FromRgb(0xF3, 0xF3, 0xF3) : Color.FromRgb(0x1B, 0x1B, 0x1B));
        resources["AppSubtleForegroundBrush"] = Frozen(dark ? Color.FromRgb(0xA8, 0xA8, 0xA8) : Color.FromRgb(0x61, 0x61, 0x61));
        resources["AppAccentBrush"] = Frozen(dark ? Color.FromRgb(0x60, 0xCD, 0xFF) : Color.FromRgb(0x2D, 0x7D, 0xD2));
    }
    public static void ApplyToWindow(Window window)
    {
        window.SetResourceReference(Window.BackgroundProperty, "AppBackgroundBrush");
        window.SetResourceReference(Window.ForegroundProperty, "AppForegroundBrush");
    }
    /// <summary>
    /// A frozen brush is read-only and can be shared across threads and windows.
    /// </summary>
    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }
}
