/*
 * Builds a section header whose button tooltips and accessible names come from localized keys and
 * are re-applied whenever the language changes. The back button raises BackInvoked, while the six
 * section buttons each raise ActionInvoked carrying their MediaSectionAction, so a host subscribes
 * to two events. Title and CanGoBack read and write the named XAML elements directly.
 */
using System;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
namespace FenleNo.Components;
/// <summary>
/// The header row of every media-library section page: back arrow, title and the six fixed
/// section actions. <b>XAML:</b> <c>Components/MediaSectionBar.xaml</c>.
/// </summary>
public sealed partial class MediaSectionBar : UserControl
{
    public MediaSectionBar()
    {
        InitializeComponent();
        // Tooltips follow the language setting: re-read every key when it changes.
        ApplyLabels();
        Loc.I.LanguageChanged += OnLanguageChanged;
        // Detaching on Unloaded stops the shared Loc instance from keeping a reference to this
        // control and updating it after removal.
        Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// TryEnqueue posts ApplyLabels onto this control's dispatcher queue, so the button properties
    /// are set on the UI thread whichever thread raised the event.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(ApplyLabels);

    public string Title
    {
        get => TitleText.Text;
        set => TitleText.Text = value;
    }

    public bool CanGoBack
    {
        get => BackButton.IsEnabled;
        set => BackButton.IsEnabled = value;
    }

    private void ApplyLabels()
    {
        Label(BackButton, "Common_Back");
        Label(HomeButton, "Media_SectionHome");
        Label(RefreshButton, "Media_SectionRefresh");
        Label(SearchButton, "Media_SectionSearch");
        Label(FavoritesButton, "Media_SectionFavorites");
        Label(HistoryButton, "Media_SectionHistory");
        Label(SettingsButton, "Media_SectionSettings");
    }

    /// <summary>
    /// Uses one translated string for both the automation name and the tooltip, so screen readers
    /// announce the same text the tooltip shows.
    /// </summary>
    private static void Label(Button button, string key)
    {
        var text = Loc.T(key);
        AutomationProperties.SetName(button, text);
        ToolTipService.SetToolTip(button, text);
    }

    public event EventHandler? BackInvoked;
    public event EventHandler<MediaSectionAction>? ActionInvoked;

    private void Back_Click(object sender, RoutedEventArgs e) => BackInvoked?.Invoke(this, EventArgs.Empty);
    private void Home_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.Home);
    private void Refresh_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.Refresh);
    private void Search_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.Search);
    private void Favorites_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.Favorites);
    private void History_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.History);
    private void Settings_Click(object sender, RoutedEventArgs e) => Raise(MediaSectionAction.Settings);

    /// <summary>
    /// With no subscriber, the null-conditional makes a click do nothing.
    /// </summary>
    private void Raise(MediaSectionAction action) => ActionInvoked?.Invoke(this, action);
}
