/*
 * Clears hideFlags on a remains object, every descendant and all their components. This happens
 * right after the spawner instantiates a box and again in a GrabbableObject.Start postfix for
 * remains, which also reaches instances that never went through the spawner.
 */
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch]
    internal static class RemainsVisibility
    {
        public static void MakeFindable(GameObject root)
        {
            // Passing true includes inactive descendants, and the result also contains the root's
            // own Transform.
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
            {
                transform.gameObject.hideFlags = HideFlags.None;

                Component[] components = transform.GetComponents<Component>();
                for (int i = 0; i < components.Length; i++)
                {
                    // Null entries in the component array are skipped.
                    if (components[i] != null)
                    {
                        components[i].hideFlags = HideFlags.None;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.Start))]
        [HarmonyPostfix]
        private static void StartPostfix(GrabbableObject __instance)
        {
            try
            {
                if (__instance != null && RemainsItems.IsRemains(__instance.itemProperties))
                {
                    MakeFindable(__instance.gameObject);
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"Falha ao tornar os restos visíveis para o jogo: {e}");
            }
        }
    }
}
