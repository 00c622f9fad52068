using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    /// Poop is never a weapon: clears a digested item's weapon and melee references, and
    /// tells the input patches when a player is holding poop.
    internal static class Disarm
    {
        // Resolved once, by reflection.
        private static FieldInfo _weaponField;
        /// <summary>
        /// Null after lookup means the field is absent; the warning is logged only once.
        /// </summary>
        private static FieldInfo _meleeField;
        /// <summary>
        /// Set before the lookup, so a failed lookup is not retried.
        /// </summary>
        private static bool _looked;

        /// Clear an item's weapon and melee references.
        internal static void Strip(Item item)
        {
            if (item == null || !Plugin.CfgDisarmWeapons.Value) return;
            try
            {
                if (!_looked)
                {
                    _looked = true;
                    _weaponField = AccessTools.Field(typeof(Item), "_weapon");
                    _meleeField = AccessTools.Field(typeof(Item), "_melee");
                    if (_weaponField == null || _meleeField == null)
                        Plugin.Log.LogWarning("Item._weapon/_melee not found; digested weapons will stay armed.");
                }
                _weaponField?.SetValue(item, null);
                _meleeField?.SetValue(item, null);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not disarm a digested item: {e.Message}");
            }
        }

        /// True while disarming is on and the player is holding poop.
        internal static bool IsHoldingPoop(PlayerHolding holding)
        {
            if (!Plugin.CfgDisarmWeapons.Value || holding == null) return false;
            // The digestion flag is not checked; poop made earlier still blocks input.
            return PoopMarker.IsPoop(holding.HeldItem);
        }
    }
}
