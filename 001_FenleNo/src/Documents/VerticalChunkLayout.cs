using System.Collections.Immutable;
using System.Numerics;
using System.Text;
using FenleNo.Books.Proto;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;

namespace FenleNo.Documents;

/// <summary>
/// <para>An XHTML chunk set in vertical writing: characters run top to bottom, and columns stack
/// <em>right to left</em> or left to right.</para>
///
/// <para>The lines of a <see cref="CanvasTextLayout"/> are columns here, measured in height and
/// stacking in width. Each run of blocks between images, rules and breaks is one flow with one
/// layout, and a page is a slice of a flow's whole columns, or an image of its own.</para>
/// </summary>
internal sealed class VerticalChunkLayout : BookChunkLayout
{
    private readonly Canvas _host;
    private readonly BookTypesetting _type;
    private readonly bool _rightToLeft;

    private readonly List<Flow> _flows = [];
    private readonly List<Page> _pages = [];
    private readonly List<BookVerticalPageHost> _hosts = [];
    private readonly List<BookImageSlot> _images = [];

    private VerticalChunkLayout(
        Chunk chunk, Canvas? host, BookTypesetting type, bool rightToLeft) : base(chunk)
    {
        // Null when the layout is only measured; Build then makes no page hosts, and Dispose
        // removes children only through a null check.
        _host = host!;
        _type = type;
        _rightToLeft = rightToLeft;
    }

    public override int PageCount => _pages.Count;

    /// <summary>Measures the chunk and builds the visible page pair over <paramref name="host"/>.</summary>
    /// <param name="host">The surface the pair lives in.</param>
    /// <param name="rightToLeft">Whether the columns stack right to left.</param>
    public static VerticalChunkLayout Build(
        Chunk chunk, BookTypesetting type, Canvas? host, bool rightToLeft, Action<int>? onLink)
    {
        VerticalChunkLayout layout = new(chunk, host, type, rightToLeft);
        try
        {
            layout.Paginate();
            // Two hosts make the visible page pair; Show parks any host beyond the pages it is
            // given.
            for (int i = 0; host is not null && i < 2; i++)
            {
                BookVerticalPageHost page = new(layout, type.Palette.Background, onLink);
                Canvas.SetLeft(page, Parked);
                host.Children.Add(page);
                layout._hosts.Add(page);
            }
            return layout;
        }
        catch
        {
            // Disposing on failure releases any text layouts already built before the exception
            // goes on.
            layout.Dispose();
            throw;
        }
    }

    private void Paginate()
    {
        int start = 0;
        bool breakNext = false;
        for (int b = 0; b <= Chunk.Blocks.Count; b++)
        {
            bool end = b == Chunk.Blocks.Count;
            Block? block = end ? null : Chunk.Blocks[b];
            bool placed = block is { Kind: BlockKind.Image, Image: not null };
            bool rule = block?.Kind == BlockKind.Rule;
            // A flow ends at the chunk's end, at an image or rule, after a block that breaks
            // after, or before one that breaks before.
            bool flow = end || placed || rule || breakNext || block!.BreakBefore;
            // An empty span, such as two images in a row, adds no flow.
            if (flow && b > start) AddFlow(start, b);
            // An image or rule block starts no flow and belongs to none, so the next flow begins
            // after it; a break keeps its block as the next flow's first.
            if (flow) start = placed || rule ? b + 1 : b;
            // Read before the next block so a break after this one ends the flow at the next
            // block.
            breakNext = block?.BreakAfter == true;
            if (placed && block!.Image is { } image)
            {
                // An image takes a page of its own between the flows around it.
                (double w, double h) = _type.ImageSize(image, true, _type.BaseSize);
                // An image page has no flow (-1) and no columns; its last field names the image's
                // block, so a place in that block finds this page.
                _pages.Add(new Page(-1, 0, 0, 0, 0, 0, 0, b));
                _images.Add(new BookImageSlot
                {
                    Control = new Microsoft.UI.Xaml.Controls.Image(),
                    Id = image.Id,
                    Block = b,
                    Width = w,
                    Height = h,
                    Container = new Microsoft.UI.Xaml.Documents.Run(),
                    Page = _pages.Count - 1,
                });
            }
        }
        // An empty chunk still has one page, with no flow and no block, so page counts and
        // clamping never see zero pages.
        if (_pages.Count == 0) _pages.Add(new Page(-1, 0, 0, 0, 0, 0, 0, -1));
    }

