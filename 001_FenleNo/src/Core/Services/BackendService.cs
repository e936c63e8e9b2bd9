using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenleNo.Core.Native;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// Launches the backend in-process and retrieves its auto-generated device token.
    ///
    /// This runs from WorkingDirectory (%LOCALAPPDATA%\FenleNo.WinUI), where the backend keeps
    /// its config.toml and writes device_token.txt. This class seeds config.toml with the default
    /// port when it is missing and reads back the port actually configured.
    /// </summary>
    public sealed class BackendService
    {
        public const int DefaultHttpPort = 29798;
        public const int DefaultHttpsPort = 29799;

        public bool IsRunning { get; private set; }
        public int EffectiveHttpPort { get; private set; } = DefaultHttpPort;
        public string DeviceToken { get; private set; } = "";

        /// <summary>
        /// Rewrite a URL template for the port this run actually serves on.
        /// Tokens: {SCHEME} (http) and {HOST} (127.0.0.1:&lt;port&gt;). A result without a
        /// scheme gets "http://" prepended.
        /// </summary>
        public string ResolveHttpUrl(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return "";
            }

            // Only loopback over plain http is produced, because {SCHEME} always becomes "http".
            var host = $"127.0.0.1:{EffectiveHttpPort}";
            var resolved = template
                .Replace("{SCHEME}", "http")
                .Replace("{HOST}", host);

            if (!resolved.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !resolved.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return $"http://{host}{resolved}";
            }

            return resolved;
        }

        public static string WorkingDirectory { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleNo.WinUI");

        public async Task<string> StartAsync(TimeSpan timeout)
        {
            Directory.CreateDirectory(WorkingDirectory);
            // This must run before the port probe, since it sets EffectiveHttpPort, which the
            // probe and the wait loop use.
            EnsureConfigToml();

            // A repeat call while running skips the start and only waits for the token again.
            if (!IsRunning)
            {
                // Detect an existing backend before calling into the native side, so a busy port
                // is reported as its own error.
                if (IsPortInUse(EffectiveHttpPort))
                {
                    throw new BackendPortBusyException(EffectiveHttpPort);
                }

                // start_system_c starts the backend and returns; no explicit mount point is passed.
                var rc = CloudApiNative.start_system_c(WorkingDirectory, null, 1, 1, 1);
                if (rc != 0)
                {
                    throw new InvalidOperationException($"start_system_c failed with code {rc}.");
                }
                // This is set only after a zero return code, so a failed start leaves StopAsync as
                // a no-op.
                IsRunning = true;
            }

            var tokenPath = Path.Combine(WorkingDirectory, "device_token.txt");
            var deadline = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < deadline)
            {
                // Wait until the backend reports itself initialized, is listening, and has
                // written its token.
                if (CloudApiNative.system_initialized_c() == 1 && IsPortInUse(EffectiveHttpPort))
                {
                    var token = TryReadToken(tokenPath);
                    if (!string.IsNullOrEmpty(token))
                    {
                        DeviceToken = token;
                        return token;
                    }
                }

                // Each pass can also spend up to 300ms in the port probe, so the loop may overrun
                // the deadline by about half a second.
                await Task.Delay(200);
            }

            throw new TimeoutException(
                $"Backend did not become ready within {timeout.TotalSeconds:0}s " +
                $"(working dir: {WorkingDirectory}).");
        }

        public async Task StopAsync(TimeSpan grace)
        {
            if (!IsRunning)
            {
                return;
            }

            // shutdown_and_unmount_c is synchronous, so it runs off the caller's thread with a grace limit.
            await Task.WhenAny(Task.Run(CloudApiNative.shutdown_and_unmount_c), Task.Delay(grace));
            IsRunning = false;
        }

        /// <summary>
        /// Make the working config.toml usable: a missing file gets a seed with the default ports,
        /// and a config.toml without enable_https gets the key added under [webconfig].
        /// </summary>
        private void EnsureConfigToml()
        {
            var path = Path.Combine(WorkingDirectory, "config.toml");
            if (!File.Exists(path))
            {
                File.WriteAllText(path,
                    "[webconfig]\n" +
                    $"http_port = {DefaultHttpPort}\n" +
                    $"https_port = {DefaultHttpsPort}\n" +
                    "www_root = \"./wwwroot\"\n" +
                    "webdav_root = \"/\"\n" +
                    "webdav_readonly = false\n" +
                    "webdav_enable_guest = false\n" +
                    "enable_https = false\n");
                EffectiveHttpPort = DefaultHttpPort;
                return;
            }

            var lines = File.ReadAllLines(path).ToList();
            // The first http_port line anywhere in the file wins, whatever section it sits in. A
            // line starting with "#" does not match.
            var http = lines.Select(l => System.Text.RegularExpressions.Regex.Match(l, @"^\s*http_port\s*=\s*(\d+)"))
                .FirstOrDefault(m => m.Success);
            // int.Parse throws OverflowException when the digits exceed int range.
            EffectiveHttpPort = http is { Success: true } ? int.Parse(http.Groups[1].Value) : DefaultHttpPort;

            if (!lines.Any(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\s*enable_https\s*=")))
            {
                var idx = lines.FindIndex(l => l.TrimStart().StartsWith("[webconfig]"));
                // Without a [webconfig] header, the key is appended at the end of the file.
                lines.Insert(idx >= 0 ? idx + 1 : lines.Count, "enable_https = false");
                File.WriteAllLines(path, lines);
            }
        }

        /// <summary>Synchronous connect probe against loopback with a 300ms ceiling.</summary>
        private static bool IsPortInUse(int port)
        {
            try
            {
                using var client = new TcpClient();
                // This is true only if the connect completes within 300ms. A refused connect
                // faults the task, so Wait throws, and the catch turns that into false.
                return client.ConnectAsync("127.0.0.1", port).Wait(300);
            }
            catch
            {
                return false;
            }
        }

        private static string TryReadToken(string path)
        {
            try
            {
                // Trimming drops a trailing newline. An empty file reads as "no token yet", so
                // polling continues.
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            }
            catch
            {
                return "";
            }
        }
    }
}
