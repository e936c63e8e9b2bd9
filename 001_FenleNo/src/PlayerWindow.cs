/*
 * Part of the media player window: it decides how a Blu-ray disc starts, attaches side-loaded
 * subtitle files, shows embedded cover art and hosts modal dialogs. AskDiscPlayModeAsync and
 * AddSideloadedSubtitlesAsync share the window's current source, disc and engine fields, and both
 * re-read them across awaits. Every dialog goes through ShowPlayerDialogAsync, which hides the
 * player host while the dialog is open and restores it afterwards. ShowCoverArtAsync decodes one
 * picture into three bitmaps and only touches the visible controls once all of them have decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Subtitles;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Media;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
namespace
    FenleNo.Media;

public sealed partial class PlayerWindow: Window {
    /// <summary>
    /// Returns whether to open the disc menu and, optionally, the position in seconds at which to
    /// resume the main movie.
    /// </summary>
    private async Task<ValueTuple<bool,double?>> AskDiscPlayModeAsync( MediaSource source ) {
        BlurayDisc disc = _disc;
        // Without a disc, or with menus that can't run, the movie plays from the start and no
        // dialog is shown.
        if ( disc == null || !(disc.Summary?.MenusRunnable==true) ) {
            return new ValueTuple<bool,double?>( false, null );
        }

        // A saved preference skips the dialog; any other mode falls through to asking.
        switch ( BlurayPlaySettings.PlayMode ) {
            case BlurayPlayMode.DiscMenu:
                return new ValueTuple<bool,double?>( true, null );
            case BlurayPlayMode.Movie:
                return new ValueTuple<bool,double?>( false, null );
        }

        ResumeRecord resumeRecord = ResumeRecordFor( source );
        double? resumeSeconds = resumeRecord?.Seconds;
        // The stamp comes from the resume record when there is one, otherwise from the source
        // itself, and is stored once the dialog has been answered.
        long resumeStamp = resumeRecord?.State.PositionStamp ?? SyncStampOf( source );
        // The "remember" box is hidden when a resume position exists, so a one-off resume choice
        // is never saved as the default.
        CheckBox checkBox = new CheckBox {
            Content = Loc.T( "Media_DiscRememberChoice" ),
            Margin = new Microsoft.UI.Xaml.Thickness(0.0, 12.0, 0.0, 0.0),
            Visibility = (resumeSeconds.HasValue ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible)
        };
        string discName = _disc.Summary.DiscName;
        ContentDialog contentDialog = new ContentDialog {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = (!string.IsNullOrEmpty( discName ) ? discName : Loc.T( "Media_DiscPlayModeTitle" )),
            PrimaryButtonText = Loc.T( "Media_DiscOpenMenu" ),
            SecondaryButtonText = ((!resumeSeconds.HasValue) ? Loc.T( "Media_DiscPlayMovie" ) : string.Format( global::System.Globalization.CultureInfo.CurrentCulture, Loc.T( "Media_DiscResumeMovie" ), PlayerEngine.FormatTime( resumeSeconds.GetValueOrDefault() ) )),
            CloseButtonText = ((!resumeSeconds.HasValue) ? null : Loc.T( "Media_DiscMovieFromStart" )),
            DefaultButton = ContentDialogButton.Primary,
            Content = new StackPanel {
                Children = {
                    new TextBlock {
                        Text = Loc.T( "Media_DiscPlayModeMessage" ),
                        TextWrapping = TextWrapping.Wrap
                    },
                    checkBox
                }
            }
        };
        // The buffering indicator is paused while the dialog waits for input, then turned back on.
        ShowBuffering( active: false );
        ContentDialogResult contentDialogResult = await ShowPlayerDialogAsync( contentDialog );
        ShowBuffering( active: true );
        _discResumeAsked = true;
        _discResumeStamp = resumeStamp;
        bool openMenu = contentDialogResult == ContentDialogResult.Primary;
        // The choice is saved only when no resume was offered, the box is ticked and a button was
        // pressed (None means the dialog was dismissed); for example, ticking the box and pressing
        // the primary button stores DiscMenu.
        if ( !resumeSeconds.HasValue && checkBox.IsChecked==true && contentDialogResult != ContentDialogResult.None ) {
            BlurayPlaySettings.PlayMode = (openMenu ? BlurayPlayMode.DiscMenu : BlurayPlayMode.Movie);
        }

        // Only the secondary button resumes; the close button ("from start") gives false with no
        // position, so the movie plays from the beginning.
        double? resumeAt = contentDialogResult == ContentDialogResult.Secondary ? resumeSeconds : null;
        return new ValueTuple<bool,double?>( openMenu, resumeAt );
    }

    private async Task AddSideloadedSubtitlesAsync() {
        MediaSource mediaSource = _source;
        if ( mediaSource == null ) {
            return;
        }

        IReadOnlyList<SideloadedSubtitles.Entry> entries = SideloadedSubtitles.For( mediaSource.CloudPath );
        if ( entries.Count == 0 ) {
            return;
        }

        bool added = false;
        foreach ( SideloadedSubtitles.Entry entry in entries ) {
            // Paths already scanned are skipped, so an entry is added only once.
            if ( _scannedSubtitlePaths.Contains( entry.Path ) ) {
                continue;
            }

            string path = entry.Path;
            // Cloud entries are turned into a stream URL; an entry with no URL template is
            // silently dropped.
            if ( entry.IsCloud ) {
                DownloadUrlInfo info = await App.Services.GetRequiredService<GrpcClientService>().GetDownloadUrlInfoAsync( entry.Path );
                if ( info == null || string.IsNullOrEmpty( info.UrlPathTemplate ) ) {
                    continue;
                }

                path = App.Services.GetRequiredService<MediaSourceResolver>().ResolveStreamUrl( info.UrlPathTemplate );
            }

            // The awaits may span a switch to another file, so the loop stops when the current
            // source no longer matches.
            if ( _source?.CloudPath != mediaSource.CloudPath ) {
                return;
            }

            string mediaName = Path.GetFileNameWithoutExtension( mediaSource.CloudPath );
            PlayerEngine engine = _engine;
            string prepared = await AssSubtitleRepair.PrepareAsync( path );
            // Tracks are added without being selected, so the current subtitle choice isn't
            // disturbed mid-loop.
            engine.AddSubtitleFileWithoutSelecting( prepared, entry.Name, SiblingSubtitles.LanguageOf( mediaName, entry.Name ) );
            added = true;
        }

        if ( !added ) {
            return;
        }

        _engine.RefreshTracks();
        // A remembered track is picked automatically only when the user hasn't already chosen one
        // and _live isn't active.
        if ( !SubtitleAlreadyChosen && !_live.IsActive ) {
            string showing = SideloadedSubtitles.Showing( mediaSource.CloudPath );
            // Picks the first external track whose title equals the remembered name, ignoring
            // case; a null or empty name yields no track.
            long? trackId = showing?.Length > 0 ? _engine.SubtitleTracks.FirstOrDefault( ( SubtitleTrackInfo t ) => t.IsExternal && string.Equals( t.Title, showing, StringComparison.OrdinalIgnoreCase ) )?.Id : default(long?);
            if ( trackId.HasValue ) {
                _engine.SelectSubtitleTrack( trackId.GetValueOrDefault() );
                if ( !_engine.SubtitlesVisible ) {
                    _engine.ToggleSubtitles();
                }

                NoteSubtitleChosen();
            }
        }

        BuildSubtitleList();
        RefreshToolBadges();
    }

    private async Task<bool> ShowCoverArtAsync( byte[] picture ) {
        try {
            BitmapImage coverImage = new BitmapImage();
            // A decode width of 24 pixels gives a very small bitmap for the backdrop.
            BitmapImage backdropImage = new BitmapImage { DecodePixelWidth = 24 };
            BitmapImage lyricsImage = new BitmapImage { DecodePixelWidth = LyricsArtDecodeWidth };
            BitmapImage[] images = new BitmapImage[3] {
                coverImage,
                backdropImage,
                lyricsImage
            };
            // Each bitmap gets its own stream holding the same bytes; Seek(0) rewinds past the
            // write so decoding starts at the first byte.
            foreach ( BitmapImage image in images ) {
                using ( InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream() ) {
                    await stream.WriteAsync( picture.AsBuffer() );
                    stream.Seek( 0 );
                    await image.SetSourceAsync( stream );
                }
            }

            CoverArt.Source = coverImage;
            CoverArt.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            AudioPlaceholderIcon.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            CoverArtBackdrop.Source = backdropImage;
            FadeInBackdrop();
            SetLyricsArtwork( lyricsImage );
            return true;
        } catch {
            return false;
        }
    }

    private async Task<ContentDialogResult> ShowPlayerDialogAsync( ContentDialog dialog ) {
        XamlRoot xamlRoot = await EnsureXamlRootAsync();
        if ( xamlRoot == null ) {
            return ContentDialogResult.None;
        }

        dialog.XamlRoot = xamlRoot;
        // The host is restored afterwards only if the error panel wasn't visible when the dialog
        // opened.
        bool hostWasShown = ErrorPanel.Visibility != Microsoft.UI.Xaml.Visibility.Visible;
        SetHostShown( display: false );
        try {
            return await dialog.ShowAsync();
        } finally {
            if ( hostWasShown ) {
                SetHostShown( display: true );
            }
        }
    }

    private enum DisplayAsk {
        Automatic,
        Viewer,
        DesktopSettled
    }

    private enum RepeatMode {
        Off,
        All,
        One
    }

    private enum SubtitleTab {
        Tracks,
        Ai,
        Options
    }

    private struct POINT {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Four 32-bit fields in declared order: left, top, right, bottom.
    /// </summary>
    private struct RECT {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
