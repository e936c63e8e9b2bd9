/*
 * Handles opening links with confirmation and showing a book's first view. LoadFirstChunkAsync
 * reads the saved position for the open file. When a synced position from another device differs
 * from this device's own, it opens at the further-along place. It asks the client to locate that
 * place and shows it according to the view mode. It may then display a notice whose button jumps
 * to the other place.
 */
using System.Globalization;
using FenleNo.Core.ProgressSync;
using Grpc.Core;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using CoreServices = FenleNo.Core.Services;
using Windows.Storage.Pickers;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow : Window
{
    private enum ViewMode { Paged, Scrolled, Strip, Fixed, FixedColumn }

    private async System.Threading.Tasks.Task OpenLinkAsync(string href)
    {
        // Only absolute http, https and mailto links go on; relative links and other schemes are
        // dropped silently.
        if (!Uri.TryCreate(href, UriKind.Absolute, out Uri? uri)) return;
        string scheme = uri.Scheme;
        if (scheme != "http" && scheme != "https" && scheme != "mailto") return;
        // Without a XamlRoot the dialog cannot be shown, so the link is ignored.
        if (RootGrid.XamlRoot is null) return;
        // Close is the default button, so pressing Enter cancels rather than launching.
        var confirm = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            RequestedTheme = RootGrid.ActualTheme,
            Title = CoreServices.Loc.T("Book_OpenLinkTitle"),
            Content = new TextBlock { Text = href, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true },
            PrimaryButtonText = CoreServices.Loc.T("Book_Open"),
            CloseButtonText = CoreServices.Loc.T("Book_Cancel"),
            DefaultButton = ContentDialogButton.Close,
        };
        if (await confirm.ShowAsync() == ContentDialogResult.Primary)
            await Windows.System.Launcher.LaunchUriAsync(uri);
    }

    private async System.Threading.Tasks.Task LoadFirstChunkAsync(CancellationToken ct)
    {
        BookClient client = _client!;
        if (_book!.Sections.Count == 0)
            throw new BookException(ErrorKind.BookCorrupt, "no sections");

        // With no open file there is no saved place, start stays null, and the first linear chunk
        // is shown instead.
        ProgressStore.BookPosition? own = _file is null ? null : ProgressStore.GetBookPosition(_file.Path);

        (string Notice, string GoToLabel, int GoSec, long GoByte, string GoText, double GoFrac)? syncNotice = null;
        Located? start = null;
        if (own is not null)
        {
            (int Sec, long Byte, string Text, double Fraction) target = (own.Sec, own.Byte, own.Text, own.Fraction);

            string? theirName = null;
            bool theirs = false;
            // Sync applies only when the position came from another device, this device's own
            // place is recorded, and the two places differ.
            if (own is { Origin: { IsThisDevice: false } origin }
                && own.OwnSec is int ourSec && own.OwnByte is long ourByte
                && PlacesDiffer(own.Sec, own.Byte, ourSec, ourByte))
            {
                string name = origin.DeviceName.Length > 0
                    ? origin.DeviceName
                    : CoreServices.Loc.T("Progress_AnotherDevice");
                theirName = name;
                // The other device counts as ahead when it is in a later section, or in the same
                // section at a larger byte. For example, their section 3 byte 10 against our
                // section 2 byte 900 gives true.
                theirs = own.Sec > ourSec || (own.Sec == ourSec && own.Byte > ourByte);
                var ours = (Sec: ourSec, Byte: ourByte, Text: own.OwnText ?? "", Fraction: own.OwnFraction ?? 0d);
                // When the other device is behind, the book opens at our own place and the notice
                // offers to go to theirs.
                if (!theirs)
                {
                    syncNotice = (
                        string.Format(CultureInfo.CurrentCulture, CoreServices.Loc.T("Book_SyncDeviceAt"),
                            name, Percent(own.Fraction)),
                        string.Format(CultureInfo.CurrentCulture, CoreServices.Loc.T("Book_SyncGoTo"),
                            Percent(own.Fraction)),
                        own.Sec, own.Byte, own.Text, own.Fraction);
                    target = ours;
                }
                else
                {
                    // When the other device is ahead, the book opens there. The notice text stays
                    // empty until the place is located, and its button returns to our place.
                    syncNotice = ("", string.Format(CultureInfo.CurrentCulture, CoreServices.Loc.T("Book_SyncBackTo"),
                        Percent(ours.Fraction)), ours.Sec, ours.Byte, ours.Text, ours.Fraction);
                }
            }

            // Negative byte offsets are clamped to 0 before the unsigned cast.
            start = await client.LocateAsync(target.Sec, (ulong)Math.Max(0L, target.Byte), target.Text, target.Fraction, ct);

            if (syncNotice is { } found && theirs)
            {
                Place? p = start?.Place;
                if (p != null)
                {
                    int c = ChapterIndexAt((int)p.Sec, p.Byte);
                    int openedPercent = Percent(start!.Frac);
                    // The notice names the chapter at the opened place when one is found,
                    // otherwise it uses the chapter-less wording.
                    string here = c >= 0
                        ? string.Format(CultureInfo.CurrentCulture,
                            CoreServices.Loc.T("Book_SyncOpenedAt"), openedPercent, _toc[c].Title.Trim(), theirName)
                        : string.Format(CultureInfo.CurrentCulture,
                            CoreServices.Loc.T("Book_SyncOpenedAtNoChapter"), openedPercent, theirName);
                    syncNotice = (here, found.GoToLabel, found.GoSec, found.GoByte, found.GoText, found.GoFrac);
                }
            }
        }

        if (ct.IsCancellationRequested) return;
        _placeMoved = false;
        // Each load takes a new generation number from _navSeq and passes it to the show methods.
        int loadGen = ++_navSeq;

        if (IsFixedMode)
        {
            // Fixed mode opens the located section's page, or section 0 when nothing was located.
            await ShowFixedPageAsync((int)(start?.Place?.Sec ?? 0), userMove: false);
        }
        else if (start is not null)
        {
            await ShowLocatedAsync(start, loadGen);
        }
        else
        {
            // With no located place, the first linear section is loaded from offset 0.
            Chunk first = await LoadChunkAsync(FirstLinear(), 0);
            if (ct.IsCancellationRequested || _closed) return;
            await ShowChunkAsync(first, null, atEnd: false, loadGen);
        }
        SetBusy(false);
        // The busy state is cleared, then cancellation and closing are rechecked before any notice
        // appears.
        if (ct.IsCancellationRequested || _closed) return;
        // A notice shows only when its text is non-empty. If the other device was ahead but no
        // place was located, nothing appears. The button jumps to the alternative place as a user
        // move.
        if (syncNotice is { } shown && shown.Notice.Length > 0)
            ShowSyncNotice(shown.Notice, shown.GoToLabel, () =>
                _ = JumpToPlaceAsync(shown.GoSec, (ulong)Math.Max(0L, shown.GoByte), shown.GoText, userMove: true, shown.GoFrac));
    }
}