    /// <summary>The language a block style is marked with, falling back to the chunk's and then the typesetting's.</summary>
    private string LangOf(BlockStyle? style)
    {
        if (style?.Lang is { Length: > 0 } own) return own;
        return Chunk.Lang is { Length: > 0 } chunk ? chunk : _type.Lang;
    }

    /// <summary>
    /// Builds one stacked layout over a run of blocks, measures its columns and wraps those
    /// columns into pages.
    /// </summary>
    private void AddFlow(int from, int to)
    {
        // Characters rather than UTF-8: Win2D ranges .NET characters.
        StringBuilder text = new();
        List<Piece> pieces = [];
        List<(int Start, int Length, int Link)> links = [];
        // Sizes and weights are applied after the layout is built, so the format's own size is
        // the body's and each run's difference from it is applied as a range.
        List<(int Start, int Length, RunStyle? Style, Block Block, double Size, int Link)> formats = [];
        RunStyle? first = null;
        string chunkLanguage = "";

        for (int b = from; b < to; b++)
        {
            Block block = Chunk.Blocks[b];
            switch (block.Kind)
            {
                case BlockKind.Image or BlockKind.Rule: break;
                default:
                    // A style index past the table leaves the block unstyled rather than throwing.
                    BlockStyle? style = block.Style < Chunk.BlockStyles.Count
                        ? Chunk.BlockStyles[(int)block.Style] : null;
                    // The first styled block's language stands for the whole flow's format and
                    // font choice.
                    if (chunkLanguage.Length == 0) chunkLanguage = LangOf(style);
                    // Blocks after the first are parted by a synthetic newline, which ends a
                    // paragraph and so a column.
                    if (text.Length > 0) AddSynthetic(text, pieces, "\n", b, 0);
                    // A first-line indent becomes leading ideographic spaces, at most four.
                    if (!block.Continued && style is { Indent: >= 0.5f })
                        AddSynthetic(text, pieces, new string('\u3000',
                            (int)Math.Min(4, Math.Round(style.Indent))), b, 0);
                    // A list marker leads the block's text, followed by an ideographic space.
                    if (block.Marker.Length > 0)
                        AddSynthetic(text, pieces, block.Marker + "\u3000", b, 0);
                    // A code block keeps its indent and marker but none of its runs.
                    if (block.Kind is BlockKind.Code) break;
                    for (int r = 0; r < block.Runs.Count; r++)
                    {
                        Run run = block.Runs[r];
                        RunStyle? runStyle = run.Style < Chunk.RunStyles.Count
                            ? Chunk.RunStyles[(int)run.Style] : null;
                        first ??= runStyle;
                        double size = _type.RunSize(runStyle, block);
                        int start = text.Length;
                        if (run.Image is not null)
                        {
                            // One placeholder character stands for an inline image; page text and
                            // link labels strip it back out.
                            text.Append('〓');
                            pieces.Add(new Piece(start, 1, b, r, 0, false));
                            formats.Add((start, 1, runStyle, block, size, (int)run.Link));
                            // Link numbers are stored one higher than the link they name, so zero
                            // can mean no link.
                            if (run.Link > 0) links.Add((start, 1, (int)run.Link - 1));
                            continue;
                        }
                        // A hard line break becomes a line separator, so it ends the column
                        // without starting a paragraph, and a tab becomes an ideographic space.
                        string body = run.Text.Replace('\n', '\u2028').Replace('\t', '\u3000');
                        text.Append(body);
                        if (body.Length > 0)
                        {
                            pieces.Add(new Piece(start, body.Length, b, r, 0, false));
                            formats.Add((start, body.Length, runStyle, block, size, (int)run.Link));
                            if (run.Link > 0) links.Add((start, body.Length, (int)run.Link - 1));
                        }
                        if (run.Ruby.Length == 0) continue;
                        int rubyStart = text.Length;
                        // Ruby follows its base in brackets at 0.7 of the run's size, and is
                        // synthetic so a place in it maps on to real text.
                        AddSynthetic(text, pieces, "（" + run.Ruby + "）", b, r + 1);
                        formats.Add((rubyStart, text.Length - rubyStart, runStyle, block, size * 0.7, 0));
                    }
                    break;
            }
        }
        // Blocks that gave no text, such as only code, add no flow and no pages.
        if (text.Length == 0) return;

        string content = text.ToString();
        // The typesetting's spacing is scaled down by 1.3 and held at 0.8 or more: 1.3 gives 1.0,
        // and 0.9 gives 0.8 rather than about 0.69.
        float lineSpacing = (float)Math.Max(0.8, _type.LineSpacing / 1.3);
        using CanvasTextFormat format = new()
        {
            // A family that can set the text vertically, for the first run's style and the
            // chunk's language.
            FontFamily = _type.VerticalFamily(first, chunkLanguage),
            FontSize = (float)_type.BaseSize,
            Direction = _rightToLeft
                ? CanvasTextDirection.TopToBottomThenRightToLeft
                : CanvasTextDirection.TopToBottomThenLeftToRight,
            // Text wraps into columns of the content height, justified along the column.
            WordWrapping = CanvasWordWrapping.Wrap,
            HorizontalAlignment = CanvasHorizontalAlignment.Justified,
            LineSpacingMode = CanvasLineSpacingMode.Proportional,
            LineSpacing = lineSpacing,
            LineSpacingBaseline = lineSpacing,
            VerticalGlyphOrientation = CanvasVerticalGlyphOrientation.Default,
        };
        // A locale the format rejects is left unset, so layout goes on with the default.
        if (chunkLanguage.Length > 0) try { format.LocaleName = chunkLanguage; } catch { }
        var layout = new CanvasTextLayout(
            CanvasDevice.GetSharedDevice(), content, format,
            (float)_type.ContentWidth, (float)_type.ContentHeight);

        foreach ((int start, int length, RunStyle? run, Block block, double size, int link) in formats)
        {
            // Only sizes more than 0.01 from the body size are set, since the format already
            // carries the body size.
            if (Math.Abs(size - _type.BaseSize) > 0.01) layout.SetFontSize(start, length, (float)size);
            if (run is null) continue;
            Windows.UI.Text.FontWeight weight = BookTypesetting.Weight(
                run.Weight, block.Kind is BlockKind.Heading);
            if (weight.Weight != FontWeights.Normal.Weight) layout.SetFontWeight(start, length, weight);
            if (run.Italic) layout.SetFontStyle(start, length, Windows.UI.Text.FontStyle.Italic);
            if (run.Underline) layout.SetUnderline(start, length, true);
            if (run.Strike) layout.SetStrikethrough(start, length, true);
            string family = _type.VerticalFamily(run, chunkLanguage);
            // A run's own family is set only where it differs from the format's.
            if (family != format.FontFamily) layout.SetFontFamily(start, length, family);
            // A link takes the palette's link colour in place of the run's own.
            if (link > 0) layout.SetColor(start, length, _type.Palette.Link);
            else { Windows.UI.Color? color = _type.RunColor(run); if (color is { } c) layout.SetColor(start, length, c); }
        }

        CanvasLineMetrics[] metrics = layout.LineMetrics;
        float[] advances = new float[metrics.Length];
        int[] lineStarts = new int[metrics.Length];
        int character = 0;
        for (int y = 0; y < metrics.Length; y++)
        {
            lineStarts[y] = character;
            // In vertical text a line's height is its advance across the page, so columns are
            // summed against the content width.
            advances[y] = metrics[y].Height;
            // Summing each column's character count gives the next column's first character.
            character += metrics[y].CharacterCount;
        }
        Flow built = new()
        {
            Layout = layout,
            Text = content,
            Pieces = pieces,
            Links = links,
            FirstBlock = from,
            EndBlock = to,
            Advances = advances,
            LineStarts = lineStarts,
        };
        _flows.Add(built);
        int flowIndex = _flows.Count - 1;

        // A page takes whole columns while they fit the content width, and at least one.
        float capacity = (float)_type.ContentWidth;
        float shift = 0;
        for (int y = 0; y < advances.Length;)
        {
            float used = 0;
            int end = y;
            // The first column always goes in even if wider than the page, so the loop always
            // moves on.
            while (end < advances.Length && (end == y || used + advances[end] <= capacity))
            {
                used += advances[end]; end++;
            }
            // The last page ends at the text's end; others end where their next column starts.
            int charEnd = end < lineStarts.Length ? lineStarts[end] : content.Length;
            _pages.Add(new Page(flowIndex, y, end,
                lineStarts[y], charEnd, shift, used, -1));
            // Shift is the total advance of earlier pages in this flow, used to slide the layout
            // so this page's columns show.
            shift += used;
            y = end;
        }
    }

