/*
 * Checks the pure rules behind cosmetic points: the PointsMessage codec, the host state that
 * switches the store between credits and points, point arithmetic, purchase and save conditions,
 * what counts as cosmetic, and the store text rewrites. Each test builds its own values, so the
 * tests share no state.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;

namespace ZalleZa.Tests.Core;

public class CosmeticsRulesTests
{
    [Fact]
    public void Codec_RoundTripsAndRefusesBadPayloads()
    {
        var sent = new PointsMessage(340, -60, PointsReason.Purchase, true, 25);
        byte[] bytes = PointsCodec.Encode(sent);
        PointsMessage got = PointsCodec.Decode(bytes);
        Assert.Equal((340, -60, PointsReason.Purchase, true, 25),
            (got.Points, got.Delta, got.Reason, got.Enabled, got.Percent));

        byte[] otherVersion = (byte[])bytes.Clone();
        // Changing byte 0 must make Decode refuse the payload. So must a payload that is one byte
        // short.
        otherVersion[0]++;
        Assert.Throws<InvalidDataException>(() => PointsCodec.Decode(otherVersion));
        Assert.Throws<InvalidDataException>(() => PointsCodec.Decode(bytes[..^1]));
        // Byte 10 holds the flag in this layout, so reordering the fields in Encode means moving
        // this index too.
        byte[] badFlag = (byte[])bytes.Clone();
        badFlag[10] = 2; // "enabled" is 0 or 1
        Assert.Throws<InvalidDataException>(() => PointsCodec.Decode(badFlag));
    }

    [Fact]
    public void State_ReportsOnlyChangesBetweenCreditsAndPoints()
    {
        var state = new HostCosmeticsState();
        // Apply reports true only when the enabled flag differs from the previous one. A sale that
        // moves points from 10 to 30 with the flag unchanged reports false.
        Assert.True(state.Apply(new PointsMessage(10, 0, PointsReason.Sync, true, 20)));
        Assert.False(state.Apply(new PointsMessage(30, 20, PointsReason.Sale, true, 20)));
        Assert.True(state.Apply(new PointsMessage(30, 0, PointsReason.Sync, false, 20)));
        Assert.False(state.Reset()); // already in credits
        state.Apply(new PointsMessage(5, 0, PointsReason.Sync, true, 20));
        Assert.True(state.Reset());
    }

    [Fact]
    public void Points_EarnedRoundDownWithoutOverflow_SpendNeverBelowZero()
    {
        // int.MaxValue times 50 overflows an int, yet the result must be exactly 1073741823, the
        // half rounded down. Spending 60 of 50 stops at 0 rather than -10.
        Assert.Equal(int.MaxValue / 2, PointsRules.EarnedFromSale(int.MaxValue, 50));
        Assert.Equal(0, PointsRules.EarnedFromSale(500, 0));
        Assert.Equal(0, PointsRules.Spend(50, 60));
    }

    [Fact]
    public void Purchase_RefusesAndChargesOnlyWhenDue()
    {
        // Arguments are described by position. Exactly 60 of 60 passes and 59 is refused. A true
        // fifth argument refuses even with 100, and a true third argument passes with 0.
        Assert.True(PurchaseRules.ShouldRefuse(true, 60, false, 59, false));
        Assert.True(PurchaseRules.ShouldRefuse(true, 60, false, 100, true));
        Assert.False(PurchaseRules.ShouldRefuse(true, 60, false, 60, false));
        Assert.False(PurchaseRules.ShouldRefuse(true, 60, true, 0, false));
        Assert.False(PurchaseRules.ShouldRefuse(false, 0, false, 0, true));

        // A charge needs the first and fourth arguments true and the third false. Flipping any one
        // of these skips the charge.
        Assert.True(PurchaseRules.ShouldCharge(true, 60, false, true));
        Assert.False(PurchaseRules.ShouldCharge(true, 60, true, true));
        Assert.False(PurchaseRules.ShouldCharge(true, 60, false, false));
        Assert.False(PurchaseRules.ShouldCharge(false, 60, false, true));
    }

    [Fact]
    public void Save_OnlyInOrbitAndNotWhileLanding()
    {
        Assert.True(SaveRules.ShouldSavePoints(true, false, true, false, false));
        Assert.False(SaveRules.ShouldSavePoints(true, false, false, false, false));
        Assert.False(SaveRules.ShouldSavePoints(true, false, true, true, false));
        Assert.False(SaveRules.ShouldSavePoints(true, false, true, false, true));
    }

    [Fact]
    public void Cosmetic_SuitsAndDecorNotUpgrades()
    {
        Assert.True(CosmeticRules.IsCosmetic(0, false, true, false));   // suit in stock
        Assert.True(CosmeticRules.IsCosmetic(1, false, false, true));   // rotating decor
        Assert.False(CosmeticRules.IsCosmetic(1, false, true, false));  // upgrade
        Assert.False(CosmeticRules.IsCosmetic(1, true, false, true));   // ship's own furniture
    }

    [Fact]
    public void StoreText_RewritesPricesHeaderAndConfirm()
    {
        // Bee suit is a prefix of Bee suit XL, so each line must match the item's whole name, not
        // just the first key that fits.
        var prices = new Dictionary<string, int> { ["Bee suit"] = 80, ["Bee suit XL"] = 120 };
        string store = "\nSTORE\n* Bee suit  //  Price: $60\n* Bee suit XL // Price:$ 90\n* Teleporter  //  Price: $375\n";
        string shown = StoreText.ShowPointPrices(store, prices, Language.English);
        Assert.Contains("* Bee suit  //  Price: 80 points\n", shown);
        // The $ and the space that follow Price: are dropped before the points, but a space before
        // the $ is kept. Teleporter has no entry, so its dollar price stays.
        Assert.Contains("* Bee suit XL // Price:120 points\n", shown);
        Assert.Contains("* Teleporter  //  Price: $375", shown);

        string headed = StoreText.AddPointsHeader(store, 42, Language.English);
        Assert.StartsWith("\nYour cosmetic points: 42\n\nSTORE", headed);
        // Adding the header to text that already carries it returns the same text, so headers
        // never stack.
        Assert.Equal(headed, StoreText.AddPointsHeader(headed, 42, Language.English));

        string confirm = StoreText.ShowConfirmCost("Total cost of item: $0.\nCONFIRM or DENY", 80, Language.English);
        Assert.Equal("Total cost of item: 80 points.\nCONFIRM or DENY", confirm);
    }
}
