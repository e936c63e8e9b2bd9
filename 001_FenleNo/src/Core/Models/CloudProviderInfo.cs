/*
 * Maps a provider identifier to its UI presentation: brand color, tile gradient, logo asset, logo
 * URI and image source, fallback glyph and display name. Each lookup lower-cases its input with
 * ToLowerInvariant, so matching ignores case and a null provider throws. LogoAsset adds a default
 * to LogoAssetOrNull, LogoUri puts that name under the app-package logo folder, and LogoSource
 * picks the image type from it. ResolveCloudApiName turns free-form API names, including Chinese
 * ones, into these keys through ordered substring tests.
 */
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;

namespace FenleNo.Core.Models;

public static class CloudProviderInfo
{
    /// <summary>
    /// Unknown providers get one shared default color, and "sftp" and "ftp" share a single entry.
    /// </summary>
    public static Color BrandColor(string provider) => provider.ToLowerInvariant() switch
    {
        "aliyundrive" => FromHex(0xff6a00),
        "baidu" => FromHex(0x06a7e2),
        "googledrive" => FromHex(0x34a853),
        "onedrive" => FromHex(0x0078d4),
        "cloud115" => FromHex(0xff5a1f),
        "cloud123" => FromHex(0x1976d2),
        "cloud189" => FromHex(0xe60012),
        "guangyapan" => FromHex(0xff7a1a),
        "xunlei" => FromHex(0x1a6fe3),
        "webdav" => FromHex(0x7c5ad9),
        "s3" => FromHex(0xe0483d),
        "pikpak" => FromHex(0x6b5bff),
        "localfolder" => FromHex(0x64748b),
        "sftp" or "ftp" => FromHex(0x30b0c7),
        "smb" => FromHex(0x5856d6),
        _ => FromHex(0x2184bf)
    };

    /// <summary>
    /// Returns null instead of a default so callers can tell a provider with its own logo from one
    /// without. Several keys have short aliases, such as "115open" and "cloud115", which give the
    /// same file.
    /// </summary>
    public static string? LogoAssetOrNull(string provider) => provider.ToLowerInvariant() switch
    {
        "aliyundrive" or "aliyun" => "alipan-open.png",
        "baidu" => "baidupan.png",
        "googledrive" or "google" => "GoogleDrive.png",
        "onedrive" => "OneDrive.png",
        "cloud115" or "115" or "cloud115open" or "115open" => "115open.png",
        "cloud123" or "123" => "123pan.png",
        "cloud189" or "189" => "cloud189.png",
        "guangyapan" => "guangyapan.png",
        "xunlei" => "xunleiyunpan.png",
        "webdav" => "WebDAV.png",
        "s3" => "s3.png",
        "localfolder" or "local" => "LocalFsAPI.png",
        "fenleno" => "fenleno.png",
        _ => null
    };

    /// <summary>
    /// Every asset listed above is a PNG, so only unknown providers reach the SVG default.
    /// </summary>
    public static string LogoAsset(string provider) => LogoAssetOrNull(provider) ?? "default-cloud.svg";

    /// <summary>
    /// Only "sftp"/"ftp" and "smb" get their own glyph; every other provider, known or not, gets
    /// the same one.
    /// </summary>
    public static string SymbolGlyph(string provider) => provider.ToLowerInvariant() switch
    {
        "sftp" or "ftp" => "\uE774",
        "smb" => "\uE7F4",
        _ => "\uE753"
    };

    public static Brush BrandTileBrush(string provider)
    {
        var brand = BrandColor(provider);
        var gradient = new LinearGradientBrush
        {
            StartPoint = new Windows.Foundation.Point(0.5, 0),
            EndPoint = new Windows.Foundation.Point(0.5, 1)
        };

        // The top stop is the brand color moved 18% toward white and the bottom stop is the plain
        // brand color, so the tile fades vertically from light to full color.
        gradient.GradientStops.Add(new GradientStop { Offset = 0, Color = Lighten(brand, 0.18) });
        gradient.GradientStops.Add(new GradientStop { Offset = 1, Color = brand });
        return gradient;
    }

    /// <summary>
    /// Each RGB channel moves the given fraction of its distance to 255 while alpha is kept. With
    /// amount 0.18, a channel of 0 becomes 45.9, which the byte cast truncates to 45.
    /// </summary>
    private static Color Lighten(Color color, double amount) => Color.FromArgb(
        color.A,
        (byte)(color.R + (255 - color.R) * amount),
        (byte)(color.G + (255 - color.G) * amount),
        (byte)(color.B + (255 - color.B) * amount));

