/*
 * Switches the local player's held slot, gated by InputGate. A request either switches at once, is
 * stored in PendingSlotRequest with its time, or is dropped. The PlayerControllerB.Update postfix
 * retries a stored request each frame for the local player. It stops when the request switches, is
 * ignored, or grows older than the limit derived from the cooldown. SwitchNow performs the switch
 * on the client, tells the server, plays the new item's grab sound and resets the player's switch
 * timer.
 */
using System;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features
{
    // Espelho da troca de slot do jogo: SwitchToItemSlot no cliente e SwitchToSlotServerRpc na rede.
    [HarmonyPatch]
    internal static class SlotSwitcher
    {
        private const float GrabSoundVolume = 0.6f;
        /// <summary>
        /// This floor prevents a zero or negative cooldown setting. For example, a configured 0
        /// becomes 0.05.
        /// </summary>
        private const float MinCooldownSeconds = 0.05f;

        private static readonly PendingSlotRequest Pending = new PendingSlotRequest();

        /// <summary>
        /// Troca na hora quando o InputGate deixa; se ele mandar esperar, guarda e aplica depois.
        /// </summary>
        public static void Request(int slot)
        {
            if (!LocalPlayerInput.TryGet(out PlayerControllerB player, out PlayerInputState input))
            {
                // Sem jogador local, um pedido guardado não tem a quem aplicar depois.
                Pending.Clear();
                return;
            }

            // The default branch covers Ignore and any other decision, and drops the request.
            switch (InputGate.DecideSwitch(input, slot, Cooldown()))
            {
                case SwitchDecision.Switch:
                    Pending.Clear();
                    SwitchNow(player, slot);
                    break;
                case SwitchDecision.Wait:
                    Pending.Set(slot, Time.time);
                    break;
                default:
                    Pending.Clear();
                    break;
            }
        }

        [HarmonyPatch(typeof(PlayerControllerB), "Update")]
        [HarmonyPostfix]
        private static void ApplyPendingRequest(PlayerControllerB __instance)
        {
            try
            {
                float cooldown = Cooldown();
                // Empty requests, and requests older than MaxAgeFor(cooldown), stop the work
                // before the local player is looked up.
                if (!Pending.TryGet(Time.time, PendingSlotRequest.MaxAgeFor(cooldown), out int slot))
                {
                    return;
                }

                // Update runs for every PlayerControllerB, so only the local player's call applies
                // the request.
                if (!LocalPlayerInput.TryGet(out PlayerControllerB player, out PlayerInputState input)
                    || __instance != player)
                {
                    return;
                }

                // A Wait decision leaves the request stored, so it is tried again on the next
                // frame.
                switch (InputGate.DecideSwitch(input, slot, cooldown))
                {
                    case SwitchDecision.Switch:
                        Pending.Clear();
                        SwitchNow(player, slot);
                        break;
                    case SwitchDecision.Ignore:
                        Pending.Clear();
                        break;
                }
            }
            catch (Exception exception)
            {
                // The request is cleared on failure, so one bad request cannot throw again on
                // every frame.
                Pending.Clear();
                Plugin.Log.LogError($"Falha ao aplicar a troca de slot guardada: {exception}");
            }
        }

        private static float Cooldown()
        {
            return Mathf.Max(Plugin.Cfg.SlotSwitchCooldownSeconds.Value, MinCooldownSeconds);
        }

        internal static void SwitchNow(PlayerControllerB player, int slot)
        {
            if (ShipBuildModeManager.Instance != null)
            {
                // Any active ship build mode is cancelled before the switch.
                ShipBuildModeManager.Instance.CancelBuildMode(true);
            }

            player.playerBodyAnimator.SetBool("GrabValidated", false);
            player.SwitchToItemSlot(slot, null);
            // The switch is applied locally first and then sent to the server through the RPC.
            player.SwitchToSlotServerRpc(slot);

            // After the switch this is the newly held item, or null when the slot is empty.
            GrabbableObject grabbed = player.currentlyHeldObjectServer;
            if (grabbed != null)
            {
                AudioSource source = grabbed.GetComponent<AudioSource>();
                AudioClip clip = grabbed.itemProperties.grabSFX;
                if (source != null && clip != null)
                {
                    source.PlayOneShot(clip, GrabSoundVolume);
                }
            }

            // The timer is reset so the game counts time since this switch.
            player.timeSinceSwitchingSlots = 0f;
        }
    }
}
