using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Account;

public class MembershipRulesTests
{
    // What is due for a plan of ¥30 with ¥12.50 in the balance (yuan, as the price) and a coupon of 20, read
    // as ¥20 off or as 20 % of the price; it never goes below zero.
    [Theory]
    [InlineData(false, 5, 12.5)]
    [InlineData(true, 20, 11.5)]
    [InlineData(false, 20, 0)]
    public void TheTotalDueTakesTheBalanceAndTheCouponOffThePrice(bool percentage, double coupon, double due)
    {
        var vm = new MembershipViewModel
        {
            Account = new AccountStatus { Balance = 12.5 },
            SelectedPlan = new FenleNoPlan { Id = "p", Price = 30 },
        };
        vm.CouponResult = new CouponCodeResult { IsPercentage = percentage, CouponDiscountAmount = coupon };

        Assert.Equal(due, vm.TotalDue, 6);
    }
}
