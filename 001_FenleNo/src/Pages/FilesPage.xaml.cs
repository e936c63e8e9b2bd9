using FenleNo.Components;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNo.Dialogs;
using FenleNo.Media;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FenleNo.Pages
{
    public sealed partial class FilesPage : Page
    {
        private bool _proStatusRequested; // kick a store-status fetch while the Pro status is unknown, once

        // Subtitle extensions whose presence counts toward the "has subtitles" band.
#if false // duplicate: SubtitleExtensions stands in FilesPage.UnlockAndBindings.cs (FileItem.Extension carries no leading dot)
        private static readonly HashSet<string> SubtitleExtensions =
            new(StringComparer.OrdinalIgnoreCase)
            { ".srt", ".ass", ".ssa", ".vtt", ".sub", ".idx" };
#endif

        // AI subtitles apply to folders and video files.
        private static bool CanGenerateAiSubtitles(FileItem file) =>
            file.IsDirectory || file.Kind == FileKind.Video;

        // AI subtitling is a Pro feature. Returns the Pro state when it is known; otherwise
        // kicks a single background store-status fetch and lets the batch run.
        private bool MayGenerateAiSubtitles()
        {
            var gate = ProFeatureGate.Shared;
            if (gate.IsKnown) return gate.IsProEnabled;
            if (!_proStatusRequested)
            {
                _proStatusRequested = true;
                var grpc = App.Services.GetRequiredService<GrpcClientService>();
                _ = Task.Run(async () => await gate.RefreshAsync(grpc));
                // Status unknown at dispatch time: allow the batch.
            }
            return true;
        }

        private async Task GenerateAiSubtitlesAsync(IReadOnlyList<FileItem> targets)
        {
            if (!MayGenerateAiSubtitles()) { await ShowProRequiredAsync(); return; }
            try
            {
                // The batch wizard readies the speech model and holds the batch's choices
                // (subfolders, skip videos with subtitles, low priority).
                var wizard = new AiSubtitleWizardDialog(App.Services.GetRequiredService<LiveTranslationSettings>(),
                    [], AiWizardMode.Batch) { XamlRoot = Content.XamlRoot };
                if (await wizard.ShowAsync() != ContentDialogResult.Primary) return;
                wizard.Persist();
                var videos = await CollectVideosAsync(targets, wizard.Recursive);
                if (videos.Count == 0) return;
                var mgr = App.Services.GetRequiredService<SubtitleGenerationManager>();
                mgr.Enqueue(videos, wizard.SkipWithSubtitles, wizard.LowPriority);
                await ShowMessageAsync("AI Subtitles", videos.Count == 1
                    ? $"Started generating subtitles for \"{videos[0].Name}\"."
                    : $"Started generating subtitles for {videos.Count} videos. See its dashboard.");
            }
            catch (Exception ex)
            {
                await ShowMessageAsync("Could not generate subtitles", ex.Message);
            }
        }

        // Gathers the video files under the selection. Files are taken as-is; folders contribute
        // their videos too, walking subfolders only when the setting is on.
        private async Task<List<SubtitleGenerationManager.PendingVideo>> CollectVideosAsync(
            IReadOnlyList<FileItem> targets, bool recursive)
        {
            var videos = new List<SubtitleGenerationManager.PendingVideo>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var existingSubs = SubtitleStems(ViewModel.Files);

            // Videos chosen directly.
            foreach (var f in targets.Where(f => !f.IsDirectory && f.Kind == FileKind.Video))
                if (seen.Add(f.Path))
                    videos.Add(new(f.Path, f.Name, f.Size, existingSubs.Contains(Stem(f.Name))));

            // Folders: their direct video children, plus everything under them when recursive.
            var folders = new Queue<string>(targets.Where(f => f.IsDirectory).Select(f => f.Path));
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (folders.Count > 0)
            {
                string folder = folders.Dequeue();
                if (!visited.Add(folder)) continue;
                List<FileItem> children = [];
                try
                {
                    var grpc = App.Services.GetRequiredService<GrpcClientService>();
                    await foreach (var c in grpc.GetSubFilesAsync(folder))
                        children.Add(c);
                }
                catch { continue; }
                var childStems = SubtitleStems(children);
                foreach (var c in children)
                {
                    if (c.IsDirectory) { if (recursive) folders.Enqueue(c.Path); }
                    else if (c.Kind == FileKind.Video && seen.Add(c.Path))
                        videos.Add(new(c.Path, c.Name, c.Size, childStems.Contains(Stem(c.Name))));
                }
            }
            return videos;
        }

        // Stems of the subtitle files present, both bare and with a stray media extension
        // removed (so "movie.mkv.srt" counts for "movie.mkv" and plain "movie.srt" for both).
        private static HashSet<string> SubtitleStems(IEnumerable<FileItem> files)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in files)
            {
                if (f.IsDirectory || !SubtitleExtensions.Contains(f.Extension)) continue;
                var stem = Path.GetFileNameWithoutExtension(f.Name);   // "movie.mkv" or "movie"
                result.Add(stem);
                var inner = Path.GetFileNameWithoutExtension(stem);    // "movie"
                if (inner.Length > 0) result.Add(inner);
            }
            return result;
        }

        private static string Stem(string fileName) => Path.GetFileNameWithoutExtension(fileName);

        private async Task ShowProRequiredAsync()
        {
            var xamlRoot = Content.XamlRoot ?? App.MainWindow?.Content.XamlRoot;
            if (xamlRoot == null) return;
            var dialog = new ContentDialog
            {
                Title = Loc.T("Pro_UpgradeTitle"),
                Content = Loc.T("Pro_UpgradeBody"),
                PrimaryButtonText = Loc.T("Pro_UpgradeButton"),
                CloseButtonText = Loc.T("Common_Close"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = xamlRoot,
            };
            // The membership (and its purchase) is a section of Settings.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
                App.Services.GetRequiredService<AppState>().NavigateTo("Settings");
        }

        // Modal alert. Picks whichever window's tree is live so the dialog can pop up even when the
        // hosting page is mid-transition, and refuses to stack on top of another dialog.
        private async Task ShowMessageAsync(string title, string message)
        {
            var root = Content.XamlRoot ?? App.MainWindow?.Content.XamlRoot;
            if (root == null) return;
            var dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = Loc.T("Common_Close"),
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = root,
            };
            try { await dialog.ShowAsync(ContentDialogPlacement.Popup); }
            catch (InvalidOperationException) { }
        }

        private async Task OpenArchiveAsFolderAsync(FileItem file)
        {
            string? opened = await FenleNo.Dialogs.ArchiveFolderDialogs.OpenAsFolderAsync(
                Content.XamlRoot, file, ViewModel.Files);
            if (opened != null) await ViewModel.NavigateToPathAsync(opened);
        }

        private async Task ShowArchiveFolderSettingsAsync(string folderPath)
        {
            if (await FenleNo.Dialogs.ArchiveFolderDialogs.FolderSettingsAsync(Content.XamlRoot, folderPath))
                await RefreshAfterArchiveChangeAsync();
        }

        private async Task RemoveArchiveFolderAsync(string folderPath)
        {
            if (await FenleNo.Dialogs.ArchiveFolderDialogs.RemoveAsync(Content.XamlRoot, folderPath))
                await RefreshAfterArchiveChangeAsync();
        }

        // If another archive folder is still shown, just refresh; otherwise we removed the one on
        // screen, so drop to the root to avoid an archive-filter listing over the wrong remote.
        private async Task RefreshAfterArchiveChangeAsync()
        {
            if (await FenleNo.Dialogs.ArchiveFolderDialogs.AnyShownAsync())
                await ViewModel.RefreshAsync();
            else
                await ViewModel.NavigateToPathAsync("/");
        }

        // Every archive folder, a hidden one too (no listing shows it), and the feature's switch and
        // cache cap; the listing is read again after, as what it shows may have changed.
        private async void ManageArchiveFolders_Click(object sender, RoutedEventArgs e)
        {
            await FenleNo.Dialogs.ArchiveFolderDialogs.ManageAsync(Content.XamlRoot);
            await ViewModel.RefreshAsync();
        }

        private const double MinTileCell      = 200;  // width of one grid cell
        private const double MaxTileCell      = 250;  // beyond this an extra column is added
        private const double TileVerticalExtra = 40;  // cell height = width + this
        private const int MaxTileMetricAttempts = 8;
        private int _tileMetricAttempts;

        private void FileGrid_SizeChanged(object sender, SizeChangedEventArgs e) => UpdateTileMetrics();

        private void FileGrid_Loaded(object sender, RoutedEventArgs e)
        {
            _tileMetricAttempts = 0;
            UpdateTileMetrics();
        }

        private void UpdateTileMetrics()
        {
            if (FileGrid.ItemsPanelRoot is not Microsoft.UI.Xaml.Controls.ItemsWrapGrid panel)
            {
                if (_tileMetricAttempts++ >= MaxTileMetricAttempts) return;
                DispatcherQueue?.TryEnqueue(UpdateTileMetrics);
                return;
            }
            _tileMetricAttempts = 0;

            double width = FileGrid.ActualWidth - 16 - 16;
            if (width < 1) return;

            int columns = Math.Max(1, (int)(width / MinTileCell));
            double cell = width / columns;
            if (cell > MaxTileCell)
            {
                columns = (int)Math.Ceiling(width / MaxTileCell);
                cell = width / columns;
            }

            panel.ItemWidth = cell;
            panel.ItemHeight = cell + TileVerticalExtra;
        }


        // What's been typed since the last pause; reset after a short gap or on focus change.
        private const int TypeBufferResetMs = 350;
        private string _typeBuffer = "";
        private readonly DispatcherQueueTimer? _typeBufferTimer;
        private bool _restoringSelection;
        // Gallery column-width changes coalesce into one remeasure: without this, dragging the
        // slider costs a full layout + decode pass per tick (the big drag jank).
        private bool _galleryRemeasureQueued;

        public FilesViewModel ViewModel { get; } = App.Services.GetRequiredService<FilesViewModel>();

        public FilesPage()
        {
            InitializeComponent();
            _typeBufferTimer = DispatcherQueue?.CreateTimer();
            if (_typeBufferTimer != null)
            {
                _typeBufferTimer.IsRepeating = false;
                _typeBufferTimer.Interval = TimeSpan.FromMilliseconds(TypeBufferResetMs);
                _typeBufferTimer.Tick += (_, _) => _typeBuffer = "";
            }
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private nint WindowHandle =>
            App.MainWindow is { } win ? WinRT.Interop.WindowNative.GetWindowHandle(win) : 0;

        private ListViewBase ActiveList => ViewModel.IsGridMode ? FileGrid : FileList;

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var appState = App.Services.GetRequiredService<AppState>();
            if (!string.IsNullOrEmpty(appState.FilesInitialPath))
            {
                string target = appState.FilesInitialPath;
                string reveal = appState.FilesRevealName;
                appState.FilesInitialPath = "";
                appState.FilesRevealName = "";
                await ViewModel.NavigateToPathAsync(target);
                if (!string.IsNullOrEmpty(reveal)) RevealByName(reveal);
                else DriveColumnsIfShowing();
            }
            else
            {
                await ViewModel.LoadFilesAsync();
                DriveColumnsIfShowing();
            }
        }

        private void DriveColumnsIfShowing()
        {
            if (ViewModel.IsColumnMode)
                Columns.NavigateToAsync(ViewModel.CurrentPath, "");
        }

        private void RevealByName(string name)
        {
            var match = ViewModel.FilteredFiles.FirstOrDefault(
                f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (match == null) return;
            ViewModel.SelectSingle(match);
            ViewModel.GoToGalleryPage(ViewModel.GalleryPageOf(match));
            if (ViewModel.IsColumnMode)
                Columns.NavigateToAsync(ViewModel.CurrentPath, name);
            else
                RevealItem(match);
        }

        private void OnRevealRequested(object? sender, FileItem file) => RevealItem(file);

        private void RevealItem(FileItem file)
        {
            if (ViewModel.IsColumnMode) return;          // columns highlight their own selection
            if (!IsLoaded) { Loaded += (_, _) => RevealItem(file); return; }
            DispatcherQueue?.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                if (ViewModel.IsGalleryMode) RevealInGallery(file);
                else RevealInList(file);
            });
        }

        private void RevealInList(FileItem file)
        {
            var list = ActiveList;
            if (!list.Items.Contains(file)) return;
            list.UpdateLayout();
            list.SelectedItem = file;
            ScrollReveal.CenterInView(list, file);
            list.UpdateLayout();
            (list.ContainerFromItem(file) as SelectorItem)?.Focus(FocusState.Programmatic);
        }

        private void RevealInGallery(FileItem file)
        {
            GalleryScroller.UpdateLayout();
            GalleryList.UpdateLayout();
            if (GalleryList.ContainerFromItem(file) is not FrameworkElement container) return;
            if (GalleryScroller.Content is not UIElement host) return;

            var p = container.TransformToVisual(host)
                             .TransformPoint(new Windows.Foundation.Point(0, 0));
            double target = p.Y - Math.Max(0, (GalleryScroller.ViewportHeight - container.ActualHeight) / 2);
            GalleryScroller.ChangeView(null, Math.Max(0, target), null, disableAnimation: true);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel(ViewModel);
            ViewModel.PropertyChanged += OnPageStateChanged;
            ViewModel.RevealRequested += OnRevealRequested;
            Loc.I.LanguageChanged += OnLanguageChanged;
            App.Services.GetRequiredService<MediaLauncher>().PlayerClosed += OnPlayerClosed;
            PublishVisiblePath();
            ApplySelectionMode();
            GallerySizeSlider.Value = (int)ViewModel.GallerySize;
            ApplyGalleryColumnWidth();
            Columns.ResolveFolderForExpansion = Columns_ResolveFolder;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            BindViewModel(null);
            ViewModel.PropertyChanged -= OnPageStateChanged;
            ViewModel.RevealRequested -= OnRevealRequested;
            Loc.I.LanguageChanged -= OnLanguageChanged;
            App.Services.GetRequiredService<MediaLauncher>().PlayerClosed -= OnPlayerClosed;
            App.Services.GetRequiredService<AppState>().FilesVisiblePath = "";
            _typeBufferTimer?.Stop();
        }

        private void OnPlayerClosed(object? sender, FileItem file) => DispatcherQueue.TryEnqueue(() =>
        {
            var match = ViewModel.FilteredFiles.FirstOrDefault(f => f.Path == file.Path);
            if (match != null) RevealFile(match);
        });

        private void OnLanguageChanged(object? sender, EventArgs e) => ViewModel.RefreshLocalizedText();

        // What the page itself follows (selection mode, gallery width, the path published); the
        // controls follow the view model through the binder's OnViewModelPropertyChanged.
        private void OnPageStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FilesViewModel.IsSelectionMode)) ApplySelectionMode();
            if (e.PropertyName == nameof(FilesViewModel.GalleryColumnWidthValue)) ApplyGalleryColumnWidth();
            if (e.PropertyName == nameof(FilesViewModel.CurrentPath))
            {
                PublishVisiblePath();
                if (ViewModel.IsColumnMode)
                    Columns.NavigateToAsync(ViewModel.CurrentPath, ViewModel.PendingRevealName);
            }
        }

        private void PublishVisiblePath() =>
            App.Services.GetRequiredService<AppState>().FilesVisiblePath = ViewModel.CurrentPath;

        private WaterfallPanel? GalleryPanel => GalleryList.ItemsPanelRoot as WaterfallPanel;

        private void ApplyGalleryColumnWidth()
        {
            if (GalleryPanel is not { } panel) return;
            panel.ColumnWidth = ViewModel.GalleryColumnWidthValue;
            // Width changed while hidden: WaterfallPanel measured it at ColumnWidth 0 and would keep
            // that until something invalidates it, so the segmented size buttons appear to do nothing.
            panel.InvalidateMeasure();
        }

        private void ApplySelectionMode()
        {
            var mode = ViewModel.IsSelectionMode
                ? ListViewSelectionMode.Multiple : ListViewSelectionMode.Extended;
            FileList.SelectionMode = mode;
            FileGrid.SelectionMode = mode;
        }

        private async void Back_Click(object sender, RoutedEventArgs e) => await ViewModel.GoBackAsync();
        private async void Forward_Click(object sender, RoutedEventArgs e) => await ViewModel.GoForwardAsync();
        private async void Up_Click(object sender, RoutedEventArgs e) => await ViewModel.GoUpAsync();
        private async void Refresh_Click(object sender, RoutedEventArgs e) => await ViewModel.RefreshAsync();

        private async void PathBar_PathChosen(object sender, string path) =>
            await ViewModel.NavigateToPathAsync(path);
        private void AddCloudStorage_Click(object sender, RoutedEventArgs e) =>
            App.Services.GetRequiredService<AppState>().NavigateTo("Clouds");