    /// <summary>Adds text the chunk did not author, marked synthetic in the <see cref="Piece"/> mapping.</summary>
    private static void AddSynthetic(StringBuilder text, List<Piece> pieces, string added, int block, int run)
    {
        pieces.Add(new Piece(text.Length, added.Length, block, run, 0, true));
        text.Append(added);
    }

    public override ChunkPlace PlaceOfPage(int page)
    {
        if (_pages.Count == 0) return new ChunkPlace(0, -1, 0);
        Page at = _pages[Math.Clamp(page, 0, _pages.Count - 1)];
        if (at.Flow < 0) return new ChunkPlace(Math.Max(0, at.ImageBlock), -1, 0);
        return PlaceOfCharacter(at.Flow, at.CharStart);
    }

    /// <summary>The place a character index in a flow's text names.</summary>
    internal ChunkPlace PlaceOfCharacter(int flowIndex, int character)
    {
        Flow flow = _flows[flowIndex];
        foreach (Piece piece in flow.Pieces)
        {
            // Pieces lie in text order, so the first that reaches past the character holds it.
            if (piece.Start + piece.Length <= character) continue;
            if (piece.Synthetic)
            {
                // A synthetic character is not the chunk's, so it names the next real place.
                (int block, int run, int offset) = BookMath.NextReal(Chunk, piece.Block, piece.Run);
                return new ChunkPlace(block, run, offset);
            }
            // A character before the piece's start counts as its start.
            int within = Math.Max(0, character - piece.Start);
            return new ChunkPlace(piece.Block, piece.Run, piece.Utf16Start + within);
        }
        // A character past every piece names the flow's first block.
        return new ChunkPlace(flow.FirstBlock, -1, 0);
    }

