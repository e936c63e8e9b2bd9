/*
 * Defines immutable argument records that media pages pass to each other, plus a static helper
 * that drives one shared Frame and raises static events with a null sender. Every navigation call
 * goes through Host, and subscribers filter refresh requests with RefreshApplies.
 */
using System;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// 媒体页面之间传递的强类型导航参数。
/// </summary>
public sealed record MediaLibraryArg(
    MediaServer Server,
    BaseItemDto Library,
    FolderTree? FolderTree = null);

/// <summary>
/// Depth and root library id ride along with a library argument; records compare by value.
/// </summary>
public sealed record FolderTree(string RootLibraryId, int Depth);

public sealed record MediaItemArg(
    MediaServer Server,
    BaseItemDto Item,
    string? SeasonId = null);

public sealed record MediaPersonArg(
    MediaServer Server,
    string PersonId,
    string PersonName);

public sealed record MediaFilterArg(
    MediaServer Server,
    MediaFilterKind Kind,
    string Value);

public sealed record MediaFavoritesListArg(
    MediaServer Server,
    string Type,
    string Title);

/// <summary>
/// 媒体页面的导航辅助：经宿主框架导航，并广播刷新、删除、导航与标题变更通知。
/// </summary>
public static class MediaNav
{
    /// <summary>
    /// While null, navigation, back and clear calls do nothing and CanGoBack is false.
    /// </summary>
    public static Frame? Host { get; set; }

    public static bool CanGoBack => Host?.CanGoBack ?? false;

    /// <summary>在宿主框架中导航到指定页面。</summary>
    public static void Navigate(Type page, object? argument = null) =>
        Host?.Navigate(page, argument);

    public static void GoBack()
    {
        // The pattern match reads Host once, so the frame checked is the one sent back.
        if (Host is { CanGoBack: true } frame) frame.GoBack();
    }

    /// <summary>清空宿主框架的回退栈。</summary>
    public static void ClearBackStack() => Host?.BackStack.Clear();

    /// <summary>
    /// 请求刷新内容页。携带服务器 id，由接收方自行过滤（见 <see cref="RefreshApplies"/>）。
    /// </summary>
    public static event EventHandler<string?>? RefreshRequested;

    /// <summary>
    /// The parameter is non-nullable, so refreshes raised here target one server; RefreshApplies
    /// still treats null as a broadcast.
    /// </summary>
    public static void RequestRefresh(string serverId) => RefreshRequested?.Invoke(null, serverId);

    /// <summary>刷新请求是否适用于指定服务器（null 视为广播）。</summary>
    public static bool RefreshApplies(string? requested, string serverId) =>
        requested == null || requested == serverId;

    /// <summary>删除项目后广播；订阅方据此移除对应项。</summary>
    public static event EventHandler<MediaItemDeleted>? ItemDeleted;

    public static void NotifyItemDeleted(string serverId, string itemId) =>
        ItemDeleted?.Invoke(null, new MediaItemDeleted(serverId, itemId));

    /// <summary>连续回退指定页数，无法再回退时停止。</summary>
    public static void GoBack(int pages)
    {
        // CanGoBack is rechecked each pass: asking for 5 pages with 2 back entries goes back 2,
        // and zero or negative counts do nothing.
        for (int i = 0; i < pages && CanGoBack; i++) GoBack();
    }

    /// <summary>导航完成通知。</summary>
    public static event EventHandler? Navigated;

    public static void NotifyNavigated() => Navigated?.Invoke(null, EventArgs.Empty);

    /// <summary>页面标题变更通知。</summary>
    public static event EventHandler<string?>? TitleChanged;

    public static void SetTitle(string? title) => TitleChanged?.Invoke(null, title);
}

/// <summary>媒体项被删除的通知：所属服务器与项目 id。</summary>
public sealed record MediaItemDeleted(string ServerId, string ItemId);
