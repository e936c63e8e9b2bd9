/*
 * Immutable record holding an OAuth token pair, its token type and an expiry value.
 */
using System.Text.Json.Serialization;
using Grpc.Core;

namespace FenleNo.Core.Services;

public sealed record OAuthTokens(
    string OAuthType,
    string RefreshToken,
    string AccessToken,
    ulong ExpiresIn);
