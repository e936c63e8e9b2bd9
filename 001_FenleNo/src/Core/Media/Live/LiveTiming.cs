using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// The platform-free heart of the live track's timing model, mirroring
/// the native <c>LiveTiming</c> and the web <c>live-timing.js</c>: the engine streams
/// cues stamped at their *signal* position, the player applies a personal per-source
/// <i>offset</i>, and an edit re-marks as a <i>shift</i> that never changes the owner's
/// offset. Everything here is pure so the cross-surface parity fixture pins it exactly.
/// </summary>
public static class LiveTiming
{
    /// <summary>The default latency compensation, in seconds.</summary>
    public const double DefaultOffset = 0.4;

    /// <summary>Offset choices, in milliseconds: −500 … +500 at 50-ms steps (negative =
    /// early). Kept under the native picker's 1-second wheel range.</summary>
    public static readonly IReadOnlyList<int> ChoicesMs = Enumerable.Range(0, 21).Select(i => -500 + (i * 50)).ToArray();

    /// <summary>Normalize a custom endpoint as the preset picker keeps it: trimmed,
    /// trailing slashes removed, lowercased (Rust side reads the keyring account under
    /// this exact form).</summary>
    public static string NormalizeEndpoint(string? endpoint) => (endpoint ?? "").Trim().TrimEnd('/').ToLowerInvariant();

    /// <summary>The offset key of the on-device engine.</summary>
    public static string OnDeviceKey(string? whisperModelId) => "ondevice:whisper:" + (whisperModelId ?? "").Trim();

    /// <summary>The offset key of a custom OpenAI-compatible endpoint.</summary>
    public static string RemoteKey(string? endpoint, string? model)
        => "remote:" + NormalizeEndpoint(endpoint) + "|" + (model ?? "").Trim();

    /// <summary>The offset key of the <i>currently configured</i> live source.</summary>
    public static string Key(bool remote, string? whisperModelId, string? endpoint, string? model)
        => remote ? RemoteKey(endpoint, model) : OnDeviceKey(whisperModelId);

    /// <summary>The personal offset of a source, in seconds (player only).</summary>
    public static double Offset(IReadOnlyDictionary<string, double> map, string key)
        => map.TryGetValue(key, out var o) ? o : DefaultOffset;

    /// <summary>Snap a free-form source offset to the nearest 50-ms choice, in
    /// milliseconds, so the click-to-type field shows the same positions as clicking
    /// −/+ through the range.</summary>
    public static int NearestChoiceMs(double seconds)
    {
        // Rounds half to even (Math.Round default), so 0.0125 s gives 12 ms, not 13; values past
        // ±0.5 s clamp to the nearest end choice, e.g. 0.8 s snaps to 500.
        var ms = (int)Math.Round(seconds * 1000);
        // On a tie MinBy keeps the first, i.e. lower, choice: 25 ms is equally far from 0 and 50
        // and yields 0.
        return ChoicesMs.MinBy(c => Math.Abs(c - ms));
    }

    /// <summary>Parse the offsets-map setting. Valid-but-nonsense JSON (e.g. <c>[]</c>)
    /// yields an empty map — identical on every surface.</summary>
    public static Dictionary<string, double> ParseMap(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            var doc = JsonSerializer.Deserialize<Dictionary<string, double>>(json);
            // Non-finite values are dropped per entry, so one bad offset does not discard the rest
            // of the map.
            return doc == null ? [] : doc.Where(p => double.IsFinite(p.Value)).ToDictionary(p => p.Key, p => p.Value);
        }
        catch (JsonException)
        {
            // Wrong-shaped JSON such as an array or non-numeric values throws here and lands as an
            // empty map, matching the other surfaces.
            return [];
        }
    }

    /// <summary>Serialize the map with sorted keys so a roundtrip is byte-identical.</summary>
    public static string SerializeMap(IReadOnlyDictionary<string, double> map)
        => JsonSerializer.Serialize(new SortedDictionary<string, double>(map.ToDictionary(p => p.Key, p => p.Value), StringComparer.Ordinal));

    /// <summary>One-time migration (idempotent): the single legacy offsets fold into
    /// their keys under <i>insert-if-absent</i>, so a second run — or a surface that
    /// already migrated — changes nothing.</summary>
    public static Dictionary<string, double> Migrate(
        IReadOnlyDictionary<string, double> map, double? legacyOnDevice, string onDeviceKey, double? legacyRemote, string remoteKey)
    {
        // Copies into a new dictionary so the caller's map is left untouched.
        var m = map.ToDictionary(p => p.Key, p => p.Value);
        // A non-finite legacy value is skipped rather than written as an offset.
        if (legacyOnDevice is { } on && double.IsFinite(on))
        {
            // TryAdd keeps an existing per-source value, which is what makes a second run a no-op.
            m.TryAdd(onDeviceKey, on);
        }

        if (legacyRemote is { } re && double.IsFinite(re))
        {
            m.TryAdd(remoteKey, re);
        }

        return m;
    }

    /// <summary>Parse a legacy single-offset string: finite numbers only — "NaN"/"∞"
    /// must not read as a value.</summary>
    public static double? ParseLegacy(string? stored)
        => double.TryParse(stored, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d) ? d : null;

    /// <summary>The cache-window shift for a changed offset, in seconds, or <c>null</c>
    /// (no key match, no recorded offset for the replayed window, or the change rounds
    /// away). The cached cues were stamped at their *signal* position, so when the
    /// offset changes each drops by the change in the offset actually applied to them.</summary>
    public static double? CacheShift(string recordedKey, double? recordedOffset, string key, double offset)
    {
        // A replayed window recorded under another source, or with no offset on record, cannot be
        // shifted; an empty key never matches, even against an empty recorded key.
        if (string.IsNullOrEmpty(key) || recordedKey != key || recordedOffset is null)
        {
            return null;
        }

        // Rounding to milliseconds first stops float noise from reading as a move: 0.45 − 0.4
        // gives 0.04999… and becomes 0.05.
        var delta = Math.Round(offset - recordedOffset.Value, 3);
        // A change under one millisecond counts as no shift, so callers get null rather than a
        // zero move.
        return Math.Abs(delta) >= 0.001 ? delta : null;
    }

    /// <summary>A secret's account name: <c>"{kind}::{endpoint}"</c> in the
    /// normalized endpoint form — the Rust side reads exactly this name, so the
    /// normalization must stay identical.</summary>
    public static string SecretName(string kind, string? endpoint) => kind + "::" + NormalizeEndpoint(endpoint);
}
