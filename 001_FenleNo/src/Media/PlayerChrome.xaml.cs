// PlayerChrome.xaml.cs — the player's overlay chrome.
//
// The chrome owns no state of its own — every button reaches back through PlayerWindow —
// so its handlers are one-line forwards rather than logic copied across the boundary.

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Media;

// PlayerWindow hands itself over through Owner; every callback here is a one-line forward.
public sealed partial class PlayerChrome : UserControl
{
    /// <summary>
    /// Runs each time a chrome is created; the Owner property has to be assigned afterwards by the
    /// creating code.
    /// </summary>
    public PlayerChrome()
    {
        // Builds the element tree declared in the paired XAML and attaches the handlers it names,
        // so every method below is reached only through that markup.
        InitializeComponent();
    }

    /// <summary>
    /// The null! initializer only quiets the nullable check. Owner must be set before the first
    /// input or click reaches the chrome, or every forward below throws a NullReferenceException.
    /// </summary>
    internal PlayerWindow Owner { get; set; } = null!;

    /// <summary>
    /// Sender and args pass through unchanged, so Owner's handler sees the chrome element that
    /// raised the event. Marking e handled there also marks it for this control's routing.
    /// </summary>
    private void Chrome_KeyDown(object sender, KeyRoutedEventArgs e)        => Owner.Root_KeyDown(sender, e);
    private void Chrome_PreviewKeyDown(object sender, KeyRoutedEventArgs e) => Owner.Root_PreviewKeyDown(sender, e);
    /// <summary>
    /// Pointer movement over the chrome is forwarded as well as movement over the window, so Owner
    /// gets these moves too.
    /// </summary>
    private void Chrome_PointerMoved(object sender, PointerRoutedEventArgs e) => Owner.Root_PointerMoved(sender, e);


    private void InfoPanelClose_Click(object sender, RoutedEventArgs e) => Owner.InfoPanelClose_Click(sender, e);
    private void ProDemoUpgrade_Click(object sender, RoutedEventArgs e) => Owner.ProDemoUpgrade_Click(sender, e);

    private void Fullscreen_Click(object sender, RoutedEventArgs e) => Owner.Fullscreen_Click(sender, e);
    private void Close_Click(object sender, RoutedEventArgs e) => Owner.Close_Click(sender, e);

    private void PlayPause_Click(object sender, RoutedEventArgs e) => Owner.PlayPause_Click(sender, e);
    private void Back10_Click(object sender, RoutedEventArgs e) => Owner.Back10_Click(sender, e);
    private void Forward_Click(object sender, RoutedEventArgs e) => Owner.Forward_Click(sender, e);
    private void PreviousChapter_Click(object sender, RoutedEventArgs e) => Owner.PreviousChapter_Click(sender, e);
    private void NextChapter_Click(object sender, RoutedEventArgs e) => Owner.NextChapter_Click(sender, e);
    private void PreviousFile_Click(object sender, RoutedEventArgs e) => Owner.PreviousFile_Click(sender, e);
    private void NextFile_Click(object sender, RoutedEventArgs e) => Owner.NextFile_Click(sender, e);

    private void Mute_Click(object sender, RoutedEventArgs e) => Owner.Mute_Click(sender, e);
    /// <summary>
    /// The args carry both OldValue and NewValue, so Owner can tell the size and direction of each
    /// volume change.
    /// </summary>
    private void Volume_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e) => Owner.Volume_ValueChanged(sender, e);

    /// <summary>
    /// All four scrubber pointer events go to Owner. PointerCaptureLost can arrive in place of
    /// PointerReleased when capture is taken away, so forwarding it lets Owner end a drag that
    /// never gets a release.
    /// </summary>
    private void ScrubberArea_PointerPressed(object sender, PointerRoutedEventArgs e) => Owner.ScrubberArea_PointerPressed(sender, e);
    private void ScrubberArea_PointerMoved(object sender, PointerRoutedEventArgs e) => Owner.ScrubberArea_PointerMoved(sender, e);
    private void ScrubberArea_PointerReleased(object sender, PointerRoutedEventArgs e) => Owner.ScrubberArea_PointerReleased(sender, e);
    private void ScrubberArea_PointerCaptureLost(object sender, PointerRoutedEventArgs e) => Owner.ScrubberArea_PointerCaptureLost(sender, e);
    /// <summary>
    /// The Scrubber range is 0 to 1000 with a 0.1 step, so the value passed on is thousandths of the
    /// duration, for example 250 is a quarter of the way in.
    /// </summary>
    private void Scrubber_ValueChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e) => Owner.Scrubber_ValueChanged(sender, e);

    private void ToolCell_SizeChanged(object sender, SizeChangedEventArgs e) => Owner.ToolCell_SizeChanged(sender, e);

    private void DiscMenu_Click(object sender, RoutedEventArgs e) => Owner.DiscMenu_Click(sender, e);
    /// <summary>
    /// Flyout.Opened uses an untyped args parameter, which is why e is declared as object and
    /// passed on as is.
    /// </summary>
    private void SubtitleFlyout_Opened(object sender, object e) => Owner.SubtitleFlyout_Opened(sender, e);

    private void Repeat_Click(object sender, RoutedEventArgs e) => Owner.Repeat_Click(sender, e);
    private void Info_Click(object sender, RoutedEventArgs e) => Owner.Info_Click(sender, e);
    private void Pin_Click(object sender, RoutedEventArgs e) => Owner.Pin_Click(sender, e);
    private void Lyrics_Click(object sender, RoutedEventArgs e) => Owner.Lyrics_Click(sender, e);
    private void LyricLine_Click(object sender, RoutedEventArgs e) => Owner.LyricLine_Click(sender, e);
    private void LyricsScroller_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e) => Owner.LyricsScroller_ViewChanged(sender, e);
    private void LyricsScroller_SizeChanged(object sender, SizeChangedEventArgs e) => Owner.LyricsScroller_SizeChanged(sender, e);
    /// <summary>
    /// ItemsRepeater raises these events with a typed sender and reuses element containers.
    /// Whatever Owner attaches to a line element when it is prepared should be undone when the
    /// element is cleared, or a recycled element keeps the old state.
    /// </summary>
    private void LyricsRepeater_ElementPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args) => Owner.LyricsRepeater_ElementPrepared(sender, args);
    private void LyricsRepeater_ElementClearing(ItemsRepeater sender, ItemsRepeaterElementClearingEventArgs args) => Owner.LyricsRepeater_ElementClearing(sender, args);
    /// <summary>
    /// Key presses on the lyrics list go to their own Owner handler, apart from the chrome-wide key
    /// handlers above.
    /// </summary>
    private void LyricsRepeater_KeyDown(object sender, KeyRoutedEventArgs e) => Owner.LyricsRepeater_KeyDown(sender, e);
}
