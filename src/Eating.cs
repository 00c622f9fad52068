using System;
using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    /// What swallowing poop does to a player.
    internal static class Eating
    {
        // Whether the creature being swallowed right now is poop, and the player's fullness
        // before the bite.
        internal static bool SwallowedPoop;
        /// <summary>
        /// Shared between prefix and postfix; only valid during a single swallow call.
        /// </summary>
        private static int _fullnessBefore;

        /// Records whether poop is being swallowed, and the fullness it started from.
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        [HarmonyPatch(typeof(Server), "RpcLogic___FinishEatingCreature___1039939981")]
        private static void BeforeSwallow(Creature __0, Player __1)
        {
            // The whole effect is gated on the flag set here; a null player disables it.
            SwallowedPoop = Plugin.CfgEnabled.Value && PoopMarker.IsPoop(__0) && __1 != null;
            _fullnessBefore = SwallowedPoop ? __1.Vitals.Fullness : 0;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Server), "RpcLogic___FinishEatingCreature___1039939981")]
        private static void AfterSwallow(Player __1)
        {
            if (!SwallowedPoop || __1 == null) return;
            try
            {
                PlayerVitals vitals = __1.Vitals;
                if (vitals == null) return;

                // Poop costs a fixed amount of fullness, whatever the game itself did to it.
                int intended = Mathf.Max(0, Plugin.CfgHungerCost.Value);

                // The stomach pays what it can; the rest of the cost is the shortfall.
                int afterServer = vitals.Fullness;
                // Example: fullness 10, cost 25: target 0, shortfall 15 becomes damage.
                int capped = Mathf.Min(_fullnessBefore, intended);
                int target = _fullnessBefore - capped;

                int shortfall = intended - capped;
                // Undoes whatever the game's own eating did, giving exactly the intended result.
                int correction = target - afterServer;

                if (correction != 0) vitals.RestoreFullness(correction);
                if (shortfall > 0 && Plugin.CfgDamageOnEmptyStomach.Value)
                    vitals.TakeDamage(shortfall, Vector3.zero, Vector3.zero, false);

                if (Plugin.CfgPoison.Value)
                    vitals.ApplyNewPoison();

                Plugin.Log.LogInfo($"{SafeName(__1)} swallowed poop: fullness {_fullnessBefore} -> {target}" +
                                   (shortfall > 0 ? $", {shortfall} damage" : "") +
                                   (Plugin.CfgPoison.Value ? ", poisoned" : ""));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Poop swallow effects failed: {e}");
            }
        }

        private static string SafeName(Player p)
        {
            try { return p.SteamName; } catch { return "player"; }
        }
    }
}
