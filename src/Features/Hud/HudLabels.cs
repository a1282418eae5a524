using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalleZa.Features.Hud;

// Rótulos de texto desenhados no HUD (vida, total do inventário, valor por slot). Compartilham um
// molde: o TextMeshProUGUI das teclas dos slots de utilitário, clonado pra herdar a fonte e o
// material do jogo. Se esse objeto não existir a gente pula — nunca cria fonte nova nem asset.
internal static class HudLabels
{
    /// <summary>
    /// An existing child named `name` is returned without being moved. Only a new clone is placed
    /// at worldPosition. Returns null when the template is missing or the existing object has no
    /// TextMeshProUGUI.
    /// </summary>
    public static TextMeshProUGUI? FindOrCloneTabLabel(HUDManager hud, Transform parent, string name, Vector3 worldPosition)
    {
        Transform? existing = parent.Find(name);
        if (existing != null)
        {
            return existing.GetComponent<TextMeshProUGUI>();
        }

        TextMeshProUGUI template = hud.utilitySlotKeyText;
        if (template == null)
        {
            return null;
        }

        // worldPositionStays keeps the template's world transform under the new parent. The
        // position is then overwritten below.
        var label = UnityEngine.Object.Instantiate(template, parent, true);
        label.name = name;

        // O molde é a tecla de um slot; cada rótulo é colocado na posição pedida.
        RectTransform rect = label.rectTransform;
        rect.position = worldPosition;
        label.enableWordWrapping = false;
        label.overflowMode = TextOverflowModes.Overflow; // nunca corta texto longo

        return label;
    }
}
