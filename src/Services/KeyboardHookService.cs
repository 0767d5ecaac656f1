using System.Runtime.InteropServices;
namespace TalneRo.Services;
/// <summary>
/// Low-level keyboard hook: raises AltShiftPressed once each time Alt and Shift come down together.
/// </summary>
public sealed class KeyboardHookService : IDisposable
{
    // Kept in a field so the delegate handed to Windows is not collected while the hook is set.
    private readonly NativeMethods.LowLevelHookProc _proc;
    private IntPtr _hookId;
    private bool _raised;
    public event Action? AltShiftPressed;
    public KeyboardHookService() => _proc = HookCallback;
    public void Start()
    {
        if (_hookId != IntPtr.Zero) return;
        _hookId = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD_LL, _proc, NativeMethods.GetModuleHandle(null), 0);
    }
    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0)
        {
            int vk = (int)Marshal.PtrToStructure<NativeMethods.KBDLLHOOKSTRUCT>(lParam).vkCode;
            int message = (int)wParam;
            bool isAlt = vk is NativeMethods.VK_MENU or NativeMethods.VK_LMENU or NativeMethods.VK_RMENU;
            bool isShift = vk is NativeMethods.VK_SHIFT or NativeMethods.VK_LSHIFT or NativeMethods.VK_RSHIFT;
            if (message is NativeMethods.WM_KEYDOWN or NativeMethods.WM_SYSKEYDOWN)
            {
                // The key going down is not yet in the async key state, so only the other one is read.
                bool both = (isAlt && NativeMethods.IsKeyDown(NativeMethods.VK_SHIFT))
                    || (isShift && NativeMethods.IsKeyDown(NativeMethods.VK_MENU));
                if (both && !_raised)
                {
                    _raised = true;
                    AltShiftPressed?.Invoke();
                }
            }
            else if ((message is NativeMethods.WM_KEYUP or NativeMethods.WM_SYSKEYUP) && (isAlt || isShift))
            {
                _raised = false;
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
