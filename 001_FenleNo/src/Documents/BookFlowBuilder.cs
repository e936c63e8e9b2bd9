/*
 * Turns one chunk's blocks into WinUI paragraphs grouped into flows. Each flow records segments,
 * image slots and link slots so on-screen elements map back to a block, a run and a UTF-16 offset.
 * Build walks the blocks in order and starts a new flow at each break, unless joinFlows is set;
 * then it adds extra top space instead. AddBlock resolves styles, margins and line height, then
 * hands text to AddRuns and images to AddImage. Clicks on text links and linked images both go to
 * the onLink callback with a zero-based link index.
 */
using FenleNo.Books.Proto;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using FenleNo.Core.Services;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Text;
using Block = FenleNo.Books.Proto.Block;
using Run = Microsoft.UI.Xaml.Documents.Run;

namespace FenleNo.Documents;

/// <summary>
/// Composes one BookChunk with the book's typesetting into WinUI
/// Blocks/Inlines, registering every segment, image slot and link so
/// positions on screen can be mapped back to the chunk.
/// </summary>
internal sealed class BookFlowBuilder
{
    /// <summary>
    /// Extra top space, in base-size units, added before a block at a break when flows are joined.
    /// With BaseSize 16 it adds 40 to the paragraph's top margin.
    /// </summary>
    private const double SceneBreakMargin = 2.5;

    private Chunk chunk;
    private BookTypesetting type;
    /// <summary>
    /// Receives the zero-based index into chunk.Links (the run's link id minus one), plus the
    /// Hyperlink for text links or null for linked images.
    /// </summary>
    private Action<int, Hyperlink?>? onLink;

    public BookFlowBuilder(Chunk chunk, BookTypesetting type, Action<int, Hyperlink?>? onLink)
    {
        this.chunk = chunk;
        this.type = type;
        this.onLink = onLink;
    }

    public List<BookFlow> Build(bool joinFlows)
    {
        var flows = new List<BookFlow>();
        var flow = new BookFlow { FirstBlock = 0 };
        // Carries a pending break into the next content block, either from a scene-break block or
        // from the previous block's BreakAfter. Scene-break blocks themselves produce no
        // paragraph.
        var breakNext = false;
        for (var index = 0; index < chunk.Blocks.Count; index++)
        {
            var block = chunk.Blocks[index];
            if (block.Kind == BlockKind.SceneBreak)
            {
                breakNext = true;
                continue;
            }
            // Example: for blocks Text, SceneBreak, Text without joinFlows, the result is two
            // flows covering blocks 0 to 2 and 2 to 3. With joinFlows there is one flow, and the
            // third paragraph gets 2.5 base sizes of extra top space.
            var breakBeforeBlock = breakNext || block.BreakBefore;
            breakNext = block.BreakAfter;

            var extraSpace = 0.0;
            // A break only acts once the current flow has a paragraph, so a break before the first
            // block yields neither an empty flow nor leading space.
            if (breakBeforeBlock && flow.Paragraphs.Count > 0)
            {
                if (joinFlows)
                {
                    extraSpace = SceneBreakMargin;
                }
                else
                {
                    // EndBlock is exclusive, so a flow covers FirstBlock up to EndBlock - 1,
                    // including any scene-break blocks in that range.
                    flow.EndBlock = index;
                    flows.Add(flow);
                    flow = new BookFlow { FirstBlock = index };
                }
            }
            AddBlock(flow, index, extraSpace);
        }
        flow.EndBlock = chunk.Blocks.Count;
        // Adding the flow when nothing has been added yet means Build returns at least one flow,
        // even for a chunk with no blocks or only scene breaks.
        if (flow.Paragraphs.Count > 0 || flows.Count == 0)
        {
            flows.Add(flow);
        }
        return flows;
    }

    /// <summary>The block's language wins, then the chunk, then the book.</summary>
    private string Lang(BlockStyle? style)
        => style?.Lang is { Length: > 0 } ? style.Lang
           : chunk.Lang.Length > 0 ? chunk.Lang : type.Lang;