    /// <summary>The character a place names, or <see langword="null"/> if it is not in this chunk.</summary>
    internal (int Flow, int Character)? CharacterOf(ChunkPlace place)
    {
        for (int i = 0; i < _flows.Count; i++)
        {
            Flow flow = _flows[i];
            // A flow covers blocks from FirstBlock up to but not including EndBlock.
            if (place.Block < flow.FirstBlock || place.Block >= flow.EndBlock) continue;
            foreach (Piece piece in flow.Pieces)
            {
                if (piece.Synthetic || piece.Block < place.Block) continue;
                // The first real piece at or after the place is taken; a negative run means the
                // block's start.
                if (piece.Block != place.Block || place.Run < 0 || piece.Run >= place.Run)
                    return (i, piece.Block == place.Block && piece.Run == place.Run
                        ? piece.Start + Math.Clamp(place.Offset - piece.Utf16Start, 0,
                            Math.Max(0, piece.Length - 1))
                        : piece.Start);
            }
            // The place is in the flow's range but after all its real text.
            return (i, _flows[i].Text.Length); // at the flow's end
        }
        return null;
    }

    /// <summary>Whether the columns stack right to left.</summary>
    internal bool RightToLeft => _rightToLeft;

    /// <summary>The typesetting the chunk was laid out with.</summary>
    internal BookTypesetting Type => _type;

