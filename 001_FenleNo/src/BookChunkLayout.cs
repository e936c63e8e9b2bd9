using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Books.Proto;
using Windows.Foundation;
namespace
    FenleNo.Documents;

/// <summary>
/// A position inside a chunk, given as block, run within the block, and offset within the run.
/// </summary>
internal readonly record struct ChunkPlace(int Block,int Run,int Offset);

internal abstract class BookChunkLayout: IDisposable {
    /// <summary>
    /// Coordinate used to move elements far off screen.
    /// </summary>
    protected const double Parked = -100000;

    // How many images each chunk may hold decoded at once.
    public const int MaxDecodedImages = 24;

    public FenleNo.Books.Proto.Chunk Chunk { get; }
    protected BookChunkLayout( FenleNo.Books.Proto.Chunk chunk ) {
        Chunk=chunk;
    }

    public abstract int PageCount { get; }
    public abstract ChunkPlace PlaceOfPage( int page );
    public abstract int PageOf( ChunkPlace place );
    public abstract void Show( IReadOnlyList<(int Page,Rect Viewport)> pages );
    public void Hide() {
        Show( Array.Empty<(int,Rect)>() );
    }

    protected abstract IEnumerable<BookImageSlot> Images { get; }
    public IEnumerable<BookImageSlot> ImagesNear( int first, int last ) {
        // Includes one page on each side of the range, so neighbouring images can load ahead of
        // time.
        return Images.Where( i => i.Page>=first-1&&i.Page<=last+1 );
    }

    // Images up to two pages beyond what's on screen are kept; the rest are
    // released, and then the farthest ones until at most MaxDecodedImages remain.
    public void ReleaseFarImages( int first, int last ) {
        // Step one drops every held image more than two pages outside the visible range. With
        // first=10 and last=11, pages below 8 or above 13 are released.
        foreach (BookImageSlot image in Images)
            if (image.Requested&&(image.Page<first-2||image.Page>last+2))
                Release( image );
        List<BookImageSlot> held = Images.Where( i => i.Requested ).ToList();
        if (held.Count<=MaxDecodedImages)
            return;
        // Step two releases the farthest images first. Pages inside the range have distance 0, so
        // they go last.
        foreach (BookImageSlot image in held.OrderByDescending( i => Distance( i.Page, first, last ) ).Take( held.Count-MaxDecodedImages ))
            Release( image );
    }

    public void ReleaseAllImages() {
        foreach (BookImageSlot image in Images)
            if (image.Requested)
                Release( image );
    }

    static int Distance( int page, int first, int last ) => page<first ? first-page : page>last ? page-last : 0;

    /// <summary>
    /// Clearing Source lets the decoded bitmap be freed. Requested is reset so the image is
    /// requested again when it comes back into view.
    /// </summary>
    void Release( BookImageSlot image ) {
        image.Requested=false;
        image.Control.Source=null;
        ImagesChanged();
    }

    // The link under a point on a page, or null where there is none.
    public virtual int? LinkAt( int page, Point point ) {
        return null;
    }
    public abstract void Dispose();
    public virtual void ImagesChanged() {
    }
}
