// Stands in for the backend's own store (its database and the accounts server behind it): accounts, sessions,
// devices, mounts, backups, API tokens, WebDAV users, webhooks and settings, all kept in memory for one run,
// plus the drive (Drive.cs) and the push-message hub. Codes that the real service would e-mail are written
// to outbox.txt in the working directory.
using System.Security.Cryptography;
using System.Threading.Channels;
using FenleNoSrv.Protos;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState(string deviceToken, string workDir, string root)
{
    public string DeviceToken { get; } = deviceToken;
    public string DeviceId { get; } = Guid.NewGuid().ToString("N");
    public Drive Drive { get; } = new(root, Path.Combine(workDir, "recycle"));
    public object Gate { get; } = new();

    public Dictionary<string, Account> Accounts { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Account? SignedIn { get; set; }
    /// <summary>Codes "sent by e-mail", by purpose and address.</summary>
    public Dictionary<string, string> MailedCodes { get; } = [];

    public SystemSettings Settings { get; set; } = new();
    public List<MountOption> Mounts { get; } = [];
    public HashSet<string> Mounted { get; } = [];
    public List<Backup> Backups { get; } = [];
    public List<TokenInfo> Tokens { get; } = [];
    public List<DavUser> DavUsers { get; } = [];
    public DavServerConfig DavConfig { get; set; } = new();
    public Dictionary<string, string> DavPasswords { get; } = [];
    public List<WebhookFile> Webhooks { get; } = [];

    private readonly List<Channel<FenleNoPushMessage>> _subscribers = [];
    private ulong _lastSession;

    public ulong NextSessionId() => ++_lastSession;

    public sealed partial class Account
    {
        public string UserName = "";
        public string Password = "";
        public string Email = "";
        public bool EmailConfirmed;
        public string? PendingTotpSecret;
        public string? TotpSecret;
        public List<string> RecoveryCodes = [];
        public List<Session> Sessions = [];
        public string? PendingEmail;
        /// <summary>The plan held, by id; null while unpaid. Only the test hook (Program.cs) sets it.</summary>
        public AccountPlan? Plan;
    }

    public string Mail(string purpose, string address)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        MailedCodes[purpose + ":" + address] = code;
        File.AppendAllText(Path.Combine(workDir, "outbox.txt"), $"{address}\t{purpose}\t{code}\n");
        return code;
    }

    /// <summary>True once, when <paramref name="code"/> is the one mailed for this purpose and address.</summary>
    public bool TakeMailedCode(string purpose, string address, string code)
    {
        var key = purpose + ":" + address;
        if (!MailedCodes.TryGetValue(key, out var sent) || sent != code) return false;
        MailedCodes.Remove(key);
        return true;
    }

    /// <summary>The device token, or the token of a session signed in on it.</summary>
    public bool Accepts(string? bearer)
    {
        if (string.IsNullOrEmpty(bearer)) return false;
        if (bearer == DeviceToken) return true;
        lock (Gate) return Accounts.Values.Any(a => a.Sessions.Any(s => s.Token == bearer));
    }

    public Account? FindByEmail(string email) =>
        Accounts.Values.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(a.UserName, email, StringComparison.OrdinalIgnoreCase));

    public ChannelReader<FenleNoPushMessage> Subscribe(CancellationToken ct)
    {
        var channel = Channel.CreateUnbounded<FenleNoPushMessage>();
        lock (_subscribers) _subscribers.Add(channel);
        ct.Register(() => { lock (_subscribers) _subscribers.Remove(channel); channel.Writer.TryComplete(); });
        return channel.Reader;
    }

    public void Publish(FenleNoPushMessage message)
    {
        lock (_subscribers)
            foreach (var s in _subscribers) s.Writer.TryWrite(message);
    }

    public void FileSystemChanged(string path) => Publish(new FenleNoPushMessage
    {
        MessageType = FenleNoPushMessage.Types.MessageType.FileSystemChanged,
        FileSystemChange = new FileSystemChange { Path = path },
    });
}

internal sealed record Session(ulong Id, string Token, DateTime CreatedAt)
{
    public DateTime LastUsedAt { get; set; } = CreatedAt;
}
