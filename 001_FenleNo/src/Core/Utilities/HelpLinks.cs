using FenleNo.Core.Services;

namespace FenleNo.Core.Utilities;

/// <summary>
/// Maps an in-app help request to a page on the help site. The site's base URL
/// is a resource (<c>Help_SiteBase</c>); when it is not an https URL the
/// built-in fallback is used.
/// </summary>
public static class HelpLinks
{
    private const string FallbackBase = "https://help.example/en/";

    public static Uri UriFor(HelpTopic topic)
    {
        // Page file + anchor for each topic.
        var (page, anchor) = topic switch
        {
            HelpTopic.UserGuide           => ("help.html", null),
            HelpTopic.AiTranslation       => ("ai-translation.html", null),
            HelpTopic.AiTranslationModels => ("ai-translation.html", "platforms"),
            HelpTopic.AiTranslationFolders => ("ai-translation.html", "batch"),
            HelpTopic.TwoWaySync          => ("two-way-sync.html", null),
            HelpTopic.Mounting            => ("help.html", "mount"),
            HelpTopic.Backup              => ("help.html", "backup"),
            HelpTopic.EncryptedFolders    => ("help.html", "encrypt"),
            HelpTopic.WebDav              => ("features.html", "webdav"),
            HelpTopic.ApiTokens           => ("help.html", "token"),
            HelpTopic.TwoFactor           => ("help.html", "2fa"),
            HelpTopic.ConnectFenleNo   => ("features.html", "fenleno-sharing"),
            HelpTopic.ProgressSync        => ("progress-sync.html", null),
            HelpTopic.ProgressSyncStorage => ("progress-sync.html", "providers"),
            HelpTopic.ArchiveFolders      => ("archive-folders.html", null),
            HelpTopic.ArchiveSolid        => ("archive-folders.html", "solid"),
            HelpTopic.Accessibility       => ("accessibility.html", null),
            HelpTopic.CloudSync           => ("help.html", "cloud-sync"),
            HelpTopic.MediaServerPlugin   => ("download.html", "plugin"),
            _                             => ("help.html", null),
        };

        // The page is appended directly, so the resource value must end with a slash to form a
        // valid path.
        string baseUrl = Loc.T("Help_SiteBase");
        if (!baseUrl.StartsWith("https://", StringComparison.Ordinal))
            baseUrl = FallbackBase;

        // For example, TwoFactor gives base + "help.html#2fa", while UserGuide gives base +
        // "help.html" with no hash.
        string url = baseUrl + page + (anchor is null ? "" : "#" + anchor);
        // If the joined string is not a valid absolute URI, the fallback base plus the page is
        // used and the anchor is dropped.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri(FallbackBase + page);
    }
}