    private void AddBlock(BookFlow flow, int index, double extraSpace)
    {
        var block = chunk.Blocks[index];
        // Out-of-range style indices give null, and null styles fall back to defaults throughout.
        // The paragraph's run style comes from the block style's TextStyle.
        var bstyle = block.Style < chunk.BlockStyles.Count ? chunk.BlockStyles[(int)block.Style] : null;
        var rstyle = bstyle is not null && bstyle.TextStyle < chunk.RunStyles.Count
                     ? chunk.RunStyles[(int)bstyle.TextStyle] : null;
        var lang = Lang(bstyle);
        var size = type.RunSize(rstyle, block);
        // Code blocks are marked preformatted, which feeds font family selection here and in
        // Styled.
        var preformatted = block.Kind == BlockKind.Code;

        var paragraph = new Paragraph
        {
            FontSize = size,
            FontFamily = type.Family(type.FamilyNames(rstyle, lang, preformatted)),
            Foreground = type.TextBrush,
        };
        TrySetLanguage(paragraph, lang);

        // spacing and indents are in base-size units, clamped
        var spaceBefore = block.Continued ? 0.0 : Math.Clamp(bstyle?.SpaceBefore ?? 0, 0f, 5f) * type.BaseSize;
        // Each side is its fixed part, capped at 12 base sizes, plus a percentage of ContentWidth,
        // floored at 0.
        var start = Math.Max(0d, Math.Min(bstyle?.Start ?? 0, 12f) * type.BaseSize
                    + (bstyle?.StartPercent ?? 0) / 100f * type.ContentWidth);
        var end = Math.Max(0d, Math.Min(bstyle?.End ?? 0, 12f) * type.BaseSize
                  + (bstyle?.EndPercent ?? 0) / 100f * type.ContentWidth);
        var widest = start + end;
        // Both indents together are scaled to fit 40% of the content width. For example, with
        // ContentWidth 600, start 200 and end 100: widest 300 exceeds 240, so scale 0.8 gives
        // start 160 and end 80.
        if (widest > type.ContentWidth * 0.4)
        {
            var scale = type.ContentWidth * 0.4 / widest;
            start *= scale;
            end *= scale;
        }
        // Extra space from a joined break is added after the clamping, and it is added even for
        // continued blocks.
        spaceBefore += extraSpace * type.BaseSize;
        paragraph.Margin = new Thickness(start, spaceBefore, end, 0);
        paragraph.TextAlignment = Alignment(bstyle?.Align ?? Align.Inherit);
        if (!block.Continued && bstyle is not null && bstyle.Indent > 0)
        {
            // The first-line indent is capped at 30% of the content width.
            paragraph.TextIndent = Math.Min(bstyle.Indent * type.BaseSize, type.ContentWidth * 0.3);
        }
        // The book's own line height is used only when BookStyles is on, clamped to 1.0 through
        // 2.6; otherwise the configured spacing is used. Both act as multipliers of the font size.
        var lineHeight = type.BookStyles && bstyle is not null && bstyle.LineHeight > 0
                         ? Math.Clamp((double)bstyle.LineHeight, 1.0, 2.6) : type.LineSpacing;

        switch (block.Kind)
        {
            // A rule becomes a centred 1-high border whose width is 30% of the content width, but
            // at least 24. Run -1 in its segment means it belongs to no run.
            case BlockKind.Rule:
            {
                paragraph.TextAlignment = TextAlignment.Center;
                paragraph.TextIndent = 0;
                paragraph.LineHeight = lineHeight * size;
                var line = new InlineUIContainer
                {
                    Child = new Border
                    {
                        Width = Math.Max(24, type.ContentWidth * 0.3),
                        Height = 1,
                        Background = type.MutedBrush,
                        Margin = new Thickness(0, size * 0.4, 0, size * 0.4),
                    },
                };
                // The rule is decorative, so it is kept out of the accessibility tree's content
                // view.
                AutomationProperties.SetAccessibilityView(line.Child, AccessibilityView.Raw);
                paragraph.Inlines.Add(line);
                flow.Segments.Add(new BookSegment { Element = line, Block = index, Run = -1 });
                break;
            }
            // A Figure block without an image falls through to default and is laid out as runs.
            case BlockKind.Figure when block.Image is not null:
                paragraph.TextAlignment = TextAlignment.Center;
                paragraph.TextIndent = 0;
                // A figure's top space is capped at one base size.
                paragraph.Margin = new Thickness(start, Math.Min(spaceBefore, type.BaseSize), end, 0);
                paragraph.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                paragraph.LineHeight = lineHeight * size;
                AddImage(flow, paragraph.Inlines, index, -1, block.Image, ownBlock: true, size, 0);
                break;
            default:
                AddRuns(flow, paragraph, index, block, lang, size, lineHeight, preformatted);
                break;
        }
        flow.Paragraphs.Add(paragraph);
    }

