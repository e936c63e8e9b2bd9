using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using WinRT;

namespace FenleNo.Components;

/// <summary>
/// A combined path display/entry control: a breadcrumb bar by default, and an inline
/// path field (validated against the server) when editing.
/// </summary>
public sealed partial class PathBar : UserControl
{
    public static readonly DependencyProperty CurrentPathProperty =
        DependencyProperty.Register(nameof(CurrentPath), typeof(string), typeof(PathBar),
            new PropertyMetadata(string.Empty, (d, e) => ((PathBar)d).Rebuild()));

    /// <summary>The absolute path to display, without the storage root, e.g. "/" or "/Photos/2024".</summary>
    public string CurrentPath
    {
        get => (string)GetValue(CurrentPathProperty);
        set => SetValue(CurrentPathProperty, value);
    }

    /// <summary>Raised when the user picks a segment or edits the path; "" means the root.</summary>
    public event EventHandler<string>? PathChosen;

    /// <summary>The segments shown, root first, as (display name, normalized path) pairs.</summary>
    private readonly List<(string Text, string Path)> _crumbs = new();

    /// <summary>Cancels the edit field's in-flight validation when edit mode ends or the control unloads.</summary>
    private CancellationTokenSource? _validation;

    public PathBar()
    {
        this.InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        AutomationProperties.SetName(this, Loc.T("PathBar_Title"));
        Loc.I.LanguageChanged += OnLanguageChanged;
        // Rebuild runs again on load because the localized root text may have changed while the
        // control was detached.
        Rebuild();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Loc.I.LanguageChanged -= OnLanguageChanged;
        // Unloading cancels any pending validation so a late result never raises PathChosen on a
        // detached control.
        _validation?.Cancel();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        AutomationProperties.SetName(this, Loc.T("PathBar_Title"));
        Rebuild();
    }

    /// <summary>Recomputes the segment set from CurrentPath.</summary>
    private void Rebuild()
    {
        _crumbs.Clear();
        // The root crumb always comes first with path "". So the bar shows at least one button
        // even when CurrentPath is null or empty.
        _crumbs.Add((Loc.T("FolderTree_Root"), ""));

        var path = "";
        // RemoveEmptyEntries drops doubled or trailing slashes. "/a//b/" yields crumbs "/a" and
        // "/a/b".
        foreach (var segment in (CurrentPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            path += "/" + segment;
            _crumbs.Add((segment, path));
        }

        BuildSegments();
        ScrollCurrentIntoView();
    }

    /// <summary>Scrolls the breadcrumb row to its end so the current folder shows as the bar narrows.</summary>
    private void ScrollCurrentIntoView()
    {
        // Deferred to the dispatcher so the freshly added children are in the tree before
        // measuring. ScrollableWidth is only correct after that layout pass.
        DispatcherQueue?.TryEnqueue(() =>
        {
            CrumbScroller.UpdateLayout();
            // Scrolling to the full scrollable width pins the last segment at the right edge. If
            // the row fits, that width is 0 and the view stays put.
            CrumbScroller.ChangeView(CrumbScroller.ScrollableWidth, null, null, disableAnimation: true);
        });
    }

    private void BuildSegments()
    {
        Crumbs.Children.Clear();
        // A logo appears only below the root. The first real segment names the provider, e.g. for
        // "/Photos/2024" the lookup uses "Photos".
        if (_crumbs.Count > 1)
        {
            // The leading folder's provider icon.
            var logo = new CDProviderLogo
            {
                Provider = CloudProviderInfo.KeyForCloudApiName(_crumbs[1].Text),
                LogoSize = 14,
                Margin = new Thickness(0, 0, 2, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
            };
            // The logo and chevrons are raw in the automation tree so screen readers announce only
            // the named buttons.
            AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);
            Crumbs.Children.Add(logo);
        }
        Crumbs.Children.Add(CrumbButton(0));
        for (var i = 1; i < _crumbs.Count; i++)
        {
            Crumbs.Children.Add(Chevron());
            Crumbs.Children.Add(CrumbButton(i));
        }
    }

    private Button CrumbButton(int index)
    {
        var (text, path) = _crumbs[index];
        var isLast = index == _crumbs.Count - 1;
        var button = new Button
        {
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2),
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
            Content = new TextBlock
            {
                Text = text,
                FontSize = 13,
                // No wrap, no ellipsis: the breadcrumb deliberately overflows instead.
                TextWrapping = TextWrapping.NoWrap,
                Foreground = (Brush)Application.Current.Resources[
                    isLast ? "CDOnSurfaceBrush" : "CDOnSurfaceVariantBrush"],
            },
        };
        // The localized format takes the segment text as {0}.
        AutomationProperties.SetName(button, string.Format(Loc.T("PathBar_NavigateTo"), text));
        ToolTipService.SetToolTip(button, text);
        // Each button captures its own path. Rebuild replaces all buttons, so stale handlers go
        // away with their controls.
        button.Click += (_, _) => PathChosen?.Invoke(this, path);
        return button;
    }

