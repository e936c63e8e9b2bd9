using System.Text.Json;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// MEDIA CLIENT page-size preferences — app-wide static backed by
// SettingsStore. Settings controls and the library toolbar's own picker
// write through here; a change fires LibraryPageSizeChanged so the others
// resync without a restart.
public static class MediaClientPrefs
{
    private const string PageSizeKey = "mediaclient.libraryPageSize";

    private static SettingsStore? _settings;
    private static bool _loaded;

    public static void Initialize(SettingsStore settings)
    {
        // The first store passed in wins; later calls keep it.
        if (_settings is null) _settings = settings;
        if (_loaded) return;
        _loaded = true;
        // Load runs once; a missing, non-numeric or off-ladder value falls back to Default.
        _libraryPageSize = int.TryParse(_settings?.Get(PageSizeKey, ""), out int n)
            ? FenleNo.Core.MediaClient.LibraryPageSize.Sanitize(n)
            : FenleNo.Core.MediaClient.LibraryPageSize.Default;
    }

    private static int _libraryPageSize = FenleNo.Core.MediaClient.LibraryPageSize.Default;
    public static int LibraryPageSize
    {
        get => _libraryPageSize;
        set
        {
            int clean = FenleNo.Core.MediaClient.LibraryPageSize.Sanitize(value);
            // Unchanged values neither write nor raise the event, so listeners that set this in
            // their handler don't loop.
            if (clean == _libraryPageSize) return;
            _libraryPageSize = clean;
            _settings?.Set(PageSizeKey, clean.ToString());
            // Raised with a null sender since the class is static.
            LibraryPageSizeChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    public static event EventHandler? LibraryPageSizeChanged;
}
