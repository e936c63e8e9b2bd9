/*
 * Shows a zero-based page as one-based "n of N" with previous, next and jump buttons. It never
 * changes page itself: it raises PageRequested with the target index or JumpRequested, and the
 * host must call Set to update the display. Labels are re-applied through the dispatcher queue
 * when the language changes, and that subscription is dropped on unload.
 */
using System;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

/// <summary>Previous / page n of N / next / jump controls that request page changes from the host.</summary>
public sealed partial class MediaPager : UserControl
{
    public event EventHandler<int>? PageRequested;

    public event EventHandler? JumpRequested;

    private int _page;
    private int _totalPages = 1;

    public MediaPager()
    {
        InitializeComponent();
        ApplyLabels();
        Loc.I.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(ApplyLabels);

    public void Set(int page, int totalPages)
    {
        _page = page;
        // Clamping keeps a count of zero showing as one page: Set(0, 0) displays page 1 of 1 with
        // both buttons disabled.
        _totalPages = Math.Max(1, totalPages);
        PageText.Text = string.Format(Loc.T("Media_LibraryPage"), _page + 1, _totalPages);
        PrevButton.IsEnabled = _page > 0;
        NextButton.IsEnabled = _page + 1 < _totalPages;
        ApplyLabels();
    }

    private void ApplyLabels()
    {
        Label(PrevButton, Loc.T("Media_LibraryPrevPage"));
        Label(NextButton, Loc.T("Media_LibraryNextPage"));
        // The jump label carries the current position, so Set re-applies the labels after every
        // page change.
        Label(JumpButton, string.Format(Loc.T("Media_LibraryJumpFrom"), _page + 1, _totalPages));
    }

    private static void Label(Button button, string text)
    {
        AutomationProperties.SetName(button, text);
        ToolTipService.SetToolTip(button, text);
    }

    private void Prev_Click(object sender, RoutedEventArgs e)
    {
        // Repeats the enabled-state check, so a click can never request a page below zero.
        if (_page > 0)
        {
            PageRequested?.Invoke(this, _page - 1);
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        if (_page + 1 < _totalPages)
        {
            PageRequested?.Invoke(this, _page + 1);
        }
    }

    private void Jump_Click(object sender, RoutedEventArgs e) => JumpRequested?.Invoke(this, EventArgs.Empty);
}
