using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace FenleNo.Tests.Shell;

/// <summary>
/// Loc.T shows the key itself when Strings/en-US/Resources.resw has no entry, and string.Format
/// silently drops the arguments a value has no placeholder for. The keys and calls are read from
/// the app's source tree, so a missing or short string fails here.
/// </summary>
public class StringResourcesTests
{
    private static readonly string SrcDir = Path.Combine(RepoRoot(), "001_FenleNo", "src");

    private static readonly Dictionary<string, string> Resources =
        XDocument.Load(Path.Combine(SrcDir, "Strings", "en-US", "Resources.resw")).Root!
            .Elements("data").ToDictionary(d => (string)d.Attribute("name")!, d => (string?)d.Element("value") ?? "");

    [Fact]
    public void EveryLiteralKeyHasAnEntry()
    {
        var missing = Sources()
            .SelectMany(s => Calls(s.Text, "Loc.T(").Select(c => (s.File, Key: Keys(Args(c)[0]))))
            .SelectMany(c => c.Key.Select(k => $"{c.File}: {k}"))
            .Where(k => !Resources.ContainsKey(k[(k.LastIndexOf(": ") + 2)..]))
            .Distinct().ToList();
        Assert.True(missing.Count == 0, "No resw entry for:\n" + string.Join("\n", missing));
    }

    [Fact]
    public void FormattedValuesCarryEveryArgument()
    {
        var shortValues = new List<string>();
        foreach (var (file, text) in Sources())
        foreach (var call in Calls(text, "string.Format("))
        {
            var args = Args(call);
            int at = args[0].Contains("Loc.T(") ? 0 : args.Count > 1 && args[1].Contains("Loc.T(") ? 1 : -1;
            if (at < 0) continue;
            int supplied = args.Count - at - 1;
            foreach (var loc in Calls(args[at], "Loc.T("))
            foreach (var key in Keys(Args(loc)[0]))
                if (Resources.TryGetValue(key, out var value) && Placeholders(value) < supplied)
                    shortValues.Add($"{file}: {key} takes {supplied}, \"{value}\" has {Placeholders(value)}");
        }
        Assert.True(shortValues.Count == 0, string.Join("\n", shortValues.Distinct()));
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "FenleNo.slnx"))) dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("FenleNo.slnx not found above the test assembly");
    }

    private static IEnumerable<(string File, string Text)> Sources() =>
        Directory.EnumerateFiles(SrcDir, "*.cs", SearchOption.AllDirectories)
            .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}")
                     && !f.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}"))
            .Select(f => (Path.GetRelativePath(SrcDir, f), File.ReadAllText(f)));

    /// <summary>The argument text of each call that starts with <paramref name="head"/> (ending in "(").</summary>
    private static IEnumerable<string> Calls(string text, string head)
    {
        for (int i = text.IndexOf(head, StringComparison.Ordinal); i >= 0; i = text.IndexOf(head, i + 1, StringComparison.Ordinal))
        {
            int open = i + head.Length - 1, depth = 0;
            for (int j = open; j < text.Length; j++)
            {
                j = SkipLiteral(text, j);
                if (text[j] == '(') depth++;
                else if (text[j] == ')' && --depth == 0) { yield return text[(open + 1)..j]; break; }
            }
        }
    }

    /// <summary>Top-level comma-separated arguments.</summary>
    private static List<string> Args(string argText)
    {
        var args = new List<string>();
        int depth = 0, start = 0;
        for (int j = 0; j < argText.Length; j++)
        {
            j = SkipLiteral(argText, j);
            char c = argText[j];
            if (c is '(' or '[' or '{') depth++;
            else if (c is ')' or ']' or '}') depth--;
            else if (c == ',' && depth == 0) { args.Add(argText[start..j].Trim()); start = j + 1; }
        }
        args.Add(argText[start..].Trim());
        return args;
    }

    /// <summary>At a quote, the index of its closing quote; elsewhere <paramref name="j"/> itself.</summary>
    private static int SkipLiteral(string s, int j)
    {
        char q = s[j];
        if (q != '"' && q != '\'') return j;
        for (int k = j + 1; k < s.Length; k++)
        {
            if (s[k] == '\\') k++;
            else if (s[k] == q) return k;
        }
        return s.Length - 1;
    }

    /// <summary>
    /// The string literals of a key argument (both arms of a ternary); an interpolated key, or a
    /// literal that is only a prefix ("FileType_" + kind), names no whole key.
    /// </summary>
    private static IEnumerable<string> Keys(string keyArg) =>
        keyArg.StartsWith('$') ? [] :
        Regex.Matches(keyArg, "\"([^\"\\\\]*)\"(?!\\s*\\+)").Select(m => m.Groups[1].Value).Where(k => k.Length > 0);

    private static int Placeholders(string value) =>
        Regex.Matches(value, @"(?<!\{)\{(\d+)[^}]*\}").Select(m => int.Parse(m.Groups[1].Value) + 1).DefaultIfEmpty(0).Max();
}
