/*
 * Builds the sync folder paths, device labels and progress file names, and parses those file names
 * back. Paths run root/FenleNo2 Sync/account/progress, where the account folder is the user name
 * after NFC, lowercasing, replacing forbidden characters and trimming dots and spaces. FileName
 * joins label, device id and sequence with dots, and ParseFileName reads the parts from the right,
 * so a label containing dots still parses.
 */
namespace FenleNo.Core.ProgressSync;

public static class SyncNames
{
    public const string RootFolder = "FenleNo2 Sync";
    public const string ProgressFolder = "progress";
    public const string Readme = "README.txt";

    private const int LabelMax = 40;
    private const string Forbidden = "\\/:*?\"<>|";

    //// Directory where one device writes its own files
    public static string ProgressDir(string storageRoot, string userName)
    {
        // Trailing slashes on the root are dropped first, so "/mnt/" and "/mnt" with user "Ann"
        // both give "/mnt/FenleNo2 Sync/ann/progress".
        return storageRoot.TrimEnd('/') + '/' + RootFolder + '/' + AccountFolder(userName) + '/' + ProgressFolder;
    }

    public static string AccountDir(string storageRoot, string userName)
    {
        return storageRoot.TrimEnd('/') + '/' + RootFolder + '/' + AccountFolder(userName);
    }

    public static string RootDir(string storageRoot)
    {
        return storageRoot.TrimEnd('/') + '/' + RootFolder;
    }

    public static string AccountFolder(string userName)
    {
        // Lowercasing comes before sanitising, so "Ann" and "ANN" share one folder, and a name
        // made only of dots and spaces trims to empty and becomes "_".
        string folder = TrimDotsAndSpaces(Sanitize(Nfc(userName).ToLowerInvariant()));
        return folder.Length == 0 ? "_" : folder;
    }

    public static string DeviceLabel(string? name, string fallback)
    {
        // If the cleaned name is empty the fallback gets the same treatment, and that result may
        // itself be empty since no "_" is substituted here.
        string label = Cut(TrimDotsAndSpaces(Sanitize(Nfc(name ?? string.Empty))));
        if (label.Length > 0)
        {
            return label;
        }

        return Cut(TrimDotsAndSpaces(Sanitize(Nfc(fallback))));
    }

    public static string FileName(string label, string deviceId, long seq)
    {
        return label + '.' + deviceId + '.' + seq + ".json";
    }

    //// label.deviceId.seq.json -> (deviceId, seq, label)
    public static DeviceFile? ParseFileName(string name)
    {
        if (!name.EndsWith(".json", StringComparison.Ordinal))
        {
            return null;
        }

        string rest = name[..^5];

        //// the last part is the sequence number
        int dot = rest.LastIndexOf('.');
        if (dot < 0)
        {
            return null;
        }

        string digits = rest[(dot + 1)..];
        // At most 18 ASCII digits always fit in a long, so the parse below cannot overflow or meet
        // a non-ASCII digit.
        if (digits.Length == 0 || digits.Length > 18 || !IsAll(digits, IsDigit))
        {
            return null;
        }

        string head = rest[..dot];

        //// the device id is always the last fixed length part no matter what the label looks like
        int dot2 = head.LastIndexOf('.');
        string id = dot2 < 0 ? head : head[(dot2 + 1)..];
        if (id.Length != 32 || !IsAll(id, Uri.IsHexDigit))
        {
            return null;
        }

        string label = dot2 < 0 ? "" : head[..dot2];
        // Example: "Den.v2.<32 hex>.7.json" gives seq 7 and label "Den.v2", and lowercasing the id
        // makes hex case irrelevant.
        return new DeviceFile(id.ToLowerInvariant(), long.Parse(digits, System.Globalization.CultureInfo.InvariantCulture), label);
    }

    //// Normalised path of an item, no trailing slash
    public static string? ItemKey(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        string key = Nfc(path);
        // A lone "/" is kept, while "/a/b//" becomes "/a/b".
        while (key.Length > 1 && key.EndsWith('/'))
        {
            key = key[..^1];
        }

        return key;
    }

    private static string Nfc(string s)
    {
        //// Mac writes names in NFD, NAS folders stay NFC, the same item must keep one identity
        try
        {
            return s.IsNormalized(System.Text.NormalizationForm.FormC) ? s : s.Normalize(System.Text.NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            return s;
        }
    }

    private static string Sanitize(string s)
    {
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (char c in s)
        {
            // Control characters below space and DEL also become '_', so the length never changes.
            sb.Append(Forbidden.Contains(c) || c < ' ' || c == 127 ? '_' : c);
        }

        return sb.ToString();
    }

    private static string TrimDotsAndSpaces(string s)
    {
        return s.Trim(' ', '.');
    }

    private static string Cut(string s)
    {
        int count = 0;
        for (int i = 0; i < s.Length;)
        {
            // A surrogate pair counts once, so the cut never splits one, and the result is
            // retrimmed since the cut can expose a trailing dot or space.
            if (count == LabelMax)
            {
                return TrimDotsAndSpaces(s[..i]);
            }

            i += char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]) ? 2 : 1;
            count++;
        }

        return s;
    }

    private static bool IsDigit(char c) => c is >= '0' and <= '9';

    private static bool IsAll(string s, Func<char, bool> test)
    {
        foreach (char c in s)
        {
            if (!test(c))
            {
                return false;
            }
        }

        return true;
    }

    public sealed record DeviceFile(string DeviceId, long Seq, string Label);
}
