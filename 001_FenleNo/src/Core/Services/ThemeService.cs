using Microsoft.Win32;

namespace FenleNo.Core.Services;

/// <summary>
/// Root theme switch (System / Light / Dark). The chosen ElementTheme is applied to the
/// attached root FrameworkElement so every page and MessageBox follows; persisted under
/// "theme". ThemeChanged lets native chrome (titlebar / caption buttons) follow as well.
/// </summary>
public sealed class ThemeService
{
    private const string Key = "theme";
    private readonly SettingsStore _settings;
    private Microsoft.UI.Xaml.FrameworkElement? _root;
    // Last-attached root, so non-root popups (ContentDialog, anchored Flyout — which aren't in
    // the tree under the root FrameworkElement, so ActualTheme doesn't reach them) can match.
    private static ThemeService? _attached;

    public ThemeService(SettingsStore settings) { _settings = settings; }

    /// <summary>Currently effective element theme; Default(System) defers to the OS.</summary>
    public Microsoft.UI.Xaml.ElementTheme Current { get; private set; }

    /// <summary>
    /// Theme that chrome currently shown on top of the root renders with — the root's ActualTheme,
    /// falling back to Default when no root is attached. Dialogs call this at show-time.
    /// </summary>
    public static Microsoft.UI.Xaml.ElementTheme Effective => _attached?._root?.ActualTheme ?? Microsoft.UI.Xaml.ElementTheme.Default;

    /// <summary>Fires after a theme change so native chrome (titlebar/caption buttons) can follow.</summary>
    public event EventHandler<Microsoft.UI.Xaml.ElementTheme>? ThemeChanged;

    public void Attach(Microsoft.UI.Xaml.FrameworkElement root)
    {
        _root = root;
        // Static and last-writer-wins: attaching a second service redirects Effective to that
        // service's root.
        _attached = this;
        // An unknown or missing stored value parses to Default, so the OS theme is used until the
        // user picks one.
        Current = Parse(_settings.Get(Key, "System"));
        // persist is false because the value was just read from the store; writing it back would
        // only repeat it. ThemeChanged still fires so chrome matches at startup.
        Apply(Current, persist: false);
    }

    public void Apply(Microsoft.UI.Xaml.ElementTheme theme, bool persist = true)
    {
        Current = theme;
        // Before Attach there is no root, so only Current changes; Attach later applies the stored
        // theme instead.
        if (_root is not null) _root.RequestedTheme = theme;
        if (persist) _settings.Set(Key, Serialize(theme));
        ThemeChanged?.Invoke(this, theme);
    }

    public static Microsoft.UI.Xaml.ElementTheme Parse(string? value) => value switch
    {
        "Light" => Microsoft.UI.Xaml.ElementTheme.Light,
        "Dark" => Microsoft.UI.Xaml.ElementTheme.Dark,
        _ => Microsoft.UI.Xaml.ElementTheme.Default,
    };

    /// <summary>
    /// Inverse of Parse: Default and any other value serialize to "System", which Parse maps back
    /// to Default.
    /// </summary>
    public static string Serialize(Microsoft.UI.Xaml.ElementTheme theme) => theme switch
    {
        Microsoft.UI.Xaml.ElementTheme.Light => "Light",
        Microsoft.UI.Xaml.ElementTheme.Dark => "Dark",
        _ => "System",
    };
}
