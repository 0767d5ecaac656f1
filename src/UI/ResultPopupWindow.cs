/*
 * Displays a translation result in a borderless popup near a screen point, switching between
 * loading, error and result views by toggling panel visibility. Each text is split on spaces into
 * one bordered block per word, in two panels. When the backend sends more than one segment, each
 * word is mapped to a segment index, so hovering a word also highlights the words of the same
 * segment in the other panel. Dragging and resizing are done by hand: native cursor positions are
 * divided by the DPI scale at the cursor and captured at mouse-down. The window closes when it
 * loses focus unless it is pinned, dragging or resizing, and it stops speech when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TalneRo.Models;
using TalneRo.Services;
using WpfClipboard = System.Windows.Clipboard;

namespace TalneRo.UI;

public partial class ResultPopupWindow : Window
{
	private readonly TtsService _tts;
	private readonly AppSettings _settings;
	/// <summary>
	/// When set, losing focus no longer closes the window; OnPin toggles it.
	/// </summary>
	private bool _pinned;
	/// <summary>
	/// Set before Close in OnClose and OnKeyDown, so a repeated click or key returns early and
	/// OnDeactivated skips its own Close.
	/// </summary>
	private bool _closing;
	private bool _isDragging;
	/// <summary>
	/// Cursor position in device-independent units and window position when a header drag began;
	/// each move adds the cursor delta to the saved position.
	/// </summary>
	private Point _dragOrigin;
	private double _windowLeft0;
	private double _windowTop0;
	private bool _isResizing;
	private string _resizeDir = "";
	/// <summary>
	/// Snapshot taken at resize start; OnResizeMove always measures from these values rather than
	/// from the previous move.
	/// </summary>
	private Point _resizeOrigin;
	private double _widthAtResize;
	private double _heightAtResize;
	private double _leftAtResize;
	/// <summary>
	/// Speech reads the original text in the source language, while Copy uses the full translation.
	/// </summary>
	private string _speakText = "";
	private string _speakLang = "en";
	private string _translatedFull = "";

	// Word-by-word panels — populated in FillWordPanel
	private readonly List<Border> _srcWords = new();
	private readonly List<Border> _dstWords = new();

	// Segment index per word (parallel to _srcWords / _dstWords)
	private int[] _srcSegs = Array.Empty<int>();
	/// <summary>
	/// Left empty when there are fewer than two segments; FillWordPanel then gives every word
	/// segment 0.
	/// </summary>
	private int[] _dstSegs = Array.Empty<int>();
	private bool _hasMultipleSegments;

	// Highlight brushes
	private static readonly SolidColorBrush BrushHover =
		new(Color.FromArgb(0x66, 0x2D, 0x7F, 0xF9));
	private static readonly SolidColorBrush BrushCorrespond =
		new(Color.FromArgb(0x38, 0x2D, 0x7F, 0xF9));

	/// <summary>
	/// Frozen brushes are read-only, so the shared static instances can be reused by every popup
	/// without change tracking.
	/// </summary>
	static ResultPopupWindow()
	{
		BrushHover.Freeze();
		BrushCorrespond.Freeze();
	}

	/// <summary>
	/// Case-insensitive lookup for the header label; LangName shows codes not listed here in upper
	/// case.
	/// </summary>
	private static readonly Dictionary<string, string> LangNames =
		new(StringComparer.OrdinalIgnoreCase)
		{
			["en"] = "Tiếng Anh", ["vi"] = "Tiếng Việt", ["fr"] = "Tiếng Pháp",
			["de"] = "Tiếng Đức", ["zh"] = "Tiếng Trung", ["zh-CN"] = "Tiếng Trung",
			["ja"] = "Tiếng Nhật", ["ko"] = "Tiếng Hàn", ["ru"] = "Tiếng Nga",
			["es"] = "Tiếng Tây Ban Nha", ["th"] = "Tiếng Thái", ["auto"] = "Tự động"
		};

	public ResultPopupWindow(TtsService tts, AppSettings settings)
	{
		InitializeComponent();
		_tts = tts;
		_settings = settings;
		SpeakButton.Visibility = settings.EnableTts ? Visibility.Visible : Visibility.Collapsed;
		// Height limits are set before the first show so the initial layout respects them.
		ApplyAutoResize();
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
		var exStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
		// The tool-window extended style keeps the popup off the taskbar and out of Alt+Tab.
		exStyle |= NativeMethods.WS_EX_TOOLWINDOW;
		NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, exStyle);
	}

	public void ShowAt(int screenX, int screenY)
	{
		// Screen coordinates are physical pixels, and WPF positions are in device-independent
		// units. For example, at 150% scaling, (1500, 900) gives Left 1000 and Top 612, 12 units
		// below the point.
		var scale = NativeMethods.GetDpiScaleForPoint(screenX, screenY);
		Left = screenX / scale;
		Top = (screenY / scale) + 12;

		Show();
		Activate();
		// Clamping uses ActualWidth and ActualHeight, which layout sets only after Show.
		ClampToScreen();
	}

	private void ClampToScreen()
	{
		// Bounds span the virtual screen across all monitors. Right and bottom are corrected
		// first, then left and top, so a window larger than the screen is pinned at its top-left
		// edge.
		var vLeft = SystemParameters.VirtualScreenLeft;
		var vTop = SystemParameters.VirtualScreenTop;
		var vRight = vLeft + SystemParameters.VirtualScreenWidth;
		var vBottom = vTop + SystemParameters.VirtualScreenHeight;
		if (Left + ActualWidth > vRight) Left = vRight - ActualWidth;
		if (Top + ActualHeight > vBottom) Top = vBottom - ActualHeight;
		if (Left < vLeft) Left = vLeft;
		if (Top < vTop) Top = vTop;
	}

	public void ShowLoading()
	{
		LoadingPanel.Visibility = Visibility.Visible;
		ErrorText.Visibility = Visibility.Collapsed;
		ContentPanel.Visibility = Visibility.Collapsed;
		FooterPanel.Visibility = Visibility.Collapsed;
	}

	/// <param name="segments">
	/// Per-segment (original, translation) pairs from the backend.
	/// When provided and count > 1, words in this window get a segment index and
	/// hovering a word highlights the matching segment in the other panel.
	/// </param>
	public void ShowResult(
		string original,
		string translated,
		string sourceLang,
		string targetLang,
		IReadOnlyList<(string Original, string Translation)>? segments = null)
	{
		_translatedFull = translated;
		_speakText = original;
		// Speech falls back to "en" when the source language is blank or "auto", since no concrete
		// voice language is known.
		_speakLang = string.IsNullOrWhiteSpace(sourceLang) || sourceLang == "auto" ? "en" : sourceLang;

		LangLabel.Text = LangName(sourceLang) + " → " + LangName(targetLang);

		// Build per-word segment maps only when there are enough segments to highlight
		_hasMultipleSegments = segments != null && segments.Count > 1;
		if (_hasMultipleSegments)
		{
			var origTexts = new List<string>(segments!.Count);
			var transTexts = new List<string>(segments!.Count);
			foreach (var (orig, tr) in segments!)
			{
				origTexts.Add(orig);
				transTexts.Add(tr);
			}
			_srcSegs = BuildWordSegmentMap(original, origTexts);
			_dstSegs = BuildWordSegmentMap(translated, transTexts);
		}
		else
		{
			_srcSegs = Array.Empty<int>();
			_dstSegs = Array.Empty<int>();
		}

		FillWordPanel(OriginalWords, original, isSource: true, _srcWords, _srcSegs);
		FillWordPanel(TranslatedWords, translated, isSource: false, _dstWords, _dstSegs);

		OriginalPanel.Visibility = _settings.ShowOriginalText
			? Visibility.Visible : Visibility.Collapsed;

		LoadingPanel.Visibility = Visibility.Collapsed;
		ErrorText.Visibility = Visibility.Collapsed;
		ContentPanel.Visibility = Visibility.Visible;
		FooterPanel.Visibility = Visibility.Visible;

		ApplyAutoResize();
		// The size changes after layout for the new content, so clamping is queued at Loaded
		// priority to run once the new size is known.
		Dispatcher.BeginInvoke(new Action(ClampToScreen), DispatcherPriority.Loaded);
	}

	public void ShowError(string message)
	{
		ErrorText.Text = message;
		LoadingPanel.Visibility = Visibility.Collapsed;
		ContentPanel.Visibility = Visibility.Collapsed;
		FooterPanel.Visibility = Visibility.Collapsed;
		ErrorText.Visibility = Visibility.Visible;
	}

	private static string LangName(string code) =>
		LangNames.TryGetValue(code ?? "", out var name) ? name : (code ?? "").ToUpperInvariant();

	private void ApplyAutoResize()
	{
		// Auto-resize lets the window grow to 85% of the virtual screen height with no scroll
		// caps; otherwise fixed caps of 460, 120 and 220 apply.
		if (_settings.AutoResizePopup)
		{
			MaxHeight = SystemParameters.VirtualScreenHeight * 0.85;
			OriginalScroll.MaxHeight = double.PositiveInfinity;
			TranslatedScroll.MaxHeight = double.PositiveInfinity;
		}
		else
		{
			MaxHeight = 460;
			OriginalScroll.MaxHeight = 120;
			TranslatedScroll.MaxHeight = 220;
		}

		// Once a resize has switched to Manual, the user's size is kept instead of height sizing
		// being restored.
		if (SizeToContent != SizeToContent.Manual)
			SizeToContent = SizeToContent.Height;
	}

	// ---- Word panel ----

	private void FillWordPanel(
		WrapPanel panel,
		string text,
		bool isSource,
		List<Border> list,
		int[] segMap)
	{
		panel.Children.Clear();
		list.Clear();

		if (string.IsNullOrEmpty(text)) return;

		var fg = isSource ? "AppSubtleForegroundBrush" : "AppForegroundBrush";

		// Empty entries from repeated spaces are skipped, so idx counts only non-empty words,
		// matching the RemoveEmptyEntries indexes in BuildWordSegmentMap.
		foreach (var word in text.Split(' '))
		{
			if (string.IsNullOrEmpty(word)) continue;

			var idx = list.Count;
			// A word past the end of the map, or any word when no map exists, falls into segment
			// 0.
			var segIdx = idx < segMap.Length ? segMap[idx] : 0;

			var tb = new TextBlock
			{
				Text = word,
				FontSize = isSource ? 13 : 15,
				FontWeight = isSource ? FontWeights.Normal : FontWeights.Medium,
				Foreground = (Brush)FindResource(fg),
				TextWrapping = TextWrapping.NoWrap
			};

			var container = new Border
			{
				Child = tb,
				CornerRadius = new System.Windows.CornerRadius(3),
				Padding = new System.Windows.Thickness(2, 1, 2, 1),
				Margin = new System.Windows.Thickness(0, 0, 4, 2),
				Background = Brushes.Transparent,
				Cursor = System.Windows.Input.Cursors.Arrow
			};

			// Each handler captures its own word's idx and segIdx.
			container.MouseEnter += (_, _) => OnWordHover(isSource, idx, segIdx);
			container.MouseLeave += (_, _) => ClearWordHighlights();

			panel.Children.Add(container);
			list.Add(container);
		}
	}

	private void OnWordHover(bool isSource, int idx, int segIdx)
	{
		// All blocks are reset first, so only the hovered word and its matching segment stay
		// highlighted.
		ClearWordHighlights();

		var mine    = isSource ? _srcWords : _dstWords;
		var others  = isSource ? _dstWords : _srcWords;
		var otherSegs = isSource ? _dstSegs : _srcSegs;

		if (idx < mine.Count)
			mine[idx].Background = BrushHover;

		// With one segment or none, only the hovered word is highlighted; the other panel stays
		// plain.
		if (_hasMultipleSegments)
		{
			for (int i = 0; i < others.Count; i++)
			{
				if (i < otherSegs.Length && otherSegs[i] == segIdx)
					others[i].Background = BrushCorrespond;
			}
		}
	}

	/// <summary>
	/// Assigns the words of <paramref name="text"/> to segments in order, by each segment's word count,
	/// so each word carries its segment index for cross-panel highlight.
	/// </summary>
	private static int[] BuildWordSegmentMap(string text, IReadOnlyList<string> segTexts)
	{
		// Word counts are taken from each segment text on the same side. For example, with text "a
		// b c d e" and segments "x y" and "z", the counts are 2 and 1, giving [0,0,1,1,1]: d and e
		// are leftovers and get the last index. A blank segment is skipped but still uses up its
		// index.
		var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var map = new int[words.Length];
		int wi = 0;
		for (int s = 0; s < segTexts.Count && wi < words.Length; s++)
		{
			var segWords = segTexts[s].Trim();
			if (string.IsNullOrEmpty(segWords)) continue;
			int count = 0;
			foreach (var w in segWords.Split(' ')) if (!string.IsNullOrEmpty(w)) count++;
			for (int j = 0; j < count && wi < map.Length; j++, wi++) map[wi] = s;
		}
		// Leftover words get the last segment index.
		var last = Math.Max(0, segTexts.Count - 1);
		// When no segments are given, leftovers get index 0 because of the Max with zero.
		for (; wi < map.Length; wi++) map[wi] = last;
		return map;
	}

	private void ClearWordHighlights()
	{
		foreach (var b in _srcWords) b.Background = Brushes.Transparent;
		foreach (var b in _dstWords) b.Background = Brushes.Transparent;
	}

	// ---- Resize ----

	private void OnResizeDown(object sender, MouseButtonEventArgs e)
	{
		// The handle's Tag names the edge being dragged; OnResizeMove ignores any tag other than
		// Right, Bottom, BottomRight or BottomLeft.
		_resizeDir = ((FrameworkElement)sender).Tag as string ?? "";
		NativeMethods.GetCursorPos(out var cur);
		var scale = NativeMethods.GetDpiScaleForPoint(cur.X, cur.Y);
		_resizeOrigin = new Point(cur.X / scale, cur.Y / scale);
		_widthAtResize = ActualWidth;
		_heightAtResize = ActualHeight;
		_leftAtResize = Left;
		_isResizing = true;
		// Manual sizing keeps the Width and Height set during moves instead of letting content
		// sizing override them.
		SizeToContent = SizeToContent.Manual;
		((UIElement)sender).CaptureMouse();
		e.Handled = true;
	}

	private void OnResizeMove(object sender, MouseEventArgs e)
	{
		if (!_isResizing) return;
		// Screen coordinates are used rather than element-relative ones, which would shift as the
		// window moves under the cursor.
		NativeMethods.GetCursorPos(out var cur);
		var scale = NativeMethods.GetDpiScaleForPoint(cur.X, cur.Y);
		var deltaX = (cur.X / scale) - _resizeOrigin.X;
		var deltaY = (cur.Y / scale) - _resizeOrigin.Y;
		switch (_resizeDir)
		{
			case "Right":
				// Width never drops below 280 and height below 150.
				Width = Math.Max(280, _widthAtResize + deltaX);
				break;
			case "Bottom":
				Height = Math.Max(150, _heightAtResize + deltaY);
				break;
			case "BottomRight":
				Width = Math.Max(280, _widthAtResize + deltaX);
				Height = Math.Max(150, _heightAtResize + deltaY);
				break;
			case "BottomLeft":
				// The right edge stays fixed by shifting Left by the width change. For example, at
				// width 400 and Left 100, dragging 50 left gives width 450 and Left 50.
				var newW = Math.Max(280, _widthAtResize - deltaX);
				Left = _leftAtResize + (_widthAtResize - newW);
				Width = newW;
				Height = Math.Max(150, _heightAtResize + deltaY);
				break;
		}
	}

	private void OnResizeUp(object sender, MouseButtonEventArgs e)
	{
		_isResizing = false;
		((UIElement)sender).ReleaseMouseCapture();
	}

	// ---- Drag ----

	private void OnHeaderMouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.LeftButton != MouseButtonState.Pressed) return;
		NativeMethods.GetCursorPos(out var cur);
		var scale = NativeMethods.GetDpiScaleForPoint(cur.X, cur.Y);
		_dragOrigin = new Point(cur.X / scale, cur.Y / scale);
		_windowLeft0 = Left;
		_windowTop0 = Top;
		_isDragging = true;
		((UIElement)sender).CaptureMouse();
		e.Handled = true;
	}

	private void OnHeaderMouseMove(object sender, MouseEventArgs e)
	{
		if (!_isDragging) return;
		NativeMethods.GetCursorPos(out var cur);
		var scale = NativeMethods.GetDpiScaleForPoint(cur.X, cur.Y);
		// The new position is the start position plus the cursor's movement since mouse-down.
		Left = _windowLeft0 + (cur.X / scale - _dragOrigin.X);
		Top = _windowTop0 + (cur.Y / scale - _dragOrigin.Y);
	}

	private void OnHeaderMouseUp(object sender, MouseButtonEventArgs e)
	{
		_isDragging = false;
		((UIElement)sender).ReleaseMouseCapture();
	}

	private void OnPin(object sender, RoutedEventArgs e)
	{
		_pinned = !_pinned;
		PinButton.Foreground = _pinned
			? (Brush)FindResource("AppAccentBrush")
			: (Brush)FindResource("AppSubtleForegroundBrush");
	}

	private void OnClose(object sender, RoutedEventArgs e)
	{
		if (_closing) return;
		_closing = true;
		Close();
	}

	private void OnDeactivated(object sender, EventArgs e)
	{
		// Closing is suppressed while dragging or resizing, since focus changes then should not
		// dismiss the popup.
		if (!_pinned && !_closing && !_isDragging && !_isResizing) Close();
	}

	private void OnKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Escape)
		{
			if (_closing) return;
			_closing = true;
			Close();
		}
	}

	private void OnCopy(object sender, RoutedEventArgs e)
	{
		try
		{
			// If the clipboard throws, the catch leaves the label unchanged.
			WpfClipboard.SetText(_translatedFull);
			CopyLabel.Text = "Đã chép!";
			// The timer restores the label after 1.3 seconds and stops itself after one tick.
			var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.3) };
			t.Tick += (_, _) => { CopyLabel.Text = "Sao chép"; t.Stop(); };
			t.Start();
		}
		catch { }
	}

	private async void OnSpeak(object sender, RoutedEventArgs e)
	{
		if (string.IsNullOrWhiteSpace(_speakText)) return;
		await _tts.PlayAsync(_speakText, _speakLang);
	}

	protected override void OnClosed(EventArgs e)
	{
		// Stops any ongoing playback so speech does not outlive the popup.
		_tts.Stop();
		base.OnClosed(e);
	}
}
