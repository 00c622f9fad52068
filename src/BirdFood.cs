/*
 * Removes an item from the game's static set of seagull targets, which it finds once by
 * reflection. PoopVisual.Apply calls it when an item becomes poop.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace SeagullDigestion
{
    // Seagulls pick their targets from ItemManager._itemsForBirds. Poop is taken out of it.
    static class BirdFood
    {
        static HashSet<Item> _pool;
        static bool _looked;

        internal static void Forget(Item item)
        {
            if (item == null) return;
            try
            {
                // _looked makes the lookup run only once. If the field is absent, _pool stays null
                // and every later call does nothing.
                if (!_looked)
                {
                    _looked = true;
                    _pool = AccessTools.Field(typeof(ItemManager), "_itemsForBirds")
                        ?.GetValue(null) as HashSet<Item>;
                }
                _pool?.Remove(item);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Could not remove item from the seagull pool: " + e.Message);
            }
        }
    }
}
