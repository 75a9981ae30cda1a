/*
 * Checks that a paid vendor's hover text gains one hint line with the bulk key and amount, that
 * the amount follows the buyer's setting and purchases at that vendor, and that free vendors get
 * none.
 */
using Xunit;

public class HintTests
{
    const string Hint = "\n<sprite=\"Switch\" name=\"leftShift\"> ×";

    [Fact]
    public void APaidVendorShowsTheBulkKeyAndAmountOnce()
    {
        var vendor = Host.Start(500, 45);
        UnityEngine.Time.Run(3);
        Assert.EndsWith(Hint + "10", Purchasable.HoverText);
        // Hint begins with a newline, so exactly one newline means the hint was appended once.
        Assert.Equal(1, Host.Count(Purchasable.HoverText, "\n"));
        // Hover again without the game rebuilding its string: the hint still shows once.
        vendor.Hover();
        Assert.Equal(1, Host.Count(Purchasable.HoverText, "\n"));
        // A bulk amount of 0 is expected to show as ×1.
        Host.Buyer.BulkAmount.Value = 0;
        UnityEngine.Time.Run(1);
        Assert.EndsWith(Hint + "1", Purchasable.HoverText);
    }

    [Fact]
    public void AfterABulkPressTheHintCountsWhatWasBoughtAtThatVendorOnly()
    {
        Host.Start(500, 25);
        Host.Hold(0.2f, Host.Shift, Host.E);
        Assert.EndsWith(Hint + "10   +10", Purchasable.HoverText);
        World.LookAt(World.Vendor(30));
        UnityEngine.Time.Run(1);
        // Looking at another vendor drops the "+10" bought count.
        Assert.EndsWith(Hint + "10", Purchasable.HoverText);
    }

    [Fact]
    public void AFreeVendorShowsNoHint()
    {
        Host.Start(500, 0, free: true);
        Assert.EndsWith("(free)", Purchasable.HoverText);
    }
}
