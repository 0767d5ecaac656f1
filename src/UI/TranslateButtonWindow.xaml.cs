/*
 * Small floating button window that appears next to a screen point, hides itself after six seconds
 * without a click, and raises TranslateRequested when clicked. Its extended window styles keep it
 * off the taskbar and on top, and stop it from taking activation away from the current window.
 */
using System.Windows;
using System.Windows.Input;
using TalneRo.Services;
namespace TalneRo.UI;
public partial class TranslateButtonWindow : Window
{
    private const int WS_EX_TOPMOST = 0x00000008;
    private readonly System.Windows.Threading.DispatcherTimer _autoHide;
    public event Action? TranslateRequested;
    public TranslateButtonWindow()
    {
        InitializeComponent();
        _autoHide = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
        _autoHide.Tick += (_, _) => Hide();
    }
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        int ex = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
        ex |= NativeMethods.WS_EX_TOOLWINDOW | NativeMethods.WS_EX_NOACTIVATE | WS_EX_TOPMOST;
        NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, ex);
    }
    public void ShowAt(int screenX, int screenY)
    {
        // Screen coordinates are physical pixels, while Left and Top are device-independent units;
        // at 150% scale, (1500, 900) becomes (1000, 600) and the window is placed at (1004, 608).
        double scale = NativeMethods.GetDpiScaleForPoint(screenX, screenY);
        double dipX = screenX / scale;
        double dipY = screenY / scale;
        Left = dipX + 4;
        Top = dipY + 8;
        // The window is shown before clamping because ActualWidth and ActualHeight are only known
        // after layout.
        Show();
        ClampToScreen();
        // Stop followed by Start restarts the six-second countdown when the method is called
        // again.
        _autoHide.Stop();
        _autoHide.Start();
    }
    private void ClampToScreen()
    {
        double minX = SystemParameters.VirtualScreenLeft;
        double minY = SystemParameters.VirtualScreenTop;
        double maxX = minX + SystemParameters.VirtualScreenWidth;
        double maxY = minY + SystemParameters.VirtualScreenHeight;
        if (Left + ActualWidth > maxX) Left = maxX - ActualWidth;
        if (Top + ActualHeight > maxY) Top = maxY - ActualHeight;
        if (Left < minX) Left = minX;
        if (Top < minY) Top = minY;
    }
    private void OnClick(object? sender, MouseButtonEventArgs e)
    {
        _autoHide.Stop();
        Hide();
        TranslateRequested?.Invoke();
    }
    public void Dismiss()
    {
        _autoHide.Stop();
        Hide();
    }
}
