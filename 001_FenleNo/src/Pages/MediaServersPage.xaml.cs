using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Core.Updates;
using FenleNo.Dialogs;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using WinRT.Interop;

namespace FenleNo.Pages;

/// <summary>The media card bound to a server: its three derived buttons + current-server badge.</summary>
public sealed class MediaServerCardViewModel
{
    /// <summary>
    /// Every other property is derived from this, so a card must be rebuilt when the server
    /// changes.
    /// </summary>
    public required MediaServer Model { get; init; }
    public string Id => Model.Id;
    public string Name => Model.Name;
    public string BaseUrl => Model.BaseUrl;
    public string KindLabel => Model.Kind.DisplayName();
    public string UserName => Model.UserName ?? "";
    /// <summary>
    /// Fixed when the card is built; a change of current server needs new cards.
    /// </summary>
    public bool IsCurrent { get; init; }
    public Visibility DirectVisibility => Model.IsDirectStreamEnabled ? Visibility.Visible : Visibility.Collapsed;
    public Visibility CurrentVisibility => IsCurrent ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// The current server gets the brand brush and a 2px ring; any other gets the line brush and
    /// 1px.
    /// </summary>
    public Microsoft.UI.Xaml.Media.Brush RingBrush => (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[IsCurrent ? "MediaCBrandBrush" : "MediaCLineBrush"];
    public Thickness RingThickness => new(IsCurrent ? 2 : 1);
    /// <summary>
    /// Labels are looked up on every read, so a rebinding picks up a language change.
    /// </summary>
    public string DirectLabel => Loc.T("Media_DirectStreamChip");
    public string CurrentLabel => Loc.T("Media_ServerCurrent");
    public string OpenLabel => Loc.T("Media_ServerOpen");
    public string EditLabel => Loc.T("Media_ServerEdit");
    public string RemoveLabel => Loc.T("Media_ServerRemove");
}
