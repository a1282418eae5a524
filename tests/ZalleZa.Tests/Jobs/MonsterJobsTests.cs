/*
 * Drives the plug-in's monster features through the game's own calls. Slay spawns enemies and hits
 * them to death, GameScene.AddPlayer adds players, and EngineLoop time lets delayed work run. A
 * killed monster leaves a box item, which Boxes finds by its catalog name in the configured
 * language. The box's value comes from a per-monster range set with SetRange. Its scan text, face
 * labels and the day's tally all follow from that kill. Many asserts rest on timing: the box
 * appears after the death animation, and its value reaches clients a little later.
 */
using System.Linq;
using BepInEx.Configuration;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Jobs;

// Jobs 20-24: remains of killed monsters, who killed them, names on the boxes, death notices and
// the daily scoreboard, driven as the game drives them (hits, kills, frames, the ship leaving).
public class MonsterJobsTests
{
    /// <summary>
    /// First throws when the key is not in the catalog.
    /// </summary>
    private static MonsterEntry Entry(string key) => MonsterCatalog.Entries.First(e => e.Key == key);

    /// <summary>
    /// Writes the monster's minimum and maximum straight into the plug-in's config entries. Equal
    /// bounds fix the box value, as 70 and 70 give exactly 70.
    /// </summary>
    private static void SetRange(MonsterEntry entry, int min, int max)
    {
        ((ConfigEntry<int>)Plugin.Instance.Config[ConfigKeys.Monsters, ConfigKeys.MonsterMin(entry).Key]).Value = min;
        ((ConfigEntry<int>)Plugin.Instance.Config[ConfigKeys.Monsters, ConfigKeys.MonsterMax(entry).Key]).Value = max;
    }

    /// <summary>
    /// Matches on the item name in the current language, so only boxes named in that language are
    /// found.
    /// </summary>
    private static GrabbableObject[] Boxes(MonsterEntry entry) => Object.FindObjectsOfType<GrabbableObject>()
        .Where(g => g.itemProperties != null && g.itemProperties.itemName == entry.ItemNameIn(Plugin.Cfg.Lang)).ToArray();

    // The player hits the monster until it dies, as a weapon does.
    private static T Slay<T>(PlayerControllerB by, Vector3 at) where T : EnemyAI
    {
        T enemy = RoundManager.Instance.SpawnEnemy<T>(at);
        // Deals one point per hit, up to 50 hits, and stops as soon as the enemy is dead. Each hit
        // passes by as the hitter.
        for (int i = 0; i < 50 && !enemy.isEnemyDead; i++) enemy.HitEnemyOnLocalClient(1, default, by);
        return enemy;
    }

    private static HUDManager Hud => HUDManager.Instance;

    [Fact]
    public void Job20_KilledMonsterLeavesOneSellableBoxInItsRange()
    {
        TestGame.New();
        Plugin.Cfg.RemainsEnabled.Value = true;
        Plugin.Cfg.ShowReais.Value = false;
        MonsterEntry bug = Entry("HoarderBugAI"), flea = Entry("CentipedeAI");
        SetRange(bug, 33, 35);
        SetRange(flea, 70, 70);
        StartOfRound.Instance.StartGame();
        RoundManager round = RoundManager.Instance;
        // A scrap worth 50 is already in the level, so the level total can be checked as 50 plus
        // the box value.
        round.SpawnScrap(StartOfRound.Instance.allItemsList.itemsList[0], new Vector3(20f, 0f, 0f), 50);
        // The collected and found counters are set so the test can see that the box leaves them
        // alone.
        round.scrapCollectedInLevel = 10;
        round.valueOfFoundScrapItems = 20;

        HoarderBugAI dead = Slay<HoarderBugAI>(StartOfRound.Instance.localPlayerController, new Vector3(5f, 0f, 5f));
        // A second KillEnemy on the same dead enemy must still leave only one box.
        dead.KillEnemy(); // a second report of the same death
        EngineLoop.RunSeconds(2f);
        Assert.Empty(Boxes(bug)); // the death animation still plays
        EngineLoop.RunSeconds(1.2f);
        GrabbableObject box = Assert.Single(Boxes(bug));
        Assert.InRange(box.scrapValue, 33, 35);
        Assert.NotEmpty(dead.GetComponentsInChildren<Renderer>(true));
        // The corpse keeps its renderers, but all are turned off once the box has appeared.
        Assert.All(dead.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));

        EngineLoop.RunSeconds(1.2f); // the value reaches the clients
        Assert.Equal($"Value: ${box.scrapValue}", box.GetComponentInChildren<ScanNodeProperties>().subText.Split('\n')[0]);
        // The box value is added to the level's total but not to the collected or found scrap.
        Assert.Equal(50f + box.scrapValue, round.totalScrapValueInLevel);
        Assert.Equal(10, round.scrapCollectedInLevel);
        Assert.Equal(20, round.valueOfFoundScrapItems);

