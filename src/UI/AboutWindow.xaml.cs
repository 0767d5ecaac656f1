/*
 * Shows the app version, checks for a newer release and can download and launch its installer. The
 * constructor starts a check: the button is disabled while the service is asked for both a pending
 * update and the latest version, and afterwards it offers the update, reports the app as current,
 * or offers a retry. Clicking the button rechecks when nothing is pending; otherwise it downloads
 * with progress, starts the installer and shuts the app down. One cancellation source is shared by
 * all of this work and is cancelled when the window closes.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TalneRo.Models;
using TalneRo.Services;

namespace TalneRo.UI;

public partial class AboutWindow : Wpf.Ui.Controls.FluentWindow
{
    private readonly UpdateService _updateService;
    /// <summary>
    /// Shared by every check and download; cancelled in OnClosed.
    /// </summary>
    private readonly System.Threading.CancellationTokenSource _cts = new();
    /// <summary>
    /// Set by each check; null means no update was found, and the button then rechecks instead of
    /// downloading.
    /// </summary>
    private UpdateInfo? _pendingUpdate;

    public AboutWindow(UpdateService updateService)
    {
        InitializeComponent();
        ThemeManager.ApplyToWindow(this);
        _updateService = updateService;

        // The assembly version is shown in three parts; the update service's CurrentVersion is
        // shown separately.
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        if (version != null)
            VersionText.Text = $"Phiên bản {version.Major}.{version.Minor}.{version.Build}";

        AboutCurVer.Text = UpdateService.CurrentVersion;
        _ = RefreshUpdateInfoAsync();
    }

    private async System.Threading.Tasks.Task RefreshUpdateInfoAsync(bool forceRefresh = false)
    {
        AboutUpdateBtn.IsEnabled = false;
        AboutUpdateBtn.Content = "Đang kiểm tra...";
        AboutLatVer.Text = "đang kiểm tra...";
        AboutUpdateDetails.Visibility = Visibility.Collapsed;

        try
        {
            _pendingUpdate = await _updateService.CheckForUpdateAsync(forceRefresh, _cts.Token);
            var latest = await _updateService.GetLatestVersionAsync(forceRefresh, _cts.Token);
            // Both calls may complete after the window has closed; the controls are then left
            // untouched.
            if (_cts.IsCancellationRequested) return;

            AboutLatVer.Text = latest ?? "Không thể kiểm tra";

            // Three outcomes: a pending update shows its details and an enabled update button, a
            // known latest version with no update disables the button, and an unknown latest
            // version offers a retry.
            if (_pendingUpdate != null)
            {
                AboutFileSize.Text = string.IsNullOrWhiteSpace(_pendingUpdate.FileSize) ? "" : _pendingUpdate.FileSize;
                AboutMinOs.Text = string.IsNullOrWhiteSpace(_pendingUpdate.MinOs) ? "" : _pendingUpdate.MinOs;
                AboutUpdateDetails.Visibility = Visibility.Visible;
                AboutUpdateBtn.Content = "Cập nhật lên phiên bản " + _pendingUpdate.LatestVersion;
                AboutUpdateBtn.IsEnabled = true;
            }
            else if (latest != null)
            {
                AboutUpdateBtn.Content = "✓  Đang dùng phiên bản mới nhất";
                AboutUpdateBtn.IsEnabled = false;
            }
            else
            {
                AboutUpdateBtn.Content = "Kiểm tra lại";
                AboutUpdateBtn.IsEnabled = true;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception)
        {
            AboutLatVer.Text = "Không thể kiểm tra";
            AboutUpdateBtn.Content = "Kiểm tra lại";
            AboutUpdateBtn.IsEnabled = true;
        }
    }

    private async void OnAboutUpdate(object sender, RoutedEventArgs e)
    {
        // With nothing pending, the button acts as a recheck with forceRefresh set.
        if (_pendingUpdate == null) { await RefreshUpdateInfoAsync(forceRefresh: true); return; }

        SmartScreenNote.Visibility = Visibility.Visible;
        AboutUpdateBtn.IsEnabled = false;
        AboutProgressRow.Visibility = Visibility.Visible;
        AboutDlProgress.Visibility = Visibility.Visible;
        AboutProgressLabel.Text = "Đang kết nối...";
        AboutProgressPct.Text = "";

        try
        {
            // Created on the UI thread, so the callback runs there; p is a fraction, so 0.42 sets
            // the bar to 42 and shows 42 percent with no decimals.
            var progress = new Progress<double>(p =>
            {
                AboutDlProgress.Value = p * 100;
                AboutProgressLabel.Text = "Đang tải installer...";
                AboutProgressPct.Text = $"{p:P0}";
            });
            string tempExe = await _updateService.DownloadInstallerAsync(
                _pendingUpdate.DownloadUrl, _pendingUpdate.LatestVersion,
                progress, _cts.Token);

            AboutProgressLabel.Text = "Đang khởi chạy cài đặt...";
            AboutProgressPct.Text = "";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = tempExe,
                UseShellExecute = true
            });
            // The app exits once the installer process has started.
            System.Windows.Application.Current.Shutdown();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            AboutProgressLabel.Text = "Lỗi: " + ex.Message;
            AboutProgressPct.Text = "";
            AboutUpdateBtn.Content = "Thử lại";
            AboutUpdateBtn.IsEnabled = true;
        }
    }

    private void OnHotline(object sender, RoutedEventArgs e) => OpenUri("tel:0000000000");
    private void OnEmail(object sender, RoutedEventArgs e) => OpenUri("mailto:support@vendor.example");
    private void OnWebsite(object sender, RoutedEventArgs e) => OpenUri("https://vendor.example/products/translator");

    /// <summary>
    /// Opens the URI with the shell's default handler; a failure, such as no registered handler, is
    /// ignored.
    /// </summary>
    private static void OpenUri(string uri)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true });
        }
        catch { }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stops any check or download still in progress.
        _cts.Cancel();
        base.OnClosed(e);
    }
}
