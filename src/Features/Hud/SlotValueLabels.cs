/*
 * Each HUD update puts a value label by each of the first four item slot icons, or hides it when
 * there is nothing to show. Labels are cloned from the utility slot key text through
 * HudLabels.FindOrCloneTabLabel and parented to the slot icon itself, so each slot finds its own
 * label by the same name. The text comes from HudText.ScrapValue, and an empty result hides the
 * label instead of destroying it.
 */
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ZalleZa.Features.Hud;

// Mostra o valor de cada item nas mãos junto do próprio slot, escondendo o rótulo quando o
// slot não tem valor a mostrar.
[HarmonyPatch]
internal static class SlotValueLabels
{
    private const string LabelName = "QuadenexSlotValue";
    /// <summary>
    /// Only four slot frames get labels; the loop also stops sooner if the HUD has fewer icons.
    /// </summary>
    private const int SlotCount = 4;

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void AfterHudUpdate(HUDManager __instance)
    {
        try
        {
            Refresh(__instance);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o valor nos slots: " + e);
        }
    }

    private static void Refresh(HUDManager hud)
    {
        UnityEngine.UI.Image[]? icons = hud.itemSlotIconFrames;
        UnityEngine.UI.Image itemOnlyIcon = hud.itemOnlySlotIconFrame;
        TextMeshProUGUI template = hud.utilitySlotKeyText;
        if (icons == null || itemOnlyIcon == null || template == null)
        {
            return;
        }

        PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        GrabbableObject[]? slots = me != null ? me.ItemSlots : null;
        // With the option off or no local player this is false, so every slot gets empty text and
        // its label is hidden.
        bool enabled = Plugin.Cfg.ShowSlotValues.Value && slots != null;

        // Posição do rótulo de cada slot: o mesmo deslocamento da tecla do slot exclusivo em relação
        // ao ícone dele, com o eixo vertical espelhado.
        Vector3 offset = hud.utilitySlotKeyText.rectTransform.position - itemOnlyIcon.rectTransform.position;
        // For example, if the key text sits 10 right and 20 above the item-only icon, the offset
        // (10, 20, 0) becomes (10, -20, 0), putting each label 10 right and 20 below its slot
        // icon.
        Vector3 mirroredOffset = new Vector3(offset.x, -offset.y, offset.z);

        for (int i = 0; i < SlotCount && i < icons.Length; i++)
        {
            UnityEngine.UI.Image icon = icons[i];
            if (icon == null)
            {
                continue;
            }

            string text = "";
            if (enabled && slots != null && i < slots.Length)
            {
                GrabbableObject item = slots[i];
                if (item != null && item.itemProperties != null)
                {
                    text = HudText.ScrapValue(item.scrapValue, item.itemProperties.isScrap, Plugin.Cfg.ShowReais.Value);
                }
            }

            // Empty text covers a disabled option, an empty slot, missing itemProperties, or an
            // empty result from HudText.ScrapValue.
            if (text.Length == 0)
            {
                Transform? existing = icon.rectTransform.Find(LabelName);
                if (existing != null && existing.gameObject.activeSelf)
                {
                    existing.gameObject.SetActive(false);
                }
                continue;
            }

            // The position is applied only when the label is first cloned; after that it moves
            // with the icon because it is the icon's child.
            TextMeshProUGUI? label = HudLabels.FindOrCloneTabLabel(hud, icon.rectTransform, LabelName, icon.rectTransform.position + mirroredOffset);
            if (label == null)
            {
                continue;
            }
            if (label.text != text) // string alocada: só no valor novo
            {
                label.text = text;
            }
            if (!label.gameObject.activeSelf)
            {
                label.gameObject.SetActive(true);
            }
        }
    }
}
