/*
 * Turns player start, progress and stop callbacks into server reports, but only for media sources
 * that were registered with their item, media-source and play-session IDs. Each callback looks up
 * its target under a lock and appends an asynchronous report to one task chain. Reports therefore
 * run one after another on the thread pool, in the order the callbacks arrived. A failed report is
 * logged, and the chain carries on with the next one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.MediaClient;

// Reports playback of registered media sources to the server, one report at a time.
public sealed class MediaPlaybackSession : IMediaPlaybackObserver
{
    private readonly EmbyJellyfinClient _client;
    private readonly Dictionary<MediaSource, Target> _targets = new();
    private readonly object _gate = new();
    private Task _chain = Task.CompletedTask;

    public MediaPlaybackSession(EmbyJellyfinClient client)
    {
        _client = client;
    }

    // Fires after each PlaybackStopped report.
    public event EventHandler? Reported;

    /// <summary>
    /// A second registration for the same source replaces the earlier target, and later callbacks
    /// use the new IDs.
    /// </summary>
    public void Register(MediaSource source, Target target)
    {
        lock (_gate)
            _targets[source] = target;
    }

    public void OnStarted(MediaSource source, double positionSeconds, int? audioStreamIndex, int? subtitleStreamIndex)
    {
        // The target is captured at callback time, so a later Register for this source does not
        // change a report that is already queued. Sources that were never registered produce no
        // report.
        var target = Resolve(source);
        if (target is null)
            return;

        Enqueue(async () => await _client.ReportPlaybackStartAsync(
            target.ItemId, Ticks(positionSeconds), target.MediaSourceId, target.PlaySessionId,
            audioStreamIndex, subtitleStreamIndex ?? -1));
    }

    public void OnProgress(MediaSource source, double positionSeconds, bool paused,
                           int? audioStreamIndex, int? subtitleStreamIndex)
    {
        var target = Resolve(source);
        if (target is null)
            return;

        Enqueue(async () => await _client.ReportPlaybackProgressAsync(
            target.ItemId, Ticks(positionSeconds), paused, target.MediaSourceId, target.PlaySessionId,
            audioStreamIndex, subtitleStreamIndex ?? -1));
    }

    public void OnStopped(MediaSource source, double positionSeconds, int? audioStreamIndex, int? subtitleStreamIndex)
    {
        var target = Resolve(source);
        if (target is null)
            return;

        // Reported is raised only when the stopped report completes without throwing. A failure
        // jumps to the logging catch in Enqueue and skips the event.
        Enqueue(async () =>
        {
            await _client.ReportPlaybackStoppedAsync(
                target.ItemId, Ticks(positionSeconds), target.MediaSourceId, target.PlaySessionId,
                audioStreamIndex, subtitleStreamIndex ?? -1);
            Reported?.Invoke(this, EventArgs.Empty);
        });
    }

    private Target? Resolve(MediaSource source)
    {
        lock (_gate)
            return _targets.TryGetValue(source, out var target) ? target : null;
    }

    /// <summary>
    /// Positions go to the server in 100-nanosecond ticks: 12.5 s becomes 125,000,000, and a
    /// negative position is clamped to 0.
    /// </summary>
    private static long Ticks(double seconds) => (long)(Math.Max(0, seconds) * 10_000_000);

    // PlaybackStart, PlaybackProgress and PlaybackStopped must arrive in order.
    private void Enqueue(Func<Task> work)
    {
        lock (_gate)
        {
            // The async lambda makes ContinueWith return a task of a task. Unwrap makes the chain
            // wait for the report to finish rather than just start, so the next report cannot
            // overtake it.
            _chain = _chain.ContinueWith(
                async _ =>
                {
                    try { await work(); }
                    catch (Exception e) { MediaLog.Write("[mediaclient] report failed: " + e.Message); }
                },
                CancellationToken.None,
                TaskContinuationOptions.None,
                TaskScheduler.Default).Unwrap();
        }
    }

    public sealed record Target(string ItemId, string MediaSourceId, string PlaySessionId);
}
