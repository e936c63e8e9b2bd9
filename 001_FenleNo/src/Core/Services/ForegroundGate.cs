using System;
using System.Collections.Generic;

namespace FenleNo.Core.Services;

/// <summary>
/// Delays UI mutations while the main window is inactive and runs them once, in
/// queue order, when it becomes active again. Only the most recent
/// <see cref="MaxDeferred"/> actions are kept.
/// </summary>
public static class ForegroundGate
{
    /// <summary>
    /// Starts true, so work posted before the first activation runs at once.
    /// </summary>
    public static bool IsActive { get; private set; } = true;
    private const int MaxDeferred = 256;
    private static readonly Queue<Action> Deferred = new();

    public static void Run(Action action)
    {
        if (IsActive)
        {
            action();
            return;
        }

        // When the queue is full, the oldest action is dropped; for example, the 257th deferral
        // loses the first.
        if (Deferred.Count >= MaxDeferred)
        {
            Deferred.Dequeue();
        }
        Deferred.Enqueue(action);
    }

    public static void SetActive(bool active)
    {
        IsActive = active;
        if (!active) return;

        // Snapshot, then clear, so actions queued during the flush are kept. One failure does not
        // stop the rest.
        var actions = Deferred.ToArray();
        Deferred.Clear();
        foreach (var deferred in actions)
        {
            try { deferred(); }
            catch (Exception ex) { App.LogException(ex); }
        }
    }

    public static void Discard()
    {
        Deferred.Clear();
    }
}
