/*
 * Shows one page of a book's vertical column inside a Grid, either as a picture taken from the
 * layout's image slot or as text that the layout draws onto a Win2D canvas. ShowPage picks which
 * child is visible, copies the picture source and size, repaints the canvas, and updates the
 * accessibility view and tab stop, with -1 standing for no page. Taps, Enter and the Application
 * key resolve links through the layout and pass the target to the onLink callback. The automation
 * peer reports the shown page's text as its name and hides itself while no page is shown.
 */
using FenleNo.Core.Services;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI;

namespace FenleNo.Documents;

/// <summary>One page in the vertical column: a decoded picture or a canvas showing its text.</summary>
internal sealed class BookVerticalPageHost : Grid
{
    private readonly VerticalChunkLayout _layout;
    private readonly CanvasControl _canvas;
    private readonly Image _picture;
    private readonly Action<int> _onLink;
    /// <summary>
    /// -1 means no page is shown; ShowPage, the input handlers and the automation peer all test
    /// this field against zero.
    /// </summary>
    private int _page = -1;

    public BookVerticalPageHost(VerticalChunkLayout layout, Color background, Action<int> onLink)
    {
        _layout = layout;
        _onLink = onLink;
        Background = new SolidColorBrush(background);
        IsTabStop = true;
        UseSystemFocusVisuals = true;
        _canvas = new CanvasControl { ClearColor = background };
        _canvas.Draw += OnDraw;
        // The canvas stays out of the accessibility tree so that only the host's own peer exposes
        // the page.
        AutomationProperties.SetAccessibilityView(_canvas, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        _picture = new Image { Stretch = Stretch.Uniform, Visibility = Visibility.Collapsed };
        Children.Add(_canvas);
        Children.Add(_picture);
        Tapped += OnTapped;
        KeyDown += OnKeyDown;
    }

    private void OnKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        var key = e.Key;
        // Only Enter and the Application (context menu) key open the link menu, and only while a
        // page is shown.
        if ((key != VirtualKey.Enter && key != VirtualKey.Application) || _page < 0)
            return;
        var links = _layout.LinksOn(_page);
        if (links.Count == 0)
            return;
        // Marked handled only once at least one link exists, so Enter on a page without links
        // keeps routing.
        e.Handled = true;
        var menu = new MenuFlyout();
        foreach (var (text, link) in links)
        {
            var item = new MenuFlyoutItem { Text = text };
            // Each menu item captures its own link target from the deconstructed pair, so clicking
            // it follows that link.
            item.Click += (_, _) => _onLink(link);
            menu.Items.Add(item);
        }
        menu.ShowAt(this);
    }

    public string PageText => _page >= 0 ? _layout.TextOf(_page) : "";
    public bool IsShowing => _page >= 0;

    public void ShowPage(int page)
    {
        _page = page;
        var image = _layout.IsImagePage(page);
        _picture.Visibility = image ? Visibility.Visible : Visibility.Collapsed;
        _canvas.Visibility = image ? Visibility.Collapsed : Visibility.Visible;
        // A picture page with no slot takes the else branch and has its source cleared.
        var slot = image ? _layout.ImageOf(page) : null;
        if (slot != null)
        {
            // The Image shares the slot control's source instead of reparenting that control, and
            // takes the slot's size.
            _picture.Source = slot.Control.Source;
            _picture.Width = slot.Width;
            _picture.Height = slot.Height;
            // A picture page carries its alternative text itself.
            var altText = _layout.TextOf(page);
            if (altText.Length > 0)
                AutomationProperties.SetName(_picture, altText);
        }
        else
        {
            _picture.Source = null;
        }
        // Repaints for the new page; OnDraw reads _page when it draws.
        _canvas.Invalidate();
        // Off the accessibility tree and out of the tab order until something shows in it;
        // a shown page's name is the page text.
        AutomationProperties.SetAccessibilityView(this, page >= 0
            ? Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Content
            : Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        IsTabStop = page >= 0;
        // A peer exists only once automation has asked for one; the name change is raised with an
        // empty old value so a reader announces the new page text.
        if (FrameworkElementAutomationPeer.FromElement(this) is { } peer)
        {
            var text = PageText;
            peer.RaisePropertyChangedEvent(AutomationElementIdentifiers.NameProperty, "", text);
        }
    }

    /// <summary>New picture bytes for the shown page, e.g. when an illustration arrives.</summary>
    public void Refresh()
    {
        // Does nothing while no page or a text page is shown, and a missing slot leaves the old
        // source in place.
        if (_page >= 0 && _layout.IsImagePage(_page))
        {
            var slot = _layout.ImageOf(_page);
            if (slot != null)
                _picture.Source = slot.Control.Source;
        }
    }

    private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        => _layout.Draw(_page, args.DrawingSession, sender.Size);

    private void OnTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        if (_page < 0)
            return;
        // The tap position is taken relative to the canvas, the space the layout drew the text in.
        if (_layout.LinkAt(_page, e.GetPosition(_canvas)) is { } target)
        {
            e.Handled = true;
            _onLink(target);
        }
    }

    /// <summary>
    /// Unhooks drawing and removes the canvas; the layout is not disposed here.
    /// </summary>
    public void Detach()
    {
        _canvas.Draw -= OnDraw;
        _canvas.RemoveFromVisualTree();
    }

    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        => new BookPageAutomationPeer(this);
}

internal sealed class BookPageAutomationPeer(BookVerticalPageHost owner) : FrameworkElementAutomationPeer(owner)
{
    /// <summary>
    /// Name, content and control status follow the host: while no page is shown the peer is
    /// offscreen and neither content nor control, and it reports no children because the canvas is
    /// raw.
    /// </summary>
    protected override string GetNameCore() => ((BookVerticalPageHost)Owner).PageText;
    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() => Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Document;
    protected override string GetClassNameCore() => "BookPage";
    protected override string GetLocalizedControlTypeCore() => FenleNo.Core.Services.Loc.T("Book_PageControl");
    protected override bool IsContentElementCore() => ((BookVerticalPageHost)Owner).IsShowing;
    protected override bool IsControlElementCore() => ((BookVerticalPageHost)Owner).IsShowing;
    protected override bool IsOffscreenCore() => !((BookVerticalPageHost)Owner).IsShowing || base.IsOffscreenCore();
    protected override IList<Microsoft.UI.Xaml.Automation.Peers.AutomationPeer> GetChildrenCore() => [];
}
