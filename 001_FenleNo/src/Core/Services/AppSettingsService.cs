namespace FenleNo.Core.Services;

/// <summary>The app's download preferences.</summary>
public sealed class AppSettings
{
    public string DownloadDirectory { get; set; } = "";
    /// <summary>Ask for a folder on each download.</summary>
    public bool PromptForDownloadDirectory { get; set; } = true;
    /// <summary>A folder picked once becomes the download folder and the prompt is turned off.</summary>
    public bool AlwaysUseDownloadDirectory { get; set; }
}

/// <summary>Holds <see cref="AppSettings"/>, read from and saved to the settings store.</summary>
public sealed class AppSettingsService
{
    private const string DirectoryKey = "download.directory";
    private const string PromptKey = "download.prompt";
    private const string AlwaysUseKey = "download.alwaysUseDirectory";

    private readonly SettingsStore _store;

    public AppSettingsService(SettingsStore store)
    {
        _store = store;
        Current = new AppSettings
        {
            DownloadDirectory = store.Get(DirectoryKey),
            PromptForDownloadDirectory = store.GetBool(PromptKey, true),
            AlwaysUseDownloadDirectory = store.GetBool(AlwaysUseKey),
        };
    }

    public AppSettings Current { get; }

    public void Save()
    {
        _store.Set(DirectoryKey, Current.DownloadDirectory);
        _store.Set(PromptKey, Current.PromptForDownloadDirectory);
        _store.Set(AlwaysUseKey, Current.AlwaysUseDownloadDirectory);
    }
}
