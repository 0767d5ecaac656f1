using System.Runtime.InteropServices;
namespace TalneRo.Services;
/// <summary>
/// Low-level mouse hook: a left-button drag made while Ctrl is held raises SelectionDetected
/// with the point, in physical pixels, where the button went up.
/// </summary>
public sealed class MouseHookService : IDisposable
{
    // Kept in a field so the delegate handed to Windows is not collected while the hook is set.
    private readonly NativeMethods.LowLevelHookProc _proc;
    private IntPtr _hookId;
    private bool _buttonDown;
    private int _downX, _downY;
    public bool IsEnabled { get; set; }
    public int DragThreshold { get; set; }
    public event Action<int, int>? SelectionDetected;
    public MouseHookService() => _proc = HookCallback;
    public void Start()
    {
        if (_hookId != IntPtr.Zero) return;
        _hookId = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, _proc, NativeMethods.GetModuleHandle(null), 0);
    }
    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0)
        {
            var info = Marshal.PtrToStructure<NativeMethods.MSLLHOOKSTRUCT>(lParam);
            int message = (int)wParam;
            if (message == NativeMethods.WM_LBUTTONDOWN)
            {
                _buttonDown = true;
                _downX = info.pt.X;
                _downY = info.pt.Y;
            }
            else if (message == NativeMethods.WM_LBUTTONUP && _buttonDown)
            {
                _buttonDown = false;
                int moved = Math.Max(Math.Abs(info.pt.X - _downX), Math.Abs(info.pt.Y - _downY));
                if (IsEnabled && moved >= DragThreshold && NativeMethods.IsKeyDown(NativeMethods.VK_CONTROL))
                    SelectionDetected?.Invoke(info.pt.X, info.pt.Y);
            }
        }
        return NativeMethods.CallNextHookEx(_hookId, nCode, wParam, lParam);
    }
    public void Dispose()
    {
        if (_hookId == IntPtr.Zero) return;
        NativeMethods.UnhookWindowsHookEx(_hookId);
        _hookId = IntPtr.Zero;
    }
}
