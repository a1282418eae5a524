using System;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ZalleZa.Features.Hud;

// Mostra o peso carregado em kg em vez da unidade do jogo.
//
// O jogo escreve o peso no `weightCounter` dentro de `UpdateWeightCounter`; um posfixo nele troca o
// texto. No primeiro frame de cada HUD o texto também é trocado, pra não esperar o próximo
// `UpdateWeightCounter`, e uma mudança na configuração atualiza o contador na hora.
[HarmonyPatch]
internal static class WeightUnitPatch
{
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void AfterHudUpdate(HUDManager __instance)
    {
        try
        {
            // This runs once per HUD instance. After the first successful pass, later frames
            // return immediately.
            if (ReferenceEquals(_startedHud, __instance) || __instance.weightCounter == null)
            {
                return;
            }
            PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (me == null)
            {
                return;
            }

            // The HUD is marked only once a local player exists, so the frames spent waiting for
            // one retry.
            _startedHud = __instance;
            if (Plugin.Cfg.WeightInKilograms.Value)
            {
                __instance.weightCounter.text = HudText.Weight(me.carryWeight, true);
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o peso em kg no início: " + e);
        }
    }

    private static bool _listeningToConfig;
    private static HUDManager? _startedHud;

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.UpdateWeightCounter))]
    [HarmonyPostfix]
    private static void AfterUpdateWeightCounter(HUDManager __instance)
    {
        try
        {
            // Subscribing is deferred to the first weight update and happens once per process. The
            // handler is never removed.
            ListenToConfigOnce();
            if (!Plugin.Cfg.WeightInKilograms.Value || __instance.weightCounter == null)
            {
                return;
            }
            PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (me == null)
            {
                return;
            }

            // Written after the game's own text, so kilograms replace the game's unit.
            __instance.weightCounter.text = HudText.Weight(me.carryWeight, true);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o peso em kg: " + e);
        }
    }

    private static void ListenToConfigOnce()
    {
        if (_listeningToConfig)
        {
            return;
        }
        _listeningToConfig = true;

        // Ao mudar a configuração, o jogo reescreve o contador e o posfixo aplica a unidade escolhida.
        Plugin.Cfg.WeightInKilograms.SettingChanged += (_, _) =>
        {
            try
            {
                HUDManager? hud = HUDManager.Instance;
                PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
                if (hud != null && me != null)
                {
                    // Turning the option off works the same way: the game rewrites the counter in
                    // its unit and the postfix returns early.
                    hud.UpdateWeightCounter();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Falha ao atualizar o peso: " + e);
            }
        };
    }
}
