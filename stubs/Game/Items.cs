// Stand-in for the game's items (Lethal Company): GrabbableObject, PhysicsProp, KiwiBabyItem, Item, ItemGroup, Battery, ScanNodeProperties; only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class ItemGroup : ScriptableObject
{
}

[System.Serializable]
public partial class Battery
{
    public bool empty;
    public float charge;

    public Battery(bool isEmpty, float chargeNumber)
    {
        empty = isEmpty;
        charge = chargeNumber;
    }
}

public partial class Item : ScriptableObject
{
    public string itemName = "";
    public int itemId;
    public bool isScrap, twoHanded, twoHandedAnimation, requiresBattery;
    public bool itemSpawnsOnGround = true, canBeGrabbedBeforeGameStart;
    /// <summary>1 + pounds / 105, the game's scale.</summary>
    public float weight = 1f;
    public int minValue, maxValue, creditsWorth;
    public float verticalOffset;
    public Vector3 restingRotation;
    public string grabAnim = "";
    public Sprite itemIcon;
    public AudioClip grabSFX, dropSFX, pocketSFX, throwSFX;
    public GameObject spawnPrefab;
    public string[] toolTips = System.Array.Empty<string>();
    public Mesh[] meshVariants = System.Array.Empty<Mesh>();
    public Material[] materialVariants = System.Array.Empty<Material>();
    public AudioClip[] clinkAudios = System.Array.Empty<AudioClip>();
    public List<ItemGroup> spawnPositionTypes = new List<ItemGroup>();

    /// <summary>Stand-in helper: a scrap item template (weight in the game's scale).</summary>
    public static Item Scrap(string name, int itemId, float weight = 1f, bool twoHanded = false, int minValue = 10, int maxValue = 100)
        => Make(name, itemId, true, weight, twoHanded, false, minValue, maxValue, System.Array.Empty<string>());

    /// <summary>Stand-in helper: a tool item template (not scrap), optionally battery powered.</summary>
    public static Item Tool(string name, int itemId, float weight = 1f, bool requiresBattery = false, int creditsWorth = 10)
    {
        var item = Make(name, itemId, false, weight, false, requiresBattery, 0, 0, new[] { "Use : [LMB]" });
        item.creditsWorth = creditsWorth;
        return item;
    }

    private static Item Make(string name, int itemId, bool scrap, float weight, bool twoHanded, bool battery, int min, int max, string[] tips)
    {
        var item = CreateInstance<Item>();
        item.name = name;
        item.itemName = name;
        item.itemId = itemId;
        item.isScrap = scrap;
        item.weight = weight;
        item.twoHanded = item.twoHandedAnimation = twoHanded;
        item.requiresBattery = battery;
        item.minValue = min;
        item.maxValue = max;
        item.toolTips = tips;
        item.itemIcon = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 8f);
        item.grabSFX = new AudioClip { name = name + " grab" };
        item.dropSFX = new AudioClip { name = name + " drop" };
        // The prefab a spawn copies; inactive, as prefabs are not in the scene.
        var prefab = GrabbableObject.Build<PhysicsProp>(item, name + " (prefab)");
        prefab.gameObject.SetActive(false);
        item.spawnPrefab = prefab.gameObject;
        return item;
    }
}

public partial class ScanNodeProperties : MonoBehaviour
{
    public string headerText = "", subText = "";
    public int nodeType, minRange = 1, maxRange = 13, scrapValue;
    public bool requiresLineOfSight = true;
}

public partial class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool grabbable = true, deactivated, isHeld, isHeldByEnemy, isBeingUsed;
    public bool isInShipRoom, isInElevator, isInFactory = true;
    public PlayerControllerB playerHeldBy;
    public Battery insertedBattery;
    public MeshRenderer mainObjectRenderer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start()
    {
        if (mainObjectRenderer == null) mainObjectRenderer = gameObject.GetComponent<MeshRenderer>();
        if (itemProperties != null && itemProperties.requiresBattery && insertedBattery == null) insertedBattery = new Battery(false, 1f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
        var node = gameObject.GetComponentInChildren<ScanNodeProperties>();
        if (node == null)
        {
            Debug.LogError("Scan node is missing for item!: " + gameObject.name);
            return;
        }
        node.subText = $"Value: ${setValueTo}";
        node.scrapValue = setValueTo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void EquipItem()
    {
        EnableItemMeshes(true);
        // The holder's HUD lists the item's control tips.
        if (playerHeldBy != null && HUDManager.Instance != null && GameNetworkManager.Instance != null
            && GameNetworkManager.Instance.localPlayerController == playerHeldBy && itemProperties != null)
            HUDManager.Instance.ChangeControlTipMultiple(itemProperties.toolTips, true, itemProperties);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void PocketItem()
    {
        EnableItemMeshes(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DiscardItem()
    {
        if (playerHeldBy != null) playerHeldBy.activatingItem = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ItemInteractLeftRight(bool right) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnableItemMeshes(bool enable)
    {
        // Only MeshRenderers are switched in this stub. The game's version also switches
        // SkinnedMeshRenderers.
        foreach (var r in gameObject.GetComponentsInChildren<MeshRenderer>(true))
        {
            // Scan nodes and labels keep their own renderers.
            if (r.gameObject.GetComponent<ScanNodeProperties>() == null) r.enabled = enable;
        }
    }

    public void EnablePhysics(bool enable)
    {
        foreach (var c in gameObject.GetComponentsInChildren<Collider>(true))
            if (!c.isTrigger) c.enabled = enable;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncBatteryServerRpc(int charge)
    {
        if (!RpcStage(() => SyncBatteryServerRpc(charge), toServer: true)) return;
        SyncBatteryClientRpc(charge);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncBatteryClientRpc(int charge)
    {
        if (!RpcStage(() => SyncBatteryClientRpc(charge), toServer: false)) return;
        float value = charge / 100f;
        if (insertedBattery == null) insertedBattery = new Battery(value <= 0f, value);
        insertedBattery.empty = value <= 0f;
        insertedBattery.charge = value;
    }

    /// <summary>Stand-in helper: a live item of type T in the world, with its collider (layer 6), scan node and value.</summary>
    public static T Make<T>(Item item, int value = 0, Vector3 position = default) where T : GrabbableObject
    {
        T made = Build<T>(item, item.itemName);
        made.transform.position = position;
        made.scrapValue = value;
        if (item.isScrap) made.SetScrapValue(value);
        return made;
    }

    internal static T Build<T>(Item item, string name) where T : GrabbableObject
    {
        var go = new GameObject(name);
        go.layer = 6;
        go.tag = "PhysicsProp";
        go.AddComponent<NetworkObject>();
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.5f, 0.5f, 0.5f);
        go.AddComponent<AudioSource>();
        var renderer = go.AddComponent<MeshRenderer>();
        var scan = new GameObject("ScanNode");
        scan.layer = 22;
        scan.transform.SetParent(go.transform, false);
        scan.AddComponent<BoxCollider>().isTrigger = true;
        var node = scan.AddComponent<ScanNodeProperties>();
        node.headerText = item.itemName;
        node.subText = item.isScrap ? "Value: $0" : "";
        node.nodeType = item.isScrap ? 2 : 0;
        T grabbable = go.AddComponent<T>();
        grabbable.itemProperties = item;
        grabbable.mainObjectRenderer = renderer;
        if (item.requiresBattery) grabbable.insertedBattery = new Battery(false, 1f);
        return grabbable;
    }
}

public partial class PhysicsProp : GrabbableObject
{
}

public partial class KiwiBabyItem : GrabbableObject
{
}
