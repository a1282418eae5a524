/*
 * Harmony patches that let the local player store aimed-at loose scrap in a held belt bag and add
 * part of that scrap's weight to their carry weight. When the bag is used in the left direction,
 * the patch casts a ray from the holder's camera, and any loose scrap it hits is offered to
 * TryAddObjectToBag if BeltBagRules.CanAddScrap allows it. A prefix on TryAddObjectToBag refuses a
 * bag whose scrap would push the receiving bag past the limit. On every local player Update, the
 * extra weight is recomputed from all scrap in held items and nested bags, and only the difference
 * from _appliedExtra is added to carryWeight. Destroyed entries are pruned from a bag's list at
 * several points, except while the local player is the bag's currentPlayerChecking. Each patch
 * logs and swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features;

/// <summary>
/// Lets the belt bag take the loose scrap the local player aims at, up to the configured
/// limit, and adds the configured share of the carried scrap's weight to the player's
/// carry weight.
/// </summary>
[HarmonyPatch]
internal static class BeltBagScrap
{
    /// <summary>
    /// Maximum length, in world units, of the ray cast from the holder's camera to find scrap.
    /// </summary>
    private const float ReachDistance = 4f;
    /// <summary>
    /// The raycast only reports colliders on the layers set in this mask.
    /// </summary>
    private const int GrabbableLayerMask = (1 << 6) | (1 << 8) | (1 << 30);

    /// <summary>
    /// Items with this itemId are never treated as loose scrap.
    /// </summary>
    private const int ManeaterBabyItemId = 123_984;

    /// <summary>
    /// Items with this itemId are never treated as loose scrap either.
    /// </summary>
    private const int OtherBlockedItemId = 819_501;

    /// <summary>
    /// Weight changes smaller than this are not applied.
    /// </summary>
    private const float WeightEpsilon = 0.0001f;

    /// <summary>
    /// The player whose carryWeight currently includes _appliedExtra; when a different local player
    /// instance shows up, the applied amount starts again from zero.
    /// </summary>
    private static PlayerControllerB _weightedPlayer;
    /// <summary>
    /// Extra weight already added to _weightedPlayer.carryWeight; each update adds only expected
    /// minus applied, so 0.10 applied and 0.25 expected adds 0.15.
    /// </summary>
    private static float _appliedExtra;

    /// <summary>
    /// GrabbableObject is a UnityEngine.Object: a destroyed item compares equal to null and
    /// is pruned from the bag.
    /// </summary>
    private static readonly Predicate<GrabbableObject> IsDestroyed =
        item => item == null;

    /// <summary>
    /// The delegates and collections below are created once and reused on every call, so they are
    /// shared static state cleared at the start and end of each use.
    /// </summary>
    private static readonly Func<GrabbableObject, IReadOnlyList<GrabbableObject>> ContentsOfBag =
        ContentsOf;
    private static readonly Func<GrabbableObject, bool> IsScrapItem = IsScrap;
    private static readonly List<GrabbableObject> CarriedScrap = new List<GrabbableObject>();
    /// <summary>
    /// Passed to BeltBagRules.CollectScrap as its visited set and emptied around each ExpectedExtra
    /// run.
    /// </summary>
    private static readonly HashSet<GrabbableObject> VisitedBags =
        new HashSet<GrabbableObject>();
    /// <summary>
    /// Weights of the scrap found by the last CollectScrap pass, handed to ExtraCarryWeight.
    /// </summary>
    private static readonly List<float> ScrapWeights = new List<float>();

    internal static void PruneDestroyed(BeltBagItem bag)
    {
        // A missing bag or a missing list is ignored rather than treated as an error.
        if (bag != null && bag.objectsInBag != null)
        {
            bag.objectsInBag.RemoveAll(IsDestroyed);
        }
    }

    /// <summary>
    /// Leaves the list untouched while the bag's currentPlayerChecking is the local player; in
    /// every other case, including no network manager, destroyed entries are removed.
    /// </summary>
    private static void PruneUnlessOpenLocally(BeltBagItem bag)
    {
        GameNetworkManager networkManager = GameNetworkManager.Instance;
        if (bag.currentPlayerChecking != null
            && networkManager != null
            && bag.currentPlayerChecking == networkManager.localPlayerController)
        {
            return;
        }

        PruneDestroyed(bag);
    }

    [HarmonyPatch(typeof(BeltBagItem), "OnDisable")]
    [HarmonyPrefix]
    private static void BeforeBagDisabled(BeltBagItem __instance)
    {
        try
        {
            // Runs before the original OnDisable, so destroyed entries are removed while the bag
            // is still enabled.
            PruneDestroyed(__instance);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao limpar a pochete antes de ela sumir: {ex}"));
        }
    }

    [HarmonyPatch(typeof(BeltBagInventoryUI), "FillSlots")]
    [HarmonyPrefix]
    private static void BeforeFillSlots(BeltBagItem beltBag)
    {
        try
        {
            // Pruning before FillSlots keeps destroyed entries from being laid out as slots.
            PruneDestroyed(beltBag);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao limpar a pochete antes de mostrar o menu: {ex}"));
        }
    }

    [HarmonyPatch(typeof(BeltBagItem), "ItemInteractLeftRight")]
    [HarmonyPrefix]
    private static void BeforeItemInteractLeftRight(BeltBagItem __instance)
    {
        try
        {
            // Runs before the original method; the postfix below runs after it and prunes again
            // before counting.
            PruneUnlessOpenLocally(__instance);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao limpar a pochete: {ex}"));
        }
    }

    /// <summary>
    /// Adds the loose scrap the local holder aims at to the bag when the limit allows it.
    /// </summary>
    [HarmonyPatch(typeof(BeltBagItem), "ItemInteractLeftRight")]
    [HarmonyPostfix]
    private static void AfterItemInteractLeftRight(BeltBagItem __instance, bool right)
    {
        try
        {
            // Nothing happens for the right direction, when tryingAddToBag is already set after
            // the original method ran, or when the feature is off.
            if (right || __instance.tryingAddToBag || !Plugin.Cfg.BeltBagScrapEnabled.Value)
            {
                return;
            }

            PlayerControllerB holder = __instance.playerHeldBy;
            GameNetworkManager networkManager = GameNetworkManager.Instance;
            // Only the client whose own player holds the bag casts the ray and tries the add.
            if (holder == null
                || networkManager == null
                || holder != networkManager.localPlayerController)
            {
                return;
            }

            Transform eye = holder.gameplayCamera.transform;
            // Trigger colliders are ignored, so only solid colliders within ReachDistance can be
            // hit.
            if (!Physics.Raycast(eye.position, eye.forward, out RaycastHit hit,
                ReachDistance, GrabbableLayerMask, QueryTriggerInteraction.Ignore))
            {
                return;
            }

            // Only the hit collider's own GameObject is searched for a GrabbableObject.
            GrabbableObject aimed = hit.collider.gameObject.GetComponent<GrabbableObject>();
            // The bag itself is never added to itself, and anything failing IsLooseScrap is
            // skipped.
            if (aimed == null || aimed == __instance || !IsLooseScrap(aimed))
            {
                return;
            }

            // Pruning first keeps destroyed entries out of both counts passed to CanAddScrap.
            PruneUnlessOpenLocally(__instance);
            int bagScrapCount = CountScrap(__instance);
            // The decision is left to BeltBagRules, given the bag's scrap count, its total item
            // count, the configured limit and whether the aimed item is two-handed.
            if (BeltBagRules.CanAddScrap(
                    bagScrapCount,
                    __instance.objectsInBag.Count,
                    Plugin.Cfg.BeltBagScrapLimit.Value,
                    aimed.itemProperties.twoHanded))
            {
                // Goes through TryAddObjectToBag, so the prefix below also sees this add; it
                // passes straight through because the item is not a bag.
                __instance.TryAddObjectToBag(aimed);
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao guardar sucata na pochete: {ex}"));
        }
    }

    /// <summary>
    /// A bag put into another bag brings its scrap along, so it counts against the limit.
    /// </summary>
    [HarmonyPatch(typeof(BeltBagItem), "TryAddObjectToBag")]
    [HarmonyPrefix]
    private static bool BeforeTryAddObjectToBag(BeltBagItem __instance, GrabbableObject gObject)
    {
        try
        {
            // Items that are not bags pass straight to the original method, as does everything
            // when the feature is off.
            BeltBagItem incomingBag = gObject as BeltBagItem;
            if (incomingBag == null || !Plugin.Cfg.BeltBagScrapEnabled.Value)
            {
                return true;
            }

            PruneUnlessOpenLocally(__instance);
            // Returning false makes Harmony skip the original TryAddObjectToBag, so the bag is not
            // added.
            return BeltBagRules.CanAddBag(
                CountScrap(__instance),
                CountScrap(incomingBag),
                Plugin.Cfg.BeltBagScrapLimit.Value);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao conferir a sucata da pochete: {ex}"));
            // On failure the original method runs as if the patch were absent.
            return true;
        }
    }

    /// <summary>
    /// Keeps the local player's carry weight in step with the scrap carried in bags.
    /// </summary>
    [HarmonyPatch(typeof(PlayerControllerB), "Update")]
    [HarmonyPostfix]
    private static void AfterPlayerUpdate(PlayerControllerB __instance)
    {
        try
        {
            GameNetworkManager networkManager = GameNetworkManager.Instance;
            if (networkManager == null || __instance != networkManager.localPlayerController)
            {
                return;
            }

            // A new local player instance starts with nothing applied, so the old amount is never
            // subtracted from it.
            if (_weightedPlayer != __instance)
            {
                _weightedPlayer = __instance;
                _appliedExtra = 0f;
            }

            // A dead player's carryWeight is left alone and the applied amount is forgotten.
            if (__instance.isPlayerDead)
            {
                _appliedExtra = 0f;
                return;
            }

            // While not controlled, the applied amount is kept but no change is made.
            if (!__instance.isPlayerControlled)
            {
                return;
            }

            // With the feature off, the expected amount is zero, so the next delta removes
            // whatever was applied earlier.
            float expectedExtra = Plugin.Cfg.BeltBagScrapEnabled.Value
                ? ExpectedExtra(__instance)
                : 0f;
            // Changes smaller than WeightEpsilon are skipped so tiny float differences do not
            // touch carryWeight every frame.
            float delta = expectedExtra - _appliedExtra;
            if (Math.Abs(delta) < WeightEpsilon)
            {
                return;
            }

            // 1 is the lowest carry weight.
            __instance.carryWeight = Math.Max(1f, __instance.carryWeight + delta);
            // Stores the full expected amount even when the Math.Max clamp above kept carryWeight
            // at 1.
            _appliedExtra = expectedExtra;

            if (HUDManager.Instance != null)
            {
                // Refreshes the HUD's weight display after carryWeight changes.
                HUDManager.Instance.UpdateWeightCounter();
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao atualizar o peso da sucata na pochete: {ex}"));
        }
    }

    /// <summary>
    /// Dropping everything leaves no bag on the player, so the applied extra starts over.
    /// </summary>
    [HarmonyPatch(typeof(PlayerControllerB), "DropAllHeldItems")]
    [HarmonyPostfix]
    private static void AfterDropAllHeldItems(PlayerControllerB __instance)
    {
        try
        {
            GameNetworkManager networkManager = GameNetworkManager.Instance;
            // Only the local player's reset matters, since only that player receives the extra.
            if (networkManager != null && __instance == networkManager.localPlayerController)
            {
                _weightedPlayer = __instance;
                _appliedExtra = 0f;
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao zerar o peso da sucata na pochete: {ex}"));
        }
    }

    private static bool IsLooseScrap(GrabbableObject item)
    {
        Item properties = item.itemProperties;
        // Loose means scrap that can be grabbed, is not deactivated, is held by neither a player
        // nor an enemy, has neither blocked itemId and is not tracked by an enemy.
        if (properties == null || !properties.isScrap || !item.grabbable
            || item.deactivated || item.isHeld || item.isHeldByEnemy
            || properties.itemId == ManeaterBabyItemId
            || properties.itemId == OtherBlockedItemId
            || IsTrackedByMonster(item))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Items an enemy keeps track of: kiwi eggs, items in a hoarding bug's list and bee hives.
    /// </summary>
    private static bool IsTrackedByMonster(GrabbableObject item)
    {
        // Any KiwiBabyItem counts as tracked, whatever its state.
        if (item is KiwiBabyItem)
        {
            return true;
        }

        // Scans HoarderBugAI's static list for an entry whose itemGrabbableObject is this item; a
        // null list or null entries are skipped.
        List<HoarderBugItem> hoardedItems = HoarderBugAI.HoarderBugItems;
        if (hoardedItems != null)
        {
            foreach (HoarderBugItem hoarded in hoardedItems)
            {
                if (hoarded != null && hoarded.itemGrabbableObject == item)
                {
                    return true;
                }
            }
        }

        // Searches every RedLocustBees in the scene on each call; this path runs only on a bag
        // interaction.
        foreach (RedLocustBees hive in UnityEngine.Object.FindObjectsOfType<RedLocustBees>())
        {
            if (hive != null && hive.hive == item)
            {
                return true;
            }
        }

        return false;
    }

    private static int CountScrap(BeltBagItem bag)
    {
        // Counts through BeltBagRules, using ContentsOf to open nested bags and IsScrap to decide
        // what counts.
        return BeltBagRules.CountScrap(bag, ContentsOfBag, IsScrapItem);
    }

    private static float ExpectedExtra(PlayerControllerB player)
    {
        // Cleared first so nothing left over from an earlier call is counted.
        CarriedScrap.Clear();
        VisitedBags.Clear();

        // Every non-null inventory slot and ItemOnlySlot go through CollectScrap with the same
        // visited set.
        if (player.ItemSlots != null)
        {
            foreach (GrabbableObject held in player.ItemSlots)
            {
                if (held != null)
                {
                    BeltBagRules.CollectScrap(
                        held, ContentsOfBag, IsScrapItem, CarriedScrap, VisitedBags);
                }
            }
        }

        if (player.ItemOnlySlot != null)
        {
            BeltBagRules.CollectScrap(
                player.ItemOnlySlot, ContentsOfBag, IsScrapItem, CarriedScrap, VisitedBags);
        }

        ScrapWeights.Clear();
        foreach (GrabbableObject scrap in CarriedScrap)
        {
            // Only each item's weight is kept; the percentage is applied inside ExtraCarryWeight.
            ScrapWeights.Add(scrap.itemProperties.weight);
        }

        // Cleared again so the shared lists hold no item references between frames.
        CarriedScrap.Clear();
        VisitedBags.Clear();
        return BeltBagRules.ExtraCarryWeight(
            ScrapWeights, Plugin.Cfg.BeltBagScrapWeightPercent.Value);
    }

    private static IReadOnlyList<GrabbableObject> ContentsOf(GrabbableObject item)
    {
        // Returns null for anything that is not a bag or has no list, which CountScrap and
        // CollectScrap receive through ContentsOfBag.
        BeltBagItem bag = item as BeltBagItem;
        if (bag == null || bag.objectsInBag == null)
        {
            return null;
        }

        // Prunes before exposing the list, so counts and weights skip destroyed items except while
        // the bag is checked by the local player.
        PruneUnlessOpenLocally(bag);
        return bag.objectsInBag;
    }

    private static bool IsScrap(GrabbableObject item)
    {
        // True only when the item and its itemProperties exist and isScrap is set.
        return item != null && item.itemProperties != null && item.itemProperties.isScrap;
    }
}
