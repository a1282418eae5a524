/*
 * Checks the slot and health rules: a pending slot request with an expiry, slot key labels, the
 * order in which scrap slots are unloaded, the regeneration timing of RegenTracker and the edge
 * detection of ShipEntryTracker. Each tracker is created fresh inside its test.
 */
using Xunit;
using ZalleZa.Core;
using K = ZalleZa.Core.SlotItemKind;

namespace ZalleZa.Tests.Core;

public class SlotAndHealthRulesTests
{
    [Fact]
    public void PendingSlot_KeptUntilTaken_NewerReplaces_ExpiresAfterMaxAge()
    {
        var p = new PendingSlotRequest();
        float max = PendingSlotRequest.MaxAgeFor(0.1f);
        Assert.True(max > 0.1f); // room past the interval
        Assert.False(p.TryGet(0f, max, out _));
        p.Set(1, 0f);
        p.Set(2, 0.05f);
        // The request set at 0.05 replaced the one from 0, and reading it does not remove it.
        Assert.True(p.TryGet(0.1f, max, out int slot));
        Assert.Equal(2, slot);
        Assert.True(p.TryGet(0.1f, max, out _));
        // The age is counted from the 0.05 set time. Once past max, the request is gone for good:
        // an earlier time reads nothing afterwards.
        Assert.False(p.TryGet(0.05f + max + 0.01f, max, out _));
        Assert.False(p.TryGet(0.1f, max, out _));
    }

    [Fact]
    public void SlotLabel_TextAndVisibility()
    {
        // An empty key name falls back to the slot index plus one. A dash is shown as is, without
        // brackets.
        Assert.Equal("[4]", SlotKeyLabel.Format("", 3));
        Assert.Equal("[Q]", SlotKeyLabel.Format("Q", 0));
        Assert.Equal("-", SlotKeyLabel.Format("-", 2));
        Assert.True(SlotKeyLabel.IsVisible(3, true, true, false));
        Assert.False(SlotKeyLabel.IsVisible(0, false, true, false));
        Assert.False(SlotKeyLabel.IsVisible(0, true, false, false));
        Assert.False(SlotKeyLabel.IsVisible(0, true, true, true));
    }

    [Fact]
    public void Unload_OnlyScrap_StartingFromTheHeldSlot()
    {
        var kinds = new[] { K.Scrap, K.Tool, K.Scrap, K.Empty, K.Scrap };
        Assert.Equal(new[] { 0, 2, 4 }, ScrapSelection.SlotsToUnload(kinds));
        // Unloading starts at the held slot 2 and wraps round to 0. A held slot out of range, such
        // as 50, keeps the plain order.
        Assert.Equal(new[] { 2, 4, 0 }, ScrapSelection.UnloadOrder(kinds, 2));
        Assert.Equal(new[] { 0, 2, 4 }, ScrapSelection.UnloadOrder(kinds, 50));
    }

    [Fact]
    public void Regen_WaitsThenOnePointPerPeriod_CappedBelowFloorUntouched_DamageRestarts()
    {
        var r = new RegenTracker(2f, 1f, 100, 20);
        // The arguments are delay 2, period 1, max 100 and floor 20. Time accumulates across
        // ticks: 1.5 + 0.5 reaches the delay, and the next full second gives one point.
        Assert.Equal(0, r.Tick(50, 1.5f));
        Assert.Equal(0, r.Tick(50, 0.5f)); // delay just reached
        Assert.Equal(1, r.Tick(50, 1f));
        // Health rising from 50 to 51 is not damage. The 2.5 s give two points.
        Assert.Equal(2, r.Tick(51, 2.5f));
        // A drop from 51 to 40 restarts the wait, so 0.1 + 1.9 only reaches the delay again.
        Assert.Equal(0, r.Tick(40, 0.1f)); // damage
        Assert.Equal(0, r.Tick(40, 1.9f));
        Assert.Equal(1, r.Tick(40, 1.5f));
        Assert.Equal(2, r.Tick(98, 10f)); // never past max
        Assert.Equal(0, r.Tick(100, 5f));
        var low = new RegenTracker(0f, 1f, 100, 20);
        // At health 10, below the floor of 20, nothing is added. At the floor, one period gives a
        // point.
        Assert.Equal(0, low.Tick(10, 5f));
        Assert.Equal(1, low.Tick(20, 1f));
        var again = new RegenTracker(2f, 1f, 100, 20);
        // 3 s is the 2 s delay plus one period, which gives one point.
        Assert.Equal(1, again.Tick(50, 3f));
        again.Reset(); // wait starts over
        Assert.Equal(0, again.Tick(60, 1f));
    }

    [Fact]
    public void ShipEntry_TrueOnceOnEntry_OnlyWhenAlive()
    {
        var s = new ShipEntryTracker();
        Assert.False(s.Update(false, true));
        Assert.True(s.Update(true, true));
        Assert.False(s.Update(true, true));
        // Being in the ship while dead does not count as being in it.
        Assert.False(s.Update(true, false));
        // So coming back alive while inside counts as a new entry.
        Assert.True(s.Update(true, true));
    }
}
