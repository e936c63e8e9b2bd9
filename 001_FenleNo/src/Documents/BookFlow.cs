using FenleNo.Core.Documents;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Chunk = FenleNo.Books.Proto.Chunk;

namespace FenleNo.Documents;

/// <summary>One measured text element and the chunk position it shows. Start and End are the
/// element's offsets as last read by ReadOffsets (int.MinValue when they could not be read).
///
/// Run is -1 for a block terminator; Synthetic marks generated content such as bullets.</summary>
internal sealed class BookSegment
{
    public required TextElement Element { get; init; }
    public required int Block { get; init; }
    public required int Run { get; init; }
    public int Utf16Start { get; init; }
    public int Length { get; init; }
    public bool Synthetic { get; init; }
    public int Start { get; set; }
    public int End { get; set; }
}

/// <summary>An image placed in the flow: its control, the text element that holds it, its
/// size, the page it landed on and whether its content was requested.</summary>
internal sealed class BookImageSlot
{
    public required Image Control { get; init; }
    public required string Id { get; init; }
    public required int Block { get; init; }
    public required double Width { get; init; }
    public required double Height { get; init; }
    public required TextElement Container { get; init; }
    public int Page { get; set; }
    public bool Requested { get; set; }
}

/// <summary>A link in the flow, either a text Hyperlink or a picture control; Anchor is the
/// text element it is attached to.</summary>
internal sealed class BookLinkSlot
{
    public Hyperlink? Text { get; init; }
    public Control? Picture { get; init; }
    public required TextElement Anchor { get; init; }
    public required int Link { get; init; }
    public int Page { get; set; }

    /// <summary>Sets IsTabStop on whichever of the hyperlink and the picture is present.</summary>
    public bool TabStop
    {
        set
        {
            if (Text is not null) Text.IsTabStop = value;
            if (Picture is not null) Picture.IsTabStop = value;
        }
    }
}

/// <summary>The measured flow: its paragraphs, the per-element segment map, the images and
/// links it holds, and the range of blocks it covers.</summary>
internal sealed class BookFlow
{
    public List<Paragraph> Paragraphs { get; } = new();
    public List<BookSegment> Segments { get; } = new();
    public List<BookImageSlot> Images { get; } = new();
    public List<BookLinkSlot> Links { get; } = new();
    public int FirstBlock { get; set; }
    public int EndBlock { get; set; }

    /// <summary>Reads every segment's start and end offsets once; a segment whose offsets
    /// cannot be read is marked with int.MinValue.</summary>
    public void ReadOffsets()
    {
        foreach (var segment in Segments)
        {
            try
            {
                segment.Start = segment.Element.ContentStart.Offset;
                // End is kept at or after Start so Length-style arithmetic never goes negative.
                segment.End = Math.Max(segment.Start, segment.Element.ContentEnd.Offset);
            }
            catch
            {
                // Any failure reading offsets marks the segment so lookups skip it.
                segment.Start = segment.End = int.MinValue;
            }
        }
    }

    /// <summary>The chunk position at a character offset of the flow: the first segment that
    /// contains the offset or starts after it. Synthetic segments answer with the next real
    /// run, terminators with their block. Null when no segment qualifies.</summary>
    public (int Block, int Run, int Offset)? PlaceAt(int offset, Chunk chunk)
    {
        foreach (var segment in Segments)
        {
            if (segment.Start == int.MinValue) continue;
            // Skips segments lying entirely before the offset; a segment ending exactly at the
            // offset but starting there still counts.
            if (segment.End <= offset && segment.Start < offset) continue;
            if (segment.Synthetic) return BookMath.NextReal(chunk, segment.Block, segment.Run);
            if (segment.Run < 0) return (segment.Block, -1, 0);
            // An offset falling before this segment snaps to its first character.
            var place = segment.Start <= offset
                ? segment.Utf16Start + Math.Clamp(offset - segment.Start, 0, Math.Max(0, segment.Length - 1))
                : segment.Utf16Start;
            return (segment.Block, segment.Run, place);
        }
        return null;
    }

    /// <summary>PlaceAt's inverse: the character offset of a chunk position. A terminator
    /// position or terminator segment answers with that segment's start; a run split into
    /// several segments uses the last one starting at or before the offset; a run the flow
    /// does not show snaps to the first segment of its block or a later one.</summary>
    public int? OffsetOf(int block, int run, int offset)
    {
        // EndBlock is exclusive.
        if (block < FirstBlock || block >= EndBlock) return null;
        BookSegment? best = null;
        foreach (var segment in Segments)
        {
            if (segment.Start == int.MinValue || segment.Synthetic || segment.Block != block) continue;
            // Once the run has been found, its block's terminator ends the scan.
            if (segment.Run < 0 && best is not null) break;
            // A terminator on either side matches the block's first readable segment of any run.
            if (run < 0 || segment.Run < 0) return segment.Start;
            if (segment.Run != run) continue;
            // Segments of a run are assumed in ascending Utf16Start order, so the scan stops at
            // the first one past the offset.
            if (segment.Utf16Start > offset) break;
            best = segment;
        }
        // The offset within the segment is capped at its shown length.
        if (best is not null) return best.Start + Math.Clamp(offset - best.Utf16Start, 0, Math.Max(0, best.End - best.Start));
        foreach (var segment in Segments)
            if (segment.Start != int.MinValue && segment.Block >= block) return segment.Start;
        return null;
    }
}
