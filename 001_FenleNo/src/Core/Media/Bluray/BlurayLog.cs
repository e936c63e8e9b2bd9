using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Gives libbluray's internal messages to the media log.
///
/// The detailed mask is used only while the media log is enabled, because
/// libbluray runs its own threads and writes a line for many calls.
/// </summary>
internal static class BlurayLog
{
    private static readonly object Gate = new();
    private static BlurayNative.DebugHandlerFn? _handler;
    private static string _lastKey = "";
    private static int _repeats;
    private const int RepeatInterval = 10000;

    // Consecutive duplicates are counted rather than repeated; a note is
    // written every RepeatInterval repeats and when a different line follows.

    /// <summary>
    /// Registers the message handler once and sets libbluray's debug mask.
    /// </summary>
    public static void Install()
    {
        lock (Gate)
        {
            // The mask is chosen once, so enabling the media log after this leaves it narrow.
            if (_handler is not null) return;

            // The static field keeps the delegate reachable while libbluray can call it.
            _handler = OnMessage;
            BlurayNative.bd_set_debug_handler(_handler);

            // A wide mask while the media log is on, a narrow one otherwise.
            BlurayNative.bd_set_debug_mask(MediaLog.IsEnabled ? 14656u : 2048u);
        }
    }

    private static void OnMessage(nint message)
    {
        var text = Marshal.PtrToStringUTF8(message)?.TrimEnd('\n', '\r');
        if (string.IsNullOrEmpty(text)) return;

        // Messages that differ only by their numbers are the same event.
        var key = string.Create(text.Length, text, static (span, source) =>
        {
            for (var i = 0; i < source.Length; i++)
                span[i] = char.IsAsciiDigit(source[i]) ? '#' : source[i];
        });

        lock (Gate)
        {
            if (key == _lastKey)
            {
                _repeats++;
                // Only every RepeatInterval-th repeat is written, with the running count.
                if (_repeats % RepeatInterval != 0) return;
                MediaLog.Write($"[libbluray] {text}  (repeated {_repeats:N0} times)");
                return;
            }
            if (_repeats > 0)
                MediaLog.Write($"[libbluray] ... previous line repeated {_repeats:N0} times");
            _lastKey = key;
            _repeats = 0;
        }

        // Written outside the lock, so a slow log never blocks another libbluray thread waiting on
        // Gate.
        MediaLog.Write("[libbluray] " + text);
    }
}