    /// <summary>
    /// The reading-order strip: one item per flow, as wide as its columns' advances, and one per
    /// image page, as wide as the image plus a margin.
    /// </summary>
    internal IReadOnlyList<StripItem> StripItems()
    {
        List<StripItem> items = [];
        int flow = -1;
        for (int i = 0; i < _pages.Count; i++)
        {
            Page page = _pages[i];
            if (page.Flow < 0)
            {
                if (ImageOf(i) is { } slot)
                    items.Add(new StripItem(-1, i, (float)(slot.Width + _type.BaseSize * 2)));
                continue;
            }
            if (page.Flow == flow) continue;
            flow = page.Flow;
            // A flow shows once in the strip however many pages it spans.
            items.Add(new StripItem(page.Flow, -1, _flows[page.Flow].Advances.Sum()));
        }
        return items;
    }

    /// <summary>The block an image page is for, or <c>-1</c> for a text page.</summary>
    internal int ImageBlockOf(int page) =>
        page < 0 || page >= _pages.Count ? -1 : _pages[page].ImageBlock;

    /// <summary>One flow's per-column advances, for developer inspection.</summary>
    internal float[] AdvancesOf(int flow) => _flows[flow].Advances;

    /// <summary>One flow's first character per column, for developer inspection.</summary>
    internal int[] LineStartsOf(int flow) => _flows[flow].LineStarts;

    /// <summary>One flow's character count, for developer inspection.</summary>
    internal int TextLengthOf(int flow) => _flows[flow].Text.Length;

    /// <summary>Draws one whole flow with its leading edge at <paramref name="leadingEdge"/>.</summary>
    internal void DrawFlow(int flow, Microsoft.Graphics.Canvas.CanvasDrawingSession session, float leadingEdge)
    {
        // Right to left, the layout's box ends at the leading edge, so its origin lies one content
        // width before it.
        float originX = _rightToLeft ? leadingEdge - (float)_type.ContentWidth : leadingEdge;
        session.DrawTextLayout(_flows[flow].Layout, new Vector2(originX, 0), _type.Palette.Text);
    }

    /// <summary>One flow's character under a point, or <see langword="null"/> off its text.</summary>
    internal int? CharacterAt(int flow, float leadingEdge, Windows.Foundation.Point point)
    {
        float originX = _rightToLeft ? leadingEdge - (float)_type.ContentWidth : leadingEdge;
        if (!_flows[flow].Layout.HitTest(
            new Vector2((float)point.X - originX, (float)point.Y), out CanvasTextLayoutRegion region))
            return null;
        return region.CharacterIndex;
    }

    /// <summary>The link a flow's character falls inside, or <see langword="null"/>.</summary>
    internal int? LinkAtCharacter(int flow, int index)
    {
        foreach (var link in _flows[flow].Links)
            if (index >= link.Start && index < link.Start + link.Length) return link.Link;
        return null;
    }

    /// <summary>A flow's text between two characters, with line separators as newlines and islands left out.</summary>
    internal string TextOfCharacters(int flow, int from, int to)
    {
        string text = _flows[flow].Text;
        from = Math.Clamp(from, 0, text.Length);
        to = Math.Clamp(to, from, text.Length);
        // Line separators read as newlines and image placeholders are dropped.
        return text[from..to].Replace('\u2028', '\n').Replace("〓", "");
    }

    public override int PageOf(ChunkPlace place)
    {
        if (_pages.Count == 0)
            return 0;
        // An image block is found by its own page before any flow is searched.
        for (int i = 0; i < _pages.Count; i++)
            if (_pages[i].Flow < 0 && _pages[i].ImageBlock == place.Block)
                return i;
        for (int f = 0; f < _flows.Count; f++)
        {
            Flow flow = _flows[f];
            if (place.Block < flow.FirstBlock || place.Block >= flow.EndBlock)
                continue;
            int? at = null;
            foreach (Piece piece in flow.Pieces)
            {
                if (piece.Synthetic || piece.Block < place.Block)
                    continue;
                if (piece.Block != place.Block || place.Run < 0 || piece.Run >= place.Run)
                {
                    // The same mapping as CharacterOf, kept here to land on a page.
                    at = piece.Block == place.Block && piece.Run == place.Run
                        ? piece.Start + Math.Clamp(place.Offset - piece.Utf16Start, 0,
                            Math.Max(0, piece.Length - 1))
                        : piece.Start;
                    break;
                }
            }
            if (at is not int character)
                // No real text at or after the place: the flow's last page.
                return Math.Max(0, _pages.FindLastIndex(p => p.Flow == f));
            // From the end, the last page of the flow starting at or before the character holds
            // it.
            for (int i = _pages.Count - 1; i >= 0; i--)
                if (_pages[i].Flow == f && _pages[i].CharStart <= character)
                    return i;
            return Math.Max(0, _pages.FindIndex(p => p.Flow == f));
        }
        // A place in no flow, such as a rule, goes to the first page starting at or after its
        // block.
        for (int i = 0; i < _pages.Count; i++)
            if (StartBlockOf(i) >= place.Block)
                return i;
        // A place past every page's block falls to the last page.
        return _pages.Count - 1;
    }

