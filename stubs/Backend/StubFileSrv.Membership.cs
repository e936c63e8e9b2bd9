// Stands in for the billing server behind the backend, which answers unpaid: it sells the plans of a small table
// of its own, but no payment provider is reached, so joining a plan leaves a payment pending that never completes
// by itself. It holds no coupons, and the only activation codes it knows are those a test put in the state
// (Program.cs, /test/code); none by default. Balances, their log and referral codes are kept per account.
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>Activation codes, each with the id of the plan it gives; only a test's own call adds one.</summary>
    public Dictionary<string, string> ActivationCodes { get; } = [];

    public sealed partial class Account
    {
        public double Balance;
        public List<BalanceLog> BalanceLogs = [];
        public string? ReferralCode;
    }
}

internal sealed partial class StubFileSrv
{
    /// <summary>The plans on sale: id, name, days held (0 for life), price and the price before a discount.</summary>
    private static readonly (string Id, string Name, int Days, double Price, double? Was)[] Plans =
    [
        ("pro-month", "Pro, one month", 31, 18, null),
        ("pro-year", "Pro, one year", 365, 168, 216),
        ("pro-lifetime", "Pro for life", 0, 398, null),
    ];

    private static (string Id, string Name, int Days, double Price, double? Was) Plan(string id) =>
        Plans.FirstOrDefault(p => p.Id == id) is { Id: not null } plan ? plan : throw NotFound($"plan {id}");

    private static string PlanText((string Id, string Name, int Days, double Price, double? Was) plan) =>
        plan.Days > 0 ? $"The Pro features for {plan.Days} days" : "The Pro features for life";

    public override Task<GetFenleNoPlansResult> GetFenleNoPlans(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetFenleNoPlansResult();
            foreach (var p in Plans)
            {
                var plan = new FenleNoPlan
                {
                    Id = p.Id,
                    Name = p.Name,
                    Description = PlanText(p),
                    DurationDescription = p.Days > 0 ? $"{p.Days} days" : "lifetime",
                    Price = p.Price,
                    PayableByBalance = true,
                    IsActive = state.SignedIn?.Plan?.PlanId == p.Id,
                };
                if (p.Days > 0) plan.Duration = p.Days * 86400;
                if (p.Was is { } was) plan.OriginalPrice = was;
                plan.PlanRoles.Add(new FenleNoPlanRole { RoleName = "enable_app_pro_features", Value = 1 });
                result.Plans.Add(plan);
            }
            return Task.FromResult(result);
        }
    }

    public override Task<CouponCodeResult> CheckCouponCode(CheckCouponCodeRequest request, ServerCallContext context)
    {
        Plan(request.PlanId);
        throw NotFound($"coupon {request.CouponCode}");
    }

    /// <summary>A payment for the plan that stays pending: no payment method is reached from here.</summary>
    public override Task<JoinPlanResult> JoinPlan(JoinPlanRequest request, ServerCallContext context)
    {
        var plan = Plan(request.PlanId);
        if (request.HasCouponCode && request.CouponCode.Length > 0) throw NotFound($"coupon {request.CouponCode}");
        lock (state.Gate)
        {
            var account = Current;
            return Task.FromResult(new JoinPlanResult
            {
                Balance = account.Balance,
                PlanName = plan.Name,
                PlanDescription = PlanText(plan),
                PaymentInfo = new PaymentInfo { UserId = account.UserName, PlanId = plan.Id, MachineId = state.DeviceId },
            });
        }
    }

    public override Task<CheckActivationCodeResult> CheckActivationCode(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (!state.ActivationCodes.TryGetValue(request.Value, out var id)) throw NotFound($"activation code {request.Value}");
            var plan = Plan(id);
            return Task.FromResult(new CheckActivationCodeResult { PlanId = plan.Id, PlanName = plan.Name, PlanDescription = PlanText(plan) });
        }
    }

    /// <summary>Gives the plan of a code held in the state, once.</summary>
    public override Task<JoinPlanResult> ActivatePlan(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (!state.ActivationCodes.Remove(request.Value, out var id)) throw NotFound($"activation code {request.Value}");
            var plan = Plan(id);
            account.Plan = new AccountPlan { PlanId = plan.Id, PlanName = plan.Name, Description = PlanText(plan) };
            if (plan.Days > 0) account.Plan.EndTime = Timestamp.FromDateTime(DateTime.UtcNow.AddDays(plan.Days));
            return Task.FromResult(new JoinPlanResult
            {
                Success = true,
                Balance = account.Balance,
                PlanName = plan.Name,
                PlanDescription = PlanText(plan),
                ExpireTime = account.Plan.EndTime,
            });
        }
    }

    public override Task<BalanceLogResult> GetBalanceLog(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new BalanceLogResult();
            result.Logs.Add(Current.BalanceLogs.Select(l => l.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<Empty> TransferBalance(TransferBalanceRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            if (account.Password != request.Password) throw Refused("invalid password");
            if (!(request.Amount > 0)) throw new RpcException(new Status(StatusCode.InvalidArgument, "the amount must be above 0"));
            if (!state.Accounts.TryGetValue(request.ToUserName, out var to) || to == account) throw NotFound($"user {request.ToUserName}");
            if (request.Amount > account.Balance) throw new RpcException(new Status(StatusCode.FailedPrecondition, "the balance is too low"));
            var id = Guid.NewGuid().ToString("N");
            Change(account, -request.Amount, "transfer to " + to.UserName, id);
            Change(to, request.Amount, "transfer from " + account.UserName, id);
            return Task.FromResult(None);
        }
    }

    private static void Change(BackendState.Account account, double amount, string source, string id)
    {
        account.BalanceLogs.Add(new BalanceLog
        {
            BalanceBefore = account.Balance,
            BalanceChange = amount,
            BalanceAfter = account.Balance += amount,
            OperationSource = source,
            OperationId = id,
            OperationTime = Timestamp.FromDateTime(DateTime.UtcNow),
        });
    }

    public override Task<FenleNoSrv.Protos.StringValue> GetReferralCode(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var account = Current;
            account.ReferralCode ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            return Task.FromResult(new FenleNoSrv.Protos.StringValue { Value = account.ReferralCode });
        }
    }
}
