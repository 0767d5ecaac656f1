/*
 * Settings window that fills its controls from the shared settings and history, then writes each
 * user change back and saves it at once. Handlers return early while _initializing is set, so
 * values assigned in code during construction or in SyncEnabledState neither save nor call back
 * into the owner. The on/off switch is not written here but passed to the owner's callback, and
 * the owner can push the state back through SyncEnabledState.
 */
using System.Windows;
using System.Windows.Controls;
using TalneRo.Services;
using UiControls = Wpf.Ui.Controls;
namespace TalneRo.UI;
public partial class SettingsWindow : UiControls.FluentWindow
{
    private readonly SettingsService _settingsService;
    private readonly HistoryService _history;
    private readonly Action<bool> _setEnabled;
    /// <summary>
    /// Starts true so that change events raised by the control assignments in the constructor are
    /// ignored, and is cleared once loading ends.
    /// </summary>
    private bool _initializing = true;
    public SettingsWindow(SettingsService settingsService, HistoryService history, Action<bool> setEnabled)
    {
        InitializeComponent();
        ThemeManager.ApplyToWindow(this);
        _settingsService = settingsService;
        _history = history;
        _setEnabled = setEnabled;
        LoadFromSettings();
        LoadHistory();
        _initializing = false;
    }
    private void LoadFromSettings()
    {
        var s = _settingsService.Settings;
        EnabledToggle.IsChecked = s.TranslationEnabled;
        UpdateStatusSubtitle(s.TranslationEnabled);
        DarkThemeToggle.IsChecked = s.Theme == "Dark";
        AutoStartToggle.IsChecked = s.AutoStart;
        TtsToggle.IsChecked = s.EnableTts;
        ShowOriginalToggle.IsChecked = s.ShowOriginalText;
        AutoResizeToggle.IsChecked = s.AutoResizePopup;
        ApiKeyBox.Text = s.ApiKey;
        SelectByTag(SourceCombo, s.SourceLang);
        SelectByTag(TargetCombo, s.TargetLang);
    }
    private void LoadHistory()
    {
        // Entries is a plain list, so the control shows its contents as they were when it was
        // bound.
        HistoryList.ItemsSource = _history.Entries;
        EmptyHistoryText.Visibility = _history.Entries.Count == 0
            ? Visibility.Visible : Visibility.Collapsed;
    }
    /// <summary>
    /// Matches the item Tag without regard to case, so a stored "EN" selects an item tagged "en";
    /// if nothing matches it falls back to the first item, and that fallback is what gets saved on
    /// the next language change.
    /// </summary>
    private static void SelectByTag(ComboBox combo, string tag)
    {
        foreach (ComboBoxItem item in combo.Items)
        {
            if (string.Equals(item.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
            {
                combo.SelectedItem = item;
                return;
            }
        }
        if (combo.Items.Count > 0) combo.SelectedIndex = 0;
    }
    private static string TagOf(ComboBox combo) =>
        combo.SelectedItem is ComboBoxItem it ? it.Tag?.ToString() ?? "" : "";
    private void UpdateStatusSubtitle(bool enabled)
    {
        StatusSubtitle.Text = enabled
            ? "Đang bật - Giữ Ctrl và tô đen để dịch"
            : "Đang tạm dừng";
    }
    private void OnEnabledChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        bool enabled = EnabledToggle.IsChecked == true;
        // Unlike the other toggles, this does not write a setting; it only passes the new state to
        // the owner's callback.
        _setEnabled(enabled);
        UpdateStatusSubtitle(enabled);
    }
    private void OnThemeChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        string theme = DarkThemeToggle.IsChecked == true ? "Dark" : "Light";
        ThemeManager.Apply(theme);
        ThemeManager.ApplyToWindow(this);
        // The stored strings "Dark" and "Light" must match the comparison in LoadFromSettings.
        _settingsService.Settings.Theme = theme;
        _settingsService.Save();
    }
    private void OnAutoStartChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        bool on = AutoStartToggle.IsChecked == true;
        StartupService.SetEnabled(on);
        _settingsService.Settings.AutoStart = on;
        _settingsService.Save();
    }
    private void OnTtsChanged(object? sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _settingsService.Settings.EnableTts = TtsToggle.IsChecked == true;
        _settingsService.Save();
    }
    private void OnShowOriginalChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _settingsService.Settings.ShowOriginalText = ShowOriginalToggle.IsChecked == true;
        _settingsService.Save();
    }
    private void OnAutoResizeChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _settingsService.Settings.AutoResizePopup = AutoResizeToggle.IsChecked == true;
        _settingsService.Save();
    }
    private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        // A change in either combo rewrites both languages from the current selections.
        _settingsService.Settings.SourceLang = TagOf(SourceCombo);
        _settingsService.Settings.TargetLang = TagOf(TargetCombo);
        _settingsService.Save();
    }
    private void OnApiKeyChanged(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _settingsService.Settings.ApiKey = ApiKeyBox.Text.Trim();
        _settingsService.Save();
    }
    private void OnClearHistory(object sender, RoutedEventArgs e)
    {
        _history.Clear();
        // Clearing ItemsSource first forces a rebind, because reassigning the same list instance
        // would not refresh the control.
        HistoryList.ItemsSource = null;
        LoadHistory();
    }
    public void SyncEnabledState(bool enabled)
    {
        // Raising the flag stops OnEnabledChanged from calling the owner's callback again when the
        // toggle is set from outside.
        _initializing = true;
        EnabledToggle.IsChecked = enabled;
        UpdateStatusSubtitle(enabled);
        _initializing = false;
    }
}
