// Stand-in for the game's enemies (Lethal Company): EnemyType, EnemyAI and its killable subclasses, HoarderBugItem, RedLocustBees; only what the plug-in calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class EnemyType : ScriptableObject
{
    public string enemyName = "";
    public bool canDie = true, destroyOnDeath, canBeDestroyed = true, isOutsideEnemy;
}

public partial class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public bool isEnemyDead, isOutside, overrideSettingEnemyMeshes;
    public int enemyHP = 3;

    // The game's names and health for its enemy classes; outside ones live above ground.
    private static readonly Dictionary<string, (string name, int hp, bool outside)> Defaults = new Dictionary<string, (string, int, bool)>
    {
        ["HoarderBugAI"] = ("Hoarding bug", 3, false), ["CrawlerAI"] = ("Crawler", 4, false),
        ["CentipedeAI"] = ("Centipede", 2, false), ["SandSpiderAI"] = ("Bunker Spider", 5, false),
        ["FlowermanAI"] = ("Flowerman", 3, false), ["BaboonBirdAI"] = ("Baboon hawk", 4, true),
        ["MouthDogAI"] = ("MouthDog", 12, true), ["ForestGiantAI"] = ("ForestGiant", 38, true),
        ["NutcrackerEnemyAI"] = ("Nutcracker", 5, false), ["MaskedPlayerEnemy"] = ("Masked", 4, false),
        ["ButlerEnemyAI"] = ("Butler", 2, false), ["PufferAI"] = ("Puffer", 3, false),
        ["BushWolfEnemy"] = ("Bush Wolf", 6, true), ["CaveDwellerAI"] = ("Maneater", 8, false),
        ["DoublewingAI"] = ("Manticoil", 1, true), ["FlowerSnakeEnemy"] = ("Tulip Snake", 1, true),
        ["GiantKiwiAI"] = ("GiantKiwi", 8, true), ["RedLocustBees"] = ("Red Locust Bees", 3, true),
    };

    public virtual void Awake()
    {
        Defaults.TryGetValue(GetType().Name, out var d);
        if (enemyType == null)
        {
            enemyType = ScriptableObject.CreateInstance<EnemyType>();
            enemyType.enemyName = enemyType.name = d.name ?? GetType().Name;
            enemyType.isOutsideEnemy = d.outside;
            enemyHP = d.hp > 0 ? d.hp : enemyHP;
        }
        isOutside = enemyType.isOutsideEnemy;
        // The body: renderers and a collider under the enemy, as the game's prefabs have (the plug-in hides a corpse's).
        if (GetComponentsInChildren<Renderer>(true).Length == 0)
        {
            var body = new GameObject("MeshContainer");
            body.transform.SetParent(transform, false);
            body.AddComponent<SkinnedMeshRenderer>();
            body.AddComponent<BoxCollider>().size = new Vector3(1f, 1.5f, 1f);
            var eye = new GameObject("Eye");
            eye.transform.SetParent(body.transform, false);
            eye.AddComponent<MeshRenderer>();
        }
    }

    /// <summary>What a weapon calls: the game's trip through the server to each client's HitEnemy runs locally here.</summary>
    public void HitEnemyOnLocalClient(int force = 1, Vector3 hitDirection = default, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        => HitEnemy(force, playerWhoHit, playHitSFX, hitID);

    /// <summary>The base part every enemy's override calls first, so its patches see the hit before the override's damage can kill.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { }

    /// <summary>The damage step of the game's overrides: health down, and the owner kills it at 0.</summary>
    protected void TakeHit(int force)
    {
        if (isEnemyDead) return;
        enemyHP -= force;
        if (enemyHP <= 0 && IsOwner) KillEnemyOnOwnerClient();
    }

    public void KillEnemyOnOwnerClient(bool overrideDestroy = false)
    {
        // enemyType.canDie is not checked here. The game returns early for enemy types that cannot
        // die, so a stub enemy with canDie false still dies.
        if (!IsOwner || isEnemyDead) return;
        KillEnemy(enemyType.destroyOnDeath || overrideDestroy);
    }

    /// <summary>
    /// The game's KillEnemy also stops the AI and plays the death animation. Here a body that is
    /// not destroyed only gets isEnemyDead and zero health.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        if (destroy && enemyType.canBeDestroyed)
        {
            if (IsServer && NetworkObject != null && NetworkObject.IsSpawned) NetworkObject.Despawn(true);
            else Destroy(gameObject);
            return;
        }
        // Not destroyed: the body stays where it fell.
        enemyHP = 0;
    }
}

public partial class HoarderBugItem
{
    public GrabbableObject itemGrabbableObject;
}

public partial class HoarderBugAI : EnemyAI
{
    /// <summary>Every item any hoarding bug has taken to its nest.</summary>
    public static List<HoarderBugItem> HoarderBugItems = new List<HoarderBugItem>();
    /// <summary>
    /// This override, like each one-line subclass below, only passes the hit to the base and then
    /// to TakeHit. The game's overrides also play hit sounds and change the enemy's behaviour.
    /// </summary>
    public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); }
}

/// <summary>The hive of red locust bees: not killable, it guards its hive item.</summary>
public partial class RedLocustBees : EnemyAI
{
    public GrabbableObject hive;
}

public partial class CrawlerAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class CentipedeAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class SandSpiderAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class FlowermanAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class BaboonBirdAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class MouthDogAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class ForestGiantAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class NutcrackerEnemyAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class MaskedPlayerEnemy : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class ButlerEnemyAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class PufferAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class BushWolfEnemy : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class CaveDwellerAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class DoublewingAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class FlowerSnakeEnemy : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
public partial class GiantKiwiAI : EnemyAI { public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1) { base.HitEnemy(force, playerWhoHit, playHitSFX, hitID); TakeHit(force); } }
