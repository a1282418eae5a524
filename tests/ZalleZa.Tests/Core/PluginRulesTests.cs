/*
 * Exercises the edge cases of many small rules in ZalleZa.Core by calling them with plain values.
 * The private Thing graph stands in for game items where a rule walks bags. Each test creates its
 * own objects, so nothing carries over between tests.
 */
using System.Collections.Generic;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Core;

// The first commit's rules in src/Core, only in the branches the job tests do not reach.
public class PluginRulesTests
{
    // An item for the bag walks: scrap with a value, or a bag with its contents (null: not a bag).
    private sealed class Thing
    {
        public bool Scrap;
        public int Value;
        public List<Thing> Inside;
    }

    private static Thing Scrap(int value) => new() { Scrap = true, Value = value };
    private static Thing Bag(params Thing[] inside) => new() { Inside = new List<Thing>(inside) };

    [Fact]
    public void BeltBag_FullOfToolsRefuses_EmptyBagAlwaysFits_LightScrapAddsNothing_EachBagWalkedOnce()
    {
        // With Capacity as the second argument, no scrap is accepted, even with 0 as the first.
        Assert.False(BeltBagRules.CanAddScrap(0, BeltBagRules.Capacity, 15, false));
        Assert.True(BeltBagRules.CanAddBag(6, 0, 5)); // limit lowered below what it holds
        Assert.True(BeltBagRules.CanAddBag(3, 2, 5)); // exactly the limit
        // The expected 0.1 is the 0.2 by which 1.2 exceeds 1, taken at 50 percent. The 0.8 adds
        // nothing rather than subtracting.
        Assert.Equal(0.1f, BeltBagRules.ExtraCarryWeight(new[] { 1.2f, 0.8f }, 50f), 4);

        // The outer bag lists the inner bag twice, a null and a non-scrap Thing with no contents.
        // Once the cycle is added, the walk must still end and count the single scrap once.
        Thing inner = Bag(Scrap(1)), outer = Bag(inner, inner, null, new Thing());
        inner.Inside.Add(outer); // a cycle
        Assert.Equal(1, BeltBagRules.CountScrap(outer, t => t.Inside, t => t.Scrap));
    }

    [Fact]
    public void InventoryValue_BagReachedTwiceCountsOnce_NegativeAddsNothing_BuffersEmptied()
    {
        // The buffers start dirty on purpose: bagB already sits in visited and 1000 in the scrap
        // list. The total still counts bagB, so Total must clear both buffers before walking.
        Thing bagB = Bag(Scrap(25)), bagA = Bag(bagB);
        var scrap = new List<Thing> { Scrap(1000) };
        var visited = new HashSet<Thing> { bagB };
        int total = InventoryValue.Total(new[] { bagA, null, bagB, Scrap(40), Scrap(-5) },
            t => t.Inside, t => t.Scrap, t => t.Value, scrap, visited);
        // 65 is 25 from bagB, reached through bagA and counted once despite being listed again,
        // plus 40. The null and the -5 add nothing.
        Assert.Equal(65, total);
        Assert.Empty(scrap);
        Assert.Empty(visited);
    }

    [Fact]
    public void DayLength_HostSpeedCappedAndNormalWithoutTimeLeft_RateReseedsWhenHostTimeGoesBack()
    {
        // A large first argument is capped at MaxSpeed. A negative one gives the normal speed of 1
        // whatever the second argument.
        Assert.Equal(DayLength.MaxSpeed, DayLength.HostSpeed(780f, 0.1f));
        Assert.Equal(1f, DayLength.HostSpeed(-5f, 10f));

        var rate = new HostRateEstimator();
        // The first sync has nothing to compare against, so it gives null. The next one gives 30
        // host seconds over 20 local seconds, which is 1.5.
        Assert.Null(rate.AddSync(0f, 0f));
        Assert.Equal(1.5f, rate.AddSync(30f, 20f));
        // Host time falls from 30 to 5, so the estimator starts over from 5. The next sync gives
        // (15 - 5) / (31 - 21) = 1.
        Assert.Null(rate.AddSync(5f, 21f)); // a new day on the host
        Assert.Equal(5f, rate.LastHostTime);
        Assert.Equal(1f, rate.AddSync(15f, 31f));
    }