#if false // duplicates: the new-folder and new-encrypted-folder handlers stand in FilesPage.Dialogs.cs (OnNewFolder, OnCreateEncryptedFolder: NewFolderDialog, CreateEncryptedFolderDialog)
        private async void NewFolder_Click(object sender, RoutedEventArgs e)
        {
            string? name = await NameDialog.ShowAsync(Content.XamlRoot, Lang.NewFolder,
                placeholder: Lang.FolderNamePlaceholder, defaultButton: Lang.Create,
                subject: ViewModel.CurrentPath);
            if (name != null) await ViewModel.CreateFolderAsync(name);
        }

        private async void NewEncryptedFolder_Click(object sender, RoutedEventArgs e)
        {
            var info = await NewEncryptedFolderDialog.ShowAsync();
            if (info == null) return;
            bool ok = await ViewModel.CreateEncryptedFolderAsync(info.Value.name, info.Value.password);
            if (!ok) await new ContentDialog
            {
                Title = "Could not create encrypted folder",
                Content = "The encryption key could not be validated against the remote. No folder was created.",
                CloseButtonText = Loc.T("Common_Close"), DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot,
            }.ShowAsync();
        }
#endif

        private async void UploadFiles_Click(object sender, RoutedEventArgs e)
        {
            var files = await PickerService.PickFilesAsync(WindowHandle);
            if (files.Count > 0) await ViewModel.EnqueueUploadAsync(files);
        }

        private async void UploadFolder_Click(object sender, RoutedEventArgs e)
        {
            string? folder = await PickerService.PickFolderAsync(WindowHandle);
            if (folder != null) await ViewModel.EnqueueUploadAsync([folder]);
        }
    }
}
