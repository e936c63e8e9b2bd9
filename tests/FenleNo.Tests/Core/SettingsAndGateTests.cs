/*
 * Covers SettingsStore reading back a double through a new instance and falling back when stored
 * text isn't a bool. Also covers ProFeatureGate: with the pro role present, null or 1 opens the
 * gate and 0 closes it, and without the role it stays closed though known. A null update after a
 * known status closes the gate but keeps it known.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Core;

public class SettingsAndGateTests
{
    [Fact]
    public void StoredValuesAreReadBackByANewStore()
    {
        var key = "test." + Guid.NewGuid().ToString("N");
        new SettingsStore().Set(key, 0.1 + 0.2);

        // 0.1 + 0.2 is not exactly 0.3, so an exact match shows the double is stored without
        // rounding.
        Assert.Equal(0.1 + 0.2, new SettingsStore().GetDouble(key));
    }

    [Fact]
    public void TextThatIsNoBoolGivesTheFallback()
    {
        var store = new SettingsStore();
        var key = "test." + Guid.NewGuid().ToString("N");
        store.Set(key, "yes");

        Assert.True(store.GetBool(key, true));
    }

    [Theory]
    [InlineData(null, false, true)]
    [InlineData(1, false, true)]
    [InlineData(0, false, false)]
    [InlineData(1, true, false)]
    public void OnlyAnAccountHoldingTheProRoleIsLetThrough(int? value, bool roleMissing, bool expected)
    {
        var status = new AccountStatus { Plan = "Free" };
        if (!roleMissing) status.RoleValues[ProFeatureGate.ProRole] = value;
        var gate = new ProFeatureGate();

        gate.Update(status);

        Assert.True(gate.IsKnown);
        Assert.Equal(expected, gate.IsProEnabled);
    }

    [Fact]
    public void AFailedReadAfterAKnownStatusClosesTheGateAndKeepsItKnown()
    {
        var gate = new ProFeatureGate();
        gate.Update(new AccountStatus { RoleValues = { [ProFeatureGate.ProRole] = 1 } });

        gate.Update(null);

        Assert.True(gate.IsKnown);
        Assert.False(gate.IsProEnabled);
    }
}