    [Fact]
    public void DeathWatcher_FirstSeenDeadOrNotControlledNotReported()
    {
        var w = new DeathWatcher();
        PlayerLife[] Lives(bool dead) => new[]
        {
            new PlayerLife(1, true, dead), new PlayerLife(2, true, true), new PlayerLife(3, dead, dead),
        };
        // A player is reported only after being seen alive and controlled. That is why 2, dead
        // from the start, and 3, dead when first controlled, never appear.
        Assert.Empty(w.Update(Lives(false))); // 2 is already dead, 3 not controlled
        Assert.Equal(new[] { 1 }, w.Update(Lives(true)));
    }

    [Fact]
    public void KillCredits_OneLateHitInsideTheWindow_OnlyAfterARecordedDeath()
    {
        // By position, a late hit is allowed only when the first argument is false and the two
        // numbers are equal.
        Assert.True(KillCredits.IsLateHitAllowed(false, 3, 3));
        Assert.False(KillCredits.IsLateHitAllowed(true, 3, 3));
        Assert.False(KillCredits.IsLateHitAllowed(false, 2, 3));

        var k = new KillCredits();
        Assert.Null(k.KillerOf(1));
        // Ana's ordinary hit is the first credit.
        k.RecordHit(1, "Ana", false, false, 0f);
        k.RecordHit(1, "Bia", true, true, 0f); // dead, but no death time yet
        k.MarkDead(1, 0f);
        // A false fourth argument is not a late hit, so Bia does not take the credit here.
        k.RecordHit(1, "Bia", true, false, 0.1f);
        Assert.Equal("Ana", k.KillerOf(1));
        k.RecordHit(1, "Bia", true, true, KillCredits.LateHitWindowSeconds); // window is inclusive
        k.RecordHit(1, "Caio", true, true, 0.1f); // only one
        Assert.Equal("Bia", k.KillerOf(1));

        // The earlier late hit has been spent on the previous death.
        k.MarkDead(1, 1f); // a new death gives a new late hit
        // A hit 0.2 s after the death at 1 is refused and does not use up the late hit. A hit 0.1
        // s after it still counts.
        k.RecordHit(1, "Caio", true, true, 1.2f); // too late, and not spent
        Assert.Equal("Bia", k.KillerOf(1));
        k.RecordHit(1, "Caio", true, true, 1.1f);
        Assert.Equal("Caio", k.KillerOf(1));
    }

    [Fact]
    public void CorpsePicker_NearestDeadUnhiddenIn3D_LimitInclusive()
    {
        var c = new[]
        {
            new CorpseCandidate(0f, 2.5f, 0f, true, false), // above: far in 3D
            new CorpseCandidate(1f, 0f, 0f, true, false),
            new CorpseCandidate(0.5f, 0f, 0f, false, false), // alive
            new CorpseCandidate(0f, 0f, 0.2f, true, true), // already hidden
        };
        // From the origin, the alive and the hidden candidates are skipped. Index 1 at distance 1
        // beats index 0 at 2.5.
        Assert.Equal(1, CorpsePicker.PickNearest(c, 0f, 0f, 0f));
        // From (4, 0, 0), index 1 is exactly 3 away and is still picked. At 4.1 it is 3.1 away and
        // nothing is picked, so the limit is at least 3 and below 3.1.
        Assert.Equal(1, CorpsePicker.PickNearest(c, 4f, 0f, 0f));
        Assert.Equal(-1, CorpsePicker.PickNearest(c, 4.1f, 0f, 0f));
    }

