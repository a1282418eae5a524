// Stand-in for the game's BeltBagItem and BeltBagInventoryUI (Lethal Company), only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public partial class BeltBagItem : GrabbableObject
{
    public const int Capacity = 15;
    // The game aims for items on the "Props" layer.
    public const int PropsMask = 1 << 6;

    public List<GrabbableObject> objectsInBag = new List<GrabbableObject>();
    public bool tryingAddToBag;
    public PlayerControllerB currentPlayerChecking;

    /// <summary>The vanilla bag, on the left interaction, takes the tool the holder aims at.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ItemInteractLeftRight(bool right)
    {
        base.ItemInteractLeftRight(right);
        if (right || tryingAddToBag || playerHeldBy == null || playerHeldBy.gameplayCamera == null) return;
        Transform eye = playerHeldBy.gameplayCamera.transform;
        if (!Physics.Raycast(eye.position, eye.forward, out RaycastHit hit, playerHeldBy.grabDistance, PropsMask, QueryTriggerInteraction.Ignore))
            return;
        var item = hit.collider.gameObject.GetComponent<GrabbableObject>();
        if (item == null || item == this || item.isHeld || item.isHeldByEnemy || !item.grabbable || item.deactivated
            || item.itemProperties == null || item.itemProperties.isScrap || item.itemProperties.twoHanded
            || objectsInBag.Count >= Capacity)
            return;
        TryAddObjectToBag(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryAddObjectToBag(GrabbableObject gObject)
    {
        if (gObject == null || objectsInBag.Contains(gObject)) return;
        tryingAddToBag = true;
        PutObjectInBagServerRpc(gObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PutObjectInBagServerRpc(GrabbableObject gObject)
    {
        if (!RpcStage(() => PutObjectInBagServerRpc(gObject), toServer: true)) return;
        PutObjectInBagClientRpc(gObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PutObjectInBagClientRpc(GrabbableObject gObject)
    {
        if (RpcStage(() => PutObjectInBagClientRpc(gObject), toServer: false)) PutObjectInBagLocalClient(gObject);
    }

    /// <summary>Stores the item: parented to the bag, hidden and out of the world.</summary>
    public void PutObjectInBagLocalClient(GrabbableObject gObject)
    {
        tryingAddToBag = false;
        if (gObject == null || objectsInBag.Contains(gObject)) return;
        objectsInBag.Add(gObject);
        gObject.transform.SetParent(transform, false);
        gObject.transform.localPosition = Vector3.zero;
        gObject.EnablePhysics(false);
        gObject.EnableItemMeshes(false);
        gObject.isInShipRoom = isInShipRoom;
        gObject.isInElevator = isInElevator;
        gObject.gameObject.SetActive(false);
    }

    /// <summary>Takes an item back out of the bag and puts it on the ground at the bag's position.</summary>
    public GrabbableObject RemoveObjectFromBag(int index)
    {
        if (index < 0 || index >= objectsInBag.Count) return null;
        GrabbableObject item = objectsInBag[index];
        objectsInBag.RemoveAt(index);
        if (item == null) return null;
        item.transform.SetParent(null, true);
        item.gameObject.SetActive(true);
        item.EnablePhysics(true);
        item.EnableItemMeshes(true);
        item.transform.position = playerHeldBy != null ? playerHeldBy.transform.position : transform.position;
        return item;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDisable()
    {
        // A bag that goes away closes its menu for whoever was looking in.
        if (currentPlayerChecking != null)
        {
            var ui = Object.FindObjectOfType<BeltBagInventoryUI>();
            if (ui != null && ui.currentBeltBag == this) ui.CloseMenu();
            currentPlayerChecking = null;
        }
    }
}

public partial class BeltBagInventoryUI : MonoBehaviour
{
    public Image[] inventorySlots;
    public BeltBagItem currentBeltBag;

    private void Awake()
    {
        inventorySlots = new Image[BeltBagItem.Capacity];
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            var go = new GameObject("BagSlot" + i, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            inventorySlots[i] = go.AddComponent<Image>();
            inventorySlots[i].enabled = false;
        }
    }

    /// <summary>Shows each stored item's icon in a slot of the bag's menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FillSlots(BeltBagItem beltBag)
    {
        currentBeltBag = beltBag;
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            GrabbableObject item = beltBag != null && i < beltBag.objectsInBag.Count ? beltBag.objectsInBag[i] : null;
            inventorySlots[i].enabled = item != null;
            inventorySlots[i].sprite = item != null && item.itemProperties != null ? item.itemProperties.itemIcon : null;
        }
    }

    public void CloseMenu()
    {
        if (currentBeltBag != null) currentBeltBag.currentPlayerChecking = null;
        currentBeltBag = null;
        foreach (var slot in inventorySlots) slot.enabled = false;
    }
}
