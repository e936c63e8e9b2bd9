/*
 * Shows a text block clipped to a set number of lines, with a toggle that expands it to full
 * length and collapses it again. The toggle is shown only while the text is expanded or the
 * TextBlock reports it as trimmed. Text changes, trimming changes, clicks, line-count changes and
 * language changes all end in ApplyState. ApplyState derives the line limit, toggle visibility,
 * localized label, glyph and accessibility names from the two flags.
 */
using System;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
namespace FenleNo.Components;

public sealed partial class MediaExpandableText : UserControl
{
    private const int ChevronUp = 0xE70E;
    private const int ChevronDown = 0xE70D;

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(MediaExpandableText),
            new PropertyMetadata("", OnTextChanged));

    public static readonly DependencyProperty CollapsedLinesProperty =
        DependencyProperty.Register(nameof(CollapsedLines), typeof(int), typeof(MediaExpandableText),
            new PropertyMetadata(6, OnCollapsedLinesChanged));

    private bool _expanded;
    private bool _trimmed;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public int CollapsedLines { get => (int)GetValue(CollapsedLinesProperty); set => SetValue(CollapsedLinesProperty, value); }

    public MediaExpandableText()
    {
        this.InitializeComponent();
        this.ApplyState();
        // The handler is added on Loaded and removed on Unloaded, so the language source stops
        // holding this control while it is off the tree.
        this.Loaded += (_, _) => Loc.I.LanguageChanged += OnLanguageChanged;
        this.Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var c = (MediaExpandableText)d;
        c.Body.Text = e.NewValue as string ?? "";
        // New text starts collapsed; the trimmed flag follows the TextBlock's current trimming
        // state, which reports a change if the new text trims differently.
        c._expanded = false;
        c._trimmed = c.Body.IsTextTrimmed;
        c.ApplyState();
    }

    private static void OnCollapsedLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaExpandableText)d).ApplyState();

    private void OnLanguageChanged(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(ApplyState);

    private void Body_IsTextTrimmedChanged(TextBlock sender, IsTextTrimmedChangedEventArgs args)
    {
        // While expanded, nothing is trimmed, so reading the flag now would clear it. Skipping
        // keeps the last collapsed value until the text is collapsed again.
        if (_expanded)
        {
            return;
        }

        _trimmed = sender.IsTextTrimmed;
        ApplyState();
    }

    private void Toggle_Click(object sender, RoutedEventArgs e)
    {
        _expanded = !_expanded;
        ApplyState();
    }

    private void ApplyState()
    {
        // A MaxLines of 0 removes the limit. A CollapsedLines of 0 or -3 still clamps to 1 line.
        Body.MaxLines = _expanded ? 0 : Math.Max(1, CollapsedLines);
        // Kept visible when expanded even though nothing is trimmed, so the user can collapse
        // again.
        Toggle.Visibility = _expanded || _trimmed ? Visibility.Visible : Visibility.Collapsed;
        var text = Loc.T(_expanded ? "Media_DetailShowLess" : "Media_DetailShowMore");
        ToggleText.Text = text;
        ToggleIcon.Glyph = ((char)(_expanded ? ChevronUp : ChevronDown)).ToString();
        AutomationProperties.SetName(Toggle, text);
        AutomationProperties.SetName(Body, Body.Text);
    }
}
