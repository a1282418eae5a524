/*
 * Draws a key label beside each of the first four inventory slot frames on the HUD. Each label
 * sits at the same offset the game uses between the utility slot frame and its key text. Labels
 * are refreshed when the game sets the utility key text, when either related config setting
 * changes, and when HUD Update sees the controller flag differ from the value saved at the last
 * refresh. The config listeners attach lazily on the first utility key update. Frames past the
 * fourth slot only have any leftover label hidden.
 */
using System;
using ZalleZa.Core;
using ZalleZa.Features.Hud;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalleZa.Features
{
    [HarmonyPatch]
    internal static class SlotKeyLabels
    {
        /// <summary>
        /// This is the child name used to look up the label under each slot frame.
        /// </summary>
        private const string LabelName = "QuadenexSlotKey";
        private const int HotkeySlotCount = 4;
        /// <summary>
        /// This flag ensures the SettingChanged handlers are attached only once.
        /// </summary>
        private static bool _listeningToConfig;
        /// <summary>
        /// This stores the controller flag seen at the last Refresh, so Update can detect a switch
        /// between controller and keyboard.
        /// </summary>
        private static bool _lastUsingController;

        [HarmonyPatch(typeof(HUDManager), "SetUtilitySlotKeyText")]
        [HarmonyPostfix]
        private static void AfterUtilityKeyText(HUDManager __instance)
        {
            try
            {
                ListenToConfigOnce();
                Refresh(__instance);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao mostrar os números dos slots: {exception}");
            }
        }

        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPostfix]
        private static void AfterHudUpdate(HUDManager __instance)
        {
            try
            {
                // The per-frame check is just a flag comparison, and a full Refresh runs only when
                // the flag flips.
                if (UsingController() != _lastUsingController)
                {
                    Refresh(__instance);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao atualizar os números dos slots: {exception}");
            }
        }

        private static void ListenToConfigOnce()
        {
            if (_listeningToConfig)
            {
                return;
            }

            _listeningToConfig = true;
            Plugin.Cfg.ShowSlotNumbers.SettingChanged += (_, _) => RefreshCurrentHud();
            Plugin.Cfg.SlotHotkeysEnabled.SettingChanged += (_, _) => RefreshCurrentHud();
        }

        private static void RefreshCurrentHud()
        {
            try
            {
                if (HUDManager.Instance != null)
                {
                    Refresh(HUDManager.Instance);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao atualizar os números dos slots: {exception}");
            }
        }

        private static bool UsingController()
        {
            return StartOfRound.Instance != null && StartOfRound.Instance.localPlayerUsingController;
        }

        private static void Refresh(HUDManager hud)
        {
            bool usingController = UsingController();
            // The flag is saved before the null checks, so missing HUD parts do not cause a
            // Refresh attempt on every frame.
            _lastUsingController = usingController;
            TextMeshProUGUI utilityKey = hud.utilitySlotKeyText;
            Image utilityFrame = hud.itemOnlySlotIconFrame;
            Image[] tabFrames = hud.itemSlotIconFrames;
            if (utilityKey == null || utilityFrame == null || tabFrames == null)
            {
                return;
            }

            // This is the offset from the utility frame to its key text. For example, if the text
            // sits 20 units above its frame, each label is placed 20 units above its slot frame.
            Vector3 utilityOffset =
                utilityKey.rectTransform.position - utilityFrame.rectTransform.position;
            for (int slot = 0; slot < tabFrames.Length; slot++)
            {
                Image tabFrame = tabFrames[slot];
                if (tabFrame == null)
                {
                    continue;
                }

                // Frames at index 4 and beyond get no label, and one created earlier is only
                // deactivated.
                if (slot >= HotkeySlotCount)
                {
                    Transform leftover = tabFrame.rectTransform.Find(LabelName);
                    if (leftover != null)
                    {
                        leftover.gameObject.SetActive(false);
                    }
                    continue;
                }

                TextMeshProUGUI label = HudLabels.FindOrCloneTabLabel(
                    hud,
                    tabFrame.rectTransform,
                    LabelName,
                    tabFrame.rectTransform.position + utilityOffset);
                if (label == null)
                {
                    continue;
                }

                label.text = SlotKeyLabel.Format(BindingDisplay(slot), slot);
                // Visibility depends on the slot, both config switches and whether a controller is
                // in use.
                label.gameObject.SetActive(SlotKeyLabel.IsVisible(
                    slot,
                    Plugin.Cfg.ShowSlotNumbers.Value,
                    Plugin.Cfg.SlotHotkeysEnabled.Value,
                    usingController));
            }
        }

        private static string BindingDisplay(int slot)
        {
            try
            {
                // Any exception from reading the input bindings becomes null, and that null is
                // handed to SlotKeyLabel.Format.
                return SlotKeyBindings.Display(slot);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
