/*
 * Runs the healing and ship features through the simulated game. TestGame.New resets the world,
 * EngineLoop advances frames and time, and the tests set Plugin.Cfg values between steps to steer
 * the plugin. The local player comes from GameNetworkManager, so each test starts with
 * TestGame.New before reading it.
 */
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace ZalleZa.Tests.Jobs;

public class HealingShipJobsTests
{
    private static PlayerControllerB Me => GameNetworkManager.Instance.localPlayerController;

    // Job 17: gradual healing.
    [Fact]
    public void GradualHealing_AfterDelay_PointPerPeriod_To100_DamageRestarts_Below20LeftToGame()
    {
        TestGame.New();
        var cfg = Plugin.Cfg;
        cfg.ShipHealEnabled.Value = false;
        cfg.RegenEnabled.Value = false;
        cfg.RegenDelaySeconds.Value = 5f;
        cfg.RegenSecondsPerPoint.Value = 1f;
        var me = Me;
        me.DamagePlayer(50);
        // With regeneration off, 8 s pass without healing.
        EngineLoop.RunSeconds(8f);
        Assert.Equal(50, me.health);

        cfg.RegenEnabled.Value = true;
        // Time spent while regeneration was off does not count towards the 5 s delay. So 4.5 s
        // gives nothing, and 7.5 s gives the delay plus two points, 52.
        EngineLoop.RunSeconds(4.5f);
        Assert.Equal(50, me.health);
        EngineLoop.RunSeconds(3f);
        Assert.Equal(52, me.health);

        me.DamagePlayer(2);
        // The 2 damage restarts the delay, and 4.5 s is still short of it.
        EngineLoop.RunSeconds(4.5f);
        Assert.Equal(50, me.health);
        EngineLoop.RunSeconds(60f);
        Assert.Equal(100, me.health);
        Assert.Equal(0f, HUDManager.Instance.selfRedCanvasGroup.alpha);

        // No delay and fast points: below 20 only the game's own point a second comes in.
        cfg.RegenDelaySeconds.Value = 0f;
        cfg.RegenSecondsPerPoint.Value = 0.1f;
        // 100 - 85 leaves 15. That is below the floor of 20, so only the game's own healing moves
        // it, and 2.5 s leaves room for 16 to 19.
        me.DamagePlayer(85);
        EngineLoop.RunSeconds(2.5f);
        Assert.InRange(me.health, 16, 19);
    }

    // Job 18: heal on entering the ship.
    [Fact]
    public void ShipHeal_EnteringAlive_FullAndNotCritical_EnteringDead_Nothing()
    {
        TestGame.New();
        Plugin.Cfg.ShipHealEnabled.Value = true;
        Plugin.Cfg.RegenEnabled.Value = false;
        var me = Me;
        me.DamagePlayer(70);
        me.MakeCriticallyInjured(true);
        // Outside the ship nothing heals, even when critically injured.
        EngineLoop.Frame();
        Assert.Equal(30, me.health);

        me.SetInShip(true);
        EngineLoop.Frame();
        Assert.Equal(100, me.health);
        Assert.False(me.criticallyInjured);

        // Leaving the ship and running a frame makes the next entry count as a new one. Entering
        // dead must then leave health at 0.
        me.SetInShip(false);
        EngineLoop.Frame();
        me.KillPlayer(Vector3.zero);
        me.SetInShip(true);
        EngineLoop.Frame();
        Assert.Equal(0, me.health);
    }

    // Job 19: battery recharge in the ship.
    [Fact]
    public void ShipRecharge_CarriedInsideOnly_AboutSetSeconds_HostRechargesLoose_ThroughSync()
    {
        TestGame.New();
        Plugin.Cfg.ShipRechargeEnabled.Value = true;
        Plugin.Cfg.ShipRechargeSecondsToFull.Value = 10f;
        var me = Me;
        var flashlight = Item.Tool("Flashlight", 1, requiresBattery: true);
        var loose = GrabbableObject.Make<PhysicsProp>(flashlight);
        var carried = GrabbableObject.Make<PhysicsProp>(flashlight);
        me.GrabItem(loose, 0);
        me.GrabItem(carried, 1);
        loose.insertedBattery = new Battery(true, 0f);
        carried.insertedBattery = new Battery(true, 0f);
        // Outside the ship, 5 s add nothing to either battery.
        EngineLoop.RunSeconds(5f);
        Assert.Equal(0f, carried.insertedBattery.charge);

        me.SetInShip(true);
        me.DiscardHeldObject();
        // A step of 1.23 % the first frame: the item shows the whole percent its sync carried.
        EngineLoop.Frame(0.123f);
        // 0.123 s at 10 s to full is 1.23 percent, shown as 0.01.
        Assert.Equal(0.01f, carried.insertedBattery.charge, 4);
        Assert.False(carried.insertedBattery.empty);

        // 8.623 s in total is about 86 percent. The wider lower bound allows for the other
        // flashlight, which depends on the host's sync.
        EngineLoop.RunSeconds(8.5f);
        Assert.InRange(carried.insertedBattery.charge, 0.8f, 0.95f);
        Assert.InRange(loose.insertedBattery.charge, 0.7f, 0.95f);
        // About 11.1 s is past the 10 s setting, so both stop at exactly 1.
        EngineLoop.RunSeconds(2.5f);
        Assert.Equal(1f, carried.insertedBattery.charge);
        Assert.Equal(1f, loose.insertedBattery.charge);

        // A slow setting: each sync sets the charge back to its whole percent, and the progress
        // below one percent a second still adds up.
        Plugin.Cfg.ShipRechargeSecondsToFull.Value = 300f;
        carried.insertedBattery = new Battery(false, 0.25f);
        loose.insertedBattery = new Battery(false, 0.4f);
        // At 300 s to full, 30 s add 10 percent. That takes 0.25 to about 0.35 and 0.4 to about
        // 0.5, even though each sync rounds the charge down to whole percents.
        EngineLoop.RunSeconds(30f);
        Assert.InRange(carried.insertedBattery.charge, 0.34f, 0.36f);
        Assert.InRange(loose.insertedBattery.charge, 0.49f, 0.51f);
    }
}