    /// <summary>A "›" separator between segments.</summary>
    private static FontIcon Chevron()
    {
        var icon = new FontIcon
        {
            Glyph = "\uE76C",   // ChevronRight
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = (Brush)Application.Current.Resources["CDOnSurfaceMutedBrush"],
        };
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
        return icon;
    }

    /// <summary>The empty toolbar space toggles edit mode.</summary>
    private void OnEditSurfaceTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) => BeginEdit();

    /// <summary>The keyboard path to edit mode.</summary>
    private void OnEditPathClick(object sender, RoutedEventArgs e) => BeginEdit();

    private void OnCancelEditClick(object sender, RoutedEventArgs e) => EndEdit();

    private void BeginEdit()
    {
        // The field starts from the shown path and is fully selected, so typing replaces it. Any
        // error from a previous attempt is hidden.
        PathInput.Text = CurrentPath ?? "";
        EditError.Visibility = Visibility.Collapsed;
        BrowseRoot.Visibility = Visibility.Collapsed;
        EditRoot.Visibility = Visibility.Visible;
        PathInput.Focus(FocusState.Programmatic);
        PathInput.SelectAll();
    }

    /// <summary>Leaves edit mode, discarding the field and cancelling any validation still running.</summary>
    private void EndEdit()
    {
        _validation?.Cancel();
        SetValidating(false);
        EditRoot.Visibility = Visibility.Collapsed;
        BrowseRoot.Visibility = Visibility.Visible;
        // Focus returns to the edit button, because the text field is collapsed and would
        // otherwise leave focus nowhere.
        EditPathButton.Focus(FocusState.Programmatic);
    }

    private void OnPathInputKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.Enter:
                // Handled stops Enter and Escape from bubbling to parent key handlers.
                e.Handled = true;
                // Fire-and-forget: CommitAsync catches lookup failures itself, and stale results
                // are dropped by the token check.
                _ = CommitAsync();
                break;
            case VirtualKey.Escape:
                e.Handled = true;
                EndEdit();
                break;
        }
    }

    /// <summary>Validates the typed path; leaves edit mode and navigates only on success.</summary>
    private async Task CommitAsync()
    {
        var path = Normalize(PathInput.Text);
        if (path.Length == 0)
        {
            EndEdit();
            // An empty result means the root, which always exists, so the server round trip is
            // skipped.
            PathChosen?.Invoke(this, "");   // the root; no validation needed
            return;
        }

        _validation?.Cancel();
        var cts = new CancellationTokenSource();
        _validation = cts;

        SetValidating(true);
        // Validation runs with the field disabled, so no second Enter arrives while it is pending.
        // Cancellation only comes from EndEdit or unload.
        var exists = await PathExistsAsync(path, cts.Token);
        // Check the token, not just the result. After a cancel, EndEdit has already restored
        // browse mode, and touching the field or raising PathChosen would act on an abandoned
        // edit.
        if (cts.IsCancellationRequested)
        {
            return;     // edit mode was exited or the control unloaded mid-flight
        }
        SetValidating(false);

        if (!exists)
        {
            EditError.Text = Loc.T("PathBar_InvalidPath");
            EditError.Visibility = Visibility.Visible;
            PathInput.Focus(FocusState.Programmatic);
            return;
        }

        EndEdit();
        PathChosen?.Invoke(this, path);
    }

    /// <summary>Backslashes to slashes, trailing slashes trimmed, "/" is the root.</summary>
    private static string Normalize(string? input)
    {
        var path = (input ?? "").Trim().Replace('\\', '/');
        // The length guard keeps a lone "/" so the root test below can see it.
        while (path.Length > 1 && path.EndsWith('/'))
        {
            path = path[..^1];
        }
        // Examples: "\Photos\2024\" becomes "/Photos/2024"; "///" trims to "/" and then "". Only
        // trailing slashes are trimmed, so "//a" stays as typed.
        return path == "/" ? "" : path;
    }

    /// <summary>
    /// Whether a typed path resolves to a real file or folder, via the server's exact-path
    /// lookup. A lookup failure that isn't a cancellation is logged and treated as "exists" —
    /// a server hiccup must not block navigation, which cannot create a folder.
    /// </summary>
    private async Task<bool> PathExistsAsync(string path, CancellationToken ct)
    {
        try
        {
            var entry = await App.Services.GetRequiredService<GrpcClientService>().FindFileByPathAsync(path, ct);
            return entry != null;
        }
        catch (OperationCanceledException)
        {
            // Returning false here is harmless because the caller sees the cancelled token and
            // returns first.
            return false;   // superseded by a newer commit or by exiting edit mode
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            // Fail open: an unreachable server still lets the user navigate, since navigating
            // never creates anything.
            return true;
        }
    }

    private void SetValidating(bool active)
    {
        ValidatingRing.IsActive = active;
        PathInput.IsEnabled = !active;
    }
}