    [Fact]
    public void Crosshair_PlusWithOutline_OffHides()
    {
        const int n = Crosshair.TextureSize;
        // Cells of the plus are Fill, the cells around its ends and corners are Outline, and cells
        // away from the plus are None.
        Assert.Equal(CrosshairPixel.Fill, Crosshair.PixelAt(7, 8, n));
        Assert.Equal(CrosshairPixel.Fill, Crosshair.PixelAt(2, 7, n));
        Assert.Equal(CrosshairPixel.Outline, Crosshair.PixelAt(7, 1, n)); // bar end
        Assert.Equal(CrosshairPixel.Outline, Crosshair.PixelAt(6, 1, n)); // corner, diagonal
        Assert.Equal(CrosshairPixel.None, Crosshair.PixelAt(3, 3, n));
        Assert.Equal(CrosshairPixel.None, Crosshair.PixelAt(15, 8, n));
        // A false first argument hides the crosshair regardless of the others.
        Assert.False(Crosshair.ShouldShow(false, true, false, false, false));
    }

    [Fact]
    public void KeyPrompts_ItemButtonTipKept_TrimmedToken_UnclosedBracket_SameKeySameText_BlankKeyDropped()
    {
        var keys = new Dictionary<string, string> { ["E"] = "F", ["LMB"] = "LMB" };
        Assert.Equal("Use key : [E]", KeyPromptText.RewriteCursorTip("Use key : [E]", keys));
        // The token is trimmed before lookup, so [ E ] becomes [F]. An unmapped [Q] stays, and an
        // unclosed [E is left as it is.
        Assert.Equal("Open : [F] [Q] [E", KeyPromptText.Rewrite("Open : [ E ] [Q] [E", keys));
        string same = "Grab : [LMB]";
        // Mapping LMB to itself changes nothing, so the very same string instance must come back.
        Assert.Same(same, KeyPromptText.Rewrite(same, keys));

        Assert.Equal("F", KeyPromptText.KeyName(" f "));
        // Only Discard gets a key name here, and it becomes H after KeyName. The blank names of
        // the other actions are dropped, which leaves Discard's token G as the only entry.
        var byToken = KeyPromptText.KeysByToken(KeyPromptText.ItemTipActions,
            a => KeyPromptText.KeyName(a == "Discard" ? "h" : " "));
        Assert.Equal(new Dictionary<string, string> { ["G"] = "H" }, byToken);
    }

    [Fact]
    public void InputGate_SameOrMissingSlotIgnored_DropNeedsItsOwnWaitNoBuildNotBusy()
    {
        var soon = new PlayerInputState(1, 4, true, false, false, 0f);
        // Switching to the slot already held, or to slot 4 when the state holds 4, is ignored.
        Assert.Equal(SwitchDecision.Ignore, InputGate.DecideSwitch(soon, 1, 0.1f));
        Assert.Equal(SwitchDecision.Ignore, InputGate.DecideSwitch(soon, 4, 0.1f));

        // The cooldown is inclusive at DropCooldown, and 0.15 is still too soon. A true second
        // argument or a true fourth field also blocks the unload.
        Assert.True(InputGate.CanUnloadScrap(new PlayerInputState(0, 4, true, false, false, InputGate.DropCooldown), false));
        Assert.False(InputGate.CanUnloadScrap(new PlayerInputState(0, 4, true, false, false, 0.15f), false));
        Assert.False(InputGate.CanUnloadScrap(new PlayerInputState(0, 4, true, false, false, 1f), true));
        Assert.False(InputGate.CanUnloadScrap(new PlayerInputState(0, 4, true, true, false, 1f), false));
    }

    [Fact]
    public void ShipRecharge_ChargeStopsAtFull_SyncWaitsItsInterval_ButFullGoesAtOnce()
    {
        // 0.95 plus a step of 10 is clamped to 1.
        Assert.Equal(1f, BatteryRecharge.Next(0.95f, 1f, 10f));
        // Half a second after the last sync is not enough, but a true third argument syncs at
        // once.
        Assert.False(SyncThrottle.ShouldSync(10.5f, 10f, false));
        Assert.True(SyncThrottle.ShouldSync(10.5f, 10f, true));
    }