    /// <summary>Pieces become inlines: marker (synthetic), text lines (linked runs grouped in hyperlinks), then ruby in brackets.</summary>
    private void AddRuns(BookFlow flow, Paragraph paragraph, int index, Block block, string lang,
                         double size, double lineHeight, bool preformatted)
    {
        var inlines = paragraph.Inlines;
        // max tracks the largest run size or image height and decides the stacking strategy at the
        // end.
        var max = size;
        var hasImage = false;

        if (block.Marker.Length > 0)
        {
            // The marker is followed by a no-break space. Its synthetic segment points at run 0,
            // and its length includes that space.
            var marker = new Run { Text = block.Marker + "\u00A0" };
            inlines.Add(marker);
            flow.Segments.Add(new BookSegment { Element = marker, Block = index, Run = 0,
                                                Length = marker.Text.Length, Synthetic = true });
        }

        Hyperlink? currentLink = null;
        var currentLinkId = 0;

        for (var r = 0; r < block.Runs.Count; r++)
        {
            var run = block.Runs[r];
            var rstyle = run.Style < chunk.RunStyles.Count ? chunk.RunStyles[(int)run.Style] : null;
            var linkIndex = (int)run.Link;
            // Consecutive text pieces with the same link id share one Hyperlink. A different id,
            // an image, a newline or ruby ends the current link, so the next linked piece starts a
            // new Hyperlink.
            if (currentLink is not null && linkIndex != currentLinkId)
            {
                currentLink = null;
            }

            if (run.Image is not null)
            {
                currentLink = null;
                hasImage = true;
                // AddImage returns the image height, which can raise max. Any image also forces
                // MaxHeight through hasImage.
                var extra = AddImage(flow, inlines, index, r, run.Image, ownBlock: false, size, linkIndex);
                max = Math.Max(max, extra);
                continue;
            }
            var runSize = type.RunSize(rstyle, block);
            max = Math.Max(max, runSize);

            var text = run.Text;
            // Splits the run text at each newline. For example, "ab\ncd" gives a segment at offset
            // 0 with length 2, a LineBreak, then a segment at offset 3 with length 2. The newline
            // character itself belongs to no segment, and a lone "\n" yields only a LineBreak.
            for (var offset = 0;;)
            {
                var newline = text.IndexOf('\n', offset);
                var end = newline < 0 ? text.Length : newline;
                if (end > offset)
                {
                    var span = new Run { Text = text[offset..end] };
                    var styled = Styled(span, rstyle, block, lang, runSize, preformatted);
                    // Link id 0 means unlinked; other ids are one-based into chunk.Links.
                    if (linkIndex > 0)
                    {
                        if (currentLink is null)
                        {
                            currentLink = NewHyperlink(flow, linkIndex);
                            currentLinkId = linkIndex;
                            inlines.Add(currentLink);
                        }
                        currentLink.Inlines.Add(styled);
                    }
                    else
                    {
                        inlines.Add(styled);
                    }
                    flow.Segments.Add(new BookSegment { Element = styled, Block = index, Run = r,
                                                        Utf16Start = offset, Length = end - offset });
                }
                if (newline < 0)
                {
                    break;
                }
                // The LineBreak goes into the paragraph's inlines, not the hyperlink, so any open
                // link must end here.
                currentLink = null;
                inlines.Add(new LineBreak());
                offset = newline + 1;
            }
            if (run.Ruby.Length > 0)
            {
                currentLink = null;
                // Ruby is shown after its base text in brackets, at 75% of the run's size.
                // Fullwidth brackets are used if any character is at or above U+2E80. Its
                // synthetic segment uses run index r + 1.
                var cjk = run.Ruby.Any(static c => c >= 0x2E80);
                var rubyText = cjk ? $"（{run.Ruby}）" : $"({run.Ruby})";
                var ruby = Styled(new Run { Text = rubyText }, rstyle, block, lang, runSize * 0.75,
                                  preformatted);
                inlines.Add(ruby);
                flow.Segments.Add(new BookSegment { Element = ruby, Block = index, Run = r + 1,
                                                    Length = ruby.Text.Length, Synthetic = true });
            }
        }
        // An empty paragraph gets a zero-width space so it still has a line and a segment to map
        // positions to.
        if (inlines.Count == 0)
        {
            var placeholder = new Run { Text = "\u200B" };
            inlines.Add(placeholder);
            flow.Segments.Add(new BookSegment { Element = placeholder, Block = index, Run = 0,
                                                Length = 1, Synthetic = true });
        }
        // Line height is always the block size times the multiplier. For example, size 16 with
        // multiplier 1.5 gives 24, and a run larger than 20 switches the paragraph to MaxHeight.
        paragraph.LineHeight = lineHeight * size;
        // images or runs beyond 1.25x the size let their lines grow,
        // else every line keeps the block line height
        paragraph.LineStackingStrategy = hasImage || max > size * 1.25
            ? LineStackingStrategy.MaxHeight : LineStackingStrategy.BlockLineHeight;
    }