    private int StartBlockOf(int page)
    {
        Page at = _pages[page];
        // Goes through PlaceOfPage, so a page starting in synthetic text reports the next real
        // block.
        return at.Flow < 0 ? at.ImageBlock : PlaceOfPage(page).Block;
    }

    public override void Show(
        IReadOnlyList<(int Page, Rect Viewport)> pages)
    {
        for (int i = 0; i < _hosts.Count; i++)
        {
            BookVerticalPageHost host = _hosts[i];
            // A missing or out-of-range page parks the host and clears it rather than showing a
            // stale page.
            if (i < pages.Count && pages[i].Page >= 0 && pages[i].Page < _pages.Count)
            {
                Rect bounds = pages[i].Viewport;
                host.Width = bounds.Width;
                host.Height = bounds.Height;
                Canvas.SetLeft(host, bounds.X);
                Canvas.SetTop(host, bounds.Y);
                host.ShowPage(pages[i].Page);
            }
            else
            {
                Canvas.SetLeft(host, Parked);
                host.ShowPage(-1);
            }
        }
    }

    protected override IEnumerable<BookImageSlot> Images => _images;

    /// <inheritdoc/>
    public override void ImagesChanged()
    {
        // Each page host redraws itself with the images it now has.
        foreach (BookVerticalPageHost host in _hosts)
            host.Refresh();
    }

    /// <summary>The image a page holds, or <see langword="null"/> for a text page.</summary>
    internal BookImageSlot? ImageOf(int page) =>
        _images.FirstOrDefault(i => i.Page == page);

    /// <summary>Whether a page is an image rather than columns of text.</summary>
    internal bool IsImagePage(int page) => page >= 0 && page < _pages.Count && _pages[page].Flow < 0;

    /// <summary>The text a page names, for the root's announcement and selection.</summary>
    internal string TextOf(int page)
    {
        if (page < 0 || page >= _pages.Count)
            return "";
        Page p = _pages[page];
        if (p.Flow < 0)
            return Chunk.Blocks is { Count: > 0 } && p.ImageBlock >= 0 && p.ImageBlock < Chunk.Blocks.Count
                ? Chunk.Blocks[p.ImageBlock].Image?.Alt ?? "" : "";
        string text = _flows[p.Flow].Text;
        // The end is held between the page's start and the text length so the slice never throws.
        int end = Math.Clamp(p.CharEnd, p.CharStart, text.Length);
        return text[p.CharStart..end].Replace('\u2028', '\n').Replace("〓", "");
    }

    /// <summary>
    /// Draws one page, ruby included: the whole flow shifted by the page's offset and clipped to
    /// the page's own columns.
    /// </summary>
    internal void Draw(int page, CanvasDrawingSession session, Windows.Foundation.Size size)
    {
        session.Clear(_type.Palette.Background);
        if (page < 0 || page >= _pages.Count)
            return;
        Page check = _pages[page];
        // An image page draws only the background here.
        if (check.Flow < 0) return;
        Flow flow = _flows[check.Flow];
        float width = (float)size.Width;
        Vector2 origin = _rightToLeft
            ? new Vector2(check.Shift, 0)   // leading edge at the page's right
            : new Vector2(-check.Shift, 0); // ink to the page's left
        Rect region = _rightToLeft
            ? new Rect(Math.Max(0, width - check.Used - 1), 0, Math.Min(width, check.Used + 1), size.Height)
            : new Rect(0, 0, Math.Min(width, check.Used + 1), size.Height);
        using (session.CreateLayer(1f, region))
        {
            session.DrawTextLayout(flow.Layout, origin, _type.Palette.Text);
        }
    }

