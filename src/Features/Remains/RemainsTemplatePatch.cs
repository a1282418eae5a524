/*
 * Gives remains items the look and sound of ordinary game scrap when StartOfRound wakes. One
 * one-handed and one two-handed template are chosen from the full item list. Each remains item
 * then takes its icon, grab, drop, pocket and throw sounds, grab animation and AudioSource
 * settings from the template that matches its handedness. A missing template is logged, and
 * remains of that handedness are left as they were.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using static LethalLib.Modules.Items;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    internal static class RemainsTemplatePatch
    {
        [HarmonyPostfix]
        private static void AwakePostfix(StartOfRound __instance)
        {
            try
            {
                ApplyTemplates(__instance.allItemsList.itemsList);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao copiar ícone e sons para os restos de monstro: {e}");
            }
        }

        private static void ApplyTemplates(List<Item> allItems)
        {
            Item scrapTemplate = FindVanillaScrap(allItems, twoHanded: false);
            Item heavyTemplate = FindVanillaScrap(allItems, twoHanded: true);

            // The warning is logged if either template is missing, but the template that was found
            // is still applied.
            if (scrapTemplate == null || heavyTemplate == null)
            {
                Plugin.Log.LogWarning(
                    "Sucata do jogo para servir de modelo não encontrada; alguns restos ficam sem ícone/sons.");
            }

            foreach (Item remains in RemainsItems.All)
            {
                Item template = remains.twoHanded ? heavyTemplate : scrapTemplate;
                if (template != null)
                {
                    CopyFromTemplate(template, remains);
                }
            }
        }

        /// <summary>
        /// Skips non-scrap items, the wrong handedness, items with no prefab, remains, and anything
        /// in LethalLib's registered item list. Returns the first item whose GrabbableObject is
        /// exactly PhysicsProp, otherwise the first eligible item, otherwise null.
        /// </summary>
        private static Item FindVanillaScrap(List<Item> allItems, bool twoHanded)
        {
            Item fallback = null;

            foreach (Item item in allItems)
            {
                if (item == null || !item.isScrap || item.twoHanded != twoHanded
                    || item.spawnPrefab == null || RemainsItems.IsRemains(item) || LethalLibItemList.Contains(item))
                {
                    continue;
                }

                GrabbableObject grabbable = item.spawnPrefab.GetComponent<GrabbableObject>();
                // An exact type comparison, so subclasses of PhysicsProp only count as fallbacks.
                if (grabbable != null && grabbable.GetType() == typeof(PhysicsProp))
                {
                    return item;
                }

                // Keeps the first eligible item seen. Later ones never replace it.
                fallback ??= item;
            }

            return fallback;
        }

        private static void CopyFromTemplate(Item template, Item item)
        {
            // These are reference assignments: the remains item points at the template's sprite,
            // clips and animation name.
            item.itemIcon = template.itemIcon;
            item.grabSFX = template.grabSFX;
            item.dropSFX = template.dropSFX;
            item.pocketSFX = template.pocketSFX;
            item.throwSFX = template.throwSFX;
            item.grabAnim = template.grabAnim;

            CopyAudioSettings(template.spawnPrefab, item.spawnPrefab);
        }

        private static void CopyAudioSettings(GameObject templatePrefab, GameObject prefab)
        {
            AudioSource template = templatePrefab.GetComponent<AudioSource>();
            AudioSource restos = prefab.GetComponent<AudioSource>();
            // Only the root AudioSource of each prefab is used, and the copy is skipped if either
            // prefab lacks one.
            if (template == null || restos == null)
            {
                return;
            }

            restos.outputAudioMixerGroup = template.outputAudioMixerGroup;
            restos.spatialBlend = template.spatialBlend;
            restos.dopplerLevel = template.dopplerLevel;
            restos.rolloffMode = template.rolloffMode;
            restos.minDistance = template.minDistance;
            restos.maxDistance = template.maxDistance;

            // The rolloff curve is copied only for Custom mode. The other modes use Unity's
            // built-in curves set by rolloffMode.
            if (template.rolloffMode == AudioRolloffMode.Custom)
            {
                restos.SetCustomCurve(AudioSourceCurveType.CustomRolloff,
                    template.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
            }
        }
    }
}
