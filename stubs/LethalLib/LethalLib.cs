// Stand-in for LethalLib (LethalLib.Modules), only what the plug-in calls: items, unlockables and network prefabs reach the game when StartOfRound wakes.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules;

public enum StoreType { None, ShipUpgrade, Decor }

public static partial class Items
{
    /// <summary>Every item registered through this library.</summary>
    public static List<Item> LethalLibItemList = new List<Item>();

    public static void RegisterItem(Item plainItem)
    {
        GamePatches.Ensure();
        if (LethalLibItemList.Contains(plainItem)) return;
        LethalLibItemList.Add(plainItem);
        if (plainItem.spawnPrefab != null) NetworkPrefabs.RegisterNetworkPrefab(plainItem.spawnPrefab);
    }
}

public static partial class NetworkPrefabs
{
    public static readonly List<GameObject> Prefabs = new List<GameObject>();
    private static GameObject _holder;

    public static void RegisterNetworkPrefab(GameObject prefab)
    {
        if (prefab != null && !Prefabs.Contains(prefab)) Prefabs.Add(prefab);
    }

    /// <summary>
    /// A prefab with a NetworkObject, kept (like an asset) under an inactive holder that survives scene
    /// changes: it runs no Update and Find functions skip it, while its Instantiate copies are active.
    /// </summary>
    public static GameObject CreateNetworkPrefab(string name)
    {
        if (_holder == null)
        {
            _holder = new GameObject("LethalLibNetworkPrefabs") { hideFlags = HideFlags.HideAndDontSave };
            _holder.SetActive(false);
            Object.DontDestroyOnLoad(_holder);
        }
        var prefab = new GameObject(name) { hideFlags = HideFlags.HideAndDontSave };
        prefab.transform.SetParent(_holder.transform, false);
        prefab.AddComponent<NetworkObject>();
        RegisterNetworkPrefab(prefab);
        return prefab;
    }
}

public static partial class Utilities
{
    /// <summary>Points audio sources at the game's mixer groups; audio mixers are not stood in for, so nothing to do.</summary>
    public static void FixMixerGroups(GameObject prefab) { }
}

public static partial class Unlockables
{
    public partial class RegisteredUnlockable
    {
        public UnlockableItem unlockable;
        public StoreType StoreType;
        public int price;
    }

    public static readonly List<RegisteredUnlockable> registeredUnlockables = new List<RegisteredUnlockable>();

    public static void RegisterUnlockable(UnlockableItem unlockable, StoreType storeType = StoreType.None,
        TerminalNode buyNode1 = null, TerminalNode buyNode2 = null, TerminalNode itemInfo = null, int price = -1)
    {
        GamePatches.Ensure();
        registeredUnlockables.Add(new RegisteredUnlockable
        { unlockable = unlockable, StoreType = storeType, price = price });
        // Ship upgrades are sold all the time: the terminal stand-in lists them by name with this price.
        if (storeType == StoreType.ShipUpgrade) Terminal.UnlockablePrices[unlockable.unlockableName] = price;
    }
}

// Adds what was registered to the game's lists on each StartOfRound.Awake (hooked at the first registration, as the
// library hooks the game at its load); the stand-in's Awakened hook runs before any postfix of the plug-in.
internal static class GamePatches
{
    private static bool _hooked;

    internal static void Ensure()
    {
        if (_hooked) return;
        _hooked = true;
        StartOfRound.Awakened += AfterStartOfRoundAwake;
    }

    private static void AfterStartOfRoundAwake(StartOfRound __instance)
    {
        List<Item> items = __instance.allItemsList?.itemsList;
        if (items != null)
            foreach (Item item in Items.LethalLibItemList)
                if (!items.Contains(item)) items.Add(item);

        List<UnlockableItem> unlockables = __instance.unlockablesList?.unlockables;
        if (unlockables == null) return;
        foreach (var reg in Unlockables.registeredUnlockables)
        {
            if (unlockables.Contains(reg.unlockable)) continue;
            int id = unlockables.Count;
            unlockables.Add(reg.unlockable);
            // Decorations are sold through their own store page, which knows the unlockable's id.
            if (reg.StoreType == StoreType.Decor && reg.unlockable.shopSelectionNode == null)
                reg.unlockable.shopSelectionNode = Terminal.PurchasePage(reg.unlockable.unlockableName, reg.price, id);
        }
    }
}