    /// <summary>The deep links a page's own columns cover.</summary>
    internal IReadOnlyList<(string Label, int Link)> LinksOn(int page)
    {
        if (page < 0 || page >= _pages.Count || _pages[page].Flow < 0) return [];
        Page check = _pages[page];
        return LinksInCharacters(check.Flow, check.CharStart, check.CharEnd);
    }

    /// <summary>The deep links inside a flow's characters, in order.</summary>
    internal IReadOnlyList<(string Label, int Link)> LinksInCharacters(int flowIndex, int from, int to)
    {
        Flow flow = _flows[flowIndex];
        List<(string Label, int Link)> labels = [];
        foreach (var link in flow.Links)
        {
            if (link.Start + link.Length <= from || link.Start >= to) continue;
            string label = string.Join(" ", flow.Text.Substring(link.Start, link.Length)
                .Split(new[] { ' ', '\u2028', '\u3000', '\n' },
                       StringSplitOptions.RemoveEmptyEntries));
            // A link with only spacing or an image still gets a label.
            if (label.Length == 0) label = "〓";
            // Consecutive runs of one link read as one label.
            if (labels.Count > 0 && labels[^1].Link == link.Link) continue;
            labels.Add((label, link.Link));
        }
        return labels;
    }

    /// <summary>The link a character falls inside, by <see cref="CanvasTextLayout.HitTest"/>.</summary>
    public override int? LinkAt(int page, Windows.Foundation.Point point)
    {
        // The point is moved by the page's shift into the flow's own coordinates.
        if (page < 0 || page >= _pages.Count) return null;
        Page check = _pages[page];
        if (check.Flow < 0) return null;
        Flow flow = _flows[check.Flow];
        // The shift is undone the opposite way it was applied when drawing.
        float x = (float)point.X - (_rightToLeft ? check.Shift : -check.Shift);
        if (!flow.Layout.HitTest(new Vector2(x, (float)point.Y), out var region)) return null;
        int index = region.CharacterIndex;
        // A hit on a column clipped off this page counts as no link.
        if (index < check.CharStart || index >= check.CharEnd) return null;
        foreach (var link in flow.Links)
            if (index >= link.Start && index < link.Start + link.Length) return link.Link;
        return null;
    }

    public override void Dispose()
    {
        foreach (BookVerticalPageHost host in _hosts)
        {
            host.Detach();
            _host?.Children.Remove(host);
        }
        _hosts.Clear();
        foreach (Flow flow in _flows) flow.Dispose();
        _flows.Clear();
        foreach (BookImageSlot image in _images)
            image.Control.Source = null;
    }

    /// <summary>One stacked layout's share of the chunk's text.</summary>
    private sealed class Flow : IDisposable
    {
        public required CanvasTextLayout Layout { get; init; }
        public required string Text { get; init; }
        public required List<Piece> Pieces { get; init; }
        public required List<(int Start, int Length, int Link)> Links { get; init; }
        public required int FirstBlock { get; init; }
        public required int EndBlock { get; init; }

        /// <summary>Each column's advance along the line, <see cref="CanvasLineMetrics.Height"/>.</summary>
        public required float[] Advances { get; init; }

        /// <summary>Each column's first character, running along the line.</summary>
        public required int[] LineStarts { get; init; }

        public void Dispose() => Layout.Dispose();
    }

    /// <summary>One run of the flow's own text, for <see cref="PlaceOfCharacter"/>.</summary>
    private readonly record struct Piece(
        int Start, int Length, int Block, int Run, int Utf16Start, bool Synthetic);

    /// <summary>One page: a slice of a flow's columns, or an image when <c>Flow</c> is -1.</summary>
    private sealed record Page(
        int Flow, int FirstLine, int EndLine, int CharStart, int CharEnd,
        float Shift, float Used, int ImageBlock);

    internal readonly record struct StripItem(int Flow, int ImagePage, float Width);
}
