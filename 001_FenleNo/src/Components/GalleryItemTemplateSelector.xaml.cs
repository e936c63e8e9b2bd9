/*
 * Picks the gallery item template: GalleryPageCard items get PageCardTemplate and every other item
 * gets FileTemplate.
 */
using FenleNo.Core.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

/// <summary>Gallery 项模板选择器：页卡 / 文件缩略图</summary>
public sealed class GalleryItemTemplateSelector : DataTemplateSelector {
    public DataTemplate? FileTemplate { get; set; }
    public DataTemplate? PageCardTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item) =>
        item is GalleryPageCard ? PageCardTemplate! : FileTemplate!;

    /// <summary>
    /// Ignores the container and reuses the item-only rule, so both overloads choose the same
    /// template.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) =>
        SelectTemplateCore(item);
}
