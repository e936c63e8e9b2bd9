/*
 * Drives a membership screen: it loads the account and the plan list through the gRPC client
 * service, lets the user pick a plan, check a coupon, join or pay through an Alipay link, redeem
 * an activation code, and view the balance log. Price figures are computed on read from Account,
 * SelectedPlan and CouponResult, and the partial change hooks raise their notifications. The usual
 * sequence is LoadAsync, SelectPlan, an optional CheckCouponAsync, then JoinAsync. JoinAsync
 * either finishes the purchase or sets PendingPaymentInfo, which leads to BuildAlipayUri,
 * MarkAlipayLaunched, and then PaymentCompletedAsync or CancelPayment. Successful purchases and
 * activations go through RefreshAfterPurchaseAsync, which raises MembershipChanged.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace FenleNo.ViewModels;

public partial class MembershipViewModel : ObservableObject
{
    /// <summary>
    /// Resolved once in the constructor and shared by every async command.
    /// </summary>
    private readonly GrpcClientService _grpc;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isJoining;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private string _errorMessage = "";
    [ObservableProperty] private AccountStatus? _account;
    [ObservableProperty] private FenleNoPlan? _selectedPlan;
    [ObservableProperty] private CouponCodeResult? _couponResult;
    [ObservableProperty] private bool _isCheckingCoupon;
    [ObservableProperty] private PaymentInfo? _pendingPaymentInfo;
    [ObservableProperty] private bool _alipayLaunched;
    [ObservableProperty] private CheckActivationCodeResult? _activationPreview;
    [ObservableProperty] private bool _isCheckingActivation;
    [ObservableProperty] private bool _isActivating;

    [ObservableProperty] private bool _isLoadingBalance;

    /// <summary>
    /// The balance and the referral code both come from Account, so every figure built on them is
    /// re-announced here. The referral code may also need copying into the coupon field.
    /// </summary>
    partial void OnAccountChanged(AccountStatus? value)
    {
        OnPropertyChanged(nameof(AccountBalance));
        OnPropertyChanged(nameof(FormattedBalance));
        OnPropertyChanged(nameof(PartnerReferralCode));
        OnPropertyChanged(nameof(HasReferralCode));
        OnPropertyChanged(nameof(TotalDue));
        OnPropertyChanged(nameof(FormattedTotalDue));
        // If this sets CouponCode, OnCouponCodeChanged also runs and clears any earlier
        // CouponResult.
        AutofillReferralIntoCoupon();
    }

    /// <summary>
    /// A coupon is validated against one plan id, and a percentage coupon depends on that plan's
    /// price. Switching plans therefore drops the validated coupon, any pending payment and the
    /// join error before the referral code is refilled.
    /// </summary>
    partial void OnSelectedPlanChanged(FenleNoPlan? value)
    {
        CouponResult = null;
        PendingPaymentInfo = null;
        AlipayLaunched = false;
        JoinError = "";
        AutofillReferralIntoCoupon();
        OnPropertyChanged(nameof(TotalDue));
        OnPropertyChanged(nameof(FormattedTotalDue));
        OnPropertyChanged(nameof(FormattedSelectedPlanPrice));
        OnPropertyChanged(nameof(PrimaryActionLabel));
    }

    /// <summary>
    /// Any edit discards the previous validation, so the discount shows zero until CheckCouponAsync
    /// runs again.
    /// </summary>
    partial void OnCouponCodeChanged(string value)
    {
        CouponResult = null;
        JoinError = "";
        OnPropertyChanged(nameof(CouponIsReferral));
    }

    partial void OnCouponResultChanged(CouponCodeResult? value)
    {
        OnPropertyChanged(nameof(CouponDiscount));
        OnPropertyChanged(nameof(FormattedCouponDiscount));
        OnPropertyChanged(nameof(HasCouponDiscount));
        OnPropertyChanged(nameof(TotalDue));
        OnPropertyChanged(nameof(FormattedTotalDue));
        OnPropertyChanged(nameof(PrimaryActionLabel));
    }

    partial void OnPendingPaymentInfoChanged(PaymentInfo? value)
    {
        OnPropertyChanged(nameof(HasAlipay));
    }

    /// <summary>
    /// Falls back to 0 until an account has loaded.
    /// </summary>
    public double AccountBalance => Account?.Balance ?? 0;

    public string FormattedBalance =>
        "¥" + AccountBalance.ToString("0.00", CultureInfo.InvariantCulture);

    public string? PartnerReferralCode => Account?.PartnerReferralCode;

    public bool HasReferralCode => !string.IsNullOrEmpty(PartnerReferralCode);

    /// <summary>
    /// The comparison is exact: case-sensitive and untrimmed.
    /// </summary>
    public bool CouponIsReferral => HasReferralCode && CouponCode == PartnerReferralCode;

    /// <summary>The coupon's amount in yuan; a percentage coupon takes its share of the plan's price.</summary>
    public double CouponDiscount => CouponResult is not { } coupon ? 0d
        : coupon.IsPercentage ? (SelectedPlan?.Price ?? 0d) * coupon.CouponDiscountAmount / 100d
        : coupon.CouponDiscountAmount;

    public string FormattedCouponDiscount =>
        CouponDiscount > 0d
            ? "-¥" + CouponDiscount.ToString("0.00", CultureInfo.InvariantCulture)
            : "";

    public bool HasCouponDiscount => CouponDiscount > 0d;

    public string FormattedSelectedPlanPrice =>
        SelectedPlan is not null
            ? "¥" + SelectedPlan.Price.ToString("0.00", CultureInfo.InvariantCulture)
            : "";

    /// <summary>
    /// Balance and coupon are both subtracted from the price, with a floor at zero. For example,
    /// price 30, balance 12.5 and a 20% coupon (6) give 11.5. A balance of 40 gives 0.
    /// </summary>
    public double TotalDue =>
        SelectedPlan is not null
            ? Math.Max(0d, SelectedPlan.Price - AccountBalance - CouponDiscount)
            : 0d;

    public string FormattedTotalDue =>
        "¥" + TotalDue.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// When balance plus discount covers the price, the action is activation rather than payment.
    /// </summary>
    public string PrimaryActionLabel =>
        TotalDue <= 0d
            ? Loc.T("Membership_ActivatePlan")
            : Loc.T("Membership_ProcessPayment");

    /// <summary>
    /// Only the presence of the "alipay" key matters here; BuildAlipayUri also requires a non-empty
    /// URL.
    /// </summary>
    public bool HasAlipay => PendingPaymentInfo?.PaymentMethods.ContainsKey("alipay") ?? false;

    [ObservableProperty] private string _couponCode = "";
    [ObservableProperty] private string _activationCode = "";
    [ObservableProperty] private string _activationError = "";
    [ObservableProperty] private string _joinError = "";

    public ObservableCollection<FenleNoPlan> Plans { get; } = [];

    public ObservableCollection<BalanceLog> BalanceLogs { get; } = [];

    public MembershipViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        // Plans is get-only and never replaced, so this one subscription keeps HasPlans current
        // through every Clear and Add.
        Plans.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasPlans));
    }

    public bool HasPlans => Plans.Count > 0;

    /// <summary>
    /// Fills the coupon field only when it is empty or already holds the referral code, so a code
    /// the user typed is kept. With referral "R1", an empty field becomes "R1", while "X9" stays
    /// "X9".
    /// </summary>
    private void AutofillReferralIntoCoupon()
    {
        if (!HasReferralCode) return;
        if (string.IsNullOrEmpty(CouponCode) || CouponIsReferral)
        {
            CouponCode = PartnerReferralCode!;
        }
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        ErrorMessage = "";
        try
        {
            // The account is fetched before the plans. A failure in the plan call leaves the new
            // Account in place and the old plan list untouched.
            var status = await _grpc.GetAccountStatusAsync();
            Account = status;

            var plans = await _grpc.GetFenleNoPlansAsync();
            Plans.Clear();
            foreach (var p in plans) Plans.Add(p);
        }
        catch (Exception ex)
        {
            ErrorMessage = GrpcErrorMessage.Describe(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Raised after the account and plans are refreshed following a purchase.
    public event EventHandler<AccountStatus>? MembershipChanged;

    /// <summary>
    /// Any exception here reaches the caller. MembershipChanged fires only after both calls
    /// succeed.
    /// </summary>
    private async Task RefreshAfterPurchaseAsync()
    {
        var status = await _grpc.GetAccountStatusAsync();
        Account = status;

        var plans = await _grpc.GetFenleNoPlansAsync();
        Plans.Clear();
        foreach (var p in plans) Plans.Add(p);

        MembershipChanged?.Invoke(this, Account!);
    }

    /// <summary>
    /// Force every bound plan string to be re-resolved for the current UI language.
    /// </summary>
    public void Relocalize()
    {
        if (Plans.Count == 0) return;

        // existing is the same collection as Plans, so its items are copied into a list before
        // Plans is cleared.
        var existing = Plans;
        var fresh = new System.Collections.Generic.List<FenleNoPlan>(existing.Count);
        foreach (var p in existing) fresh.Add(p);

        // Removing and re-adding the same instances makes bound item templates rebuild and read
        // their strings again.
        Plans.Clear();
        foreach (var p in fresh) Plans.Add(p);
    }

    public void SelectPlan(FenleNoPlan plan)
    {
        SelectedPlan = plan;
    }

    public void CloseSelectedPlan()
    {
        // Setting this may autofill the referral code through OnSelectedPlanChanged; the next line
        // then empties the field again.
        SelectedPlan = null;
        CouponCode = "";
        CouponResult = null;
        PendingPaymentInfo = null;
        AlipayLaunched = false;
        JoinError = "";
    }

    /// <summary>
    /// Validate a coupon code against the currently selected plan without committing to
    /// join. Populates <see cref="CouponResult"/> with the actual discount, so the UI can
    /// show the precise final price before the user confirms.
    /// </summary>
    [RelayCommand]
    public async Task CheckCouponAsync()
    {
        var plan = SelectedPlan;
        // Only the trimmed copy is sent; CouponCode itself is left as typed.
        var code = CouponCode?.Trim() ?? "";
        if (plan is null || code.Length == 0) return;

        IsCheckingCoupon = true;
        JoinError = "";
        try
        {
            CouponResult = await _grpc.CheckCouponCodeAsync(plan.Id, code);
        }
        catch (Exception ex)
        {
            // Clears the result on failure so a stale discount does not stay in TotalDue.
            CouponResult = null;
            JoinError = GrpcErrorMessage.Describe(ex.Message);
        }
        finally
        {
            IsCheckingCoupon = false;
        }
    }

    [RelayCommand]
    public async Task JoinAsync()
    {
        var plan = SelectedPlan;
        if (plan is null) return;

        IsJoining = true;
        JoinError = "";
        // Clears any earlier payment buttons before the new request.
        PendingPaymentInfo = null;
        AlipayLaunched = false;

        try
        {
            // Whitespace-only input counts as no coupon.
            var coupon = string.IsNullOrWhiteSpace(CouponCode) ? null : CouponCode.Trim();
            var result = await _grpc.JoinPlanAsync(plan.Id, coupon);

            // Payment info is checked before Success, so a reply carrying it keeps the dialog open
            // whatever Success says.
            if (result.PaymentInfo is not null)
            {
                // Payment is still required; surface payment-method buttons.
                PendingPaymentInfo = result.PaymentInfo;
                return;
            }

            if (result.Success)
            {
                StatusMessage = string.Format(Loc.T("Membership_JoinSucceeded"), result.PlanName);
                // Refresh comes first; a refresh failure falls into the catch, and the dialog
                // stays open.
                await RefreshAfterPurchaseAsync();
                CloseSelectedPlan();
                return;
            }

            // Reached when the reply has neither payment info nor success.
            JoinError = Loc.T("Membership_JoinFailed");
        }
        catch (Exception ex)
        {
            JoinError = GrpcErrorMessage.Describe(ex.Message);
        }
        finally
        {
            IsJoining = false;
        }
    }

    /// <summary>
    /// Builds the payment link from the base URL under the "alipay" key. For example, base "B/"
    /// with user 7, plan 3 and coupon "A B" gives "B/7/3/alipay/false?coupon_code=A+B". Returns
    /// null when there is no pending payment, no usable base URL, or the result is not an absolute
    /// URI.
    /// </summary>
    public Uri? BuildAlipayUri()
    {
        var info = PendingPaymentInfo;
        if (info is null) return null;
        if (!info.PaymentMethods.TryGetValue("alipay", out var baseUrl) ||
            string.IsNullOrEmpty(baseUrl))
            return null;

        // Append /{userId}/{planId}/alipay/false and include coupon/machine/check codes
        // when present.
        var sb = new StringBuilder(baseUrl.TrimEnd('/'))
            .Append('/').Append(info.UserId)
            .Append('/').Append(info.PlanId)
            .Append("/alipay/")
            .Append("false");

        // Parameters keep a fixed order, and empty values are left out.
        var query = new StringBuilder();
        AppendQuery(query, "coupon_code", info.CouponCode);
        AppendQuery(query, "machine_id", info.MachineId);
        AppendQuery(query, "check_code", info.CheckCode);
        if (query.Length > 0)
            sb.Append('?').Append(query);

        return Uri.TryCreate(sb.ToString(), UriKind.Absolute, out var uri) ? uri : null;
    }

    private static void AppendQuery(StringBuilder sb, string key, string? value)
    {
        if (string.IsNullOrEmpty(value)) return;
        // Adds a separator only after the first pair, so the query never starts with '&'.
        if (sb.Length > 0) sb.Append('&');
        sb.Append(key).Append('=').Append(WebUtility.UrlEncode(value));
    }

    /// <summary>
    /// Only records that the link was opened; opening it is left to the caller.
    /// </summary>
    public void MarkAlipayLaunched()
    {
        AlipayLaunched = true;
    }

    [RelayCommand]
    public async Task PaymentCompletedAsync()
    {
        // The user says they finished paying — refresh the account so the
        // new plan/balance shows up, then close the dialog.
        await RefreshAfterPurchaseAsync();
        // The plan and coupon are cleared only after the refresh succeeds; nothing here asks the
        // server whether the payment went through.
        CloseSelectedPlan();
    }

    [RelayCommand]
    public void CancelPayment()
    {
        // Keeps the selected plan and coupon so the user can try joining again.
        PendingPaymentInfo = null;
        AlipayLaunched = false;
    }

    [RelayCommand]
    public async Task CheckActivationAsync()
    {
        // Trimmed like the coupon; ActivationCode itself is not changed.
        var code = ActivationCode?.Trim() ?? "";
        if (code.Length == 0) return;

        IsCheckingActivation = true;
        ActivationError = "";
        try
        {
            // A preview only; nothing is redeemed until ActivatePlanAsync runs.
            ActivationPreview = await _grpc.CheckActivationCodeAsync(code);
        }
        catch (Exception ex)
        {
            ActivationPreview = null;
            ActivationError = GrpcErrorMessage.Describe(ex.Message);
        }
        finally
        {
            IsCheckingActivation = false;
        }
    }

    /// <summary>
    /// Returns whether activation went through. A refresh failure after a successful activation
    /// lands in the catch and yields false.
    /// </summary>
    [RelayCommand]
    public async Task<bool> ActivatePlanAsync()
    {
        var code = ActivationCode?.Trim() ?? "";
        if (code.Length == 0) return false;

        IsActivating = true;
        ActivationError = "";
        try
        {
            var result = await _grpc.ActivatePlanAsync(code);
            if (result.Success)
            {
                StatusMessage = string.Format(Loc.T("Membership_ActivateSucceeded"), result.PlanName);
                await RefreshAfterPurchaseAsync();
                // The code and preview are cleared only after the refresh completes.
                ActivationCode = "";
                ActivationPreview = null;
                return true;
            }

            ActivationError = Loc.T("Membership_ActivateFailed");
            return false;
        }
        catch (Exception ex)
        {
            ActivationError = GrpcErrorMessage.Describe(ex.Message);
            return false;
        }
        finally
        {
            IsActivating = false;
        }
    }

    [RelayCommand]
    public async Task LoadBalanceLogAsync()
    {
        IsLoadingBalance = true;
        // Uses the same ErrorMessage as LoadAsync, so each call replaces the other's message.
        ErrorMessage = "";
        try
        {
            var logs = await _grpc.GetBalanceLogAsync();
            BalanceLogs.Clear();
            // Newest entries come first, ordered by OperationTime.
            foreach (var l in System.Linq.Enumerable.OrderByDescending(logs, x => x.OperationTime))
                BalanceLogs.Add(l);
        }
        catch (Exception ex)
        {
            ErrorMessage = GrpcErrorMessage.Describe(ex.Message);
        }
        finally
        {
            IsLoadingBalance = false;
        }
    }
}
