using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    /// Picks and caches the real item poop is rebuilt from: the chassis.
    internal static class Chassis
    {
        /// <summary>
        /// Null is a valid cached answer; _looked separates "looked and found nothing" from "not
        /// looked yet".
        /// </summary>
        private static Item _cached;
        private static bool _looked;

        internal static void Reset() { _looked = false; _cached = null; }

        internal static Item Find()
        {
            // Resolved once per Reset, so a config change only takes effect after Reset runs.
            if (_looked) return _cached;
            _looked = true;
            try
            {
                string wanted = (Plugin.CfgChassisItem.Value ?? "").Trim();
                if (wanted.Length > 0)
                {
                    // Spaces are removed and the text lowercased before lookup, so "Some Fish" and
                    // "somefish" name the same entry.
                    _cached = GameInfo.GetSpawnable(wanted.Replace(" ", "").ToLowerInvariant());
                    if (_cached != null)
                    {
                        Plugin.Log.LogInfo($"Poop chassis set by config: {_cached.gameObject.name} (id {_cached.ID})");
                        return _cached;
                    }
                    Plugin.Log.LogWarning($"ChassisItem '{wanted}' matched no spawnable item; falling back to automatic choice.");
                }

                // Reached both when the config is blank and when it named nothing spawnable.
                _cached = AutoPick();
                if (_cached != null)
                    Plugin.Log.LogInfo($"Poop chassis chosen automatically: {_cached.gameObject.name} (id {_cached.ID})");
                else
                    Plugin.Log.LogWarning("No ordinary fish found to build poop from; digested weapons will be transformed in place instead.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not choose a poop chassis: {e.Message}");
                // A failed lookup is cached as null too, so it is not retried until Reset.
                _cached = null;
            }
            return _cached;
        }

        /// The lowest-ID spawnable item that is genuinely a fish. Lowest ID rather than a name
        /// search, so the choice doesn't depend on what any particular prefab happens to be called.
        private static Item AutoPick()
        {
            // Read by reflection; a missing or renamed field yields null and so no automatic
            // chassis.
            Dictionary<byte, Item> all = AccessTools.Field(typeof(GameInfo), "_allItems")?.GetValue(null) as Dictionary<byte, Item>;
            if (all == null || all.Count == 0) return null;

            Item best = null;
            int bestId = int.MaxValue;
            foreach (KeyValuePair<byte, Item> kv in all)
            {
                Item item = kv.Value;
                if (item == null || !IsOrdinaryFish(item)) continue;
                // Strict less-than keeps the first of equal IDs; int.MaxValue start means any real
                // ID wins.
                if (item.ID < bestId) { bestId = item.ID; best = item; }
            }
            return best;
        }

        /// A fish that is not a tool, weapon, quest item or boss.
        private static bool IsOrdinaryFish(Item prefab)
        {
            try
            {
                if (prefab.GetComponent<Fish>() == null) return false;
                // Keep tools and weapons out.
                if (prefab.GetComponent<Tool>() != null) return false;
                if (prefab.GetComponent<Melee>() != null) return false;
                // Quest and boss fish must not serve as the template for disposable poop.
                if (prefab.IsQuestItem) return false;
                Creature c = prefab.GetComponent<Creature>();
                // A fish without a Creature component is rejected too.
                return c != null && c.BossType == BossType.None;
            }
            catch { return false; }
        }

        /// True when an item is a weapon/tool, or is not a creature at all.
        internal static bool NeedsSwap(Item item)
        {
            // With swapping disabled every item is transformed in place.
            if (item == null || !Plugin.CfgSwapToRealItem.Value) return false;
            try
            {
                if (item.GetComponent<Tool>() != null) return true;
                if (item.GetComponent<Melee>() != null) return true;
                // A thrown lookup counts as "no swap", the in-place path.
                return item.GetComponent<Creature>() == null; // anything that isn't a creature
            }
            catch { return false; }
        }

        /// Quest and boss items are never destroyed or swapped. Returns true when the item
        /// must not be swapped.
        internal static bool IsTooPreciousToSwap(Item item)
        {
            if (item == null) return true;
            try
            {
                // Any failure answers "precious", so doubt always prevents destruction.
                if (item.IsQuestItem) return true;
                Creature c = item.GetComponent<Creature>();
                return c != null && c.BossType != BossType.None;
            }
            catch { return true; }
        }
    }
}
