/*
 * Guide window that loads its markup and applies the current theme.
 */
using System.Windows;

namespace TalneRo.UI;

public partial class QuickGuideWindow : Wpf.Ui.Controls.FluentWindow
{
    public QuickGuideWindow()
    {
        InitializeComponent();
        TalneRo.Services.ThemeManager.ApplyToWindow(this);
    }
}
