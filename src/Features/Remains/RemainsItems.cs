/*
 * Builds one scrap Item and one network prefab for each MonsterCatalog entry and registers each
 * with LethalLib. It keeps lookups from entry to item and from item to entry, plus the set that
 * IsRemains checks. Creation runs at most once, because a second call returns as soon as any item
 * exists. Every prefab shares one cube mesh, scaled per tier. Each tier gets its own coloured
 * material, cloned from a template that is destroyed afterwards. Item IDs are ItemIdBase plus the
 * entry's index in the catalog, so they follow catalog order. Layers are resolved by name, with
 * fixed fallbacks.
 */
using System.Collections.Generic;
using ZalleZa.Core;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    /// <summary>
    /// Catálogo inteiro vira item, registrado uma vez.
    /// </summary>
    internal static class RemainsItems
    {
        /// <summary>
        /// The item ID is this base plus the catalog index. For example, the entry at index 3 gets
        /// 41003.
        /// </summary>
        private const int ItemIdBase = 41000;
        /// <summary>
        /// This prefix is shared by item names, prefab names and tier material names.
        /// </summary>
        private const string PrefabNamePrefix = "QuadenexRemains_";
        private const int FallbackPropsLayer = 6;
        private const int FallbackScanNodeLayer = 22;

        /// <summary>
        /// Add throws if the catalog lists the same entry twice, so entries must be unique.
        /// </summary>
        private static readonly Dictionary<MonsterEntry, Item> ItemsByEntry =
            new Dictionary<MonsterEntry, Item>();
        private static readonly Dictionary<Item, MonsterEntry> EntriesByItem =
            new Dictionary<Item, MonsterEntry>();
        private static readonly HashSet<Item> AllItems = new HashSet<Item>();

        public static IEnumerable<Item> All => AllItems;

        public static void CreateAndRegister()
        {
            // Any registered item means the catalog was already processed, so the method returns
            // without creating duplicates.
            if (ItemsByEntry.Count > 0)
            {
                return;
            }

            int propsLayer = ResolveLayer("Props", FallbackPropsLayer);
            int scanNodeLayer = ResolveLayer("ScanNode", FallbackScanNodeLayer);
            (Mesh mesh, Material templateMaterial) = CreateBoxVisuals();
            // Tier materials are built once, before the loop, and shared by every entry of the
            // same tier.
            Dictionary<MonsterTier, Material> tierMaterials = CreateTierMaterials(templateMaterial);

            for (int i = 0; i < MonsterCatalog.Entries.Count; i++)
            {
                MonsterEntry entry = MonsterCatalog.Entries[i];
                // Each entry's Tier value selects its TierSpec, which supplies weight, size and
                // handedness.
                TierSpec tier = MonsterCatalog.Tiers[entry.Tier];

                Item item = CreateItem(entry, tier, ItemIdBase + i);
                // The item is created before its prefab so that the prefab's PhysicsProp can point
                // back to it.
                item.spawnPrefab = CreatePrefab(entry, tier, item, mesh, tierMaterials[entry.Tier], propsLayer, scanNodeLayer);
                Items.RegisterItem(item);

                ItemsByEntry.Add(entry, item);
                EntriesByItem.Add(item, entry);
                AllItems.Add(item);
            }

            Plugin.Log.LogInfo($"{ItemsByEntry.Count} itens de restos de monstro registrados");
        }

        public static Item ItemFor(MonsterEntry entry)
        {
            // This throws KeyNotFoundException for an unknown entry, or if it is called before
            // CreateAndRegister.
            return ItemsByEntry[entry];
        }

        public static bool IsRemains(Item item)
        {
            return item != null && AllItems.Contains(item);
        }

        public static MonsterEntry EntryFor(Item item)
        {
            // A null or unregistered item returns null instead of throwing.
            return item != null && EntriesByItem.TryGetValue(item, out MonsterEntry entry) ? entry : null;
        }

        private static Item CreateItem(MonsterEntry entry, TierSpec tier, int itemId)
        {
            Item item = ScriptableObject.CreateInstance<Item>();
            item.name = PrefabNamePrefix + entry.Key;
            // The flag keeps the runtime-made ScriptableObject from being unloaded as an unused
            // asset.
            item.hideFlags = HideFlags.DontUnloadUnusedAsset;

            // The name is fixed in the configured language at creation time. Nothing here renames
            // the item later.
            item.itemName = entry.ItemNameIn(Plugin.Cfg.Lang);
            item.itemId = itemId;
            item.isScrap = true;
            // The tier weight is in pounds and is converted by ItemWeight into the game's own
            // unit.
            item.weight = ItemWeight.ToGameWeight(tier.WeightLb);
            item.twoHanded = tier.TwoHanded;
            item.twoHandedAnimation = tier.TwoHanded;
            item.minValue = entry.MinValue;
            item.maxValue = entry.MaxValue;
            item.itemSpawnsOnGround = true;
            item.canBeGrabbedBeforeGameStart = true;
            item.requiresBattery = false;

            // Escala em cima do centro: meia caixa acima do chão.
            item.verticalOffset = tier.BoxSize / 2f;
            item.restingRotation = Vector3.zero;

            // Empty arrays and an empty list are assigned so these fields hold no null
            // collections.
            item.toolTips = System.Array.Empty<string>();
            item.meshVariants = System.Array.Empty<Mesh>();
            item.materialVariants = System.Array.Empty<Material>();
            item.clinkAudios = System.Array.Empty<AudioClip>();
            item.spawnPositionTypes = new List<ItemGroup>();
            return item;
        }

        private static GameObject CreatePrefab(
            MonsterEntry entry,
            TierSpec tier,
            Item item,
            Mesh mesh,
            Material material,
            int propsLayer,
            int scanNodeLayer)
        {
            // LethalLib creates the prefab with a NetworkObject, which is read right below.
            GameObject prefab = NetworkPrefabs.CreateNetworkPrefab(PrefabNamePrefix + entry.Key);
            prefab.tag = "PhysicsProp";
            prefab.layer = propsLayer;
            // The shared cube mesh is one unit per side, so the box edge equals BoxSize. For
            // example, a BoxSize of 0.5 gives a 0.5 cube with a verticalOffset of 0.25.
            prefab.transform.localScale = Vector3.one * tier.BoxSize;

            NetworkObject networkObject = prefab.GetComponent<NetworkObject>();
            // With parent sync off, Netcode does not replicate reparenting automatically.
            // DontDestroyWithOwner keeps the box when its owning client leaves.
            networkObject.AutoObjectParentSync = false;
            networkObject.DontDestroyWithOwner = true;

            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;

            MeshRenderer renderer = prefab.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;

            // The collider is added after the mesh components, so Unity fits it to the cube's
            // bounds.
            prefab.AddComponent<BoxCollider>();

            AudioSource source = prefab.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // A spatial blend of 1 makes the box's sounds fully 3D.
            source.spatialBlend = 1f;

            GrabbableObject grabbable = prefab.AddComponent<PhysicsProp>();
            grabbable.itemProperties = item;
            grabbable.grabbable = true;
            grabbable.mainObjectRenderer = renderer;
            grabbable.insertedBattery = new Battery(true, 0f);

            AddScanNode(prefab, item, scanNodeLayer);
            // LethalLib's FixMixerGroups is applied after every AudioSource on the prefab has been
            // added.
            Utilities.FixMixerGroups(prefab);
            return prefab;
        }

        private static void AddScanNode(GameObject prefab, Item item, int scanNodeLayer)
        {
            GameObject nodeObject = new GameObject("ScanNode");
            nodeObject.transform.SetParent(prefab.transform, false);

            // O scan só enxerga o que está na layer ScanNode.
            nodeObject.layer = scanNodeLayer;

            // The trigger collider gives the scan something to hit without physically blocking
            // anything.
            BoxCollider collider = nodeObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;

            ScanNodeProperties node = nodeObject.AddComponent<ScanNodeProperties>();
            node.headerText = item.itemName;
            // This is the initial subtext. ApplyKiller in KillCreditPatches overwrites it once
            // both the value and the killer are known.
            node.subText = "Value: $0";
            node.nodeType = 2;
            node.minRange = 1;
            node.maxRange = 13;
            node.requiresLineOfSight = true;
        }

        // Cada tier com material próprio, na cor do tier.
        private static Dictionary<MonsterTier, Material> CreateTierMaterials(Material template)
        {
            Dictionary<MonsterTier, Material> materials = new Dictionary<MonsterTier, Material>();
            foreach (MonsterTier tier in System.Enum.GetValues(typeof(MonsterTier)))
            {
                // With no template, every tier maps to null, and the prefabs get a null
                // sharedMaterial.
                if (template == null)
                {
                    materials[tier] = null;
                    continue;
                }

                // new Material copies the template, so each tier's colour change affects only its
                // own clone.
                Material material = new Material(template);
                material.name = PrefabNamePrefix + tier;
                material.hideFlags = HideFlags.DontUnloadUnusedAsset;
                (float red, float green, float blue) = TierColors.For(tier);
                Color color = new Color(red, green, blue);

                // HDRP/Lit usa _BaseColor; _Color fica para os outros shaders.
                if (material.HasProperty("_BaseColor"))
                {
                    material.SetColor("_BaseColor", color);
                }
                else if (material.HasProperty("_Color"))
                {
                    material.color = color;
                }

                materials[tier] = material;
            }

            // O template não serve mais depois dos clones.
            if (template != null)
            {
                Object.Destroy(template);
            }

            return materials;
        }

        private static (Mesh, Material) CreateBoxVisuals()
        {
            // The primitive exists only to borrow Unity's built-in cube mesh and default material.
            // The object itself is destroyed, but the borrowed sharedMesh is the built-in asset.
            GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Mesh mesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            Material fallback = primitive.GetComponent<MeshRenderer>().sharedMaterial;
            Object.Destroy(primitive);

            Material material = null;
            // HDRP/Lit is tried first. Without it, the primitive's default material is copied. If
            // both are missing, null is returned and CreateTierMaterials passes null through.
            Shader shader = Shader.Find("HDRP/Lit");
            if (shader != null)
            {
                material = new Material(shader);
            }
            else if (fallback != null)
            {
                Plugin.Log.LogWarning("Shader HDRP/Lit não encontrado; os restos usam o material padrão.");
                material = new Material(fallback);
            }
            else
            {
                Plugin.Log.LogError("Shader HDRP/Lit não encontrado e sem material padrão; os restos ficam sem material.");
            }

            return (mesh, material);
        }

        private static int ResolveLayer(string name, int fallback)
        {
            // NameToLayer returns -1 when no layer has that name, which triggers the fallback.
            int layer = LayerMask.NameToLayer(name);
            if (layer >= 0)
            {
                return layer;
            }

            Plugin.Log.LogError($"Layer \"{name}\" não encontrado (NameToLayer devolveu -1); usando {fallback}.");
            return fallback;
        }
    }
}
