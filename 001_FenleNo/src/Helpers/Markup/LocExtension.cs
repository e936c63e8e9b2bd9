using Microsoft.UI.Xaml.Markup;

namespace FenleNo.Helpers.Markup;

/// <summary>
/// <c>{ext:Loc Key}</c> in XAML: the localized string of a resource key, as Loc.T gives it in code.
/// </summary>
[MarkupExtensionReturnType(ReturnType = typeof(string))]
public sealed class LocExtension : MarkupExtension
{
    public LocExtension() { }

    public LocExtension(string key) => Key = key;

    public string Key { get; set; } = "";

    protected override object ProvideValue() => Core.Services.Loc.T(Key);
}
