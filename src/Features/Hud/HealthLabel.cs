using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ZalleZa.Features.Hud;

// Mostra a vida em números sob a barra vermelha de vida, no mesmo estilo dos números das teclas.
//
// O rótulo é irmão da barra e fica centrado na borda de baixo dela.
[HarmonyPatch]
internal static class HealthLabel
{
    /// <summary>
    /// The same name is used both to reuse the label and to find it for hiding.
    /// </summary>
    private const string LabelName = "QuadenexHealthText";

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
            Plugin.Log.LogError("Falha ao mostrar a vida em números: " + e);
        }
    }

    private static void Refresh(HUDManager hud)
    {
        CanvasGroup? bar = hud.selfRedCanvasGroup;
        if (bar == null)
        {
            return;
        }
        Transform? parent = bar.transform.parent;
        if (parent == null)
        {
            return;
        }

        PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        // Hiding works by name lookup, so if the label was never created there is nothing to do.
        if (!Plugin.Cfg.ShowHealthNumbers.Value || me == null || me.isPlayerDead)
        {
            Transform? existing = parent.Find(LabelName);
            if (existing != null && existing.gameObject.activeSelf)
            {
                existing.gameObject.SetActive(false);
            }
            return;
        }

        // Meio da borda de baixo da barra.
        var corners = new Vector3[4];
        ((RectTransform)bar.transform).GetWorldCorners(corners);
        // The corners come as bottom-left, top-left, top-right, bottom-right. The average of 0 and
        // 3 is the middle of the bottom edge, in world space.
        Vector3 position = (corners[0] + corners[3]) * 0.5f;
        // The position only applies when the label is first cloned. A label that already exists
        // stays where it is.
        TextMeshProUGUI? label = HudLabels.FindOrCloneTabLabel(hud, parent, LabelName, position);
        if (label == null)
        {
            return;
        }

        string text = HudText.Health(me.health, 100);
        if (label.text != text) // string alocada: só troca quando o valor muda
        {
            label.text = text;
        }
        if (!label.gameObject.activeSelf)
        {
            label.gameObject.SetActive(true);
        }
    }
}
