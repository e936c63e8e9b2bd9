using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace FenleNo.Dialogs;

/// <summary>
/// Searches the drive by name (the SearchFiles stream) and hands back the result the user picks.
/// A locked result asks <see cref="UnlockHandler"/> first; it is picked only once unlocked.
/// </summary>
public sealed partial class SearchForDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    private readonly TextBox _query = new();
    private readonly ListView _results = new() { IsItemClickEnabled = true, DisplayMemberPath = nameof(FileItem.Path), MaxHeight = 360 };
    private readonly ObservableCollection<FileItem> _found = new();
    private CancellationTokenSource? _search;

    /// <summary>The result picked; null when the dialog was closed without one.</summary>
    public FileItem? SelectedItem { get; private set; }

    /// <summary>Unlocks the folder before a locked result is opened; true when it was unlocked.</summary>
    public Func<Task<bool>>? UnlockHandler { get; set; }

    public static Task<SearchForDialog> CreateAsync(GrpcClientService grpc) => Task.FromResult(new SearchForDialog(grpc));

    private SearchForDialog(GrpcClientService grpc)
    {
        _grpc = grpc;
        Title = Loc.T("Files_Search");
        CloseButtonText = Loc.T("Common_Cancel");
        _query.PlaceholderText = Loc.T("Files_Search");
        _results.ItemsSource = _found;
        Content = new StackPanel { Spacing = 8, MinWidth = 420, Children = { _query, _results } };
        _query.KeyDown += OnQueryKeyDown;
        _results.ItemClick += OnResultClick;
        Opened += (_, _) => _query.Focus(FocusState.Programmatic);
        Closed += (_, _) => _search?.Cancel();
    }

    private async void OnQueryKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter || _query.Text.Trim().Length == 0) return;
        e.Handled = true;
        // A new search stops the one still streaming.
        _search?.Cancel();
        var cts = _search = new CancellationTokenSource();
        _found.Clear();
        try
        {
            await foreach (var file in _grpc.SearchFilesAsync("/", _query.Text.Trim(), ct: cts.Token))
                _found.Add(file);
        }
        catch (OperationCanceledException) { }
        catch (Grpc.Core.RpcException) when (cts.IsCancellationRequested) { }
    }

    private async void OnResultClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not FileItem item) return;
        if (item.IsLocked && (UnlockHandler is null || !await UnlockHandler())) return;
        SelectedItem = item;
        Hide();
    }
}
