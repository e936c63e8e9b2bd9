/*
 * Reads application versions from installer asset names and from the running assembly's
 * informational version, then orders them. Both sources feed ParseMarketing to get the numeric dot
 * segments, and an installer name must also match the requested architecture. CompareTo orders
 * versions by marketing numbers first and build counter second, and the four relational operators
 * delegate to it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// A comparable build version: marketing numbers plus the build counter that is the second half of
    /// the installer's asset name (<c>FenleNo2-&lt;major.minor.patch&gt;-&lt;build&gt;-windows-&lt;arch&gt;.exe</c>).
    /// </summary>
    public sealed record AppVersion(int[] Marketing, int Build) : IComparable<AppVersion>
    {
        /// <summary>
        /// The greedy first group still stops before the last "-digits-windows-" run, so "1.2.27"
        /// becomes the marketing text and "52848" the build.
        /// </summary>
        private static readonly Regex AssetPattern = new(
            @"^FenleNo2-(.+)-(\d+)-windows-(arm64|x64)\.exe$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>Parses the installer asset name a release publishes, e.g.
        /// <c>FenleNo2-1.2.27-52848-windows-arm64.exe</c>. Returns null if the name does not match
        /// <paramref name="wantedArch"/> exactly.</summary>
        public static AppVersion? FromInstallerAssetName(string assetName, string wantedArch)
        {
            var m = AssetPattern.Match(assetName);
            if (!m.Success)
            {
                return null;
            }

            if (!m.Groups[3].Value.Equals(wantedArch, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // A build number too long for an int fails TryParse, so the asset is rejected rather
            // than wrapped.
            if (!int.TryParse(m.Groups[2].Value, out var build))
            {
                return null;
            }

            var marketing = ParseMarketing(m.Groups[1].Value);
            // Marketing text with no leading numeric segment yields an empty array, and that name
            // is treated as unparseable.
            return marketing.Length == 0 ? null : new AppVersion(marketing, build);
        }

        /// <summary>The version this process was built as, read from the assembly's informational
        /// version in the form <c>&lt;major.minor.patch&gt;.&lt;build&gt;+&lt;hash&gt;</c>.</summary>
        public static AppVersion Current
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? assembly.GetName().Version?.ToString()
                    ?? "0.0.0.0";

                // Anything after '+' is build metadata such as a commit hash and takes no part in
                // ordering.
                var plus = informational.IndexOf('+');
                if (plus >= 0)
                {
                    informational = informational[..plus];
                }

                var parts = informational.Split('.');
                // For "1.2.27.52848" the first three parts become [1,2,27] and the fourth becomes
                // build 52848; with fewer parts the build is 0.
                if (parts.Length >= 4)
                {
                    var build = int.TryParse(parts[3], out var b) ? b : 0;
                    return new AppVersion(ParseMarketing(string.Join('.', parts[..3])), build);
                }

                return new AppVersion(ParseMarketing(informational), 0);
            }
        }

        /// <summary>
        /// Each segment keeps only its leading digits, and parsing stops at the first segment with
        /// none: "1.2-beta.3" gives [1,2,3], while "1.x.3" gives [1].
        /// </summary>
        private static int[] ParseMarketing(string text) => text
            .Split('.')
            .Select(part =>
            {
                var digits = new string(part.TakeWhile(char.IsAsciiDigit).ToArray());
                return int.TryParse(digits, out var value) ? value : -1;
            })
            .TakeWhile(value => value >= 0)
            .ToArray();

        /// <summary>
        /// A zero build is left out, so the result looks like "1.2.27".
        /// </summary>
        public string Display => Build > 0
            ? string.Join('.', Marketing) + "." + Build
            : string.Join('.', Marketing);

        public int CompareTo(AppVersion? other)
        {
            // Any version sorts after null.
            if (other is null)
            {
                return 1;
            }

            // Missing trailing segments count as zero, so [1,2] and [1,2,0] tie and the build
            // decides.
            var width = Math.Max(Marketing.Length, other.Marketing.Length);
            for (var i = 0; i < width; i++)
            {
                var left = i < Marketing.Length ? Marketing[i] : 0;
                var right = i < other.Marketing.Length ? other.Marketing[i] : 0;
                if (left != right)
                {
                    return left.CompareTo(right);
                }
            }

            return Build.CompareTo(other.Build);
        }

        public static bool operator <(AppVersion a, AppVersion b) => a.CompareTo(b) < 0;
        public static bool operator >(AppVersion a, AppVersion b) => a.CompareTo(b) > 0;
        public static bool operator <=(AppVersion a, AppVersion b) => a.CompareTo(b) <= 0;
        public static bool operator >=(AppVersion a, AppVersion b) => a.CompareTo(b) >= 0;
    }
}
