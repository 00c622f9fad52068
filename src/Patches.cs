/*
 * Harmony patches that feed seagull catches into DigestionRunner and make items marked by
 * PoopMarker act as poop. A catch is registered only on the server. RemoveFood drops the pending
 * meal. Poop reports its decoded worth, the configured name and the PoopVisual mesh, and it blocks
 * held-item input and bet multiplier additions.
 */
using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    /// Harmony patches.
    internal static class Patches
    {
        // --- Detection: the catch is announced here -------------------------

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Bird), nameof(Bird.SetCaughtFood))]
        private static void Bird_SetCaughtFood(Bird __instance)
        {
            if (!Plugin.CfgEnabled.Value) return;
            // DigestionRunner is server-only, so clients never start a clock.
            if (__instance == null || !__instance.IsServerInitialized) return; // server only

            Item item = __instance.CaughtItem;
            if (item == null) return;

            // Poop this mod already made must never start another clock.
            if (PoopMarker.IsPoop(item)) return;

            // With OnlyFish set, the bird still keeps a non-fish catch, but the catch is never
            // digested.
            if (Plugin.CfgOnlyFish.Value && item.Fish == null) return;

            if (ItemFilter.IsNeverDigest(item)) return;

            // Register replaces any meal this bird already had.
            DigestionRunner.Register(__instance, item);
        }

        /// Stops a dead or released seagull's timer from firing later.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Bird), nameof(Bird.RemoveFood))]
        private static void Bird_RemoveFood(Bird __instance)
        {
            // This can run while DigestionRunner.Update is walking its meals, which is why Update
            // iterates a snapshot.
            DigestionRunner.Forget(__instance);
        }

        /// A seagull never goes for poop, and goes for nothing while it is still full.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Bird), nameof(Bird.SetAttackingFood))]
        private static void Bird_SetAttackingFood(Bird __instance, ref Item item)
        {
            if (item == null) return;
            if (PoopMarker.IsPoop(item) || DigestionRunner.IsFull(__instance))
            {
                // The original method then receives null, so the bird targets nothing for as long
                // as the cooldown set in Digest lasts.
                item = null; // attack nothing instead
            }
        }

        // --- Worth, name and visuals of poop ---------------------------------

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Item), nameof(Item.TotalWorth), MethodType.Getter)]
        private static void Item_TotalWorth(Item __instance, ref int __result)
        {
            // The worth comes back out of the marker stored in the bet multiplier, so selling pays
            // the digested amount.
            if (PoopMarker.IsPoop(__instance)) __result = PoopMarker.WorthOf(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Item), nameof(Item.GetName))]
        private static void Item_GetName(Item __instance, ref string __result)
        {
            if (PoopMarker.IsPoop(__instance)) __result = Plugin.CfgPoopName.Value;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Item), nameof(Item.OnStartClient))]
        private static void Item_OnStartClient(Item __instance)
        {
            // Every item a client starts gets one PoopVisual, poop or not. The check stops a
            // second one being added.
            if (__instance != null && __instance.GetComponent<PoopVisual>() == null)
                __instance.gameObject.AddComponent<PoopVisual>();
        }

        /// The item's own mesh.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Item), nameof(Item.Mesh), MethodType.Getter)]
        private static void Item_Mesh(Item __instance, ref Mesh __result)
        {
            UsePoopMesh(__instance, ref __result);
        }

        /// The creature's mesh.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Creature), nameof(Creature.Mesh), MethodType.Getter)]
        private static void Creature_Mesh(Creature __instance, ref Mesh __result)
        {
            UsePoopMesh(__instance, ref __result);
        }

        /// The creature's drip mesh.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Creature), nameof(Creature.DripMesh), MethodType.Getter)]
        private static void Creature_DripMesh(Creature __instance, ref Mesh __result)
        {
            UsePoopMesh(__instance, ref __result);
        }

        /// <summary>
        /// Shared by all three mesh getters, with a Creature passed as an Item. The game's mesh is
        /// kept unless model replacement is on, the item is poop and its PoopVisual has an
        /// IconMesh.
        /// </summary>
        private static void UsePoopMesh(Item item, ref Mesh result)
        {
            if (!Plugin.CfgReplaceModel.Value || !PoopMarker.IsPoop(item)) return;
            PoopVisual visual = item.GetComponent<PoopVisual>();
            if (visual != null && visual.IconMesh != null) result = visual.IconMesh;
        }

        // --- Never a weapon --------------------------------------------------
        //
        // While a player holds poop, primary, secondary, reload and inspect input do nothing.

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerHolding), nameof(PlayerHolding.PrimaryInput))]
        private static bool PlayerHolding_PrimaryInput(PlayerHolding __instance)
            => !Disarm.IsHoldingPoop(__instance);

        /// <summary>
        /// A false return from a Harmony prefix skips the game's handler, so the input is ignored.
        /// True lets it run as normal.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerHolding), nameof(PlayerHolding.SecondaryInput))]
        private static bool PlayerHolding_SecondaryInput(PlayerHolding __instance)
            => !Disarm.IsHoldingPoop(__instance);

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerHolding), nameof(PlayerHolding.ReloadInput))]
        private static bool PlayerHolding_ReloadInput(PlayerHolding __instance)
            => !Disarm.IsHoldingPoop(__instance);

        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerHolding), nameof(PlayerHolding.InspectInput))]
        private static bool PlayerHolding_InspectInput(PlayerHolding __instance)
            => !Disarm.IsHoldingPoop(__instance);

        /// Poop's bet multiplier holds its marker, so nothing may add to it.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Item), nameof(Item.AddBetMultiplier))]
        private static bool Item_AddBetMultiplier(Item __instance)
            => !PoopMarker.IsPoop(__instance);
    }
}
