// Stands in for the backend's check of the device token: every call must carry "authorization: Bearer <token>"
// (the token written to device_token.txt, or one that a sign-in on this device issued), except the account-entry calls the app makes before it has one
// signed in (login, register, password reset, 2FA reset by e-mail). Others are refused with Unauthenticated.
using Grpc.Core;
using Grpc.Core.Interceptors;

namespace FenleNo.Stubs.Backend;

internal sealed class DeviceTokenInterceptor(BackendState state) : Interceptor
{
    private static readonly HashSet<string> Open =
    [
        "GetToken", "Login", "LoginWith2FA", "LoginWithThirdPartyAccount", "Register",
        "SendResetAccountEmail", "ResetAccount", "SendDisable2FAEmail", "Disable2FAByEmail",
    ];

    private void Check(ServerCallContext context)
    {
        var method = context.Method[(context.Method.LastIndexOf('/') + 1)..];
        if (Open.Contains(method)) return;
        var auth = context.RequestHeaders.GetValue("authorization");
        if (auth == null || !auth.StartsWith("Bearer ") || !state.Accepts(auth["Bearer ".Length..]))
            throw new RpcException(new Status(StatusCode.Unauthenticated, "invalid device token"));
    }

    public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request,
        ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(request, context);
    }

    public override Task<TResponse> ClientStreamingServerHandler<TRequest, TResponse>(IAsyncStreamReader<TRequest> requestStream,
        ServerCallContext context, ClientStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(requestStream, context);
    }

    public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(request, responseStream, context);
    }

    public override Task DuplexStreamingServerHandler<TRequest, TResponse>(IAsyncStreamReader<TRequest> requestStream,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(requestStream, responseStream, context);
    }
}
