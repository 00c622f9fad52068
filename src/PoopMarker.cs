/*
 * Marks an item as poop by writing an encoded worth into its replicated betting multiplier, and
 * reads both the mark and the worth back out.
 */
using UnityEngine;

namespace SeagullDigestion
{
    static class PoopMarker
    {
        const float Base = 100000f;
        internal const float Threshold = -1000f; // betting multipliers are always >= 1, so no real item goes near this

        internal const int MinWorth = -50000;
        internal const int MaxWorth = 50000;

        /// <summary>
        /// Worth -60 encodes to -99940, and WorthOf turns that back into 99940 - 100000 = -60.
        /// Every clamped worth lands between -150000 and -50000, far below Threshold.
        /// </summary>
        internal static float Encode(int worth) => -(Base + Mathf.Clamp(worth, MinWorth, MaxWorth));

        internal static bool IsPoop(Item item)
        {
            if (item == null) return false;
            try { return item._bettingMultiplier != null && item._bettingMultiplier.Value < Threshold; }
            catch { return false; }
        }

        internal static int WorthOf(Item item)
        {
            try { return Mathf.RoundToInt(-item._bettingMultiplier.Value - Base); }
            catch { return 0; }
        }
    }
}
