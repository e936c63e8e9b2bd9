// Stands in for the backend's reading of its config.toml: only http_port is used here.
using System.Text.RegularExpressions;

namespace FenleNo.Stubs.Backend;

internal static class ConfigToml
{
    public const int DefaultHttpPort = 29798;

    public static int HttpPort(string path)
    {
        if (!File.Exists(path)) return DefaultHttpPort;
        foreach (var line in File.ReadLines(path))
        {
            var m = Regex.Match(line, @"^\s*http_port\s*=\s*(\d+)");
            if (m.Success) return int.Parse(m.Groups[1].Value);
        }
        return DefaultHttpPort;
    }
}