    public static string LogoUri(string provider) => $"ms-appx:///Assets/CloudLogos/{LogoAsset(provider)}";

    public static ImageSource LogoSource(string provider, double pixelSize = 96)
    {
        var uri = new System.Uri(LogoUri(provider));
        // The extension of the resolved asset decides the image type. SVGs are rasterized to a
        // pixelSize square, 96 by default, and PNGs load as bitmaps.
        return LogoAsset(provider).EndsWith(".svg", System.StringComparison.OrdinalIgnoreCase)
            ? new SvgImageSource(uri)
            {
                RasterizePixelWidth = pixelSize,
                RasterizePixelHeight = pixelSize
            }
            : new BitmapImage(uri);
    }

    /// <summary>
    /// Unrecognized providers show their identifier unchanged, in its original casing.
    /// </summary>
    public static string DisplayName(string provider) => provider.ToLowerInvariant() switch
    {
        "aliyundrive" or "aliyun" => "Aliyundrive",
        "baidu" => "Baidu 网盘",
        "googledrive" or "google" => "Google Drive",
        "onedrive" => "OneDrive",
        "cloud115" or "115" => "115 网盘",
        "cloud115open" or "115open" => "115 Open",
        "cloud123" or "123" => "123 云盘",
        "cloud189" or "189" => "China Telecom 189",
        "guangyapan" => "GuangYaPan",
        "xunlei" => "迅雷云盘",
        "webdav" => "WebDAV",
        "s3" => "S3 Compatible",
        "sftp" => "SFTP",
        "ftp" => "FTP",
        "smb" => "SMB",
        "pikpak" => "PikPak",
        "localfolder" or "local" => "Local Folder",
        "fenleno" => "FenleNo",
        _ => provider
    };

    /// <summary>Resolves a provider/API identifier to the asset key
    /// used by LogoAssetOrNull; unknown identifiers fall back to the native FenleNo logo.</summary>
    public static string KeyForCloudApiName(string name)
    {
        var resolved = ResolveCloudApiName(name);
        return resolved ?? "fenleno";
    }

    /// <summary>Resolves a provider/API identifier to a known asset key,
    /// or <c>null</c> when the provider is not recognized (caller decides fallback).</summary>
    public static string? ResolveCloudApiName(string? name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        var lower = name.ToLowerInvariant();
        // Tests run in a fixed order and the first match wins, so an earlier broad Contains can
        // claim a name meant for a later key. For example, "mylocal115" resolves to "localfolder",
        // and a name containing both "189" and "123" resolves to "cloud189".
        if (lower == "googledrive" || lower.Contains("google")) return "googledrive";
        if (lower == "onedrive" || lower.Contains("onedrive")) return "onedrive";
        // Keys such as "sftp", "smb" and "pikpak" have no entry in LogoAssetOrNull, so they still
        // end at the default logo.
        if (lower == "s3") return "s3";
        if (lower == "webdav") return "webdav";
        if (lower == "sftp") return "sftp";
        if (lower == "ftp") return "ftp";
        if (lower == "smb") return "smb";
        if (lower == "fenleno") return "fenleno";
        if (lower == "localfsapi" || lower == "local" || lower.Contains("local")) return "localfolder";
        if (name.Contains("阿里") || lower.Contains("aliyun")) return "aliyundrive";
        if (name.Contains("百度") || lower.Contains("baidu")) return "baidu";
        if (name.Contains("迅雷") || lower.Contains("xunlei") || lower.Contains("thunder")) return "xunlei";
        if (name.Contains("天翼") || lower.Contains("189")) return "cloud189";
        if (name.Contains("光鸭") || lower.Contains("guangya")) return "guangyapan";
        if (name.Contains("123") || lower.Contains("123pan")) return "cloud123";
        if (lower.Contains("115")) return "cloud115";
        if (lower.Contains("pikpak")) return "pikpak";
        // Null means unrecognized; KeyForCloudApiName maps that to "fenleno" while other
        // callers pick their own fallback.
        return null;
    }

    /// <summary>
    /// Splits a 24-bit RGB value into bytes with full opacity, so 0x123456 gives R 0x12, G 0x34 and
    /// B 0x56.
    /// </summary>
    private static Color FromHex(uint rgb) => Microsoft.UI.ColorHelper.FromArgb(
        255,
        (byte)(rgb >> 16),
        (byte)((rgb >> 8) & 0xff),
        (byte)(rgb & 0xff));
}
