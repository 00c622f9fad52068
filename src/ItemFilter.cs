using UnityEngine;

namespace SeagullDigestion
{
    /// Which items the seagull is allowed to digest.
    /// Items are matched by ID, prefab name or display name against the config list.
    internal static class ItemFilter
    {
        internal static bool IsNeverDigest(Item item)
        {
            if (item == null) return false;
            string list = Plugin.CfgNeverDigest.Value;
            if (string.IsNullOrWhiteSpace(list)) return false;

            string prefabName = Normalize(PrefabName(item));
            string displayName = Normalize(SafeGetName(item));
            // The ID is compared as text, so an entry "12" matches item ID 12.
            string idText = item.ID.ToString();

            foreach (string raw in list.Split(','))
            {
                string entry = Normalize(raw);
                // Empty entries from trailing or doubled commas are ignored.
                if (entry.Length == 0) continue;

                if (entry == idText) return true;
                // Empty names are skipped so they never match.
                if (prefabName.Length > 0 && entry == prefabName) return true;
                if (displayName.Length > 0 && entry == displayName) return true;
            }
            return false;
        }

        /// Unity appends "(Clone)" once a prefab has been instantiated, so strip it to match what
        /// the config file asks for.
        private static string PrefabName(Item item)
        {
            string n = item.gameObject.name;
            const string suffix = "(Clone)";
            return n.EndsWith(suffix, System.StringComparison.Ordinal) ? n.Substring(0, n.Length - suffix.Length) : n;
        }

        private static string SafeGetName(Item item)
        {
            try { return item.GetName(); } catch { return ""; }
        }

        private static string Normalize(string s)
        {
            // Example: "Big_Fish" and "big fish" both become "bigfish".
            return (s ?? string.Empty).Replace(" ", "").Replace("_", "").ToLowerInvariant();
        }
    }
}
