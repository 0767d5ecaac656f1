/*
 * Runs a tray-resident translator that allows a single instance, starts global mouse and keyboard
 * hooks, and reacts to text the user selects anywhere on screen. When the mouse hook reports a
 * selection, the work moves to the UI thread: the selected text is captured and a small translate
 * button appears at the click point. Clicking that button opens a result popup, calls the
 * translation service and saves successful results to history. The fields _capturedText, _px and
 * _py carry each selection from capture to the button click. Every change to the enabled state
 * goes through SetEnabled, which keeps settings, hook, tray and settings window in step.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using TalneRo.Models;
using TalneRo.Services;
using TalneRo.UI;

namespace TalneRo;

public partial class App : Application
{
    /// <summary>
    /// Name of the system-wide mutex; a second process that finds it already owned shows a notice
    /// and exits.
    /// </summary>
    private const string MutexName = "TALNERO-SingleInstance-7E3C1A56";

    private Mutex? _mutex;
    private SettingsService? _settingsService;
    private HistoryService? _history;
    private TranslationService? _translation;
    private TtsService? _tts;
    private SelectionCaptureService? _capture;
    private MouseHookService? _hook;
    private KeyboardHookService? _keyboardHook;
    private TrayIconHost? _tray;
    private UpdateService? _updateService;

    private SettingsWindow? _settingsWindow;
    private AboutWindow? _aboutWindow;
    private QuickGuideWindow? _guideWindow;
    private TranslateButtonWindow? _button;
    private ResultPopupWindow? _popup;

    /// <summary>
    /// Stops overlapping captures: a selection that arrives while a capture is still awaited is
    /// dropped.
    /// </summary>
    private bool _capturing;
    /// <summary>
    /// Text and click position of the latest capture, read later when the translate button is
    /// clicked; each new capture overwrites them.
    /// </summary>
    private string _capturedText = "";
    private int _px, _py;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Registered first so failures in the rest of startup are also written to the error log.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            if (args.ExceptionObject is Exception ex) LogError(ex);
        };

        // With initiallyOwned true, the first process holds the mutex for its lifetime; createdNew
        // is false when another instance already owns it.
        _mutex = new Mutex(true, MutexName, out bool createdNew);
        if (!createdNew)
        {
            MessageBox.Show("TALNERO đang chạy dưới khay hệ thống.", "TALNERO",
                MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        // The app lives in the tray, so closing its last window must not end it; it ends only
        // through an explicit Shutdown.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        _settingsService = new SettingsService();
        _settingsService.Load();

        var settings = _settingsService.Settings;
        ThemeManager.Apply(settings.Theme);

        // Reconcile startup registration with stored preference.
        bool actuallyEnabled = StartupService.IsEnabled();
        // The actual startup registration wins: if the stored flag disagrees, the flag is
        // rewritten and saved, and the registration is left unchanged.
        if (settings.AutoStart != actuallyEnabled)
        {
            settings.AutoStart = actuallyEnabled;
            _settingsService.Save();
        }

        _history = new HistoryService(_settingsService);
        _translation = new TranslationService();
        _tts = new TtsService();
        _updateService = new UpdateService();

        _capture = new SelectionCaptureService();

        // The hook keeps its own copies of these settings; DragThreshold is pushed again whenever
        // the settings window closes.
        _hook = new MouseHookService
        {
            IsEnabled = settings.TranslationEnabled,
            DragThreshold = settings.DragThreshold
        };
        _hook.SelectionDetected += OnSelectionDetected;
        _hook.Start();

        _keyboardHook = new KeyboardHookService();
        // The hotkey event may be raised off the UI thread, so the toggle is queued on the
        // dispatcher.
        _keyboardHook.AltShiftPressed += () => Dispatcher.BeginInvoke(ToggleEnabled);
        _keyboardHook.Start();

        _tray = new TrayIconHost(
            _settingsService,
            openSettings: OpenSettings,
            openAbout: OpenAbout,
            openGuide: OpenGuide,
            toggleEnabled: ToggleEnabled,
            exit: ExitApp);

        // Handle --guide flag.
        foreach (var arg in e.Args)
        {
            if (arg.Equals("--guide", StringComparison.OrdinalIgnoreCase))
            {
                // Background priority delays the guide until higher-priority startup work queued
                // on the dispatcher has run.
                Dispatcher.BeginInvoke(OpenGuide, System.Windows.Threading.DispatcherPriority.Background);
                break;
            }
        }

        // Background update check 30s after startup.
        _ = CheckForUpdateInBackgroundAsync();
    }

    /// <summary>
    /// Waits 30 seconds, then asks for an update and shows the notice on the UI thread only if an
    /// update exists and About is not open; any failure is ignored.
    /// </summary>
    private async System.Threading.Tasks.Task CheckForUpdateInBackgroundAsync()
    {
        try
        {
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(30));
            var update = await _updateService!.CheckForUpdateAsync();
            if (update == null) return;
            Dispatcher.Invoke(() =>
            {
                // If About is currently open, let it handle the update state instead.
                if (_aboutWindow?.IsVisible == true) return;
                var win = new UpdateNotifyWindow(_updateService, update);
                win.Show();
            });
        }
        catch { }
    }

    /// <summary>
    /// Called from the mouse hook thread with click coords.
    /// </summary>
    private void OnSelectionDetected(int x, int y)
    {
        // Queues the work on the UI thread and returns at once; the returned task is discarded
        // because HandleSelectionAsync resets its own state.
        Dispatcher.BeginInvoke(() => _ = HandleSelectionAsync(x, y));
    }

    private async System.Threading.Tasks.Task HandleSelectionAsync(int x, int y)
    {
        // All calls run on the UI thread, so no other call can run between this check and the set;
        // only the await below lets another selection in, and that one is dropped.
        if (_capturing) return;
        _capturing = true;
        try
        {
            // Closing the old button and popup first keeps at most one of each on screen.
            DismissPopups();

            string text = await _capture!.CaptureSelectedTextAsync();
            // Empty or whitespace-only text shows nothing; the finally block still clears the
            // flag.
            if (string.IsNullOrWhiteSpace(text)) return;

            _capturedText = text;
            _px = x;
            _py = y;

            _button = new TranslateButtonWindow();
            _button.TranslateRequested += OnTranslateRequested;
            _button.ShowAt(x, y);
        }
        finally
        {
            _capturing = false;
        }
    }

    /// <summary>
    /// Reads the stored selection at click time and shows the popup in a loading state before the
    /// request, so feedback appears immediately.
    /// </summary>
    private async void OnTranslateRequested()
    {
        string text = _capturedText;
        var s = _settingsService!.Settings;

        _popup = new ResultPopupWindow(_tts!, s);
        // A local reference is kept because DismissPopups may replace or null _popup during the
        // await, and the checks below must target this popup.
        var popup = _popup;
        popup.ShowAt(_px, _py);
        popup.ShowLoading();

        var result = await _translation!.TranslateAsync(text, s.SourceLang, s.TargetLang, s.ApiKey);

        if (!popup.IsVisible) return; // user dismissed while loading

        if (result.Success)
        {
            // If the service reports no detected language, the configured source language is shown
            // and saved instead.
            string detected = string.IsNullOrEmpty(result.DetectedSource) ? s.SourceLang : result.DetectedSource;
            popup.ShowResult(text, result.Translated, detected, s.TargetLang, result.Segments);
            _history!.Add(new HistoryEntry
            {
                SourceText = text,
                TranslatedText = result.Translated,
                SourceLang = detected,
                TargetLang = s.TargetLang
            });
        }
        else
        {
            popup.ShowError(result.Error ?? "Đã xảy ra lỗi khi dịch.");
        }
    }

    /// <summary>
    /// Each close is wrapped on its own so a failing window does not stop the fields from being
    /// reset.
    /// </summary>
    private void DismissPopups()
    {
        try { _button?.Dismiss(); } catch { }
        _button = null;
        try { if (_popup is { IsVisible: true }) _popup.Close(); } catch { }
        _popup = null;
    }

    /// <summary>
    /// Shared path for the tray, the hotkey and the settings window: it updates the setting and the
    /// hook, saves, refreshes the tray and settings window, and closes any open button or popup
    /// when disabling.
    /// </summary>
    private void SetEnabled(bool enabled)
    {
        var s = _settingsService!.Settings;
        s.TranslationEnabled = enabled;
        _hook!.IsEnabled = enabled;
        _settingsService.Save();
        _tray?.RefreshState();
        _settingsWindow?.SyncEnabledState(enabled);
        if (!enabled) DismissPopups();
    }

    private void ToggleEnabled() => SetEnabled(!_settingsService!.Settings.TranslationEnabled);

    /// <summary>
    /// A visible window is only brought forward; otherwise a new one is created, and its Closed
    /// handler clears the field and pushes a possibly changed drag threshold to the hook.
    /// </summary>
    private void OpenSettings()
    {
        if (_settingsWindow is { IsVisible: true })
        {
            _settingsWindow.Activate();
            return;
        }
        _settingsWindow = new SettingsWindow(_settingsService!, _history!, SetEnabled);
        _settingsWindow.Closed += (_, _) =>
        {
            _settingsWindow = null;
            _hook!.DragThreshold = _settingsService!.Settings.DragThreshold;
        };
        _settingsWindow.Show();
        _settingsWindow.Activate();
    }

    private void OpenAbout()
    {
        if (_aboutWindow is { IsVisible: true })
        {
            _aboutWindow.Activate();
            return;
        }
        _aboutWindow = new AboutWindow(_updateService!);
        _aboutWindow.Closed += (_, _) => _aboutWindow = null;
        _aboutWindow.Show();
        _aboutWindow.Activate();
    }

    private void OpenGuide()
    {
        if (_guideWindow is { IsVisible: true })
        {
            _guideWindow.Activate();
            return;
        }
        _guideWindow = new QuickGuideWindow();
        _guideWindow.Closed += (_, _) => _guideWindow = null;
        _guideWindow.Show();
        _guideWindow.Activate();
    }

    /// <summary>
    /// Hooks and tray are released before Shutdown; OnExit repeats the same disposals, each wrapped
    /// in its own try.
    /// </summary>
    private void ExitApp()
    {
        try { _hook?.Dispose(); } catch { }
        try { _keyboardHook?.Dispose(); } catch { }
        try { _tray?.Dispose(); } catch { }
        Shutdown();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try { _hook?.Dispose(); } catch { }
        try { _keyboardHook?.Dispose(); } catch { }
        try { _tray?.Dispose(); } catch { }
        // The duplicate instance also reaches this line without owning the mutex; the try absorbs
        // the exception that ReleaseMutex throws then.
        try { _mutex?.ReleaseMutex(); } catch { }
        base.OnExit(e);
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        LogError(e.Exception);
        MessageBox.Show(
            $"Đã xảy ra lỗi: {e.Exception.Message}\n\nChi tiết đã được ghi vào error.log trong thư mục dữ liệu ứng dụng.",
            "TALNERO", MessageBoxButton.OK, MessageBoxImage.Warning);
        // Marking it handled keeps the app running after the message.
        e.Handled = true;
    }

    /// <summary>
    /// Appends the timestamped exception to error.log in the app-data folder, creating the folder
    /// if needed; any failure while logging is ignored so the handlers never throw.
    /// </summary>
    private static void LogError(Exception ex)
    {
        try
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALNERO");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "error.log"), $"[{DateTime.Now:u}] {ex}\n\n");
        }
        catch { }
    }
}
