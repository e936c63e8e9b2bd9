using Microsoft.UI.Xaml.Markup;

namespace FenleNo.Helpers.Markup;

/// <summary>
/// <c>{ext:Loc Key=...}</c> in XAML: the localized string of a resource key, as Loc.T gives it in code.
/// (WinUI's XAML compiler takes a markup extension's arguments by name only.)
/// </summary>
[MarkupExtensionReturnType(ReturnType = typeof(string))]
public sealed class LocExtension : MarkupExtension
{
    public string Key { get; set; } = "";

    protected override object ProvideValue() => Core.Services.Loc.T(Key);
}
