using System.Collections.Generic;
using System.Linq;

namespace FenleNo.Core.Services;

/// <summary>
/// One checkbox group in the file-association dialog: video / music / photo / document / disc.
/// </summary>
public enum FileAssociationGroup
{
    /// <summary>
    /// Dialog groups; each value is paired with exactly one section below.
    /// </summary>
    Video,
    Audio,
    Image,
    Document,
    Disc,
}

/// <summary>
/// One group of the file-association dialog — its localization keys and its
/// extensions.
/// </summary>
public sealed record FileAssociationSection(
    FileAssociationGroup Group,
    string TitleKey,
    string DescriptionKey,
    IReadOnlyList<string> Extensions);

/// <summary>
/// The extensions the file-association dialog offers, grouped by media kind.
///
/// Lower-case, without the leading dot.
/// </summary>
public static class FileAssociationCatalog
{
    /// <summary>
    /// Entries become registry key names as they stand ("mp4" gives ".mp4" and "FenleNo2.mp4"),
    /// so keep them lower-case, dot-free and unique across sections. Section order is the order
    /// AllExtensions yields, and so the order of the capability map.
    /// </summary>
    public static IReadOnlyList<FileAssociationSection> Sections { get; } =
    [
        // ---- Video ----------------------------------------------------------
        new FileAssociationSection(
            FileAssociationGroup.Video,
            "Assoc_SectionVideo",
            "Assoc_SectionVideoDetail",
            [
                "mp4", "mkv", "mov", "avi", "webm", "m4v", "wmv", "flv",
                "ts", "m2ts", "mts", "vob", "mpg", "mpeg", "3gp", "rm",
                "rmvb", "asf", "ogv", "divx", "f4v",
            ]),

        // ---- Audio ----------------------------------------------------------
        new FileAssociationSection(
            FileAssociationGroup.Audio,
            "Assoc_SectionAudio",
            "Assoc_SectionAudioDetail",
            [
                "mp3", "flac", "wav", "aac", "m4a", "ogg", "opus", "wma",
                "aiff", "ape", "dsf", "dff", "ac3", "dts", "ra",
            ]),

        // ---- Image: regular and camera raw formats --------------------------
        new FileAssociationSection(
            FileAssociationGroup.Image,
            "Assoc_SectionImage",
            "Assoc_SectionImageDetail",
            [
                "jpg", "jpeg", "png", "gif", "bmp", "webp", "tif", "tiff",
                "ico", "heic", "heif",
                "3fr", "arw", "cr2", "cr3", "crw", "dcr", "dng", "erf", "fff",
                "gpr", "iiq", "k25", "kdc", "mef", "mos", "mrw", "nef", "nrw",
                "orf", "ori", "pef", "raf", "raw", "rw2", "rwl", "sr2", "srf",
                "srw", "x3f",
            ]),

        // ---- Document / e-book ----------------------------------------------
        new FileAssociationSection(
            FileAssociationGroup.Document,
            "Assoc_SectionDocument",
            "Assoc_SectionDocumentDetail",
            [
                "pdf", "txt", "md", "markdown", "log", "nfo", "csv", "tsv", "ini",
                "cfg", "conf", "yaml", "yml", "toml",
                "epub", "mobi", "prc", "azw", "azw3", "cbz",
            ]),

        // ---- Disc image -----------------------------------------------------
        new FileAssociationSection(
            FileAssociationGroup.Disc,
            "Assoc_SectionDisc",
            "Assoc_SectionDiscDetail",
            [
                "iso", "img", "nrg", "mdf", "bdmv",
            ]),
    ];

    /// <summary>
    /// Every extension across all sections.
    /// </summary>
    public static IEnumerable<string> AllExtensions =>
        Sections.SelectMany(section => section.Extensions);
}
