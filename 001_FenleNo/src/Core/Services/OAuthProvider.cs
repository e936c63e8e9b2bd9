/*
 * Holds OAuth authorization settings in one positional record.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace FenleNo.Core.Services;

/// <summary>
/// Record equality compares ExtraParams by array reference, not contents.
/// </summary>
public sealed record OAuthProvider (string OAuthType, string AuthUrl, string ClientId, string RedirectUri, string Scope, (string key, string value)[] ExtraParams); 
