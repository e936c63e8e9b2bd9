/*
 * Covers the helpers that turn gRPC failures into user text. Describe takes error_description,
 * falls back to error when that is empty, trims plain text, passes other JSON through unchanged
 * and maps null to "". IsNetworkFault accepts DeadlineExceeded, or Unavailable with a known kind
 * trailer, and LoginErrors.Describe shows a JSON message field from the status detail.
 */
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.Core;

public class GrpcErrorTests
{
    [Theory]
    [InlineData("{\"error\":\"unauthorized\",\"error_description\":\"Token expired.\"}", "Token expired.")]
    [InlineData("Status: {\"error_description\":\"\",\"error\":\"x\"} retry", "x")]
    [InlineData("  plain words  ", "plain words")]
    [InlineData("{\"code\":5}", "{\"code\":5}")]
    [InlineData(null, "")]
    public void DetailIsReducedToItsSentence(string? detail, string expected)
    {
        Assert.Equal(expected, GrpcErrorMessage.Describe(detail));
    }

    [Theory]
    [InlineData(StatusCode.DeadlineExceeded, null, true)]
    [InlineData(StatusCode.Unavailable, "dns", true)]
    [InlineData(StatusCode.Unavailable, "bogus", false)]
    [InlineData(StatusCode.Internal, "dns", false)]
    public void NetworkFaultsAreTheTimeoutAndTheKnownKinds(StatusCode code, string? kind, bool expected)
    {
        var trailers = new Metadata();
        // With no trailer, DeadlineExceeded still counts as a network fault on its status code
        // alone.
        if (kind != null) trailers.Add(LoginErrors.KindTrailer, kind);

        Assert.Equal(expected, LoginErrors.IsNetworkFault(new RpcException(new Status(code, ""), trailers)));
    }

    [Fact]
    public void OtherLoginFailuresShowTheServersSentence()
    {
        var ex = new RpcException(new Status(StatusCode.Unauthenticated, "{\"message\":\"Wrong password\"}"));

        Assert.Equal("Wrong password", LoginErrors.Describe(ex));
    }
}
