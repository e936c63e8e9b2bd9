using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Services;

[Collection("Backend")]
public class MembershipTests(BackendFixture backend)
{
    private async Task SignInAsync()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-plans-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-plans-1");
        ShellSession.Grpc.SetToken(token);
    }

    // The plans are listed; joining one leaves a payment pending, and neither that nor a made-up
    // activation code makes the account paid.
    [Fact]
    public async Task PlansAreListedAndTheAccountStaysUnpaidAfterJoiningAndAMadeUpCode()
    {
        await SignInAsync();
        var vm = new MembershipViewModel();
        await vm.LoadAsync();
        Assert.Equal("", vm.ErrorMessage);
        Assert.True(vm.HasPlans);

        vm.SelectPlan(vm.Plans[0]);
        await vm.JoinAsync();
        Assert.Equal("", vm.JoinError);
        Assert.NotNull(vm.PendingPaymentInfo);
        await vm.PaymentCompletedAsync();
        Assert.Equal("", vm.Account!.PlanId);

        vm.ActivationCode = "MADE-UP-0000";
        await vm.CheckActivationAsync();
        Assert.Null(vm.ActivationPreview);
        Assert.False(await vm.ActivatePlanAsync());
        Assert.NotEqual("", vm.ActivationError);
        var gate = new ProFeatureGate();
        gate.Update(await ShellSession.Grpc.GetAccountStatusAsync());
        Assert.False(gate.IsProEnabled);
        await ShellSession.Grpc.LogoutAsync();
    }

    // A code the billing holds (put there by this test) shows its plan, gives it, and is used up. Through
    // the wrappers: the view model's success branch reads Loc, whose resources load only under Windows.
    [Fact]
    public async Task AnActivationCodeTheBillingHoldsGivesItsPlanOnce()
    {
        await SignInAsync();
        var code = $"T-{Guid.NewGuid():N}";
        await backend.AddActivationCodeAsync(code, "pro-year");

        Assert.Equal("pro-year", (await ShellSession.Grpc.CheckActivationCodeAsync(code)).PlanId);
        Assert.True((await ShellSession.Grpc.ActivatePlanAsync(code)).Success);
        var account = await ShellSession.Grpc.GetAccountStatusAsync();
        Assert.Equal("pro-year", account!.PlanId);
        Assert.NotNull(account.PlanExpiry);
        await Assert.ThrowsAsync<Grpc.Core.RpcException>(() => ShellSession.Grpc.ActivatePlanAsync(code));
        await ShellSession.Grpc.LogoutAsync();
    }
}
