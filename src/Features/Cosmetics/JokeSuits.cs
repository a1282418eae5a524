/*
 * Loads suit textures from PNG resources embedded in the assembly and registers each suit as a
 * LethalLib unlockable. Free suits are registered as already unlocked and outside the store. Paid
 * suits are ship upgrades with a credit price of 0, and their real price in points comes from
 * TryGetPrice. Register must run first: it fills the entry lists and leaves every suitMaterial
 * null. Each StartOfRound.Awake then copies the first unlockable's material for each entry, puts
 * the suit texture on the copy and assigns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

[HarmonyPatch(typeof(StartOfRound), "Awake")]
public static class JokeSuits
{
    /// <summary>
    /// _entries ties each suit to its texture and item; _items holds only the items, in
    /// registration order. A suit that fails to load is in neither list.
    /// </summary>
    private static readonly List<Entry> _entries = new List<Entry>();
    private static readonly List<UnlockableItem> _items = new List<UnlockableItem>();

    public static IReadOnlyList<UnlockableItem> Items => _items;

    public static void Register()
    {
        try
        {
            Assembly assembly = typeof(JokeSuits).Assembly;
            foreach (JokeSuit suit in JokeSuitCatalog.Suits)
            {
                // Each suit has its own try, so a missing resource or bad image skips only that
                // suit.
                try { RegisterOne(assembly, suit); }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Falha ao registrar a roupa {suit.Name}: {e}");
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao registrar as roupas: {e}");
        }
    }

    private static void RegisterOne(Assembly assembly, JokeSuit suit)
    {
        byte[] png;
        // The stream is null when no resource by that name is embedded.
        using (Stream stream = assembly.GetManifestResourceStream(suit.ResourceName))
        {
            if (stream == null)
            {
                Plugin.Log.LogError($"Recurso {suit.ResourceName} não encontrado na DLL; roupa {suit.Name} ignorada");
                return;
            }
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                png = memory.ToArray();
            }
        }

        // A 2x2 placeholder with mipmaps; LoadImage resizes it to the PNG's size. Passing false
        // keeps the pixel data readable.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        if (!ImageConversion.LoadImage(texture, png, false))
        {
            Plugin.Log.LogError($"Não foi possível ler a PNG da roupa {suit.Name}");
            return;
        }
        texture.name = suit.Name;
        // Keeps the texture loaded between scenes, so later Awake calls can still use it.
        texture.hideFlags = HideFlags.DontUnloadUnusedAsset;
        texture.anisoLevel = 4;

        // Free suits are owned from the start and not stocked; paid suits are always stocked and
        // owned by at most one.
        UnlockableItem unlockable = new UnlockableItem
        {
            unlockableName = suit.Name,
            unlockableType = 0, // suit
            alreadyUnlocked = suit.Free,
            alwaysInStock = !suit.Free,
            IsPlaceable = false,
            spawnPrefab = false,
            canBeStored = false,
            maxNumber = 1,
            suitMaterial = null // replaced once the ship has instanced the orange one
        };

        // Free suits go to no store with -1 as the price; paid suits are ship upgrades with 0, so
        // TryGetPrice alone sets their cost.
        Unlockables.RegisterUnlockable(
            unlockable,
            suit.Free ? StoreType.None : StoreType.ShipUpgrade,
            null, null, null,
            suit.Free ? -1 : 0);

        _entries.Add(new Entry { Suit = suit, Texture = texture, Item = unlockable });
        _items.Add(unlockable);
    }

    // The price in points by the item instance or, as a fallback, by name.
    public static bool TryGetPrice(UnlockableItem item, out int pricePoints)
    {
        pricePoints = 0;
        try
        {
            if (item == null) return false;

            foreach (Entry entry in _entries)
                if (ReferenceEquals(entry.Item, item) && !entry.Suit.Free)
                {
                    pricePoints = entry.Suit.PricePoints;
                    return true;
                }

            foreach (Entry entry in _entries)
                if (!entry.Suit.Free && entry.Suit.Name == item.unlockableName)
                {
                    pricePoints = entry.Suit.PricePoints;
                    return true;
                }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha em JokeSuits.TryGetPrice: {e}");
        }
        return false;
    }

    [HarmonyPostfix]
    private static void AwakePostfix(StartOfRound __instance)
    {
        // The orange suit's material is the base for every suit of the mod.
        try
        {
            // An empty unlockables list makes this index throw, and the catch below logs it.
            Material baseMaterial = __instance.unlockablesList.unlockables[0].suitMaterial;
            if (baseMaterial == null)
            {
                Plugin.Log.LogError("A roupa laranja não tem material; as roupas do mod ficam sem material");
                return;
            }

            foreach (Entry entry in _entries)
            {
                // The copy keeps the base material's shader and properties, and only the textures
                // are replaced.
                Material material = new Material(baseMaterial);
                material.name = "QuadenexSuit_" + entry.Suit.Name;
                material.hideFlags = HideFlags.DontUnloadUnusedAsset;
                // Both texture names are set, so either one the shader reads shows the suit.
                material.SetTexture("_BaseColorMap", entry.Texture);
                material.SetTexture("_MainTex", entry.Texture);
                // The copy built on an earlier round object goes, as its hideFlags keep Unity
                // from ever unloading it.
                if (entry.Item.suitMaterial != null) UnityEngine.Object.Destroy(entry.Item.suitMaterial);
                // The same UnlockableItem objects live across rounds, so each Awake replaces the
                // material on them.
                entry.Item.suitMaterial = material;
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao montar os materiais das roupas: {e}");
        }
    }

    private sealed class Entry
    {
        public JokeSuit Suit;
        public Texture2D Texture;
        public UnlockableItem Item;
    }
}
