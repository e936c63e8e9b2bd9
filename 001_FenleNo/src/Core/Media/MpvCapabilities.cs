using System;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media;

/// <summary>
/// Reports facilities a particular libmpv build was compiled with. The Blu-ray/DVD
/// optical-disc players and enhancement-layer UI must gate on what that build supports rather
/// than assuming a full-featured one.
/// </summary>
public static class MpvCapabilities
{
    private readonly record struct Probe(bool Available, bool Bluray, bool Dvd, bool DvdNav, string Version, bool EnhancementLayer);

    /// <summary>
    /// The probe runs at most once per process; every property reads this single cached result.
    /// </summary>
    private static readonly Lazy<Probe> Cached = new(Run, isThreadSafe: true);

    private static readonly Probe Unavailable = new(false, false, false, false, "", false);

    public static bool IsAvailable => Cached.Value.Available;

    public static bool SupportsBluray => Cached.Value.Bluray;

    public static bool SupportsDvd => Cached.Value.Dvd;

    /// <summary>libdvdnav registers its own option set alongside the basic dvd:// demuxer.</summary>
    public static bool SupportsDvdMenus => Cached.Value.DvdNav;

    public static bool SupportsEnhancementLayer => Cached.Value.EnhancementLayer;

    public static string Version => Cached.Value.Version;

    public static string Summary => IsAvailable
        ? $"libmpv {Version}; bluray={SupportsBluray}, dvd={SupportsDvd}, dvd-menus={SupportsDvdMenus}"
        : "libmpv unavailable";

    private static Probe Run()
    {
        IntPtr ctx;

        // A missing or wrong-architecture native library surfaces as these exceptions, which map
        // to "unavailable" instead of crashing startup.
        try { ctx = MpvNative.mpv_create(); }
        catch (DllNotFoundException) { return Unavailable; }
        catch (BadImageFormatException) { return Unavailable; }

        if (ctx == IntPtr.Zero) return Unavailable;

        try
        {
            // No window, no AO — only option *registration* matters here, not playback.
            MpvNative.mpv_set_option_string(ctx, "vo", "null");
            MpvNative.mpv_set_option_string(ctx, "ao", "null");
            MpvNative.mpv_set_option_string(ctx, "terminal", "no");

            // Option-info queries need an initialized context, so a failed initialize reports the
            // whole library as unavailable rather than as lacking features.
            if (MpvNative.mpv_initialize(ctx) < 0) return Unavailable;

            var version = MpvNative.GetPropertyString(ctx, "mpv-version") ?? "";

            // Blu-ray/DVD-ness is defined by registered demuxer options, not by the presence of
            // the demuxer symbol alone.
            bool bluray = HasOption(ctx, "bluray-device");
            bool dvd = HasOption(ctx, "dvd-device");
            bool dvdNav = HasOption(ctx, "dvd-speed") || HasOption(ctx, "dvd-angle");

            // Probing with a throwaway filter string tells whether this build accepts the
            // enhancement-layer format parameter; a negative return means it does not.
            bool enhancement = MpvNative.mpv_set_option_string(ctx, "vf", "format=enhancement-layer=no") >= 0;
            // The probe filter is cleared only when it was accepted; the context is destroyed
            // right after either way.
            if (enhancement) MpvNative.mpv_set_option_string(ctx, "vf", "");

            return new Probe(true, bluray, dvd, dvdNav, version, enhancement);
        }
        catch
        {
            return Unavailable;
        }
        finally
        {
            // Runs on every path after a non-null create, including early returns and exceptions,
            // so the probe context never leaks.
            MpvNative.TerminateDestroy(ctx);
        }
    }

    private static bool HasOption(IntPtr ctx, string name)
    {
        // option-info/<name>/type asks whether this build knows an option without setting it.
        var type = MpvNative.GetPropertyString(ctx, $"option-info/{name}/type");
        // Null or empty means this build does not register the option.
        return type is { Length: > 0 };
    }
}
