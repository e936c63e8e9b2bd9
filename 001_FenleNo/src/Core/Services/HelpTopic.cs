using Windows.ApplicationModel.Resources;

namespace FenleNo.Core.Services;

/// <summary>
/// Which help page is being asked about. Every i button and the Help menu name their
/// topic by one of these.
/// </summary>
public enum HelpTopic
{
    /// <summary>
    /// Each member names one help page; adding a topic also needs its page under help/ in every
    /// language served, or the i button has nothing to open.
    /// </summary>
    UserGuide,
    AiTranslation,
    AiTranslationModels,
    AiTranslationFolders,
    /// <summary>
    /// Not the same feature as CloudSync below; keep the two pages and members apart.
    /// </summary>
    TwoWaySync,
    Mounting,
    Backup,
    EncryptedFolders,
    WebDav,
    ApiTokens,
    /// <summary>
    /// Members without a served-file note are mapped elsewhere; ones that note a path, such as
    /// ConnectFenleNo and ArchiveFolders, name their markdown file explicitly.
    /// </summary>
    TwoFactor,

    /// <summary>
    /// The public-shareable tokenless-connect feature. Served as <c>help/connect.{lang}.md</c>.
    /// </summary>
    ConnectFenleNo,

    /// <summary>
    /// Cross-device playback/reading progress sync and rename/move tracking. Covers
    /// both the per-device setting and the manifest/recovery behaviour, in one page.
    /// </summary>
    ProgressSync,

    /// <summary>
    /// MediaServer and LibraryData backup storage: what the storage is for, what it
    /// must never be used for, and how to recover. A separate page from
    /// <see cref="ProgressSync"/> because it explains the storage at rest (the no-delete
    /// rule, the test-file filter) rather than how devices exchange progress.
    /// </summary>
    ProgressSyncStorage,

    /// <summary>
    /// Browser access to nested ZIP/RAR archives through a <c>_Archive</c> suffix folder. Served as <c>help/archives.{lang}.md</c>.
    /// </summary>
    ArchiveFolders,

    /// <summary>
    /// Solid-archive read cost per the WebApi ArchiveProvider's own declaration. Served as <c>help/solid-archives.{lang}.md</c>.
    /// </summary>
    ArchiveSolid,

    /// <summary>
    /// Assistive-technology support and its honest limits, kept apart from the Help
    /// index's five-item promise. Served as <c>help/accessibility.{lang}.md</c>.
    /// </summary>
    Accessibility,

    /// <summary>
    /// Mutual cloud-to-local sync between two configured folder pairs. Differs from
    /// <see cref="TwoWaySync"/> (the folder-to-folder file sync): that one syncs
    /// individual files between paths, while this one mirrors whole configured folder pairs
    /// in either direction, including deletions. Served as <c>help/cloud-sync.{lang}.md</c>.
    /// </summary>
    CloudSync,

    /// <summary>
    /// The Media Server plugin.
    /// </summary>
    MediaServerPlugin,
}
