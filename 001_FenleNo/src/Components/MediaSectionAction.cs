/*
 * Home, refresh, search, favorites, history and settings actions for a media section.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

public enum MediaSectionAction
{
    Home,
    Refresh,
    Search,
    Favorites,
    History,
    Settings,
}
