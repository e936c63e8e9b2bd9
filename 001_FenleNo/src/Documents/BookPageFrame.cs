using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Documents;

/// <summary>
/// One laid-out page of a chunk layout, placed on the layout's canvas.
///
/// The frame itself stays in the raw accessibility view; its peer (<see cref="BookPageFramePeer"/>)
/// reports the page's content only while the page is shown.
/// </summary>
sealed class BookPageFrame : Grid
{
    /// <summary>
    /// Starts shown, so a frame only hides once Park or Show sets Shown to false.
    /// </summary>
    public BookPageFrame()
    {
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
    }

    public bool Shown
    {
        get => _shown;
        set
        {
            // Setting the same value again raises no structure event.
            if (_shown == value)
            {
                return;
            }
            _shown = value;
            // A parked page must not receive pointer input.
            IsHitTestVisible = value;
            // Clients that already hold this page's peer have to read its children again.
            AutomationPeer peer = FrameworkElementAutomationPeer.FromElement(this);
            peer?.RaiseStructureChangedEvent(AutomationStructureChangeType.ChildrenInvalidated, null);
        }
    }

    bool _shown = true;

    protected override AutomationPeer OnCreateAutomationPeer()
        => new BookPageFramePeer(this);
}

/// <summary>
/// The page frame's peer: a parked page has no children and counts as offscreen.
/// </summary>
sealed partial class BookPageFramePeer : FrameworkElementAutomationPeer
{
    BookPageFrame _owner;

    public BookPageFramePeer(BookPageFrame owner) : base(owner) => _owner = owner;

    /// <summary>
    /// A shown page with no base children still answers with an empty list rather than null.
    /// </summary>
    protected override IList<AutomationPeer> GetChildrenCore()
    {
        if (!_owner.Shown)
        {
            // A parked page exposes nothing to accessibility clients.
            return new List<AutomationPeer>();
        }
        return base.GetChildrenCore() ?? new List<AutomationPeer>();
    }

    /// <summary>
    /// A shown page can still be offscreen when the base peer says so.
    /// </summary>
    protected override bool IsOffscreenCore()
        => !_owner.Shown || base.IsOffscreenCore();
}
