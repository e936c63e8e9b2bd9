/*
 * Gives keyboard focus to the contents list's selected entry, and declares small private records
 * that pair a chunk layout with a page, hold page rectangles, hold a reading position, and tie a
 * chunk to its text block and flow.
 */
using System;
using FenleNo.Books.Proto;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using BookFlow = FenleNo.Documents.BookFlow;
using BookTypesetting = FenleNo.Documents.BookTypesetting;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow : Window
{
    // Moves keyboard focus to the selected contents entry, or to the list itself.
    private void FocusContentsSelection()
    {
        // Does nothing once the window is closed or while the contents panel is hidden.
        if (_closed || ContentsPanel.Visibility != Visibility.Visible)
            return;

        ContentsList.UpdateLayout();
        // No selection (-1) with five items gives 0; an empty list also gives 0, which the next
        // check keeps from being indexed.
        int index = Math.Clamp(Math.Max(0, ContentsList.SelectedIndex), 0, Math.Max(0, ContentsList.Items.Count - 1));
        if (ContentsList.Items.Count > 0)
        {
            ContentsList.ScrollIntoView(ContentsList.Items[index]);
            // A second layout pass realizes the scrolled-to container so ContainerFromIndex can
            // return it.
            ContentsList.UpdateLayout();
            if (ContentsList.ContainerFromIndex(index) is Control item && item.Focus(FocusState.Programmatic))
                return;
        }
        // This is the fallback when the list is empty, the container is missing, or it refuses
        // focus.
        ContentsList.Focus(FocusState.Programmatic);
    }

    private readonly record struct PageRef(BookChunkLayout Layout, int Page);

    private sealed record PageGeometry(BookTypesetting Type, bool TwoUp, Rect First, Rect Second, Rect Alone);

    private sealed record PlaceNow(int Sec, ulong Byte, Chunk Chunk, ChunkPlace Place);

    private sealed class ScrollPiece
    {
        public required Chunk Chunk { get; init; }
        public required RichTextBlock Block { get; init; }
        public required BookFlow Flow { get; init; }
    }
}