    [Fact]
    public void Config_NaNNotCarried_FileWithNewSectionsNotUpgraded()
    {
        // A NaN custom value is not carried into the new setting.
        Assert.Null(ConfigMigration.CustomValue(float.NaN, 1.5f));

        string both = $"[{ConfigKeys.OldSections[0]}]\nx = 1\n[{ConfigKeys.Sections[1]}]\n";
        // A file that already has a new section is not treated as an upgrade even if an old one is
        // present, and a missing file (null) is not either.
        Assert.False(ConfigFileState.Read(both).UpgradingFromPortuguese);
        Assert.False(ConfigFileState.Read(null).UpgradingFromPortuguese);
    }

    [Fact]
    public void DeathTexts_OneDeathCauseInBody_NamesJoinedWithAnd_UnknownCauseFallsBack()
    {
        Assert.Equal(("Ana died", "Cause: fall"), DeathNoticeText.Build(new[] { ("Ana", "fall") }, Language.English));
        // Several names are joined with commas and a final e. The body gives one name: cause line
        // per death.
        Assert.Equal(("Ana, Bia e Caio morreram", "Ana: a\nBia: b\nCaio: c"),
            DeathNoticeText.Build(new[] { ("Ana", "a"), ("Bia", "b"), ("Caio", "c") }, Language.Portuguese));

        Assert.Equal("scratched", DeathCauseText.For(18, Language.English));
        // Without a language argument, the Portuguese text is used.
        Assert.Equal("arranhado", DeathCauseText.For(18));
        // A number outside the table falls back to the unknown-cause text in the requested
        // language.
        Assert.Equal("unknown cause", DeathCauseText.For(19, Language.English));
        Assert.Equal("causa desconhecida", DeathCauseText.For(-1));
    }

    [Fact]
    public void Scoreboard_BoxCountedOnce_TiesByName_NewDayKeepsBoxes_ClearForgetsThem()
    {
        var b = new DailyScoreboard();
        Assert.True(b.TryAdd(1, "Bia", 30));
        // The first argument identifies the kill. A second TryAdd with the same number is refused,
        // whatever the name.
        Assert.False(b.TryAdd(1, "Ana", 99));
        b.Exclude(2);
        Assert.False(b.TryAdd(2, "Ana", 99));
        Assert.True(b.TryAdd(3, "Ana", 30));
        // Ana and Bia tie on one monster and $30, so the tie is broken by name.
        Assert.Equal("Ana: 1 monster, $30\nBia: 1 monster, $30", b.Format(false, Language.English));

        b.NewDay();
        // NewDay clears the totals but keeps the numbers already counted, so 3 is still refused.
        Assert.Equal("", b.Format());
        Assert.False(b.TryAdd(3, "Ana", 30));
        b.TryAdd(4, "Ana", 10);
        b.TryAdd(5, "Ana", 5);
        // The two kills sum to 15, and the count of two takes the plural monstros.
        Assert.Equal("Ana: 2 monstros, R$15", b.Format(true, Language.Portuguese));
        b.Clear();
        // Clear forgets the counted numbers too, so 1 is accepted again.
        Assert.True(b.TryAdd(1, "Ana", 1));
    }

    [Fact]
    public void EmoteRemap_AnyCase_OnlyEachEmotesOwnDefault()
    {
        // The emote name and the path match regardless of case, and the new path comes back with
        // capital K.
        Assert.Equal("<Keyboard>/6", EmoteRemap.NewPath("emote2", "<keyboard>/2"));
        // Emote1 is only moved from its own default, so 2 gives null.
        Assert.Null(EmoteRemap.NewPath("Emote1", "<Keyboard>/2"));
        Assert.Null(EmoteRemap.NewPath("Emote1", null));
    }

    [Fact]
    public void HudTexts_ZeroScrapHidden_WeightKeptInRange_KillerInPortuguese()
    {
        Assert.Equal("", HudText.ScrapValue(0, true));
        // Weights below the range show 0 lb, and large ones stop at 10500 lb.
        Assert.Equal("0 lb", HudText.Weight(0.99f, false));
        Assert.Equal("10500 lb", HudText.Weight(500f, false));
        // The killer line follows the Portuguese language, and true gives the R$ amount.
        Assert.Equal("Value: R$44\nMorto por Bia", RemainsScanText.Format(44, "Bia", true, Language.Portuguese));
    }
}
