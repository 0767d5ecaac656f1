// Stand-in for the WPF-UI control library (xmlns http://schemas.lepo.co/wpfui/2022/xaml), which the
// package registry here does not serve. It holds only what TalneRo's XAML and code use, as plain WPF
// controls with no Fluent styling.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
}

public class TitleBar : Border
{
    private readonly System.Windows.Controls.TextBlock _title = new()
    {
        Margin = new Thickness(16, 10, 16, 4),
        FontWeight = FontWeights.SemiBold
    };

    public TitleBar() => Child = _title;

    public string Title
    {
        get => _title.Text;
        set => _title.Text = value;
    }
}

public class ToggleSwitch : CheckBox
{
    // The label follows the window's foreground, as the library's themed switch does, so it stays
    // readable in the dark theme.
    public ToggleSwitch() => SetBinding(ForegroundProperty, new Binding(nameof(Foreground))
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
    });
}

public class TextBox : System.Windows.Controls.TextBox
{
}

public enum ControlAppearance
{
    Secondary,
    Primary
}

public class Button : System.Windows.Controls.Button
{
    private ControlAppearance _appearance;

    public ControlAppearance Appearance
    {
        get => _appearance;
        set
        {
            _appearance = value;
            FontWeight = value == ControlAppearance.Primary ? FontWeights.SemiBold : FontWeights.Normal;
        }
    }
}

public class ThemesDictionary : ResourceDictionary
{
    public string Theme { get; set; } = "Light";
}

public class ControlsDictionary : ResourceDictionary
{
}
