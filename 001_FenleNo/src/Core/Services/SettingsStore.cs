/*
 * Keeps string key/value settings in memory, loaded once from a JSON file at construction. Every
 * Set rewrites the whole file under the same lock. The typed getters parse the stored string and
 * return the fallback when the key is missing or unparsable. The typed setters write bools as
 * "true"/"false" and doubles in round-trip invariant form, which GetDouble reads back.
 */
using System.Globalization;
using System.Text.Json;

namespace FenleNo.Core.Services;

/// <summary>
/// Local UI preferences, kept as string key/value pairs in a JSON file.
/// </summary>
public sealed class SettingsStore
{
    private static readonly string FilePath =
        Path.Combine(BackendService.WorkingDirectory, "ui-settings.json");

    private readonly Dictionary<string, string> _values = [];
    private readonly object _gate = new();

    public SettingsStore()
    {
        Load();
    }

    public string Get(string key, string fallback = "")
    {
        lock (_gate) return _values.TryGetValue(key, out var v) ? v : fallback;
    }

    public bool GetBool(string key, bool fallback = false)
    {
        return bool.TryParse(Get(key), out var value) ? value : fallback;
    }

    public int GetInt(string key, int fallback = 0)
    {
        // Parses with the current culture, unlike GetDouble.
        return int.TryParse(Get(key), out var value) ? value : fallback;
    }

    public double GetDouble(string key, double fallback = 0)
    {
        return double.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
            ? value : fallback;
    }

    public void Set(string key, string value)
    {
        lock (_gate)
        {
            _values[key] = value;
            // Saving inside the lock keeps concurrent writers from interleaving file writes. A
            // failed write is ignored, so the value lives only in memory.
            Save();
        }
    }

    /// <summary>Every stored value.</summary>
    public List<KeyValuePair<string, string>> Snapshot()
    {
        // A copy, so callers can enumerate it while others call Set.
        lock (_gate) return [.. _values];
    }

    public void Set(string key, bool value) => Set(key, value ? "true" : "false");
    public void Set(string key, int value) => Set(key, value.ToString());
    public void Set(string key, double value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

    private void Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return;
            // A missing, unreadable or malformed file leaves the store empty, so every getter
            // returns its fallback.
            var parsed = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
            if (parsed is null) return;
            foreach (var pair in parsed) _values[pair.Key] = pair.Value;
        }
        catch { }
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(BackendService.WorkingDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(
                _values, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
    }
}
