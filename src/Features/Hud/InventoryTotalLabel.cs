using System.Collections.Generic;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalleZa.Features.Hud;

// Mostra o total do que o jogador está carregando ao lado dos slots, sem abrir o menu.
//
// O rótulo fica antes do primeiro slot, na mesma fileira, a uma fração do passo entre slots, e é
// alinhado pela direita pra encostar no slot qualquer que seja o tamanho do texto.
[HarmonyPatch]
internal static class InventoryTotalLabel
{
    private const string LabelName = "QuadenexInventoryTotal";

    // Distância do rótulo ao primeiro slot, em passos entre slots.
    private const float GapInSlots = 0.6f;

    private static int _lastTotal = -1;
    private static string _lastText = "";
    private static bool _lastReais;

    /// <summary>
    /// The reused lists and set, and the delegates cached in static fields, keep the per-frame
    /// total from allocating.
    /// </summary>
    private static readonly List<GrabbableObject> Carried = [];
    private static readonly List<GrabbableObject> ScrapBuffer = [];
    private static readonly HashSet<GrabbableObject> VisitedBags = [];
    private static readonly System.Func<GrabbableObject, IReadOnlyList<GrabbableObject>> ContentsOfBag = ContentsOf;
    private static readonly System.Func<GrabbableObject, bool> IsScrapItem = IsScrap;
    private static readonly System.Func<GrabbableObject, int> ValueOfItem = item => item.scrapValue;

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
            Plugin.Log.LogError("Falha ao mostrar o total do inventário: " + e);
        }
    }

    private static void Refresh(HUDManager hud)
    {
        UnityEngine.UI.Image[]? icons = hud.itemSlotIconFrames;
        // Two slot frames are needed to measure the step between slots, and utilitySlotKeyText is
        // the template the label is cloned from.
        if (icons == null || icons.Length < 2 || icons[0] == null || icons[1] == null || hud.utilitySlotKeyText == null)
        {
            return;
        }
        Transform? parent = icons[0].rectTransform.parent;
        if (parent == null)
        {
            return;
        }

        // An empty string hides the label, whether it comes from the disabled option or from
        // InventoryValue.Label.
        string text = Plugin.Cfg.ShowInventoryTotal.Value ? LabelText(CarriedTotal(), Plugin.Cfg.ShowReais.Value) : "";
        if (text.Length == 0)
        {
            Transform? existing = parent.Find(LabelName);
            if (existing != null && existing.gameObject.activeSelf)
            {
                existing.gameObject.SetActive(false);
            }
            return;
        }

        // Passo entre os dois primeiros slots, usado pra recuar o rótulo antes do slot 0.
        Vector3 step = icons[1].rectTransform.position - icons[0].rectTransform.position;
        // If slots 0 and 1 sit at x = 100 and x = 140, the step is 40 and the label goes to 100 -
        // 0.6 * 40 = 76.
        Vector3 position = icons[0].rectTransform.position - step * GapInSlots;
        // The label is looked up here first so that alignment and pivot are set only once, when it
        // is created.
        var label = parent.Find(LabelName)?.GetComponent<TextMeshProUGUI>();
        if (label == null)
        {
            label = HudLabels.FindOrCloneTabLabel(hud, parent, LabelName, position);
            if (label == null)
            {
                return;
            }
            label.alignment = TextAlignmentOptions.Right;
            // With the pivot on the right edge, `position` marks where the text ends, and longer
            // totals grow to the left, away from the slot.
            label.rectTransform.pivot = new Vector2(1f, label.rectTransform.pivot.y); // ancora no canto direito do texto
        }
        // The position is reapplied here because the clone helper only sets it on creation.
        if (label.rectTransform.position != position)
        {
            label.rectTransform.position = position; // acompanha mudanças de resolução e de layout do HUD
        }
        if (label.text != text) // só aloca string quando o total muda
        {
            label.text = text;
        }
        if (!label.gameObject.activeSelf)
        {
            label.gameObject.SetActive(true);
        }
    }

    // Total do que está nos slots, no slot exclusivo e dentro das bolsas, sem repetir nenhum item.
    private static int CarriedTotal()
    {
        PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (me == null || me.isPlayerDead || me.ItemSlots == null)
        {
            return 0;
        }

        Carried.Clear();
        foreach (GrabbableObject item in me.ItemSlots)
        {
            Carried.Add(item);
        }
        // The exclusive slot is added even when it is empty, so Total also receives null entries.
        Carried.Add(me.ItemOnlySlot);

        int total = InventoryValue.Total(Carried, ContentsOfBag, IsScrapItem, ValueOfItem, ScrapBuffer, VisitedBags);
        // The list is cleared so it holds no item references between frames.
        Carried.Clear();
        return total;
    }

    private static string LabelText(int total, bool reais)
    {
        if (total != _lastTotal || reais != _lastReais)
        {
            _lastTotal = total;
            _lastReais = reais;
            _lastText = InventoryValue.Label(total, reais); // string alocada: só no valor novo
        }
        return _lastText;
    }

    private static IReadOnlyList<GrabbableObject> ContentsOf(GrabbableObject item)
    {
        BeltBagItem? bag = item as BeltBagItem;
        // Items that are not bags yield null despite the non-null return type, so Total has to
        // treat null as "no contents".
        return bag != null ? bag.objectsInBag : null!;
    }

    private static bool IsScrap(GrabbableObject item)
    {
        // `itemProperties` pode vir nulo.
        return item != null && item.itemProperties != null && item.itemProperties.isScrap;
    }
}
