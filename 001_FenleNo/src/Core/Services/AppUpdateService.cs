using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using FenleNo.Core.Native;

namespace FenleNo.Core.Services;

public enum AppUpdatePhase
{
    Idle,
    Checking,
    Downloading,
    Verifying,
    Ready,
    Failed,
}

public enum AppUpdateCheckResult
{
    UpToDate,
    UpdateAvailable,
    CheckFailed,
}

/// <summary>A newer release whose installer asset fits this machine.</summary>
public sealed record AppRelease(AppVersion Version, string Notes, Uri InstallerUrl, string AssetName);

/// <summary>
/// Looks for newer releases of the app and installs one. The release list is read from the URL in
/// the "update.feedUrl" setting, in the form of a GitHub releases listing (a JSON array of
/// releases with tag_name, prerelease, body and assets); an installer is taken only by its asset
/// name for this architecture and is started only after its Authenticode signature checks out.
/// </summary>
public sealed class AppUpdateService
{
    private const string FeedKey = "update.feedUrl";
    private const string PrereleaseKey = "update.includePrereleases";
    private const string SkippedKey = "update.skippedVersion";
    private const string LastCheckedKey = "update.lastChecked";
    private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(24);

    private readonly SettingsStore _settings;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(10) };
    private CancellationTokenSource? _download;
    private string? _installerPath;

    public AppUpdateService(SettingsStore settings)
    {
        _settings = settings;
        if (DateTimeOffset.TryParse(settings.Get(LastCheckedKey), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var last))
            LastChecked = last;
    }

    /// <summary>Only a released build (one that carries a build number) updates itself.</summary>
    public static bool IsEligible => AppVersion.Current.Build > 0;

    public bool IncludePrereleases
    {
        get => _settings.GetBool(PrereleaseKey);
        set => _settings.Set(PrereleaseKey, value);
    }

    public AppRelease? AvailableUpdate { get; private set; }
    public AppUpdatePhase Phase { get; private set; }
    /// <summary>Download progress, 0 to 1.</summary>
    public double Progress { get; private set; }
    public string? Error { get; private set; }
    public DateTimeOffset? LastChecked { get; private set; }

    public event EventHandler? StateChanged;

    /// <summary>The start-up check, when the last one is a day old.</summary>
    public void Start() => CheckIfDue();

    /// <summary>Coming back to the foreground checks again once a day.</summary>
    public void CheckOnForeground() => CheckIfDue();

    private void CheckIfDue()
    {
        if (!IsEligible || Phase != AppUpdatePhase.Idle && Phase != AppUpdatePhase.Failed) return;
        if (LastChecked is { } last && DateTimeOffset.UtcNow - last < CheckInterval) return;
        _ = CheckAsync(interactive: false);
    }

    public Task<AppUpdateCheckResult> CheckInteractiveAsync() => CheckAsync(interactive: true);

    private async Task<AppUpdateCheckResult> CheckAsync(bool interactive)
    {
        SetPhase(AppUpdatePhase.Checking);
        try
        {
            var found = await FindNewestAsync().ConfigureAwait(false);
            LastChecked = DateTimeOffset.UtcNow;
            _settings.Set(LastCheckedKey, LastChecked.Value.ToString("O"));
            // A background check leaves out the version the user chose to skip.
            if (found != null && !interactive && found.Version.Display == _settings.Get(SkippedKey)) found = null;
            AvailableUpdate = found;
            SetPhase(AppUpdatePhase.Idle);
            return found != null ? AppUpdateCheckResult.UpdateAvailable : AppUpdateCheckResult.UpToDate;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            Error = ex.Message;
            SetPhase(AppUpdatePhase.Idle);
            return AppUpdateCheckResult.CheckFailed;
        }
    }

    private async Task<AppRelease?> FindNewestAsync()
    {
        var feed = _settings.Get(FeedKey);
        if (!Uri.TryCreate(feed, UriKind.Absolute, out var feedUri)) throw new InvalidOperationException("No update feed is set.");
        using var request = new HttpRequestMessage(HttpMethod.Get, feedUri);
        request.Headers.UserAgent.ParseAdd("FenleNo");
        using var response = await _http.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        var arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
        AppRelease? best = null;
        foreach (var release in doc.RootElement.EnumerateArray())
        {
            if (release.TryGetProperty("draft", out var draft) && draft.ValueKind == JsonValueKind.True) continue;
            if (!IncludePrereleases && release.TryGetProperty("prerelease", out var pre) && pre.ValueKind == JsonValueKind.True) continue;
            if (!release.TryGetProperty("assets", out var assets)) continue;
            foreach (var asset in assets.EnumerateArray())
            {
                var name = asset.GetProperty("name").GetString() ?? "";
                if (AppVersion.FromInstallerAssetName(name, arch) is not { } version) continue;
                if (version <= AppVersion.Current || best != null && version <= best.Version) continue;
                if (!Uri.TryCreate(asset.GetProperty("browser_download_url").GetString(), UriKind.Absolute, out var url)) continue;
                var notes = release.TryGetProperty("body", out var body) ? body.GetString() ?? "" : "";
                best = new AppRelease(version, notes, url, name);
            }
        }
        return best;
    }

    /// <summary>Downloads the available installer and checks its signature. The outcome is told
    /// through Phase (Ready or Failed) and Error, never by throwing. StateChanged is raised on the
    /// caller's context, as the update dialog that calls this shows the progress in its controls.</summary>
    public async Task DownloadAndVerifyAsync()
    {
        if (AvailableUpdate is not { } release) return;
        _download?.Dispose();
        _download = new CancellationTokenSource();
        var ct = _download.Token;
        Error = null;
        Progress = 0;
        SetPhase(AppUpdatePhase.Downloading);
        var path = Path.Combine(Path.GetTempPath(), "FenleNoUpdate", release.AssetName);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            using (var response = await _http.GetAsync(release.InstallerUrl, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? 0;
                await using var source = await response.Content.ReadAsStreamAsync(ct);
                await using var target = File.Create(path);
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, ct)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), ct);
                    done += read;
                    if (total > 0) { Progress = (double)done / total; StateChanged?.Invoke(this, EventArgs.Empty); }
                }
            }
            SetPhase(AppUpdatePhase.Verifying);
            var problem = await Task.Run(() => Authenticode.Verify(path), ct);
            if (problem != null)
            {
                File.Delete(path);
                Fail(problem);
                return;
            }
            _installerPath = path;
            SetPhase(AppUpdatePhase.Ready);
        }
        catch (OperationCanceledException)
        {
            TryDelete(path);
            SetPhase(AppUpdatePhase.Idle);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            TryDelete(path);
            Fail(ex.Message);
        }
    }

    /// <summary>Starts the verified installer; false (with Error set) when it could not start.</summary>
    public bool StartInstaller()
    {
        if (Phase != AppUpdatePhase.Ready || _installerPath is null) { Error = null; return false; }
        try
        {
            Process.Start(new ProcessStartInfo(_installerPath) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            Error = ex.Message;
            return false;
        }
    }

    public void CancelDownload() => _download?.Cancel();

    /// <summary>Background checks stop offering this version.</summary>
    public void SkipAvailableVersion()
    {
        if (AvailableUpdate is { } release) _settings.Set(SkippedKey, release.Version.Display);
        AvailableUpdate = null;
        SetPhase(AppUpdatePhase.Idle);
    }

    private void Fail(string message)
    {
        Error = message;
        SetPhase(AppUpdatePhase.Failed);
    }

    private void SetPhase(AppUpdatePhase phase)
    {
        Phase = phase;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
