/*
 * Dialog that shows details of an available update and, on request, downloads the installer with
 * progress, starts it and shuts the application down. A single cancellation source ties the
 * download to the window, so dismissing or closing it cancels the download. Missing text fields
 * are shown as a dash, and the notes panel is hidden when there are no notes.
 */
using System.Diagnostics;
using System.Windows;
using TalneRo.Models;
using TalneRo.Services;
using UiControls = Wpf.Ui.Controls;
namespace TalneRo.UI;
public partial class UpdateNotifyWindow : UiControls.FluentWindow
{
    private readonly UpdateService _updateService;
    private readonly UpdateInfo _updateInfo;
    private readonly CancellationTokenSource _cts = new();
    public UpdateNotifyWindow(UpdateService updateService, UpdateInfo updateInfo)
    {
        InitializeComponent();
        ThemeManager.ApplyToWindow(this);
        _updateService = updateService;
        _updateInfo = updateInfo;
        VersionChangeText.Text = $"Phiên bản hiện tại: {UpdateService.CurrentVersion}   →   Mới: {updateInfo.LatestVersion}";
        NewVersionBadge.Text = $"v{updateInfo.LatestVersion}";
        ReleaseDateText.Text = string.IsNullOrWhiteSpace(updateInfo.ReleaseDate) ? "—" : updateInfo.ReleaseDate;
        FileSizeText.Text = string.IsNullOrWhiteSpace(updateInfo.FileSize) ? "—" : updateInfo.FileSize;
        MinOsText.Text = string.IsNullOrWhiteSpace(updateInfo.MinOs) ? "—" : updateInfo.MinOs;
        if (string.IsNullOrWhiteSpace(updateInfo.ReleaseNotes))
        {
            NotesPanel.Visibility = Visibility.Collapsed;
        }
        else
        {
            NotesText.Text = updateInfo.ReleaseNotes;
        }
    }
    private async void OnUpdateNow(object sender, RoutedEventArgs e)
    {
        // Both buttons are disabled during the download so it cannot be started twice; they are
        // re-enabled only after an error that is not a cancellation.
        UpdateButton.IsEnabled = false;
        DismissButton.IsEnabled = false;
        ProgressPanel.Visibility = Visibility.Visible;
        ProgressLabel.Text = "Đang kết nối...";
        ProgressPct.Text = "";
        try
        {
            // Created on the UI thread, so each report runs there and can touch the controls; p is
            // a fraction, so 0.42 sets the bar to 42 and the text to 42 percent in the current
            // culture's format.
            var progress = new Progress<double>(p =>
            {
                DownloadProgress.Value = p * 100;
                ProgressLabel.Text = "Đang tải installer...";
                ProgressPct.Text = $"{p:P0}";
            });
            string installerPath = await _updateService.DownloadInstallerAsync(
                _updateInfo.DownloadUrl, _updateInfo.LatestVersion, progress, _cts.Token);
            ProgressLabel.Text = "Đang khởi chạy cài đặt...";
            ProgressPct.Text = "";
            Process.Start(new ProcessStartInfo { FileName = installerPath, UseShellExecute = true });
            System.Windows.Application.Current.Shutdown();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            ProgressLabel.Text = "Lỗi: " + ex.Message;
            ProgressPct.Text = "";
            UpdateButton.IsEnabled = true;
            DismissButton.IsEnabled = true;
        }
    }
    private void OnDismiss(object sender, RoutedEventArgs e)
    {
        _cts.Cancel();
        Close();
    }
    protected override void OnClosed(EventArgs e)
    {
        // This also cancels when the window is closed some other way than the dismiss button, such
        // as from the title bar.
        _cts.Cancel();
        base.OnClosed(e);
    }
}
