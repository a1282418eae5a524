// Stand-in for the game's RoundManager (Lethal Company): the level's scrap, enemies and end-of-round cleanup; only what the plug-in calls.
using System;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public partial class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public Transform spawnedScrapContainer;
    public float totalScrapValueInLevel;
    public int scrapCollectedInLevel, valueOfFoundScrapItems;
    public bool dungeonIsGenerating;

    private void Awake()
    {
        Instance = this;
        var container = new GameObject("SpawnedScrapContainer");
        container.transform.SetParent(transform, false);
        spawnedScrapContainer = container.transform;
    }

    /// <summary>A new level: its counters start from zero.</summary>
    public void BeginLevel()
    {
        totalScrapValueInLevel = 0f;
        scrapCollectedInLevel = valueOfFoundScrapItems = 0;
    }

    /// <summary>The level's scrap values reach every client: each item takes its value, and the level's counters are set as at level start.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue)
    {
        int total = 0;
        for (int i = 0; i < spawnedScrap.Length && i < allScrapValue.Length; i++)
        {
            if (!spawnedScrap[i].TryGet(out NetworkObject network) || network == null) continue;
            var grabbable = network.GetComponent<GrabbableObject>();
            if (grabbable == null) continue;
            grabbable.SetScrapValue(allScrapValue[i]);
            total += allScrapValue[i];
        }
        totalScrapValueInLevel = total;
        scrapCollectedInLevel = 0;
        valueOfFoundScrapItems = 0;
    }

    /// <summary>Stand-in helper (host): spawns scrap of <paramref name="item"/> in the level with its value set and counted in the level's total.</summary>
    public GrabbableObject SpawnScrap(Item item, Vector3 position, int value)
    {
        GameObject go = Instantiate(item.spawnPrefab, position, Quaternion.identity, spawnedScrapContainer);
        go.SetActive(true);
        var grabbable = go.GetComponent<GrabbableObject>();
        grabbable.isInFactory = true;
        grabbable.scrapValue = value;
        var network = go.GetComponent<NetworkObject>();
        if (network != null && !network.IsSpawned) network.Spawn();
        grabbable.SetScrapValue(value);
        totalScrapValueInLevel += value;
        return grabbable;
    }

    /// <summary>Stand-in helper (host): spawns an enemy of the given class at a point, as the game's SpawnEnemyGameObject does.</summary>
    public T SpawnEnemy<T>(Vector3 position) where T : EnemyAI => (T)SpawnEnemy(typeof(T), position);

    public EnemyAI SpawnEnemy(Type enemyClass, Vector3 position)
    {
        var go = new GameObject(enemyClass.Name);
        go.transform.position = position;
        var network = go.AddComponent<NetworkObject>();
        var enemy = (EnemyAI)go.AddComponent(enemyClass);
        network.Spawn(true);
        return enemy;
    }

    /// <summary>The server removes what stays on the moon: loose items outside the ship (all items when asked) and the enemies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false)
    {
        if (!IsServer) return;
        foreach (GrabbableObject item in FindObjectsOfType<GrabbableObject>())
        {
            if (item == null) continue;
            if (despawnAllItems || (!item.isHeld && !item.isInShipRoom && !item.isInElevator) || (item.isHeld && !item.isInShipRoom && item.playerHeldBy != null && item.playerHeldBy.isPlayerDead))
                Despawn(item.gameObject);
        }
        foreach (EnemyAI enemy in FindObjectsOfType<EnemyAI>())
            if (enemy != null) Despawn(enemy.gameObject);
    }

    /// <summary>Clients drop the level's enemies before its scene unloads.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnloadSceneObjectsEarly()
    {
        foreach (EnemyAI enemy in FindObjectsOfType<EnemyAI>())
            if (enemy != null) Destroy(enemy.gameObject);
    }

    private static void Despawn(GameObject go)
    {
        var network = go.GetComponent<NetworkObject>();
        if (network != null && network.IsSpawned) network.Despawn(true);
        else Destroy(go);
    }
}
