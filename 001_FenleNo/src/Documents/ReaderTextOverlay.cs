/*
 * Builds an invisible, non-interactive text layer over a page so assistive technology can read its
 * recognized text. Fill clears and refills a canvas from NewCanvas: ready blocks become
 * transparent wrapped TextBlocks, placed by scaling each block's page-relative rectangle by width
 * and height. Any other state shows one localized status message. Announce separately raises a
 * screen-reader notification.
 */
using System;
using System.Linq;
using FenleNo.Core.Documents;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Documents;

internal static class ReaderTextOverlay
{
    public static Canvas NewCanvas()
    {
        return new Canvas
        {
            IsHitTestVisible = false,
            Background = null
        };
    }

    public static void Fill(Canvas canvas, ReaderPageState? state, int pageNumber, double width, double height)
    {
        canvas.Children.Clear();
        // The canvas is cleared before this check, so a null state or a non-positive size hides it
        // with no stale blocks left behind.
        if (state is null || width <= 0 || height <= 0)
        {
            canvas.Visibility = Visibility.Collapsed;
            return;
        }
        canvas.Visibility = Visibility.Visible;
        canvas.Width = width;
        canvas.Height = height;

        var text = state.Text;
        if (state.Kind == ReaderTextKind.Ready && text?.Blocks is { Count: > 0 } blocks)
        {
            foreach (var block in blocks)
            {
                var box = block.Rect;
                // Mean line height scaled to pixels, e.g. lines of 0.02 on an 800-high page give
                // 16, then 16 × 0.8 = 12.8 after the clamp to 6–72.
                var fontSize = block.Lines.Count > 0
                    ? block.Lines.Average(l => l.Rect.Height) * height
                    : 12d;
                var paragraph = Paragraph(
                    block.Text,
                    Math.Max(1, box.Width * width),
                    Math.Max(1, box.Height * height),
                    Math.Clamp(fontSize * 0.8, 6d, 72d));
                if (block.Heading)
                {
                    AutomationProperties.SetHeadingLevel(paragraph, AutomationHeadingLevel.Level2);
                }
                Canvas.SetLeft(paragraph, box.Left * width);
                Canvas.SetTop(paragraph, box.Top * height);
                canvas.Children.Add(paragraph);
            }
            return;
        }

        // Ready reaches here only with no blocks, so it maps to the blank-page message.
        var key = state.Kind switch
        {
            ReaderTextKind.Ready => "Reader_TextBlank",
            ReaderTextKind.Recognizing => "Reader_TextRecognizing",
            ReaderTextKind.Failed => "Reader_TextFailed",
            _ => "Reader_TextReading"
        };
        canvas.Children.Add(Paragraph(string.Format(Loc.T(key), pageNumber), width, height, 14));
    }

    private static readonly Brush Clear = new SolidColorBrush(Colors.Transparent);

    private static TextBlock Paragraph(string text, double width, double height, double fontSize)
    {
        // A transparent foreground hides the text while still exposing it to automation.
        return new TextBlock
        {
            Text = text,
            Foreground = Clear,
            TextWrapping = TextWrapping.Wrap,
            FontSize = fontSize,
            Width = width,
            Height = height,
            IsHitTestVisible = false,
            IsTextSelectionEnabled = false
        };
    }

    public static void Announce(UIElement element, string text)
    {
        // A peer is created when the element has none yet.
        var peer = FrameworkElementAutomationPeer.FromElement(element)
            ?? FrameworkElementAutomationPeer.CreatePeerForElement(element);
        peer?.RaiseNotificationEvent(
            AutomationNotificationKind.ActionCompleted,
            AutomationNotificationProcessing.ImportantMostRecent,
            text,
            "ReaderPage");
    }
}
