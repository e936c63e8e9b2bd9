/*
 * Shows a folder tree as a horizontal strip of ListView columns. Each column is filled from the
 * folder listing streamed by GrpcClientService. NavigateToAsync rebuilds the strip from the root
 * along a path. Selecting an item trims every column to its right, and a selected directory then
 * gets a new column appended, optionally at a path returned by ResolveFolderForExpansion. _columns
 * runs in parallel with ColumnHost.Children, two children per column, and _isNavigating mutes
 * selection handling while navigation selects items in code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace FenleNo.Components;

/// <summary>
/// Miller Columns (Finder's column view): each open folder gets a column appended to a
/// horizontal strip. Clicking an item in the rightmost column opens its folder contents in a
/// new column; clicking an item in an older column trims away everything to its right and
/// opens the new folder there.
/// </summary>
public sealed partial class MillerColumnsView : UserControl
{
    /// <summary>
    /// Siblings is a copy of the column's items, taken with ToList when the event is raised.
    /// </summary>
    public sealed record FileOpenedEventArgs(FileItem File, IReadOnlyList<FileItem> Siblings);

    public event EventHandler<FileOpenedEventArgs>? FileOpened;
    public event EventHandler<FileItem?>? SelectionChanged;

    /// <summary>
    /// If the resolver returns null or an empty string, the expansion is dropped; any other result
    /// replaces the default parent-plus-name path as the new column's path.
    /// </summary>
    public Func<FileItem, Task<string?>>? ResolveFolderForExpansion { get; set; }

    private const double ColumnWidth = 260;

    /// <summary>
    /// Loading is linked to the navigation token, so cancelling a navigation stops every column
    /// load, while StopLoading stops only this column's load.
    /// </summary>
    private sealed record Column(
        string Path,
        ListView List,
        ObservableCollection<FileItem> Items,
        CancellationTokenSource Loading)
    {
        public void StopLoading()
        {
            try
            {
                // The source is disposed by the using in AppendColumnAsync when the load ends, so
                // a later trim calls Cancel on a disposed source and ends up here.
                Loading.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    private static GrpcClientService Grpc => App.Services.GetRequiredService<GrpcClientService>();

    private bool _isNavigating;
    /// <summary>
    /// Only the navigation holding the latest epoch may clear _isNavigating, so an older call
    /// ending late cannot unmute selection during a newer one.
    /// </summary>
    private int _navigationEpoch;
    private readonly List<Column> _columns = new();
    private CancellationTokenSource _navigateCts = new();
    /// <summary>
    /// Holds the path of the column being added during navigation, so AlreadyExpanded treats that
    /// folder as expanded before its column exists.
    /// </summary>
    private string _appending = "";

    public MillerColumnsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Rebuilds the column strip along <paramref name="path"/>, then selects
    /// <paramref name="revealName"/> in the deepest column.
    /// </summary>
    public async Task NavigateToAsync(string path, string revealName = "")
    {
        // Cancelling here also cancels column loads linked to the old token and expansions started
        // with it.
        _navigateCts.Cancel();
        _navigateCts = new();
        var ct = _navigateCts.Token;

        // Both are cleared together to keep the invariant of two host children per column entry.
        ColumnHost.Children.Clear();
        _columns.Clear();

        int epoch = ++_navigationEpoch;
        _isNavigating = true;
        try
        {
            await AppendColumnAsync("/", ct);
            if (ct.IsCancellationRequested) return;

            string current = "";
            // For "/a/b" the loop builds "/a" and then "/a/b". It stops at the first segment with
            // no matching directory, leaving the deepest folder found as the last column.
            foreach (var segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                current += "/" + segment;
                var parent = _columns[^1];
                var folder = parent.Items.FirstOrDefault(f =>
                    f.IsDirectory && string.Equals(f.Name, segment, StringComparison.OrdinalIgnoreCase));
                if (folder == null) break;

                _appending = current;
                // This raises SelectionChanged, but the handler returns early while _isNavigating
                // is set.
                parent.List.SelectedItem = folder;
                ScrollReveal.CenterInView(parent.List, folder);
                await AppendColumnAsync(current, ct);
                _appending = "";
                if (ct.IsCancellationRequested) return;
            }

            if (revealName.Length > 0) Reveal(revealName);
        }
        finally
        {
            _appending = "";
            if (epoch == _navigationEpoch) _isNavigating = false;
        }
    }

    private void Reveal(string name)
    {
        if (_columns.Count == 0) return;
        var last = _columns[^1];
        var item = last.Items.FirstOrDefault(f =>
            string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        if (item == null) return;
        ScrollReveal.CenterInView(last.List, item);
        // The layout pass realizes the row container, so ContainerFromItem can return it for
        // focusing.
        last.List.UpdateLayout();
        (last.List.ContainerFromItem(item) as ListViewItem)?.Focus(FocusState.Keyboard);
    }

    private bool AlreadyExpanded(Column column, FileItem folder)
    {
        // With column path "/" and folder "docs" the target is "/docs"; with "/a" it is "/a/docs".
        string target = JoinPath(column.Path, folder.Name);
        if (target == _appending) return true;
        int index = _columns.IndexOf(column);
        return index >= 0 && index + 1 < _columns.Count && string.Equals(_columns[index + 1].Path, target, StringComparison.Ordinal);
    }

    private async Task AppendColumnAsync(string path, CancellationToken ct)
    {
        if (ct.IsCancellationRequested) return;

        var list = new ListView
        {
            Width = ColumnWidth,
            SelectionMode = ListViewSelectionMode.Single,
            ItemContainerStyle = (Style)Resources["MillerRowStyle"],
            ItemTemplate = (DataTemplate)Resources["MillerRowTemplate"],
        };
        AutomationProperties.SetName(list, path);
        var divider = new Border
        {
            Width = 1,
            Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDOutlineVariantBrush"],
        };
        var shell = new Grid { Width = ColumnWidth };
        shell.Children.Add(list);
        // The shell goes at index 2i and the divider at 2i+1; RemoveColumn and the trimming loop
        // depend on this layout.
        ColumnHost.Children.Add(shell);
        ColumnHost.Children.Add(divider);

        var items = new ObservableCollection<FileItem>();
        list.ItemsSource = items;

        using var loading = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var column = new Column(path, list, items, loading);
        // The column is registered before fetching, so a trim during the load can find it and call
        // StopLoading.
        _columns.Add(column);

        // The handlers capture the column record rather than an index, because indices shift as
        // columns are trimmed.
        list.SelectionChanged += (_, _) => OnColumnSelectionChanged(column);
        list.DoubleTapped += (_, _) => OnColumnActivated(column);
        list.KeyDown += (_, e) => OnColumnKeyDown(column, e);

        try
        {
            // Items are buffered and added only after the stream ends, sorted with directories
            // first and then by name, ignoring case.
            var fetched = new List<FileItem>();
            await foreach (var item in Grpc.GetSubFilesAsync(path, loading.Token))
                fetched.Add(item);

            // If only this column's own load was cancelled, a trim has already removed it. If the
            // whole navigation was cancelled, the column removes itself.
            if (loading.IsCancellationRequested && !ct.IsCancellationRequested) return;
            if (ct.IsCancellationRequested)
            {
                RemoveColumn(column);
                return;
            }
            foreach (var item in fetched.OrderByDescending(f => f.IsDirectory).ThenBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                items.Add(item);
        }
        catch (Exception) when (loading.IsCancellationRequested)
        {
            return;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }

        // The layout pass updates ScrollableWidth to include the new column before the strip
        // scrolls to its right edge.
        Scroller.UpdateLayout();
        Scroller.ChangeView(Scroller.ScrollableWidth, null, null);
    }

    private void RemoveColumn(Column column)
    {
        int index = _columns.IndexOf(column);
        if (index < 0) return;
        // For index 2 the shell is at 4 and the divider at 5. The divider is removed first so the
        // shell's index stays valid.
        int shellIndex = index * 2;
        if (shellIndex + 1 < ColumnHost.Children.Count) ColumnHost.Children.RemoveAt(shellIndex + 1); // divider
        if (shellIndex < ColumnHost.Children.Count) ColumnHost.Children.RemoveAt(shellIndex);          // shell
        column.StopLoading();
        _columns.RemoveAt(index);
    }

    private void OnColumnSelectionChanged(Column column)
    {
        if (_isNavigating) return;

        int index = _columns.IndexOf(column);
        if (index < 0) return;

        // Reselecting a folder that already has its column, or is getting one, only reports the
        // selection and keeps the columns to its right.
        if (column.List.SelectedItem is FileItem folder && folder.IsDirectory
            && AlreadyExpanded(column, folder))
        {
            SelectionChanged?.Invoke(this, folder);
            return;
        }

        // Each pass removes the last divider, then its shell, then cancels and drops the matching
        // column.
        while (_columns.Count > index + 1)
        {
            ColumnHost.Children.RemoveAt(ColumnHost.Children.Count - 1); // divider
            ColumnHost.Children.RemoveAt(ColumnHost.Children.Count - 1); // shell
            _columns[^1].StopLoading();
            _columns.RemoveAt(_columns.Count - 1);
        }

        SelectionChanged?.Invoke(this, column.List.SelectedItem as FileItem);

        // The expansion is not awaited, so the selection handler returns at once.
        if (column.List.SelectedItem is FileItem selected && selected.IsDirectory)
            _ = ExpandAsync(column, selected);
    }

    private async Task ExpandAsync(Column column, FileItem folder)
    {
        string target = JoinPath(column.Path, folder.Name);
        if (ResolveFolderForExpansion != null)
        {
            string? result = await ResolveFolderForExpansion(folder);
            if (result == null) return;
            if (result.Length == 0) return;
            target = result;
        }
        // The column may have been trimmed, expanded or reselected while the resolver was awaited.
        if (!_columns.Contains(column)) return;
        // The new column is added only if this column is still the last one and the same folder is
        // still selected.
        if (_columns[^1] != column || !ReferenceEquals(column.List.SelectedItem, folder)) return;
        // Using the current navigation token lets a later NavigateToAsync cancel this load.
        await AppendColumnAsync(target, _navigateCts.Token);
    }

    private void OnColumnActivated(Column column)
    {
        if (column.List.SelectedItem is FileItem file && !file.IsDirectory)
            FileOpened?.Invoke(this, new FileOpenedEventArgs(file, column.Items.ToList()));
    }

    private void OnColumnKeyDown(Column column, KeyRoutedEventArgs e)
    {
        // Only Enter activates the item, and the key is marked handled.
        if (e.Key != VirtualKey.Enter) return;
        OnColumnActivated(column);
        e.Handled = true;
    }

    /// <summary>
    /// TrimEnd keeps root from doubling the slash: "/" and "a" give "/a", not "//a".
    /// </summary>
    private static string JoinPath(string parent, string name) => parent.TrimEnd('/') + "/" + name;
}
