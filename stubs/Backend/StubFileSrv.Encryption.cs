// Stands in for the backend's encrypted folders. CreateEncryptedFolder makes a folder holding a key file with
// its password as a salted hash (PBKDF2), hidden from listings, so the folder stays encrypted when moved or
// renamed; its files stay plain on disk. An encrypted folder is locked until UnlockEncryptedFile is given its
// password (a folder made with savePassword starts unlocked) and again after LockEncryptedFile; the listing
// of a locked folder, or of any folder inside it, is refused. Unlocks last for this run.
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>The salts of the encrypted folders unlocked in this run.</summary>
    public HashSet<string> UnlockedSalts { get; } = [];
}

internal sealed partial class StubFileSrv
{
    private const string KeyFile = ".fenleno-key";
    private const int KeyIterations = 100_000;

    private static string Hash(string password, byte[] salt) =>
        Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password, salt, KeyIterations, HashAlgorithmName.SHA256, 32));

    /// <summary>The folder's salt and password hash, when it is an encrypted folder.</summary>
    private static (string Salt, string Hash)? KeyOf(string localFolder)
    {
        var file = Path.Combine(localFolder, KeyFile);
        if (!File.Exists(file)) return null;
        var parts = File.ReadAllText(file).Trim().Split(':');
        return parts.Length == 2 ? (parts[0], parts[1]) : null;
    }

    private bool IsLocked(string localFolder)
    {
        if (KeyOf(localFolder) is not { } key) return false;
        lock (state.Gate) return !state.UnlockedSalts.Contains(key.Salt);
    }

    /// <summary>The path, when neither it nor a folder above it is a locked encrypted folder.</summary>
    private string Unlocked(string path)
    {
        for (var p = path; ; p = Drive.Parent(p))
        {
            if (Directory.Exists(state.Drive.Local(p)) && IsLocked(state.Drive.Local(p)))
                throw Refused($"{p} is encrypted and locked");
            if (p.Trim('/').Length == 0) return path;
        }
    }

    private FenleNoFile WithEncryption(FenleNoFile file)
    {
        if (!file.IsDirectory) return file;
        file.CanCreateEncryptedFolder = true;
        var local = state.Drive.Local(file.FullPathName);
        if (KeyOf(local) is null) return file;
        var locked = IsLocked(local);
        file.FileEncryptionType = locked ? FileEncryptionType.Encrypted : FileEncryptionType.Unlocked;
        file.CanLock = !locked;
        return file;
    }

    public override Task<CreateFolderResult> CreateEncryptedFolder(CreateEncryptedFolderRequest request, ServerCallContext context)
    {
        if (request.Password.Length == 0)
            return Task.FromResult(new CreateFolderResult { Result = Fail("a password is required") });
        state.Drive.CreateFolder(request.ParentPath, request.FolderName);
        var salt = RandomNumberGenerator.GetBytes(16);
        var local = state.Drive.Local(Drive.Join(request.ParentPath, request.FolderName));
        File.WriteAllText(Path.Combine(local, KeyFile), Convert.ToHexString(salt) + ":" + Hash(request.Password, salt));
        if (request.SavePassword)
            lock (state.Gate) state.UnlockedSalts.Add(Convert.ToHexString(salt));
        state.FileSystemChanged(request.ParentPath);
        return Task.FromResult(new CreateFolderResult { Result = Ok() });
    }

    public override Task<FileOperationResult> UnlockEncryptedFile(UnlockEncryptedFileRequest request, ServerCallContext context)
    {
        if (KeyOf(state.Drive.Local(request.Path)) is not { } key)
            return Task.FromResult(Fail($"{request.Path} is not an encrypted folder"));
        var given = Hash(request.Password, Convert.FromHexString(key.Salt));
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(given), Convert.FromHexString(key.Hash)))
            return Task.FromResult(Fail("wrong password"));
        lock (state.Gate) state.UnlockedSalts.Add(key.Salt);
        state.FileSystemChanged(Drive.Parent(request.Path));
        var result = Ok();
        result.ResultFilePaths.Add(request.Path);
        return Task.FromResult(result);
    }

    public override Task<FileOperationResult> LockEncryptedFile(FileRequest request, ServerCallContext context)
    {
        if (KeyOf(state.Drive.Local(request.Path)) is not { } key)
            return Task.FromResult(Fail($"{request.Path} is not an encrypted folder"));
        lock (state.Gate) state.UnlockedSalts.Remove(key.Salt);
        state.FileSystemChanged(Drive.Parent(request.Path));
        return Task.FromResult(Ok());
    }
}
