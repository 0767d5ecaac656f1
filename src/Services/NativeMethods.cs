/*
 * Declares the Win32 constants, structures and user32, kernel32 and shcore entry points the
 * services call, and wraps three of them in helpers with simpler signatures. The hook services
 * hand LowLevelHookProc to SetWindowsHookEx and read MSLLHOOKSTRUCT or KBDLLHOOKSTRUCT from
 * lParam, so those structs must keep the field order Windows writes. IsKeyDown, SendCtrlC and
 * GetDpiScaleForPoint keep the private imports out of callers' reach.
 */
using System.Runtime.InteropServices;
namespace TalneRo.Services;
internal static class NativeMethods
{
    /// <summary>
    /// Extended-style flags for Get/SetWindowLong: a tool window is left off the taskbar and
    /// Alt+Tab, and a no-activate window does not take the foreground when clicked.
    /// </summary>
    public const int GWL_EXSTYLE = -20;
    public const int WS_EX_TOOLWINDOW = 0x00000080;
    public const int WS_EX_NOACTIVATE = 0x08000000;
    /// <summary>
    /// Low-level hooks are called in the context of the thread that installed them, which is why
    /// the services pass thread id 0 and that thread must keep pumping messages.
    /// </summary>
    public const int WH_KEYBOARD_LL = 13;
    public const int WH_MOUSE_LL = 14;
    public const int WM_KEYDOWN = 0x0100;
    public const int WM_KEYUP = 0x0101;
    /// <summary>
    /// Keys pressed while Alt is down arrive as the SYS forms, so the keyboard hook checks both the
    /// plain and the SYS messages.
    /// </summary>
    public const int WM_SYSKEYDOWN = 0x0104;
    public const int WM_SYSKEYUP = 0x0105;
    public const int WM_LBUTTONDOWN = 0x0201;
    public const int WM_LBUTTONUP = 0x0202;
    /// <summary>
    /// VK_SHIFT and VK_MENU are the side-neutral codes read through GetAsyncKeyState; the low-level
    /// hook may report the left or right codes, which the keyboard hook also accepts.
    /// </summary>
    public const int VK_SHIFT = 0x10;
    public const int VK_CONTROL = 0x11;
    public const int VK_MENU = 0x12;
    public const int VK_LSHIFT = 0xA0;
    public const int VK_RSHIFT = 0xA1;
    public const int VK_LMENU = 0xA4;
    public const int VK_RMENU = 0xA5;
    private const byte VK_C = 0x43;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const uint MONITOR_DEFAULTTONEAREST = 2;
    private const int MDT_EFFECTIVE_DPI = 0;

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSLLHOOKSTRUCT
    {
        public POINT pt;
        public uint mouseData;
        public uint flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT
    {
        public uint vkCode;
        public uint scanCode;
        public uint flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    /// <summary>
    /// Callback shape for both low-level hooks; each service returns CallNextHookEx's result so
    /// later hooks still see the event.
    /// </summary>
    public delegate IntPtr LowLevelHookProc(int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetCursorPos(out POINT lpPoint);

    /// <summary>
    /// SetLastError lets a zero handle be explained through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelHookProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Passing null gives the handle of the running executable, which the hook services use as
    /// hMod.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr GetModuleHandle(string? lpModuleName);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// The high bit (0x8000) is set while the key is down right now; the low bit, which only says
    /// it was pressed since an earlier call, is masked off.
    /// </summary>
    public static bool IsKeyDown(int vKey) => (GetAsyncKeyState(vKey) & 0x8000) != 0;

    /// <summary>Presses Ctrl+C in the window that has the focus.</summary>
    public static void SendCtrlC()
    {
        // Ctrl goes down before C and comes up after it, so the focused window sees C while Ctrl
        // is held.
        keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
        keybd_event(VK_C, 0, 0, UIntPtr.Zero);
        keybd_event(VK_C, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
    }

    /// <summary>The DPI scale (DPI / 96) of the monitor at a point in physical pixels; 1.0 where it can't be read.</summary>
    public static double GetDpiScaleForPoint(int x, int y)
    {
        // The try covers systems where shcore.dll or GetDpiForMonitor is missing; that call then
        // throws instead of returning an error code.
        try
        {
            // The nearest monitor is taken, so a point between or outside screens still gets one.
            var monitor = MonitorFromPoint(new POINT { X = x, Y = y }, MONITOR_DEFAULTTONEAREST);
            // Zero is S_OK; the effective DPI includes the user's scaling, so a monitor at 144 DPI
            // gives 144 / 96 = 1.5.
            if (GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out uint dpiX, out _) == 0 && dpiX > 0)
                return dpiX / 96.0;
        }
        catch { }
        // A failed call or a DPI of zero falls back to 1.0, treating the monitor as unscaled.
        return 1.0;
    }
}