    /// <summary>
    /// Mutates and returns the given run. Decorations are set only when at least one applies.
    /// Without a style, only headings change, becoming SemiBold.
    /// </summary>
    private Run Styled(Run run, RunStyle? style, Block block, string lang, double size, bool preformatted)
    {
        run.FontSize = size;
        if (style is not null)
        {
            run.FontFamily = type.Family(type.FamilyNames(style, lang, preformatted));
            run.FontWeight = BookTypesetting.Weight(style.Weight, block.Kind == BlockKind.Heading);
            if (style.Italic)
            {
                run.FontStyle = Windows.UI.Text.FontStyle.Italic;
            }
            var decorations = Windows.UI.Text.TextDecorations.None;
            if (style.Underline)
            {
                decorations |= Windows.UI.Text.TextDecorations.Underline;
            }
            if (style.Strike)
            {
                decorations |= Windows.UI.Text.TextDecorations.Strikethrough;
            }
            if (decorations != Windows.UI.Text.TextDecorations.None)
            {
                run.TextDecorations = decorations;
            }
            // Superscript and subscript use font variants rather than a smaller size or a baseline
            // shift.
            if (style.Baseline is Baseline.Sup)
            {
                Typography.SetVariants(run, Microsoft.UI.Xaml.FontVariants.Superscript);
            }
            else if (style.Baseline is Baseline.Sub)
            {
                Typography.SetVariants(run, Microsoft.UI.Xaml.FontVariants.Subscript);
            }
            if (style.SmallCaps)
            {
                Typography.SetCapitals(run, FontCapitals.SmallCaps);
            }
            // Without a run colour, the run inherits the paragraph's TextBrush.
            if (type.RunColor(style) is { } color)
            {
                run.Foreground = type.Brush(color);
            }
        }
        else if (block.Kind == BlockKind.Heading)
        {
            run.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        }
        return run;
    }

