// Stand-in for the game's StartOfRound (Lethal Company) with its item and unlockable lists; only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public partial class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

[Serializable]
public partial class UnlockableItem
{
    public string unlockableName = "";
    /// <summary>0 = suit, 1 = ship object.</summary>
    public int unlockableType;
    public bool alreadyUnlocked, alwaysInStock, IsPlaceable, spawnPrefab, canBeStored = true, hasBeenUnlockedByPlayer, inStorage;
    public int maxNumber = 1;
    public Material suitMaterial;
    /// <summary>The store page of a rotating decoration (null for everything else).</summary>
    public TerminalNode shopSelectionNode;
}

public partial class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    /// <summary>Stand-in hook: raised at the end of Awake's body (before patches' postfixes), e.g. for LethalLib to add its items.</summary>
    public static event Action<StartOfRound> Awakened;

    public AllItemsList allItemsList;
    public UnlockablesList unlockablesList;
    public PlayerControllerB[] allPlayerScripts = Array.Empty<PlayerControllerB>();
    public PlayerControllerB localPlayerController;
    public bool localPlayerUsingController, inShipPhase = true, shipHasLanded, shipIsLeaving, allPlayersDead;
    public bool beganLoadingNewLevel, isChallengeFile;
    public int gameStats_daysSpent, randomMapSeed;
    /// <summary>Seconds from ShipLeave until the ship is in orbit and the day ends.</summary>
    public float shipLeaveSeconds = 5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Instance = this;
        randomMapSeed = new System.Random().Next(1, 100000000);

        allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
        // Base-game scrap: one-handed and two-handed props (the prefab has its AudioSource, icon and sounds).
        allItemsList.itemsList.Add(Item.Scrap("Large axle", 0, 1.15f, true, 36, 56));
        allItemsList.itemsList.Add(Item.Scrap("Magnifying glass", 1, 1.1f, false, 44, 60));
        allItemsList.itemsList.Add(Item.Scrap("Cash register", 2, 1.75f, true, 80, 160));
        allItemsList.itemsList.Add(Item.Scrap("Toy cube", 3, 1.05f, false, 24, 44));
        allItemsList.itemsList.Add(Item.Tool("Shovel", 4, 1.08f, false, 30));
        allItemsList.itemsList.Add(Item.Tool("Flashlight", 5, 1.05f, true, 15));

        unlockablesList = ScriptableObject.CreateInstance<UnlockablesList>();
        var suitShader = Shader.Find("HDRP/Lit");
        UnlockableItem Suit(string name, bool owned) => new UnlockableItem
        {
            unlockableName = name, unlockableType = 0, alreadyUnlocked = owned, alwaysInStock = !owned, canBeStored = false,
            suitMaterial = new Material(suitShader) { name = name + " material" },
        };
        unlockablesList.unlockables.Add(Suit("Orange suit", true));
        unlockablesList.unlockables.Add(Suit("Green suit", false));
        unlockablesList.unlockables.Add(Suit("Hazard suit", false));
        unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Loud horn", unlockableType = 1, alwaysInStock = true, IsPlaceable = true, spawnPrefab = true });
        unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Teleporter", unlockableType = 1, alwaysInStock = true, IsPlaceable = true, spawnPrefab = true });
        unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Cupboard", unlockableType = 1, alreadyUnlocked = true, IsPlaceable = true });
        // Decorations: only their store page sells them, when the rotation offers them.
        AddDecoration("Jack-o-Lantern", 50);
        AddDecoration("Record player", 120);
        AddDecoration("Television", 130);
        Awakened?.Invoke(this);
    }

    private void AddDecoration(string name, int price)
    {
        int id = unlockablesList.unlockables.Count;
        unlockablesList.unlockables.Add(new UnlockableItem
        {
            unlockableName = name, unlockableType = 1, IsPlaceable = true, spawnPrefab = true,
            shopSelectionNode = Terminal.PurchasePage(name, price, id),
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Instance = this;
    }

    public UnlockableItem Unlockable(string name) => unlockablesList.unlockables.Find(u => u != null && u.unlockableName == name);
    public int UnlockableId(string name) => unlockablesList.unlockables.FindIndex(u => u != null && u.unlockableName == name);

    /// <summary>The crew pulls the lever: the ship lands at once and the day's clock starts.</summary>
    public void StartGame()
    {
        if (!inShipPhase) return;
        inShipPhase = false;
        shipIsLeaving = false;
        beganLoadingNewLevel = false;
        if (RoundManager.Instance != null) RoundManager.Instance.BeginLevel();
        shipHasLanded = true;
        if (TimeOfDay.Instance != null) TimeOfDay.Instance.StartDay();
    }

    /// <summary>The ship takes off: the day's clock stops; after the take-off the day ends on every client.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShipLeave()
    {
        if (shipIsLeaving || inShipPhase) return;
        shipIsLeaving = true;
        shipHasLanded = false;
        if (TimeOfDay.Instance != null) TimeOfDay.Instance.StopDay();
        StartCoroutine(TakeOff());
    }

    private IEnumerator TakeOff()
    {
        yield return new WaitForSeconds(shipLeaveSeconds);
        if (IsServer)
        {
            int scrap = RoundManager.Instance != null ? RoundManager.Instance.scrapCollectedInLevel : 0;
            // No dead body is carried back to the ship in the stand-in, so none is insured.
            EndOfGameClientRpc(0, gameStats_daysSpent + 1, allPlayerScripts.Length, scrap);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndOfGameClientRpc(int bodiesInsured, int daysPlayersSurvived, int connectedPlayersOnServer, int scrapCollectedOnServer)
    {
        gameStats_daysSpent++;
        var round = RoundManager.Instance;
        if (round != null)
        {
            if (IsServer) round.DespawnPropsAtEndOfRound(allPlayersDead);
            round.UnloadSceneObjectsEarly();
        }
        inShipPhase = true;
        shipIsLeaving = false;
        allPlayersDead = false;
        foreach (var p in allPlayerScripts)
            if (p != null && p.isPlayerDead) { p.isPlayerDead = false; p.health = 100; }
        if (IsServer && GameNetworkManager.Instance != null) GameNetworkManager.Instance.SaveGameValues();
    }

    /// <summary>Being fired: the credits and the ship go back to how a new crew gets them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShip()
    {
        foreach (var u in unlockablesList.unlockables)
        {
            if (u == null || u.alreadyUnlocked) continue;
            u.hasBeenUnlockedByPlayer = false;
            u.inStorage = false;
        }
        var terminal = FindObjectOfType<Terminal>();
        if (terminal != null) terminal.groupCredits = Terminal.StartingCredits;
        gameStats_daysSpent = 0;
    }

    /// <summary>A ServerRpc: the caller's send reaches the host, which runs the body under the execute stage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BuyShipUnlockableServerRpc(int unlockableID, int newGroupCreditsAmount)
    {
        // The caller's send comes back on the host under the execute stage; from a client it reaches no server here.
        if (!RpcStage(() => BuyShipUnlockableServerRpc(unlockableID, newGroupCreditsAmount), toServer: true)) return;
        var list = unlockablesList.unlockables;
        if (unlockableID < 0 || unlockableID >= list.Count) return;
        var terminal = FindObjectOfType<Terminal>();
        if (terminal != null) terminal.groupCredits = newGroupCreditsAmount;
        BuyShipUnlockableClientRpc(newGroupCreditsAmount, unlockableID);
        UnlockShipObject(unlockableID);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BuyShipUnlockableClientRpc(int newGroupCreditsAmount, int unlockableID = -1)
    {
        var terminal = FindObjectOfType<Terminal>();
        if (terminal != null) terminal.groupCredits = newGroupCreditsAmount;
        // The host unlocks through UnlockShipObject; clients only mark it.
        if (!IsServer && unlockableID >= 0 && unlockableID < unlockablesList.unlockables.Count)
            unlockablesList.unlockables[unlockableID].hasBeenUnlockedByPlayer = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnlockShipObject(int unlockableID)
    {
        var list = unlockablesList.unlockables;
        if (unlockableID < 0 || unlockableID >= list.Count) return;
        var item = list[unlockableID];
        if (item.alreadyUnlocked || item.hasBeenUnlockedByPlayer) { item.inStorage = false; return; }
        item.hasBeenUnlockedByPlayer = true;
    }
}