        // Borrowed from the base game's one-handed scrap.
        Item template = StartOfRound.Instance.allItemsList.itemsList.First(i => i.isScrap && !i.twoHanded);
        Assert.Same(template.itemIcon, box.itemProperties.itemIcon);
        Assert.Same(template.grabSFX, box.itemProperties.grabSFX);
        Assert.Same(template.dropSFX, box.itemProperties.dropSFX);

        // A monster the game destroys on death leaves its box at once.
        CentipedeAI gone = round.SpawnEnemy<CentipedeAI>(new Vector3(-5f, 0f, 5f));
        // destroy: true removes the enemy on death, so there is no animation to wait for and one
        // frame is enough.
        gone.KillEnemy(destroy: true);
        EngineLoop.Frame();
        Assert.Equal(70, Assert.Single(Boxes(flea)).scrapValue);

        // A client never spawns remains.
        TestGame.New(asHost: false);
        Plugin.Cfg.RemainsEnabled.Value = true;
        var ghost = new GameObject("HoarderBugAI").AddComponent<HoarderBugAI>();
        ghost.KillEnemy(destroy: true);
        EngineLoop.RunSeconds(4f);
        Assert.Empty(Boxes(bug));
    }

    [Fact]
    public void Job21_BoxScanNamesWhoKilledIt()
    {
        TestGame.New();
        Plugin.Cfg.RemainsEnabled.Value = true;
        Plugin.Cfg.ShowKillerEnabled.Value = true;
        Plugin.Cfg.ShowReais.Value = false;
        MonsterEntry bug = Entry("HoarderBugAI");
        StartOfRound.Instance.StartGame();
        PlayerControllerB ana = GameScene.AddPlayer("Ana");

        // The killer is known before the value arrives.
        Slay<HoarderBugAI>(ana, new Vector3(5f, 0f, 5f));
        EngineLoop.RunSeconds(4.5f);
        GrabbableObject box = Assert.Single(Boxes(bug));
        // Format builds the same text the box shows from the value, the killer's name, a false
        // flag and the language.
        Assert.Equal(RemainsScanText.Format(box.scrapValue, "Ana", false, Plugin.Cfg.Lang), box.GetComponentInChildren<ScanNodeProperties>().subText);
        Assert.Contains("Ana", box.GetComponentInChildren<ScanNodeProperties>().subText);

        // The value arrives before the box has started (and matched its corpse).
        Slay<HoarderBugAI>(GameScene.AddPlayer("Bia"), new Vector3(-5f, 0f, 5f));
        GrabbableObject early = null;
        // Waits up to 400 frames and stops at the first new box, so the value can be sent before
        // the box has matched its corpse.
        for (int i = 0; i < 400 && early == null; i++)
        {
            EngineLoop.Frame();
            early = Boxes(bug).FirstOrDefault(b => b != box);
        }
        // Sends the value 44 to that box as the host does, ahead of the box's own start.
        RoundManager.Instance.SyncScrapValuesClientRpc(new NetworkObjectReference[] { early.GetComponent<NetworkObject>() }, new[] { 44 });
        EngineLoop.Frame();
        // Both the value and the killer show, even though the value arrived first.
        Assert.Equal("Value: $44" + (Plugin.Cfg.Lang == Language.English ? "\nKilled by " : "\nMorto por ") + "Bia",
            early.GetComponentInChildren<ScanNodeProperties>().subText);

        // A monster destroyed with its death leaves no corpse: its box still names the last hitter.
        CentipedeAI gone = RoundManager.Instance.SpawnEnemy<CentipedeAI>(new Vector3(0f, 0f, 9f));
        // destroyOnDeath is set before the hits, so the fatal hit destroys the enemy and leaves no
        // corpse.
        gone.enemyType.destroyOnDeath = true;
        gone.HitEnemyOnLocalClient(1, default, GameScene.AddPlayer("Marta"));
        gone.HitEnemyOnLocalClient(1, default, GameScene.AddPlayer("Joao"));
        EngineLoop.RunSeconds(1.5f);
        GrabbableObject destroyed = Assert.Single(Boxes(Entry("CentipedeAI")));
        // Marta hit first and Joao last, and the box names Joao.
        Assert.Equal(RemainsScanText.Format(destroyed.scrapValue, "Joao", false, Plugin.Cfg.Lang), destroyed.GetComponentInChildren<ScanNodeProperties>().subText);

        // Option off: only the value.
        Plugin.Cfg.ShowKillerEnabled.Value = false;
        Slay<HoarderBugAI>(ana, new Vector3(5f, 0f, -5f));
        EngineLoop.RunSeconds(4.5f);
        // The third bug's box, told apart from the two made earlier.
        GrabbableObject plain = Boxes(bug).Single(b => b != box && b != early);
        // With the option off, the subtext is just the value line.
        Assert.Equal($"Value: ${plain.scrapValue}", plain.GetComponentInChildren<ScanNodeProperties>().subText);
    }

    [Fact]
    public void Job22_BoxCarriesTheMonsterNameOnFiveFaces()
    {
        TestGame.New();
        Plugin.Cfg.RemainsEnabled.Value = true;
        Plugin.Cfg.ShowRemainsNames.Value = true;
        MonsterEntry thumper = Entry("CrawlerAI");
        StartOfRound.Instance.StartGame();
        Slay<CrawlerAI>(StartOfRound.Instance.localPlayerController, new Vector3(5f, 0f, 5f));
        // 3.5 s covers the death animation before the box spawns.
        EngineLoop.RunSeconds(3.5f);
        GrabbableObject box = Assert.Single(Boxes(thumper));

        TextMeshProUGUI[] faces = box.GetComponentsInChildren<TextMeshProUGUI>(true);
        // Passing true includes hidden labels, so the count of five holds whether the faces are
        // shown or not.
        Assert.Equal(5, faces.Length);
        Assert.All(faces, f => Assert.Equal("Thumper", f.text));
        Assert.All(faces, f => Assert.True(f.gameObject.activeInHierarchy));
        // Four sides facing out on each axis, plus the top.
        Assert.Equal(5, faces.Select(f => f.transform.parent.localPosition).Distinct().Count());

        Plugin.Cfg.ShowRemainsNames.Value = false;
        // No frame is needed: turning the option off hides the faces at once.
        Assert.All(faces, f => Assert.False(f.gameObject.activeInHierarchy));
    }

    [Fact]
    public void Job23_OtherPlayersDeathsShareOneNotice()
    {
        TestGame.New();
        Plugin.Cfg.DeathNoticesEnabled.Value = true;
        PlayerControllerB ana = GameScene.AddPlayer("Ana"), bia = GameScene.AddPlayer("Bia");
        // One frame lets the added players finish setting up before they die.
        EngineLoop.Frame();

        ana.KillPlayer(default, true, CauseOfDeath.Mauling);
        bia.KillPlayer(default, true, CauseOfDeath.Blast);
        // Both deaths land in the same frame and share the tips panel: both names go in the header
        // and each cause in the body.
        EngineLoop.Frame();
        string header = Hud.tipsPanelHeader.text, body = Hud.tipsPanelBody.text;
        Assert.Contains("Ana", header);
        Assert.Contains("Bia", header);
        Assert.Contains("Ana: " + DeathCauseText.For((int)CauseOfDeath.Mauling, Plugin.Cfg.Lang), body);
        Assert.Contains("Bia: " + DeathCauseText.For((int)CauseOfDeath.Blast, Plugin.Cfg.Lang), body);

        EngineLoop.RunSeconds(6f);
        // The local player's own death, 6 s later, must not replace the notice.
        StartOfRound.Instance.localPlayerController.KillPlayer(default, true, CauseOfDeath.Gravity);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(header, Hud.tipsPanelHeader.text);
        Assert.Equal(body, Hud.tipsPanelBody.text);
    }

    [Fact]
    public void Job24_ShipLeavingShowsTheDaysKills()
    {
        TestGame.New();
        Plugin.Cfg.RemainsEnabled.Value = true;
        Plugin.Cfg.DailyScoreboardEnabled.Value = true;
        Plugin.Cfg.ShowReais.Value = false;
        // Fixed values: each bug box is worth 30 and the centipede's 70.
        SetRange(Entry("HoarderBugAI"), 30, 30);
        SetRange(Entry("CentipedeAI"), 70, 70);
        StartOfRound start = StartOfRound.Instance;
        start.StartGame();
        PlayerControllerB host = start.localPlayerController, ana = GameScene.AddPlayer("Ana");

        Slay<HoarderBugAI>(ana, new Vector3(5f, 0f, 5f));
        Slay<HoarderBugAI>(ana, new Vector3(-5f, 0f, 5f));
        Slay<CentipedeAI>(host, new Vector3(5f, 0f, -5f));
        EngineLoop.RunSeconds(4.5f);
        start.ShipLeave();
        EngineLoop.Frame();
        Assert.Equal(DailyScoreboard.Header(Plugin.Cfg.Lang), Hud.tipsPanelHeader.text);
        string[] rows = Hud.tipsPanelBody.text.Split('\n');
        // One row per killer: the host with 1 kill worth 70, then Ana with 2 worth 30 + 30 = 60.
        Assert.Equal(2, rows.Length);
        Assert.StartsWith("Host: 1 ", rows[0]);
        Assert.EndsWith("$70", rows[0]);
        Assert.StartsWith("Ana: 2 ", rows[1]);
        Assert.EndsWith("$60", rows[1]);

        // The next day: no kills, no tip.
        EngineLoop.RunSeconds(6f);
        // The header is cleared by hand, so any new tip would show here.
        Hud.tipsPanelHeader.text = "";
        start.StartGame();
        EngineLoop.RunSeconds(1f);
        start.ShipLeave();
        EngineLoop.RunSeconds(6f);
        // No kills on the second day means no scoreboard tip.
        Assert.Equal("", Hud.tipsPanelHeader.text);
    }
}
