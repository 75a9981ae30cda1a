/*
 * These tests drive the mod end to end through Host and World. Each test starts at a vendor with a
 * wallet and a bait price, presses or holds keys over runs of 60-per-second frames, and then
 * checks the baits owned, the money left and the log lines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class BuyingTests
{
    [Fact]
    public void PluginLoadsAndOnePressAtAPaidVendorIsBoughtThroughTheMod()
    {
        Assert.Contains("[Info:FastBuy] FastBuy loaded", Host.LoadLog);
        Assert.DoesNotContain("Warning", Host.LoadLog);
        // With 180 money and a price of 25, one bought bait leaves 180 - 25 = 155.
        var vendor = Host.Start(180, 25);
        Host.Hold(0.1f, Host.E);
        Assert.Same(vendor, Host.Buyer.LastVendor);
        Assert.Equal(1, Host.Owned);
        Assert.Equal(155, MoneyManager.Money);
    }

    [Fact]
    public void BulkBuysWhatTheWalletAffordsAndLetsTheGameReportNone()
    {
        Host.Start(180, 25);
        // BulkAmount is 10, but 180 / 25 affords only 7. Those cost 175, which leaves 5.
        Host.Hold(0.1f, Host.Shift, Host.E);
        Assert.Equal(7, Host.Owned);
        Assert.Equal(5, MoneyManager.Money);

        // Here 20 is below the price of 25, so nothing is bought and exactly one "Not enough
        // money" line appears.
        Host.Start(20, 25);
        Host.Hold(0.1f, Host.Shift, Host.E);
        Assert.Equal(0, Host.Owned);
        Assert.Equal(1, Host.Count(Host.Log(), "Not enough money"));
    }

    [Fact]
    public void HoldingRepeatsAfterTheDelayFasterAndFaster()
    {
        Host.Start(1000, 10);
        InputSystem.Press(Host.E);
        var counts = new List<int>();
        // These are frame counts at 60 per second. The 28 and the 6 straddle the 0.5 s
        // RepeatDelay, so the first repeat lands in the second chunk. After that, each 30-frame
        // half second buys more as the rate ramps from StartRate 2 toward MaxRate 10: 1, 3, 4 and
        // then 5 more.
        foreach (var frames in new[] { 28, 6, 30, 30, 30, 30, 30 })
        {
            Time.Run(frames);
            counts.Add(Host.Owned);
        }
        InputSystem.Release(Host.E);
        // After the release, another second of frames adds nothing.
        Time.Run(60);
        Assert.Equal(new[] { 1, 2, 3, 5, 8, 12, 17 }, counts);
        Assert.Equal(17, Host.Owned);
    }

    [Fact]
    public void HoldingStopsWhenThePlayerLooksAwayOrTheWalletRunsOut()
    {
        Host.Start(1000, 10);
        InputSystem.Press(Host.E);
        // Forty frames cover the first buy and the first repeat, which makes the 2 owned. Looking
        // away then stops the buying even though E stays held.
        Time.Run(40);
        World.LookAt(null);
        Time.Run(120);
        InputSystem.Release(Host.E);
        Assert.Equal(2, Host.Owned);

        Host.Start(50, 10);
        Host.Buyer.LogSteps.Value = true;
        // Fifty money at a price of 10 pays for exactly 5 buys. The next step logs "Not enough
        // money" once, although the key is held for 3 s.
        Host.Hold(3f, Host.E);
        var log = Host.Log();
        Assert.Equal(5, Host.Owned);
        Assert.Equal(5, Host.Count(log, "Bought 1 x 10"));
        Assert.Equal(1, Host.Count(log, "Not enough money"));
    }

    [Fact]
    public void TheHostRefusesAPurchaseTheWalletCannotPay()
    {
        Host.Start(30, 10);
        Host.Buyer.LogSteps.Value = true;
        // A 50 purchase against 30 is refused with money unchanged. A purchase of exactly 30 is
        // accepted and leaves 0.
        World.Remote(50);
        Assert.Equal(30, MoneyManager.Money);
        Assert.Equal(0, Host.Owned);
        Assert.Contains("Refused a bait purchase of 50: only 30 left", Host.Log());
        World.Remote(30);
        Assert.Equal(0, MoneyManager.Money);
        Assert.Equal(1, Host.Owned);
    }

    [Fact]
    public void DisabledTheGameBuysOnePerPressWithNoHint()
    {
        Host.Start(1000, 10);
        // With the mod off, a 2 s hold buys once, and the hover text stays on one line.
        Host.Buyer.Enabled.Value = false;
        Host.Hold(2f, Host.E);
        Assert.Equal(1, Host.Owned);
        Assert.DoesNotContain("\n", Purchasable.HoverText);
    }

    [Fact]
    public void AClientBuysFromItsOwnWalletAndCountsOnlyWhatArrived()
    {
        Host.Start(30, 25);
        // The test switches to a client with a wallet of 50. Bought counts only purchases that
        // have arrived, so it is 0 right after the hold and 1 after 60 more frames.
        MoneyManager.Instance.IsServerInitialized = false;
        MoneyManager.Money = 50;
        Host.Hold(0.1f, Host.Shift, Host.E);
        Assert.Equal(1, Host.Count(Host.Log(), "Not enough money"));
        Assert.Equal(1, Host.Owned);
        Assert.Equal(0, Host.Buyer.Bought);
        Time.Run(60);
        Assert.Equal(1, Host.Buyer.Bought);
    }
}
