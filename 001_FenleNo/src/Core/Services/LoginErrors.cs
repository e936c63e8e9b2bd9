using System;
using FenleNo.Core.Utilities;
using Grpc.Core;

namespace FenleNo.Core.Services;

/// <summary>
/// Turns login failures into readable messages. An Unavailable status may carry the kind of
/// network failure in a trailer; each known kind has its own localized text.
/// </summary>
public static class LoginErrors
{
    public const string KindTrailer = "fenleno-error-kind";

    /// <summary>
    /// True for a local timeout or a known network failure kind.
    /// </summary>
    public static bool IsNetworkFault(RpcException ex)
        => ex.StatusCode == StatusCode.DeadlineExceeded || Kind(ex) != null;

    /// <summary>
    /// DeadlineExceeded is checked first. Known kinds use the "Login_Net_&lt;kind&gt;" resource,
    /// and anything else falls back to the status detail.
    /// </summary>
    public static string Describe(RpcException ex)
    {
        if (ex.StatusCode == StatusCode.DeadlineExceeded)
            return Loc.T("Login_Net_LocalTimeout");
        string? kind = Kind(ex);
        return kind != null ? Loc.T("Login_Net_" + kind) : GrpcErrorMessage.Describe(ex.Status.Detail);
    }

    /// <summary>
    /// Only Unavailable with a listed trailer value counts. Unlisted values are ignored, so only
    /// kinds that have their own text are used.
    /// </summary>
    private static string? Kind(RpcException ex)
    {
        if (ex.StatusCode != StatusCode.Unavailable) return null;
        string? kind = ex.Trailers.GetValue(KindTrailer);
        return kind != null && Array.IndexOf(Kinds, kind) >= 0 ? kind : null;
    }

    private static readonly string[] Kinds =
        { "dns", "timeout", "connect", "tls", "proxy", "server", "hijack", "network" };
}
