/*
 * Attaches a floating label with the monster's name to each remains box and keeps it shown or
 * hidden in step with the box and a config switch. When any GrabbableObject starts, the config
 * listener is hooked once. If the item maps to a monster entry, a child root holding one
 * world-space canvas per face in RemainsLabel.Faces is built, or an existing one is reused. The
 * EnableItemMeshes postfix and the config-change handler find that root again by its child name
 * and reapply ShouldShow. Fonts come from the HUD chat text or the TextMeshPro default, and one
 * outlined material copy is cached per font.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ZalleZa.Core;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch]
    internal static class RemainsNameLabels
    {
        /// <summary>
        /// Creation and every later toggle find the label root only by this child name, which is
        /// also how EnsureLabels notices that a box already has labels and skips building a second
        /// set.
        /// </summary>
        private const string RootName = "QuadenexNameLabels";

        /// <summary>
        /// Each face canvas is 100 by 100 UI units scaled by 0.009. That makes it 0.9 units wide in
        /// the box's local space (100 × 0.009).
        /// </summary>
        private const float PanelUnits = 100f;
        private const float PanelScale = 0.009f;

        /// <summary>
        /// Bounds for TextMeshPro auto-sizing. A long name shrinks toward 6 and wraps, and a short
        /// one grows up to 30.
        /// </summary>
        private const float MinFontSize = 6f;
        private const float MaxFontSize = 30f;

        /// <summary>
        /// Written into the copied material's _OutlineWidth when its shader has that property.
        /// </summary>
        private const float OutlineWidth = 0.25f;

        /// <summary>
        /// One outlined copy per font, shared by every face of every box using that font. Nothing
        /// here ever removes an entry.
        /// </summary>
        private static readonly Dictionary<TMP_FontAsset, Material> OutlineMaterials =
            new Dictionary<TMP_FontAsset, Material>();

        /// <summary>
        /// Static, so the SettingChanged handler is added at most once for the whole process rather
        /// than once per box.
        /// </summary>
        private static bool _listeningToConfig;
        /// <summary>
        /// Keeps the missing-font warning to a single log line however many boxes start without a
        /// font.
        /// </summary>
        private static bool _warnedNoFont;

        [HarmonyPatch(typeof(GrabbableObject), "Start")]
        [HarmonyPostfix]
        private static void StartPostfix(GrabbableObject __instance)
        {
            try
            {
                // Runs before any filtering, so the first GrabbableObject of any kind to start
                // hooks the config listener.
                ListenToConfigOnce();

                if (__instance == null)
                {
                    return;
                }

                // A null entry means the item is not remains, and no label is built.
                MonsterEntry entry = RemainsItems.EntryFor(__instance.itemProperties);
                if (entry == null)
                {
                    return;
                }

                // The text is used only when the root is first built. A box that already has
                // labels keeps its old text even if the language setting has changed since.
                GameObject labels = EnsureLabels(__instance.gameObject,
                    RemainsLabel.TextFor(entry, Plugin.Cfg.Lang));
                if (labels != null)
                {
                    // EnsureLabels returns null when no font was found, which leaves the box
                    // without a label.
                    labels.SetActive(ShouldShow(__instance));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao escrever o nome na caixa de restos: {e}");
            }
        }

        [HarmonyPatch(typeof(GrabbableObject), "EnableItemMeshes")]
        [HarmonyPostfix]
        private static void EnableItemMeshesPostfix(GrabbableObject __instance)
        {
            try
            {
                // Only remains boxes are considered, and only an existing label root is toggled;
                // nothing is created here.
                if (__instance == null || !RemainsItems.IsRemains(__instance.itemProperties))
                {
                    return;
                }

                Transform labels = __instance.transform.Find(RootName);
                if (labels != null)
                {
                    labels.gameObject.SetActive(ShouldShow(__instance));
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao mostrar ou esconder o nome da caixa de restos: {e}");
            }
        }

        /// <summary>
        /// A box with no main renderer counts as visible, so its label depends only on the config
        /// switch.
        /// </summary>
        private static bool ShouldShow(GrabbableObject box)
        {
            return Plugin.Cfg.ShowRemainsNames.Value
                && (box.mainObjectRenderer == null || box.mainObjectRenderer.enabled);
        }

        /// <summary>
        /// Returns the existing root untouched, null when no font is available, or a freshly built
        /// root with one face per entry in RemainsLabel.Faces.
        /// </summary>
        private static GameObject EnsureLabels(GameObject box, string text)
        {
            Transform existing = box.transform.Find(RootName);
            if (existing != null)
            {
                return existing.gameObject;
            }

            TMP_FontAsset font = FindFont();
            if (font == null)
            {
                if (!_warnedNoFont)
                {
                    _warnedNoFont = true;
                    Plugin.Log.LogWarning(
                        "Fonte de texto do jogo não encontrada; as caixas ficam sem o nome escrito.");
                }
                return null;
            }

            Material outlineMaterial = OutlineMaterialFor(font);

            GameObject root = new GameObject(RootName);
            // The root and each face copy the box's layer, so anything that filters by layer
            // treats the labels like the box.
            root.layer = box.layer;
            // Passing false keeps the new root at the box's local origin, so face offsets are
            // measured from the box.
            root.transform.SetParent(box.transform, false);

            foreach (LabelFace face in RemainsLabel.Faces)
            {
                CreateFace(root.transform, face, text, font, outlineMaterial, box.layer);
            }

            return root;
        }

        /// <summary>
        /// Each face is its own world-space Canvas. It is placed and rotated in root-local space
        /// from the face's X, Y, Z, RotX and RotY, with no roll, and holds one text object
        /// stretched over the whole panel.
        /// </summary>
        private static void CreateFace(Transform parent, LabelFace face, string text, TMP_FontAsset font,
            Material material, int layer)
        {
            // Creating the object with a RectTransform from the start is what makes the cast on
            // the next line valid.
            GameObject faceObject = new GameObject("Face", typeof(RectTransform)) { layer = layer };
            RectTransform panel = (RectTransform)faceObject.transform;
            panel.SetParent(parent, false);

            Canvas panelCanvas = faceObject.AddComponent<Canvas>();
            panelCanvas.renderMode = RenderMode.WorldSpace;

            panel.pivot = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = new Vector2(PanelUnits, PanelUnits);
            panel.localPosition = new Vector3(face.X, face.Y, face.Z);
            panel.localRotation = Quaternion.Euler(face.RotX, face.RotY, 0f);
            panel.localScale = Vector3.one * PanelScale;

            GameObject textObject = new GameObject("Nome", typeof(RectTransform)) { layer = layer };
            RectTransform rect = (RectTransform)textObject.transform;
            rect.SetParent(panel, false);
            // Anchors at 0 and 1 with zero offsets stretch the text rect to exactly fill the 100 ×
            // 100 panel.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            var tmp = textObject.AddComponent<TextMeshProUGUI>();
            tmp.font = font;
            // The material is null when the font had no base material to copy. The text then keeps
            // whatever material assigning the font gave it.
            if (material != null)
            {
                tmp.fontSharedMaterial = material;
            }
            tmp.text = text;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.enableWordWrapping = true;
            tmp.enableAutoSizing = true;
            tmp.fontSizeMin = MinFontSize;
            tmp.fontSizeMax = MaxFontSize;
            tmp.color = Color.white;
            // The label cannot become a UI raycast target.
            tmp.raycastTarget = false;
        }

        /// <summary>
        /// Prefers the font of the HUD chat text and falls back to TMP_Settings.defaultFontAsset.
        /// That fallback may itself be null, in which case EnsureLabels gives up.
        /// </summary>
        private static TMP_FontAsset FindFont()
        {
            HUDManager hud = HUDManager.Instance;
            if (hud != null && hud.chatText != null && hud.chatText.font != null)
            {
                return hud.chatText.font;
            }

            return TMP_Settings.defaultFontAsset;
        }

        private static Material OutlineMaterialFor(TMP_FontAsset font)
        {
            // The cached != null check uses Unity's destroyed-object equality, so a cached
            // material that has since been destroyed is rebuilt rather than returned.
            if (OutlineMaterials.TryGetValue(font, out Material cached) && cached != null)
            {
                return cached;
            }

            if (font.material == null)
            {
                return null;
            }

            // Copies the font's own material so the outline settings never touch the material
            // other text in the game shares.
            var material = new Material(font.material);
            material.name = "QuadenexRemainsLabel";
            // DontUnloadUnusedAsset keeps the copy from being released when Unity unloads unused
            // assets.
            material.hideFlags = HideFlags.DontUnloadUnusedAsset;

            // Each property is set only if the shader has it. The outline keyword is enabled
            // either way.
            if (material.HasProperty("_OutlineWidth"))
            {
                material.SetFloat("_OutlineWidth", OutlineWidth);
            }
            if (material.HasProperty("_OutlineColor"))
            {
                material.SetColor("_OutlineColor", Color.black);
            }
            material.EnableKeyword("OUTLINE_ON");

            OutlineMaterials[font] = material;
            return material;
        }

        /// <summary>
        /// The handler rescans every GrabbableObject each time the switch changes and reapplies
        /// ShouldShow to any remains box that already has labels.
        /// </summary>
        private static void ListenToConfigOnce()
        {
            if (_listeningToConfig)
            {
                return;
            }
            _listeningToConfig = true;

            Plugin.Cfg.ShowRemainsNames.SettingChanged += delegate
            {
                try
                {
                    foreach (GrabbableObject box in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
                    {
                        if (box == null || !RemainsItems.IsRemains(box.itemProperties))
                        {
                            continue;
                        }

                        Transform labels = box.transform.Find(RootName);
                        if (labels != null)
                        {
                            labels.gameObject.SetActive(ShouldShow(box));
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Falha ao mostrar ou esconder os nomes das caixas: {e}");
                }
            };
        }
    }
}
