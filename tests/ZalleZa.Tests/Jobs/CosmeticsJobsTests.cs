using System;
using System.IO;
using UnityEngine;
using Xunit;
using ZalleZa.Core.Cosmetics;
using ZalleZa.Features.Cosmetics;

namespace ZalleZa.Tests.Jobs;

public class CosmeticsJobsTests
{
    private static string T(string key, params object[] args)
        => CosmeticTexts.Format(Plugin.Cfg.Lang, key, Array.ConvertAll(args, a => a.ToString()));

    // A new game as host with the points option set before the terminal starts (it reads them then),
    // and a fresh save folder, so no save file of another test or run is read.
    private static void NewGame(bool pointsOn, int percent = 20)
    {
        TestGame.StartPlugin();
        ES3.SaveFolder = Path.Combine(Path.GetTempPath(), "zalleza-saves-" + Guid.NewGuid().ToString("N"));
        Plugin.Cfg.CosmeticPointsEnabled.Value = pointsOn;
        Plugin.Cfg.CosmeticPointsPercent.Value = percent;
        TestGame.New(asHost: true);
    }

    // The "points" command's text: the balance and the host's 20 %.
    private static string Balance(int points) => T("points_command", points, 20);

    private static Terminal Term => UnityEngine.Object.FindObjectOfType<Terminal>();

    // The local player carries the scrap to the Company counter and the Company buys it.
    private static void Sell(int value)
    {
        var player = GameNetworkManager.Instance.localPlayerController;
        var scrap = GrabbableObject.Make<PhysicsProp>(Item.Scrap("Gold bar", 90, 1f, false, value, value), value);
        player.GrabItem(scrap, player.currentItemSlot);
        var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
        desk.PlaceItemOnCounter(player);
        desk.SellItemsOnServer();
        EngineLoop.Frame();
    }

    private static string Type(string typed)
    {
        Term.Submit(typed);
        return Term.currentText;
    }

    [Fact]
    public void Job27_SalesGivePointsSavedWithTheHostsFileAndResetWhenFired()
    {
        NewGame(true);
        Sell(500);
        Assert.Equal(T("sale_notice", 100, 100), HUDManager.Instance.tipsPanelBody.text);
        Assert.Contains(Balance(100), Type("points"));

        // The game's save in orbit writes them; a new start with that file loads them.
        GameNetworkManager.Instance.SaveGameValues();
        TestGame.New(asHost: true);
        Assert.Contains(Balance(100), Type("points"));

        // Fired: the ship is reset and the file goes back to a new crew's values.
        StartOfRound.Instance.ResetShip();
        GameNetworkManager.Instance.ResetSavedGameValues();
        Assert.Contains(Balance(0), Type("points"));
        TestGame.New(asHost: true);
        Assert.Contains(Balance(0), Type("points"));

        // The challenge file keeps no points.
        GameNetworkManager.Instance.currentSaveFileName = "LCChallengeFile";
        StartOfRound.Instance.isChallengeFile = true;
        Sell(500);
        GameNetworkManager.Instance.SaveGameValues();
        Assert.False(ES3.KeyExists(CosmeticPoints.SaveKey, "LCChallengeFile"));

        // Points off: a sale gives none.
        NewGame(false);
        HUDManager.Instance.tipsPanelBody.text = "";
        Sell(500);
        Assert.Equal("", HUDManager.Instance.tipsPanelBody.text);
        Assert.Equal(0, CosmeticPoints.Value);
        Assert.Contains(T("points_off"), Type("points"));
    }

    [Fact]
    public void Job28_StoreSellsCosmeticsForPointsAndTheHostChecksThem()
    {
        NewGame(true);
        var round = StartOfRound.Instance;

        string store = Type("store");
        Assert.Contains(T("header", 0), store);
        Assert.Contains("* Green suit  //  Price: " + T("price", 60), store);
        Assert.Contains("* Record player  //  Price: " + T("price", 120), store);
        Assert.Contains("* Loud horn  //  Price: $100", store);
        Assert.Contains(Balance(0), Type("pontos"));

        // Not enough points: the terminal refuses and nothing unlocks.
        Type("buy green suit");
        Assert.Equal(T("not_enough", 60, 0).Trim(), Term.currentText.Trim());
        Assert.False(round.Unlockable("Green suit").hasBeenUnlockedByPlayer);

        Sell(500);
        int credits = Term.groupCredits;
        // A client whose store was in credits sends what it paid; the host refuses it.
        round.BuyShipUnlockableServerRpc(round.UnlockableId("Hazard suit"), credits - 90);
        Assert.False(round.Unlockable("Hazard suit").hasBeenUnlockedByPlayer);
        Assert.Equal(credits, Term.groupCredits);

        // Enough points: the confirmation names the points, the suit unlocks, the price is taken once.
        Assert.Contains(T("price", 60), Type("buy green suit"));
        Type("confirm");
        Assert.True(round.Unlockable("Green suit").hasBeenUnlockedByPlayer);
        Assert.Equal(credits, Term.groupCredits);
        Type("buy green suit");
        Assert.Contains(Balance(40), Type("points"));

        // Points off: the game's own store.
        NewGame(false);
        store = Type("store");
        Assert.Contains("* Green suit  //  Price: $60", store);
        Assert.DoesNotContain(T("header", 0), store);
    }

    [Fact]
    public void Job29_JokeSuitsAreUnlockablesWithTheFirstSuitsMaterial()
    {
        NewGame(true);
        var list = StartOfRound.Instance.unlockablesList.unlockables;
        Material orange = list[0].suitMaterial;
        foreach (JokeSuit suit in JokeSuitCatalog.Suits)
        {
            UnlockableItem item = StartOfRound.Instance.Unlockable(suit.Name);
            Assert.NotNull(item);
            Assert.Equal(suit.Free, item.alreadyUnlocked);
            Assert.NotSame(orange, item.suitMaterial);
            Assert.Same(orange.shader, item.suitMaterial.shader);
            Assert.Equal(suit.Name, item.suitMaterial.GetTexture("_BaseColorMap").name);
        }
        string store = Type("store");
        foreach (JokeSuit suit in JokeSuitCatalog.Suits)
            if (suit.Free) Assert.DoesNotContain(suit.Name, store);
            else Assert.Contains($"* {suit.Name}  //  Price: " + T("price", suit.PricePoints), store);
    }
}
