/*
 * Builds the notification-area icon and its context menu, forwarding each menu click to an action
 * supplied by the owner. RefreshState sets the icon image, the tooltip and the toggle item's
 * caption from the TranslationEnabled setting. The toggle item only calls the owner's action, so
 * the owner must call RefreshState after the state changes for the tray to match it. Dispose
 * releases the underlying tray icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using H.NotifyIcon;
using TalneRo.Services;
namespace TalneRo.UI;
public class TrayIconHost : IDisposable
{
    private readonly SettingsService _settings;
    private readonly Action _openSettings;
    private readonly Action _openAbout;
    private readonly Action _openGuide;
    private readonly Action _toggleEnabled;
    private readonly Action _exit;
    /// <summary>
    /// These images are shared by all instances and loaded from the application's resources when
    /// the type is first used.
    /// </summary>
    private static readonly BitmapImage ActiveIcon = new(new Uri("pack://application:,,,/Assets/icon-active.ico"));
    private static readonly BitmapImage PausedIcon = new(new Uri("pack://application:,,,/Assets/icon-paused.ico"));
    private readonly TaskbarIcon _icon;
    private readonly MenuItem _toggleItem;
    public TrayIconHost(
        SettingsService settings,
        Action openSettings,
        Action openAbout,
        Action openGuide,
        Action toggleEnabled,
        Action exit)
    {
        _settings = settings;
        _openSettings = openSettings;
        _openAbout = openAbout;
        _openGuide = openGuide;
        _toggleEnabled = toggleEnabled;
        _exit = exit;
        // The header is left empty here and filled in by RefreshState.
        _toggleItem = new MenuItem();
        _toggleItem.Click += (_, _) => _toggleEnabled();
        var guideItem = new MenuItem { Header = "❓ Hướng dẫn nhanh" };
        guideItem.Click += (_, _) => _openGuide();
        var settingsItem = new MenuItem { Header = "⚙ Cài đặt" };
        settingsItem.Click += (_, _) => _openSettings();
        var aboutItem = new MenuItem { Header = "ℹ Thông tin ứng dụng" };
        aboutItem.Click += (_, _) => _openAbout();
        var exitItem = new MenuItem { Header = "✕ Thoát" };
        exitItem.Click += (_, _) => _exit();
        var menu = new ContextMenu();
        menu.Items.Add(_toggleItem);
        menu.Items.Add(new Separator());
        menu.Items.Add(guideItem);
        menu.Items.Add(new Separator());
        menu.Items.Add(settingsItem);
        menu.Items.Add(aboutItem);
        menu.Items.Add(new Separator());
        menu.Items.Add(exitItem);
        // Both left and right clicks open the context menu.
        _icon = new TaskbarIcon
        {
            ContextMenu = menu,
            MenuActivation = H.NotifyIcon.Core.PopupActivationMode.LeftOrRightClick
        };
        // The icon image and tooltip are set before ForceCreate so the icon first appears in its
        // correct state.
        RefreshState();
        _icon.ForceCreate(enablesEfficiencyMode: true);
    }
    public void RefreshState()
    {
        bool enabled = _settings.Settings.TranslationEnabled;
        _icon.IconSource = enabled ? ActiveIcon : PausedIcon;
        _icon.ToolTipText = enabled
            ? "TALNERO - Đang bật (giữ Ctrl + tô đen để dịch)"
            : "TALNERO - Đang tạm dừng";
        _toggleItem.Header = enabled ? "Tạm dừng dịch" : "Bật dịch";
    }
    public void Dispose() => _icon.Dispose();
}
