using ZalleZa.Core;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ZalleZa.Features.Hud;

// Mostra os valores do scanner (de cada item e o total) em reais.
//
// Reescreve o subText dos nós do scanner e o texto do total do HUD. Só troca o texto exibido.
[HarmonyPatch]
internal static class ScanMoneyText
{
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.AttemptScanNode))]
    [HarmonyPostfix]
    private static void AfterAttemptScanNode(ScanNodeProperties node)
    {
        try
        {
            Rewrite(node);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o valor do scanner em reais: " + e);
        }
    }

    // Quando o valor do item é definido, o nó do scanner recebe o texto novo; aqui ele já é
    // convertido pra reais.
    [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.SetScrapValue))]
    [HarmonyPostfix]
    private static void AfterSetScrapValue(GrabbableObject __instance)
    {
        try
        {
            if (Plugin.Cfg.ShowReais.Value && __instance != null)
            {
                // Only applied with reais on. With the option off, the text the game just wrote is
                // left as it is.
                Rewrite(__instance.GetComponentInChildren<ScanNodeProperties>());
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o valor do scanner em reais: " + e);
        }
    }

    private static void Rewrite(ScanNodeProperties? node)
    {
        if (node == null || string.IsNullOrEmpty(node.subText))
        {
            return;
        }

        string original = node.subText;
        // Scanning converts in both directions, so turning the option off brings a reais text back
        // to dollars on the next scan.
        string replaced = Plugin.Cfg.ShowReais.Value ? MoneyText.ToReais(original) : MoneyText.ToDollars(original);
        // The text is assigned only when the converter returned a different string instance.
        if (!ReferenceEquals(replaced, original))
        {
            node.subText = replaced;
        }
    }

    // Total do scanner no HUD.
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void AfterHudUpdate(HUDManager __instance)
    {
        try
        {
            TextMeshProUGUI totalText = __instance.totalValueText;
            if (totalText == null || !Plugin.Cfg.ShowReais.Value)
            {
                return; // em dólares o texto do jogo já está certo
            }

            // This runs every frame on the current text, which may already be in reais. It is
            // written back only when ToReais returns a different instance.
            string original = totalText.text;
            string replaced = MoneyText.ToReais(original);
            if (!ReferenceEquals(replaced, original))
            {
                totalText.enableWordWrapping = false; // o texto em reais é mais longo e não deve quebrar linha
                totalText.text = replaced;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar o total do scanner em reais: " + e);
        }
    }
}
