using FenleNo.Core.Services;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.Backend;

[Collection("Backend")]
public class StartTests(BackendFixture fx)
{
    // J12: the start sequence gives the token the backend wrote, and the first call carrying it is answered.
    [Fact]
    public async Task StartGivesTheWrittenTokenAndGetSystemInfoAnswers()
    {
        var written = File.ReadAllText(Path.Combine(BackendService.WorkingDirectory, "device_token.txt")).Trim();
        Assert.Equal(written, fx.Token);
        Assert.True(fx.Backend.IsRunning);
        var info = await fx.Grpc.GetSystemInfoAsync(new(), new Metadata { { "authorization", "Bearer " + fx.Token } });
        Assert.NotNull(info);
    }

    // A call without the device token, or with another, is refused.
    [Theory]
    [InlineData(null)]
    [InlineData("Bearer not-the-token")]
    public async Task CallWithoutTheTokenIsRefused(string? authorization)
    {
        var headers = new Metadata();
        if (authorization != null) headers.Add("authorization", authorization);
        var ex = await Assert.ThrowsAsync<RpcException>(async () => await fx.Grpc.GetSystemInfoAsync(new(), headers));
        Assert.Equal(StatusCode.Unauthenticated, ex.StatusCode);
    }
}
