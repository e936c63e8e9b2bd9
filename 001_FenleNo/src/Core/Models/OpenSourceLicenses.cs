/*
 * Holds the fixed catalogue of third-party components for the open source licenses page, sorted
 * into six groups by area: client packages, backend crates, media libraries, document rendering,
 * BD-J and the file system driver. Each component is a LicenseEntry record giving name, version
 * and license text. Its Url is optional and defaults to null when left out, as with the reference
 * decoder entry in the media group. Each group lives in a private static array. The public
 * Sections list pairs each array with a title key, so a page only needs to walk Sections and their
 * Entries in order to lay everything out.
 */
namespace FenleNo.Core.Models;

/// <summary>A third-party license grouped under an about-page section.</summary>
public sealed record LicenseEntry(
    string  Name,
    string  Version,
    string  License,
    string? Url = null);

/// <summary>One titled section of the Open source licenses page.</summary>
public sealed record LicenseSection(
    string                        TitleKey,
    IReadOnlyList<LicenseEntry>   Entries);

/// <summary>
/// Third-party components, arranged for the
/// About → Open source licenses page.
/// </summary>
public static class OpenSourceLicenses
{
    /// <summary>The .NET client's own dependencies.</summary>
    private static readonly LicenseEntry[] Packages =
    [
        new("Windows App SDK (WinUI 3)",  "2.3.1",  "MIT",         "https://github.com/microsoft/WindowsAppSDK"),
        new(".NET",                        "10.0",   "MIT",         "https://github.com/dotnet/runtime"),
        new("CommunityToolkit.Mvvm",      "8.3.2",  "MIT",         "https://github.com/CommunityToolkit/dotnet"),
        new("gRPC for .NET",              "2.67.0", "Apache-2.0",  "https://github.com/grpc/grpc-dotnet"),
        new("Protocol Buffers",           "3.29.3", "BSD-3-Clause","https://github.com/protocolbuffers/protobuf"),
        new("QRCoder",                    "1.6.0",  "MIT",         "https://github.com/codebude/QRCoder"),
    ];

    /// <summary>Crates linked into the Rust backend.</summary>
    private static readonly LicenseEntry[] Backend =
    [
        new("Tokio",   "1",    "MIT",              "https://tokio.rs"),
        new("Hyper",   "1",    "MIT",              "https://hyper.rs"),
        new("Axum",    "0.8",  "MIT",              "https://github.com/tokio-rs/axum"),
        new("Tonic",   "0.14", "MIT",              "https://github.com/hyperium/tonic"),
        new("Prost",   "0.14", "Apache-2.0",       "https://github.com/tokio-rs/prost"),
        new("Reqwest", "0.12", "MIT OR Apache-2.0","https://github.com/seanmonstar/reqwest"),
        new("rardecode (RAR decoder, ported to Rust)",  "2.4","BSD-2-Clause","https://github.com/nwaples/rardecode"),
        new("Serde",   "1.0",  "MIT OR Apache-2.0","https://serde.rs"),
        new("Rustls",  "0.23", "MIT OR Apache-2.0 OR ISC", "https://github.com/rustls/rustls"),
        new("Rusqlite","0.38", "MIT",              "https://github.com/rusqlite/rusqlite"),
        new("SQLite",  "3",    "Public Domain",    "https://sqlite.org"),
        new("r2d2",    "0.8",  "MIT OR Apache-2.0","https://github.com/sfackler/r2d2"),
        new("Tracing",  "0.1", "MIT",              "https://github.com/tokio-rs/tracing"),
    ];

    /// <summary>
    /// Native media libraries.
    /// </summary>
    private static readonly LicenseEntry[] Media =
    [
        new("mpv (libmpv)",       "v0.41.0-463-gc865008e6", "LGPL-2.1-or-later", "https://mpv.io"),
        new("FFmpeg (libav*)",    "8.x",                    "LGPL-2.1-or-later", "https://ffmpeg.org"),
        new("libass",             "0.17",                   "ISC",               "https://github.com/libass/libass"),
        new("libplacebo",         "",                       "LGPL-2.1-or-later", "https://libplacebo.org"),
        new("dav1d",              "",                       "BSD-2-Clause",      "https://code.videolan.org/videolan/dav1d"),
        new("zimg",               "",                       "WTFPL",             "https://github.com/sekrit-twc/zimg"),
        new("FreeType",           "2.13.3",                 "FTL OR GPL-2.0",    "https://freetype.org"),
        new("HarfBuzz",           "",                       "MIT",               "https://harfbuzz.github.io"),
        new("FriBidi",            "1.0.16",                 "LGPL-2.1-or-later", "https://github.com/fribidi/fribidi"),
        new("libbluray",          "1.3.4",                  "LGPL-2.1-or-later", "https://www.videolan.org/developers/libbluray.html"),
        new("libudfread",         "1.2.0",                  "LGPL-2.1-or-later", "https://code.videolan.org/videolan/libudfread"),
        new("whisper.cpp (ggml)", "1.7.4",                  "MIT",               "https://github.com/ggerganov/whisper.cpp"),
        new("MPEG-4 DST reference decoder", "ISO/IEC 14496-3", "ISO/IEC reference software licence"),
    ];

    /// <summary>Document rendering components.</summary>
    private static readonly LicenseEntry[] Documents =
    [
        new("PDFium",           "152.0.7961", "BSD-3-Clause", "https://pdfium.googlesource.com/pdfium/"),
        new("pdfium-binaries",  "chromium/7961", "MIT",       "https://github.com/bblanchon/pdfium-binaries"),
    ];

    /// <summary>
    /// libbluray's BD-J module and the Java build it relates to.
    /// </summary>
    private static readonly LicenseEntry[] Bdj =
    [
        new("libbluray BD-J class library",        "1.3.4",  "LGPL-2.1-or-later",                        "https://www.videolan.org/developers/libbluray.html"),
        new("Microsoft Build of OpenJDK",          "17",     "GPL-2.0 with Classpath Exception",         "https://learn.microsoft.com/java/openjdk/"),
    ];

    /// <summary>
    /// The WinFsp file system driver.
    /// </summary>
    private static readonly LicenseEntry[] Filesystem =
    [
        new("WinFsp", "", "Commercial licence", "https://winfsp.dev"),
    ];

    /// <summary>
    /// Sections fixes the order of the sections on the page, one per private array above, each
    /// labelled by a key string rather than display text. Static field initializers run in the
    /// order they appear in the source. All six arrays are declared earlier, so they are already
    /// filled when this list is built. If this field were moved above any of them, the matching
    /// section would capture a null Entries list. New components go into the right array; a new
    /// group needs its own array declared above this field, plus an entry here with a title key.
    /// </summary>
    public static readonly IReadOnlyList<LicenseSection> Sections =
    [
        new("Licenses_Section_Packages", Packages),
        new("Licenses_Section_Backend",  Backend),
        new("Licenses_Section_Media",    Media),
        new("Licenses_Section_Documents",Documents),
        new("Licenses_Section_Bdj",      Bdj),
        new("Licenses_Section_Filesystem", Filesystem),
    ];
}
