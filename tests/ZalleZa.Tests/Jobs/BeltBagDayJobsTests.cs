using System;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ZalleZa.Tests.Jobs;

public class BeltBagDayJobsTests
{
    // Lays an item 2 m from the player's eye at the given angle (degrees), so items never block each other.
    private static T Lay<T>(Item item, float angle) where T : GrabbableObject
    {
        float a = angle * Mathf.Deg2Rad;
        return GrabbableObject.Make<T>(item, 30, new Vector3(Mathf.Sin(a) * 2f, 1.6f, Mathf.Cos(a) * 2f));
    }

    // Aims at the item, presses the left interaction (Q) and lets a few frames run.
    private static void StoreAimed(PlayerControllerB me, GrabbableObject item)
    {
        me.LookAt(item.transform.position);
        InputSystem.PressKey("<Keyboard>/q");
        EngineLoop.Run(3);
    }

    [Fact]
    public void Job25_BeltBagTakesLooseScrapUpToTheLimitAndAddsItsWeight()
    {
        TestGame.New();
        Plugin.Cfg.BeltBagScrapEnabled.Value = true;
        Plugin.Cfg.BeltBagScrapLimit.Value = 2;
        Plugin.Cfg.BeltBagScrapWeightPercent.Value = 50f;
        Plugin.Cfg.WeightInKilograms.Value = false;
        PlayerControllerB me = StartOfRound.Instance.localPlayerController;
        var bag = GrabbableObject.Make<BeltBagItem>(Item.Tool("Belt bag", 90), 0, Vector3.zero);
        me.GrabItem(bag, 0);
        EngineLoop.Run(2);
        Func<string> weight = () => HUDManager.Instance.weightCounter.text;

        // 42 lb scrap: half of its weight (21 lb) goes onto the carrier.
        Item heavy = Item.Scrap("Brass bell", 91, ZalleZa.Core.ItemWeight.ToGameWeight(42));
        var twoHanded = Lay<PhysicsProp>(Item.Scrap("Cash register", 92, 1.5f, twoHanded: true), -60f);
        var first = Lay<PhysicsProp>(heavy, -30f);
        var second = Lay<PhysicsProp>(heavy, 0f);
        var third = Lay<PhysicsProp>(heavy, 30f);
        var otherBag = Lay<BeltBagItem>(Item.Tool("Belt bag", 90), 60f);
        otherBag.PutObjectInBagLocalClient(GrabbableObject.Make<PhysicsProp>(heavy, 10));
        otherBag.PutObjectInBagLocalClient(GrabbableObject.Make<PhysicsProp>(heavy, 10));

        StoreAimed(me, twoHanded);
        Assert.Empty(bag.objectsInBag);
        StoreAimed(me, first);
        Assert.Equal(new GrabbableObject[] { first }, bag.objectsInBag);
        Assert.Equal("21 lb", weight());

        // A bag holding 2 scrap would bring the total over the limit of 2.
        StoreAimed(me, otherBag);
        Assert.DoesNotContain(otherBag, bag.objectsInBag);
        StoreAimed(me, second);
        StoreAimed(me, third);
        Assert.Equal(new GrabbableObject[] { first, second }, bag.objectsInBag);
        Assert.Equal("42 lb", weight());

        // Scrap leaving the bag takes its weight along.
        bag.RemoveObjectFromBag(0);
        EngineLoop.Run(2);
        Assert.Equal("21 lb", weight());

        // Option off: the vanilla bag takes tools only, and the stored scrap weighs nothing extra.
        Plugin.Cfg.BeltBagScrapEnabled.Value = false;
        StoreAimed(me, third);
        Assert.DoesNotContain(third, bag.objectsInBag);
        Assert.Equal("0 lb", weight());
        var tool = Lay<PhysicsProp>(Item.Tool("Flashlight", 93), 90f);
        StoreAimed(me, tool);
        Assert.Contains(tool, bag.objectsInBag);
    }

    [Fact]
    public void Job26_DayLastsTheSetMinutesClientsFollowAndLeavingEarlyIsNormalSpeed()
    {
        TestGame.New();
        Plugin.Cfg.DayLengthMinutes.Value = 10f;
        StartOfRound round = StartOfRound.Instance;
        TimeOfDay time = TimeOfDay.Instance;
        // 10 minutes: the 780 game seconds of a day stretch over 600 real ones (the vanilla day is 780 s).
        round.StartGame();
        EngineLoop.RunSeconds(590f, 1f);
        Assert.True(round.shipHasLanded);
        EngineLoop.RunSeconds(15f, 1f);
        Assert.False(round.shipHasLanded);
        EngineLoop.RunSeconds(round.shipLeaveSeconds + 1f, 1f);

        // A vote to leave early: the remaining tenth of a day (78 game seconds) runs at normal speed.
        round.StartGame();
        EngineLoop.RunSeconds(60f, 1f);
        time.VoteShipToLeaveEarly();
        EngineLoop.RunSeconds(70f, 1f);
        Assert.True(round.shipHasLanded);
        EngineLoop.RunSeconds(10f, 1f);
        Assert.False(round.shipHasLanded);
        EngineLoop.RunSeconds(round.shipLeaveSeconds + 1f, 1f);

        // 0 keeps the game's own 780 s day.
        Plugin.Cfg.DayLengthMinutes.Value = 0f;
        round.StartGame();
        EngineLoop.RunSeconds(770f, 1f);
        Assert.True(round.shipHasLanded);
        EngineLoop.RunSeconds(15f, 1f);
        Assert.False(round.shipHasLanded);

        // A client: the host's clock runs at 1.3 and syncs every 10 game seconds.
        TestGame.New(asHost: false);
        time = TimeOfDay.Instance;
        StartOfRound.Instance.StartGame();
        float host = 0f;
        for (int i = 0; i < 3; i++)
        {
            EngineLoop.RunSeconds(10f / 1.3f, 0.1f);
            host += 10f;
            time.SyncTimeClientRpc(host, 1000);
        }
        EngineLoop.RunSeconds(5f, 0.1f);
        Assert.InRange(time.globalTime - host, 6.3f, 6.7f);
        // No sync comes: the client stops where the host's next sync is due.
        EngineLoop.RunSeconds(20f, 0.1f);
        Assert.InRange(time.globalTime, host + 9.9f, host + 10.01f);
    }
}
