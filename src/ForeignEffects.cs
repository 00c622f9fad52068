using System;
using System.Reflection;
using HarmonyLib;

namespace SeagullDigestion
{
    /// The FishEffects mod can hand poop a food effect it was never meant to have:
    ///
    /// - its FinishEatingCreaturePatch applies an effect whenever food is swallowed.
    /// - its UpdateInspectedItemTextPatch shows the item's food-effect description.
    ///
    /// Its types can't be referenced here, so both of its methods get a prefix of ours, looked
    /// up by name, that skips them for poop.
    internal static class ForeignEffects
    {
        /// <summary>
        /// Nested types are named with '+', as reflection expects.
        /// </summary>
        private const string EffectPatch = "FishEffects.Plugin+FinishEatingCreaturePatch";
        private const string InspectPatch = "FishEffects.Plugin+UpdateInspectedItemTextPatch";

        internal static void Apply(Harmony harmony)
        {
            if (!Plugin.CfgBlockOtherFoodEffects.Value) return;
            // Both foreign methods receive our method as a prefix that can skip them.
            Hook(harmony, EffectPatch, "Postfix", nameof(SkipIfPoopWasSwallowed));
            Hook(harmony, InspectPatch, "Prefix", nameof(SkipIfInspectingPoop));
        }

        private static void Hook(Harmony harmony, string typeName, string methodName, string ownPrefix)
        {
            try
            {
                Type type = AccessTools.TypeByName(typeName);
                if (type == null)
                {
                    Plugin.Log.LogInfo($"{typeName} not present - nothing to suppress.");
                    return;
                }
                MethodInfo target = AccessTools.Method(type, methodName);
                if (target == null)
                {
                    Plugin.Log.LogWarning($"{typeName}.{methodName} not found; its layout changed. Poop may grant a food effect.");
                    return;
                }
                MethodInfo mine = typeof(ForeignEffects).GetMethod(ownPrefix, BindingFlags.NonPublic | BindingFlags.Static);
                // A returning-false prefix skips the foreign method; a null mine here would throw
                // and be logged.
                harmony.Patch(target, prefix: new HarmonyMethod(mine));
                Plugin.Log.LogInfo($"Suppressing {typeName}.{methodName} for poop.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not hook {typeName}.{methodName}: {e.Message}");
            }
        }

        /// Prefix of FishEffects' FinishEatingCreaturePatch.Postfix: skips it while poop is
        /// being swallowed.
        private static bool SkipIfPoopWasSwallowed() => !Eating.SwallowedPoop;

        /// Prefix of FishEffects' UpdateInspectedItemTextPatch.Prefix: skips it when the
        /// inspected item is poop.
        private static bool SkipIfInspectingPoop(object __0) => !PoopMarker.IsPoop(__0 as Item);
    }
}