    private Hyperlink NewHyperlink(BookFlow flow, int link)
    {
        var h = new Hyperlink
        {
            Foreground = type.LinkBrush,
            UnderlineStyle = UnderlineStyle.Single,
        };
        // Ids outside chunk.Links still produce a clickable hyperlink and still pass their index
        // to onLink, just without a tooltip or name.
        var index = link - 1;
        if (index >= 0 && index < chunk.Links.Count)
        {
            var l = chunk.Links[index];
            // Plain links with an href show it as a tooltip. Note references instead get a
            // localized accessible name.
            if (l.Kind == LinkKind.Link && l.Href.Length > 0)
            {
                ToolTipService.SetToolTip(h, l.Href);
            }
            else if (l.Noteref)
            {
                AutomationProperties.SetName(h, Loc.T("Book_Footnote"));
            }
        }
        h.Click += (_, _) => onLink?.Invoke(index, h);
        // For text links, the slot's Text and Anchor are the same Hyperlink.
        flow.Links.Add(new BookLinkSlot { Text = h, Anchor = h, Link = index });
        return h;
    }

    /// <summary>An image as an inline container child, optionally wrapped in a link button.</summary>
    private double AddImage(BookFlow flow, InlineCollection inlines, int block, int run,
                            Books.Proto.Image image, bool ownBlock, double size, int linkIndex)
    {
        // ownBlock separates figure images from inline ones when sizing.
        var (width, height) = type.ImageSize(image, ownBlock, size);
        var picture = new Microsoft.UI.Xaml.Controls.Image
        {
            Width = width,
            Height = height,
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
        };
        // Alt text becomes the accessible name; without it, the picture is kept out of the content
        // view.
        if (image.Alt.Length > 0)
        {
            AutomationProperties.SetName(picture, image.Alt);
        }
        else
        {
            AutomationProperties.SetAccessibilityView(picture, AccessibilityView.Raw);
        }

        UIElement child = picture;
        HyperlinkButton? anchor = null;
        // A linked image is wrapped in a padding-free HyperlinkButton that carries the name (alt
        // text or a localized fallback). The inner picture is made raw, so only the button is
        // exposed.
        if (linkIndex > 0)
        {
            var button = new HyperlinkButton
            {
                Content = picture,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                MinWidth = 0,
                MinHeight = 0,
            };
            anchor = button;
            AutomationProperties.SetName(anchor,
                image.Alt.Length > 0 ? image.Alt : Loc.T("Book_PictureLink"));
            AutomationProperties.SetAccessibilityView(picture, AccessibilityView.Raw);
            button.Click += (_, _) => onLink?.Invoke(linkIndex - 1, null);
            child = button;
        }

        var container = new InlineUIContainer { Child = child };
        inlines.Add(container);
        // Length 0 because an image covers no characters of run text; figure images use run -1.
        flow.Segments.Add(new BookSegment { Element = container, Block = block, Run = run, Length = 0 });
        // Control is the inner Image even when it is wrapped in a button.
        flow.Images.Add(new BookImageSlot { Control = picture, Id = image.Id, Block = block,
                                            Width = width, Height = height, Container = container });
        if (anchor is not null)
        {
            // For image links, Picture is the button and Anchor is the inline container.
            flow.Links.Add(new BookLinkSlot { Picture = anchor, Anchor = container, Link = linkIndex - 1 });
        }
        return height;
    }

    /// <summary>
    /// End maps to Right. Values not listed, including Inherit, map to Left.
    /// </summary>
    private static TextAlignment Alignment(Align align) => align switch
    {
        Align.End => TextAlignment.Right,
        Align.Left => TextAlignment.Left,
        Align.Right => TextAlignment.Right,
        Align.Center => TextAlignment.Center,
        Align.Justify => TextAlignment.Justify,
        _ => TextAlignment.Left,
    };

    /// <summary>An unsupported language tag is ignored.</summary>
    private static void TrySetLanguage(TextElement element, string lang)
    {
        // An empty tag leaves the element's inherited language in place.
        if (lang.Length == 0)
        {
            return;
        }
        try
        {
            element.Language = lang;
        }
        catch
        {
        }
    }
}
