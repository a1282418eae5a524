using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ZalleZa.Features.Hud;

// Adiciona no centro da tela uma mira simples e bem visível, junto da mira original do jogo.
//
// A mira é filha do mesmo pai da mira original e copia as âncoras dela, centrando no meio do
// retângulo original, então fica no mesmo lugar em qualquer resolução.
//
// A textura é gerada em código a partir de `Crosshair.PixelAt`, com preenchimento claro e contorno
// escuro desenhados nos próprios pixels; assim aparece sobre fundo claro e escuro.
[HarmonyPatch]
internal static class CrosshairMark
{
    /// <summary>
    /// CreateMark looks the mark up by this name under the cursor icon's parent, so a second mark
    /// is never added beside one that already exists.
    /// </summary>
    private const string MarkName = "QuadenexCrosshair";

    // Lado da mira na tela.
    private const float MarkSize = 11f;

    // Lado da textura gerada, em pixels.
    private const int TextureSize = 16;

    private static Sprite? _sprite;
    private static Image? _mark;

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void AfterHudUpdate()
    {
        // This postfix runs on every HUD frame. The exception is logged here so a failure never
        // escapes HUDManager.Update.
        try
        {
            Refresh();
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Falha ao mostrar a mira: " + e);
        }
    }

    private static void Refresh()
    {
        // If the network manager, the local player or its cursor icon is missing, the mark is
        // hidden instead of throwing.
        PlayerControllerB? me = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        Image? icon = me != null ? me.cursorIcon : null;

        bool show = me != null && icon != null
            && Crosshair.ShouldShow(Plugin.Cfg.ShowCrosshair.Value,
                me.isPlayerControlled && !me.isPlayerDead,
                me.inTerminalMenu,
                me.inSpecialMenu || (me.quickMenuManager != null && me.quickMenuManager.isMenuOpen),
                icon.enabled);

        if (!show)
        {
            if (_mark != null && _mark.gameObject.activeSelf)
            {
                _mark.gameObject.SetActive(false);
            }
            return;
        }

        // `icon` is not null here because `show` requires it. CreateMark returns null when the
        // icon has no parent, and creation is then retried on the next frame.
        Image? mark = _mark != null ? _mark : CreateMark(icon!);
        if (mark != null && !mark.gameObject.activeSelf)
        {
            mark.gameObject.SetActive(true);
        }
    }

    private static Image? CreateMark(Image icon)
    {
        Transform? parent = icon.rectTransform.parent;
        if (parent == null)
        {
            return null;
        }
        // Se já existe uma mira com esse nome sob o mesmo pai, reaproveita.
        Transform? leftover = parent.Find(MarkName);
        if (leftover != null)
        {
            _mark = leftover.GetComponent<Image>();
            return _mark;
        }

        var go = new GameObject(MarkName, typeof(RectTransform))
        {
            layer = icon.gameObject.layer
        };
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);

        RectTransform src = icon.rectTransform;
        rect.anchorMin = src.anchorMin;
        rect.anchorMax = src.anchorMax;
        rect.pivot = new Vector2(0.5f, 0.5f);
        // anchoredPosition is measured at the icon's pivot. Adding (0.5 - pivot) * size moves it
        // to the icon's centre. For example, pivot (0, 1) and size 20x20 give an offset of (10,
        // -10).
        rect.anchoredPosition = src.anchoredPosition + Vector2.Scale(new Vector2(0.5f, 0.5f) - src.pivot, src.rect.size);
        rect.sizeDelta = new Vector2(MarkSize, MarkSize);
        rect.localScale = Vector3.one;
        // As the first sibling it is drawn beneath the other children of that parent, including
        // the game's cursor icon.
        rect.SetAsFirstSibling();

        var image = go.AddComponent<Image>();
        image.sprite = MarkSprite();
        image.raycastTarget = false; // nunca rouba o clique
        image.preserveAspect = true;

        _mark = image;
        return image;
    }

    // O desenho é decidido em [Crosshair.PixelAt]; aqui só se transforma isso em textura.
    private static Sprite MarkSprite()
    {
        // The sprite is built once and reused by every mark created later.
        if (_sprite != null)
        {
            return _sprite;
        }

        var texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false)
        {
            name = MarkName,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.DontUnloadUnusedAsset
        };

        var pixels = new Color32[TextureSize * TextureSize];
        for (int y = 0; y < TextureSize; y++)
        {
            for (int x = 0; x < TextureSize; x++)
            {
                pixels[y * TextureSize + x] = Crosshair.PixelAt(x, y, TextureSize) switch
                {
                    CrosshairPixel.Fill => new Color32(255, 255, 255, 230),
                    CrosshairPixel.Outline => new Color32(0, 0, 0, 160),
                    _ => new Color32(0, 0, 0, 0)
                };
            }
        }
        texture.SetPixels32(pixels);
        // makeNoLongerReadable frees the CPU copy of the pixels, so the texture can't be read or
        // rewritten after this.
        texture.Apply(false, true);

        // With pixelsPerUnit equal to TextureSize the sprite is one unit wide. Its size on screen
        // comes from sizeDelta (MarkSize) and preserveAspect.
        _sprite = Sprite.Create(texture, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f), TextureSize);
        _sprite.name = MarkName;
        _sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return _sprite;
    }
}
