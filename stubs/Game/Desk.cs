// Stand-in for the game's DepositItemsDesk (the Company counter) and ShipBuildModeManager (Lethal Company), only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class ShipBuildModeManager : MonoBehaviour
{
    public static ShipBuildModeManager Instance;
    public bool InBuildMode;

    private void Awake() => Instance = this;

    /// <summary>
    /// Only the flag is cleared here. The game's method also ends placement and removes the preview
    /// of the object being moved.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CancelBuildMode(bool cancelBeforePlacement = true) => InBuildMode = false;
}

public partial class DepositItemsDesk : NetworkBehaviour
{
    public Collider triggerCollider;
    public NetworkObject deskObjectsContainer;
    public List<GrabbableObject> itemsOnCounter = new List<GrabbableObject>();
    public bool inGrabbingObjectsAnimation;

    private void Awake()
    {
        // The counter's trigger: a 2 m box in front of the desk that the player's hands must be in.
        var trigger = new GameObject("Trigger");
        trigger.transform.SetParent(transform, false);
        trigger.transform.localPosition = new Vector3(0f, 1f, 0f);
        var box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 2f, 2f);
        triggerCollider = box;
        var container = new GameObject("DeskObjectsContainer");
        container.transform.SetParent(transform, false);
        container.transform.localPosition = new Vector3(0f, 1f, 0f);
        deskObjectsContainer = container.AddComponent<NetworkObject>();
    }

    /// <summary>The local player's held item goes onto the counter at a point inside the trigger.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceItemOnCounter(PlayerControllerB playerWhoTriggered)
    {
        if (playerWhoTriggered == null || inGrabbingObjectsAnimation) return;
        if (deskObjectsContainer.GetComponentsInChildren<GrabbableObject>().Length >= 150) return;
        if (GameNetworkManager.Instance == null || playerWhoTriggered != GameNetworkManager.Instance.localPlayerController) return;
        GrabbableObject item = playerWhoTriggered.currentlyHeldObjectServer;
        if (item == null) return;
        Bounds b = triggerCollider.bounds;
        var spot = new Vector3(Random.Range(b.min.x, b.max.x), b.center.y, Random.Range(b.min.z, b.max.z));
        playerWhoTriggered.DiscardHeldObject(true, deskObjectsContainer, spot, false);
        AddObjectToDeskServerRpc(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddObjectToDeskServerRpc(GrabbableObject grabbableObject)
    {
        if (!RpcStage(() => AddObjectToDeskServerRpc(grabbableObject), toServer: true)) return;
        if (grabbableObject != null && !itemsOnCounter.Contains(grabbableObject)) itemsOnCounter.Add(grabbableObject);
    }

    /// <summary>The Company takes the scrap on the counter and pays its value into the crew's credits.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SellItemsOnServer()
    {
        if (NetworkManager.Singleton != null && !NetworkManager.Singleton.IsServer) return;
        int value = 0, count = 0;
        foreach (GrabbableObject item in itemsOnCounter)
        {
            if (item == null || item.itemProperties == null || !item.itemProperties.isScrap) continue;
            value += item.scrapValue;
            count++;
        }
        Terminal terminal = Object.FindObjectOfType<Terminal>();
        // Credits grow by the plain sum of scrap values. The game first scales that sum by the
        // Company's current buying rate.
        if (terminal != null) terminal.groupCredits += value;
        SellItemsClientRpc(value, terminal != null ? terminal.groupCredits : value, count);
        foreach (GrabbableObject item in itemsOnCounter)
            if (item != null && item.itemProperties != null && item.itemProperties.isScrap) Object.Destroy(item.gameObject);
        itemsOnCounter.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SellItemsClientRpc(int itemProfit, int newGroupCredits, int itemsSold)
    {
        if (!RpcStage(() => SellItemsClientRpc(itemProfit, newGroupCredits, itemsSold), toServer: false)) return;
        Terminal terminal = Object.FindObjectOfType<Terminal>();
        if (terminal != null) terminal.groupCredits = newGroupCredits;
    }

    /// <summary>Stand-in helper: the player's hands are inside the counter's trigger at this point.</summary>
    public Vector3 StandingSpot => triggerCollider.bounds.center - new Vector3(0.2f, 1.2f, 0.4f);
}
