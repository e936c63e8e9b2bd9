using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Models;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// Tells whether a given upload finished, from the backend's upload-queue changes fed into
    /// <see cref="Record"/>.
    /// </summary>
    public static class CloudUploadWatcher
    {
        /// <summary>Whether the backend reached a final state for an upload made through the mount.</summary>
        public enum Outcome
        {
            /// <summary>The file is in the cloud and its placeholder can be dehydrated.</summary>
            Finished,
            /// <summary>It was cancelled, paused, ignored, or failed outright. Nothing to dehydrate.</summary>
            Failed,
        }
        private sealed record Waiter(string FileName, TaskCompletionSource<Outcome> Completion);

        // Concurrent collections because recording and waiting callers may run on different threads.
        private static readonly ConcurrentDictionary<Guid, Waiter> Waiters = new();
        private static readonly ConcurrentDictionary<string, (Outcome Outcome, DateTime At)> Settled = new();

        // A finish that lands before anyone asks must still be answered, but only for a limited time.
        private static readonly TimeSpan SettledTtl = TimeSpan.FromMinutes(5);

        /// <summary>Feed the backend's upload-queue changes in.</summary>
        public static void Record(IEnumerable<UploadTask> changes)
        {
            foreach (var task in changes)
            {
                var outcome = TerminalOutcome(task.Status);
                // Non-terminal statuses and tasks without a destination are ignored.
                if (outcome is not { } verdict || string.IsNullOrEmpty(task.DestinationPath))
                {
                    continue;
                }

                // UploadTask carries no local path, so waiters are matched by file name.
                var matched = false;
                foreach (var (id, waiter) in Waiters)
                {
                    // The ordinal suffix match is not bounded by a separator, so a waiter for
                    // "a.txt" also matches ".../data.txt". Every matching waiter is completed.
                    if (task.DestinationPath.EndsWith(waiter.FileName, StringComparison.Ordinal))
                    {
                        // TryRemove lets only one Record call complete a given waiter.
                        if (Waiters.TryRemove(id, out _))
                        {
                            waiter.Completion.TrySetResult(verdict);
                        }
                        matched = true;
                    }
                }

                if (!matched)
                {
                    // The finish can beat the caller's own wait on a small file.
                    Prune();
                    // This is keyed by the last path segment. A later outcome for the same name
                    // overwrites an earlier one.
                    Settled[NameOf(task.DestinationPath)] = (verdict, DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Resolves when the backend finishes or fails the upload matching <paramref name="fileName"/>.
        /// Returns null when <paramref name="ct"/> is cancelled or <paramref name="timeout"/> (two hours
        /// by default) elapses first, meaning the outcome is still unknown.
        /// </summary>
        public static async Task<Outcome?> AwaitCompletionAsync(string fileName, CancellationToken ct, TimeSpan? timeout = null)
        {
            Prune();
            // The lookup uses the exact fileName and consumes the entry, so only the first caller
            // for that name receives it.
            if (Settled.TryRemove(fileName, out var already))
            {
                return already.Outcome;
            }

            var id = Guid.NewGuid();
            // Asynchronous continuations keep the awaiting caller from running inline inside
            // Record's loop.
            var waiter = new Waiter(fileName, new TaskCompletionSource<Outcome>(TaskCreationOptions.RunContinuationsAsynchronously));
            Waiters[id] = waiter;
            using var deadlineCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            deadlineCts.CancelAfter(timeout ?? TimeSpan.FromHours(2));

            try
            {
                // Either cancellation or the deadline cancels the completion, which surfaces as
                // OperationCanceledException and then null.
                await using (deadlineCts.Token.Register(() => waiter.Completion.TrySetCanceled()).ConfigureAwait(false))
                {
                    return await waiter.Completion.Task.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            finally
            {
                // cancelled/timed-out caller id never completes
                Waiters.TryRemove(id, out _);
            }
        }

        /// <summary>
        /// Skipped counts as finished, and Pause counts as failed.
        /// </summary>
        private static Outcome? TerminalOutcome(UploadStatus status) => status switch
        {
            UploadStatus.Finish => Outcome.Finished,
            UploadStatus.Skipped => Outcome.Finished,
            UploadStatus.Cancelled => Outcome.Failed,
            UploadStatus.Pause => Outcome.Failed,
            UploadStatus.Ignored => Outcome.Failed,
            UploadStatus.Error => Outcome.Failed,
            UploadStatus.FatalError => Outcome.Failed,
            _ => null,
        };

        private static string NameOf(string path)
        {
            var slash = path.LastIndexOfAny(['/', '\\']);
            return slash < 0 ? path : path[(slash + 1)..];
        }

        private static void Prune()
        {
            var now = DateTime.UtcNow;
            foreach (var (name, entry) in Settled)
            {
                // Entries older than five minutes are dropped. Pruning runs only from an unmatched
                // Record or from AwaitCompletionAsync.
                if (now - entry.At > SettledTtl)
                {
                    Settled.TryRemove(name, out _);
                }
            }
        }
    }
}
