using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenleNo.Tests.Account;

[Collection("Backend")]
public class DevicesTests(BackendFixture backend)
{
    // After signing in, the Security tab lists the session and the Devices tab this device, with the
    // address the call came from; an unknown device is refused with a message, and signing this one out ends the
    // engine's sign-in.
    [Fact]
    public async Task TheSignedInDeviceIsListedAndSignedOut()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("correct horse 7");
        await new LoginViewModel { Username = user, Password = "correct horse 7" }.LoginCommand.ExecuteAsync(null);
        var devices = App.Services.GetRequiredService<DevicesViewModel>();

        var session = Assert.Single(await ShellSession.Grpc.GetSessionsAsync());
        await devices.LoadAsync();
        var device = Assert.Single(devices.Devices);
        Assert.Equal(session.LastIpAddress, device.IpAddress);
        Assert.NotEqual("", device.Platform);

        await devices.KickoutAsync("no-such-device");
        Assert.NotEqual("", devices.StatusMessage);
        Assert.Single(devices.Devices);
        await devices.KickoutAsync(device.DeviceId);

        Assert.True(devices.IsEmpty);
        ShellSession.Connect(backend);
        Assert.False((await ShellSession.Grpc.GetSystemInfoAsync())!.IsLoggedIn);
    }
}
