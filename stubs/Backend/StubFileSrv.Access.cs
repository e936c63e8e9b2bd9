// Stands in for the backend's gRPC service FenleNoFileSrv: API tokens and the WebDAV server's settings and
// users, kept in memory. No WebDAV server is run.
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    // ---- API tokens ----

    public override Task<ListTokensResult> ListTokens(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new ListTokensResult();
            result.Tokens.Add(state.Tokens.Select(t => t.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<TokenInfo> CreateToken(CreateTokenRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var token = new TokenInfo
            {
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                RootDir = request.RootDir,
                FriendlyName = request.FriendlyName,
                Permissions = request.Permissions,
                EnableGrpcLog = request.EnableGrpcLog,
                EnableStreamFileLog = request.EnableStreamFileLog,
            };
            if (request.ExpiresIn != 0) token.ExpiresIn = request.ExpiresIn;
            state.Tokens.Add(token);
            return Task.FromResult(token.Clone());
        }
    }

    public override Task<TokenInfo> ModifyToken(ModifyTokenRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var token = state.Tokens.FirstOrDefault(t => t.Token == request.Token) ?? throw NotFound("token");
            token.RootDir = request.RootDir;
            token.FriendlyName = request.FriendlyName;
            token.Permissions = request.Permissions;
            token.EnableGrpcLog = request.EnableGrpcLog;
            token.EnableStreamFileLog = request.EnableStreamFileLog;
            if (request.ExpiresIn == 0) token.ClearExpiresIn();
            else token.ExpiresIn = request.ExpiresIn;
            return Task.FromResult(token.Clone());
        }
    }

    public override Task<Empty> RemoveToken(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Tokens.RemoveAll(t => t.Token == request.Value) == 0) throw NotFound("token");
            return Task.FromResult(None);
        }
    }

    // ---- WebDAV server ----

    public override Task<DavServerConfig> GetDavServerConfig(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var config = state.DavConfig.Clone();
            config.Users.Clear();
            config.Users.Add(state.DavUsers.Select(u => u.Clone()));
            return Task.FromResult(config);
        }
    }

    public override Task<Empty> SetDavServerConfig(ModifyDavServerConfigRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var c = state.DavConfig;
            c.DavServerEnabled = request.EnableDavServer;
            c.EnableFenlenoAccount = request.EnableFenlenoAccount;
            c.FenlenoAccountRootPath = request.FenlenoAccountRootPath;
            c.FenlenoAccountReadOnly = request.FenlenoAccountReadOnly;
            c.EnableAnonymousAccess = request.EnableAnonymousAccess;
            c.AnonymousRootPath = request.AnonymousRootPath;
            c.AnonymousReadOnly = request.AnonymousReadOnly;
            c.EnableAccessLog = request.EnableAccessLog;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> AddDavUser(AddDavUserRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.DavUsers.Any(u => u.UserName == request.UserName)) throw Exists(request.UserName);
            state.DavUsers.Add(new DavUser
            {
                UserName = request.UserName,
                RootPath = request.RootPath,
                ReadOnly = request.ReadOnly,
                Enabled = request.Enabled,
                Guest = request.Guest,
            });
            state.DavPasswords[request.UserName] = request.Password;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ModifyDavUser(ModifyDavUserRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var user = state.DavUsers.FirstOrDefault(u => u.UserName == request.UserName) ?? throw NotFound(request.UserName);
            user.RootPath = request.RootPath;
            user.ReadOnly = request.ReadOnly;
            user.Enabled = request.Enabled;
            user.Guest = request.Guest;
            if (request.HasPassword) state.DavPasswords[user.UserName] = request.Password;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> RemoveDavUser(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.DavUsers.RemoveAll(u => u.UserName == request.Value) == 0) throw NotFound(request.Value);
            state.DavPasswords.Remove(request.Value);
            return Task.FromResult(None);
        }
    }

    public override Task<DavUser> GetDavUser(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult((state.DavUsers.FirstOrDefault(u => u.UserName == request.Value) ?? throw NotFound(request.Value)).Clone());
    }
}
