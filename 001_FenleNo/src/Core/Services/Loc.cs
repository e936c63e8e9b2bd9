/*
 * Resolves localized strings from the app's main resource map under the "Resources/" prefix, using
 * a resource context built from the stored language preference. Initialize must run once with a
 * SettingsStore before I, T or LocProxy are used; later calls return the same instance and ignore
 * their argument. SetLanguage saves the new tag, rebuilds the context, raises an "Item[]" change
 * so indexer bindings re-read their keys, and then raises LanguageChanged. Lookups never surface
 * an error: a missing, empty or failing lookup returns the key itself.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Windows.ApplicationModel.Resources;

namespace FenleNo.Core.Services;

/// <summary>
/// In-app localization. <see cref="SetLanguage"/> switches the resource context at once and
/// notifies bindings.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    public const string SystemLanguage = "system";
    private const string SettingKey = "language";

    private static Loc? _instance;
    public static Loc I => _instance ?? throw new InvalidOperationException(
        "Loc.Initialize must be called before use.");

    private readonly SettingsStore _settings;
    private readonly ResourceManager _resources = new();
    private ResourceMap _map;
    private ResourceContext _context;

    private Loc(SettingsStore settings)
    {
        _settings = settings;
        _map = _resources.MainResourceMap;
        // Reads the saved preference with SystemLanguage as the fallback, then builds the matching
        // context.
        Language = settings.Get(SettingKey, SystemLanguage);
        _context = BuildContext(Language);
    }

    /// <summary>Creates the shared instance on the first call.</summary>
    public static Loc Initialize(SettingsStore settings) =>
        _instance ??= new Loc(settings);

    /// <summary>Stored preference: <see cref="SystemLanguage"/> or a BCP-47 tag.</summary>
    public string Language { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    /// <summary>Indexer for bindings, refreshed through "Item[]" notifications.</summary>
    public string this[string key] => Lookup(key);

    /// <summary>
    /// Static shortcut against the current context; it throws InvalidOperationException if
    /// Initialize has not run.
    /// </summary>
    public static string T(string key) => I.Lookup(key);

    /// <summary>Lookup against an explicit language tag.</summary>
    public static string T(string key, string languageTag) => I.Lookup(key, I.BuildContext(languageTag));

    public void SetLanguage(string languageTag)
    {
        // Setting the same tag again saves nothing and raises no events.
        if (Language == languageTag) return;
        Language = languageTag;
        _settings.Set(SettingKey, languageTag);
        _context = BuildContext(languageTag);
        // "Item[]" marks every indexer value as changed, so each this[key] binding queries again
        // with the new context.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    private string Lookup(string key)
    {
        return Lookup(key, _context);
    }

    private string Lookup(string key, ResourceContext context)
    {
        try
        {
            // For example, key "Login_Net_dns" is looked up as "Resources/Login_Net_dns"; a null
            // or empty value, or any exception, yields the key string itself.
            string? value = _map.TryGetValue("Resources/" + key, context)?.ValueAsString;
            return string.IsNullOrEmpty(value) ? key : value;
        }
        catch { return key; }
    }

    private ResourceContext BuildContext(string languageTag)
    {
        var context = _resources.CreateResourceContext();
        // For "system" no Language qualifier is set, so the new context keeps the qualifiers it
        // was created with.
        if (languageTag != SystemLanguage)
            context.QualifierValues["Language"] = languageTag;
        return context;
    }

    /// <summary>Resolved BCP-47 tag — the Language preference unless "system", then CurrentUICulture.</summary>
    public string EffectiveLanguage => Language == SystemLanguage
        ? CultureInfo.CurrentUICulture.Name
        : Language;
}

/// <summary>
/// Constructible forwarder of Loc.I's indexer and PropertyChanged events, re-raised with the proxy
/// as sender; creating one before Loc.Initialize throws.
/// </summary>
public sealed class LocProxy : INotifyPropertyChanged
{
    public LocProxy() => Loc.I.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
    public string this[string key] => Loc.I[key];
    public event PropertyChangedEventHandler? PropertyChanged;
}
