using Microsoft.UI.Xaml;

namespace FenleNo.Dialogs;

/// <summary>Whether a dialog may still be shown over a tree: not once the tree is gone (page or window torn down).</summary>
public static class ContentDialogLifecycle
{
    public static bool IsDisallowed(XamlRoot? root) => root?.Content is null;
}
