using FastBuy;
using UnityEngine;
using Xunit;

public class BuyingTests
{
    [Fact]
    public void PluginLoadsAndOnePressAtAPaidVendorIsBoughtThroughTheMod()
    {
        Assert.Contains("[Info:FastBuy] FastBuy loaded", Host.LoadLog);
        Assert.DoesNotContain("Warning", Host.LoadLog);
        var vendor = Host.Start(180, 25);
        Host.Hold(0.1f, Host.E);
        Assert.Same(vendor, Host.Buyer.LastVendor);
        Assert.Equal(1, Host.Owned);
        Assert.Equal(155, MoneyManager.Money);
    }
}
