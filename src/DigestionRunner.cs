using System;
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

namespace SeagullDigestion
{
    /// Counts down each satiated seagull's meal and turns what it swallowed into poop when the
    /// time is up. Server-only.
    internal class DigestionRunner : MonoBehaviour
    {
        /// <summary>
        /// Keyed by bird: a new catch by the same bird replaces its earlier meal.
        /// </summary>
        private static readonly Dictionary<Bird, Meal> Meals = new Dictionary<Bird, Meal>();

        // Birds that recently deposited a piece of poop, and until when they stay full.
        private static readonly Dictionary<Bird, float> FullUntil = new Dictionary<Bird, float>();

        // Scratch buffers reused every frame so the main loop allocates nothing.
        private static readonly List<Bird> Finished = new List<Bird>();
        /// <summary>
        /// Copying the entries avoids "collection modified" errors if Forget runs during Digest.
        /// </summary>
        private static readonly List<KeyValuePair<Bird, Meal>> Snapshot = new List<KeyValuePair<Bird, Meal>>();

        /// The seagull is still within its cooldown after its last deposit.
        internal static bool IsFull(Bird bird)
        {
            if (bird == null) return false;
            // A bird never deposited, or whose time passed, is not full; entries are not removed.
            return FullUntil.TryGetValue(bird, out float until) && Time.time < until;
        }

        private struct Meal
        {
            public Item Item;
            public float DueAt;
        }

        /// Start the clock on a newly caught item.
        internal static void Register(Bird bird, Item item)
        {
            if (bird == null || item == null) return;

            // Min and max are reordered, so swapped config values still give a valid range.
            float min = Mathf.Min(Plugin.CfgMinSeconds.Value, Plugin.CfgMaxSeconds.Value);
            float max = Mathf.Max(Plugin.CfgMinSeconds.Value, Plugin.CfgMaxSeconds.Value);
            // Float Range includes both ends; with min 30 and max 90 the meal is due 30 to 90 s
            // later.
            float duration = UnityEngine.Random.Range(min, max);

            Meals[bird] = new Meal { Item = item, DueAt = Time.time + duration };
            Plugin.Log.LogInfo($"Seagull grabbed '{SafeName(item)}' - digesting in {duration:0.0}s");
        }

        /// The bird let go without us - it died, or the item was destroyed some other way.
        internal static void Forget(Bird bird)
        {
            if (bird != null) Meals.Remove(bird);
        }

        private void Update()
        {
            if (Meals.Count == 0) return;

            Finished.Clear();
            float now = Time.time;
            Snapshot.Clear();
            Snapshot.AddRange(Meals);
            // Meals is mutated while we iterate (Forget can run through a nested patch), so walk
            // a snapshot and mutate the live dictionary afterwards.
            foreach (KeyValuePair<Bird, Meal> kv in Snapshot)
            {
                Bird bird = kv.Key;
                Meal meal = kv.Value;

                // Lost track of it: the bird died, the item was destroyed another way, or someone
                // else already took the food. Either way there's nothing left to digest.
                if (bird == null || meal.Item == null || bird.CaughtItem != meal.Item
                    || bird.IsDead || !bird.IsServerInitialized)
                {
                    Finished.Add(bird);
                    continue;
                }

                // Not yet due meals stay in Meals for the next frame.
                if (now < meal.DueAt) continue;

                // Queued before Digest so an exception still removes the meal and it never retries
                // every frame.
                Finished.Add(bird);
                try { Digest(bird, meal.Item); }
                catch (Exception e) { Plugin.Log.LogError($"Digestion failed: {e}"); }
            }

            foreach (Bird bird in Finished) Meals.Remove(bird);
        }

        // --------------------------------------------------------------------

        private static void Digest(Bird bird, Item item)
        {
            string itemName = SafeName(item);
            int min = Mathf.Min(Plugin.CfgMinWorth.Value, Plugin.CfgMaxWorth.Value);
            int max = Mathf.Max(Plugin.CfgMinWorth.Value, Plugin.CfgMaxWorth.Value);
            // Integer Range excludes the top, so +1 makes max reachable: worth 1..5 for min 1, max
            // 5.
            int worth = UnityEngine.Random.Range(min, max + 1); // upper bound is exclusive

            // The seagull lets go of the item before it is converted.
            item.ReleasedByBird();

            // Weapons, tools and anything that isn't a creature are swapped for the chassis item
            // instead of being transformed in place.
            Item result = Chassis.NeedsSwap(item) ? TrySwap(item, worth) : null;

            // Everything else, and any swap that failed, is turned into poop where it is.
            if (result == null) result = TransformInPlace(item, worth);
            // No cooldown, sound or drop happens when conversion failed.
            if (result == null) return; // could not convert at all; leave the seagull alone

            // If enabled, drop it near a player. If not, or nobody is found, it just stays
            // where the bird put it.
            Vector3 dropAt = result.transform.position;
            if (Plugin.CfgDropNearPlayer.Value)
            {
                Vector3? drop = TryDropNearPlayer(bird, result);
                if (drop != null) dropAt = drop.Value;
            }

            // Refuse fresh food for a while, so a run of easy catches can't pile poop everywhere.
            float cooldown = Plugin.CfgCooldown.Value;
            // A cooldown of zero or less leaves the bird able to feed at once.
            if (cooldown > 0f) FullUntil[bird] = Time.time + cooldown;

            if (Plugin.CfgSound.Value)
            {
                try { AudioManager.PlayRandomClipAt("Seagull_V", 1, 9, dropAt, false, AudioDistance.Medium, 0.5f, 0.1f); }
                catch { /* sound is cosmetic */ }
            }

            Plugin.Log.LogInfo($"Seagull digested '{itemName}' -> {Plugin.CfgPoopName.Value} worth {worth}");
        }

        /// Turn the item itself into poop. Returns it, or null if that failed.
        private static Item TransformInPlace(Item item, int worth)
        {
            try
            {
                // The worth is stored in the bet multiplier; PoopMarker reads it back to recognise
                // poop.
                item._bettingMultiplier.Value = PoopMarker.Encode(worth);
                PoopVisual visual = item.GetComponent<PoopVisual>() ?? item.gameObject.AddComponent<PoopVisual>();
                visual.Apply();
                return item;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Could not transform the digested item: {e}");
                return null;
            }
        }

        /// Destroy the chewed item and put a fresh chassis item in its place. Returns the new
        /// item, or null if anything went wrong (the caller falls back to transforming in place).
        private static Item TrySwap(Item original, int worth)
        {
            // Returning null routes quest and boss items to the in-place path, never destroyed.
            if (Chassis.IsTooPreciousToSwap(original))
            {
                Plugin.Log.LogInfo($"Not swapping '{SafeName(original)}' - quest or boss item, transforming it in place instead.");
                return null; // caller transforms it in place instead
            }

            Item chassis = Chassis.Find();
            if (chassis == null) return null;

            try
            {
                Vector3 pos = original.transform.position;
                Quaternion rot = original.transform.rotation;

                // Spawn at the location first so everything prefab-side sees the right place,
                // exactly like a normal world spawn.
                Item fresh = UnityEngine.Object.Instantiate(chassis, pos, rot, Server.Instance.DynamicObjectsHolder);
                if (fresh == null) return null;

                // Have the server kill the fresh creature on spawn.
                fresh.Creature?.ServerKillOnSpawn();

                float marker = PoopMarker.Encode(worth);
                // Mark it before spawning...
                try { fresh._bettingMultiplier.Value = marker; } catch { }
                InstanceFinder.ServerManager.Spawn(fresh.gameObject);
                // ...and again after.
                fresh._bettingMultiplier.Value = marker;
                PoopVisual visual = fresh.GetComponent<PoopVisual>() ?? fresh.gameObject.AddComponent<PoopVisual>();
                visual.Apply();

                // Then get rid of the item the seagull bit, properly (network despawn included).
                original.DestroyItem(0, 255);
                return fresh;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not swap the digested item for a fresh one, transforming it in place instead: {e.Message}");
                return null;
            }
        }

        /// Teleport the item above a player's body. Returns null if no player could be found -
        /// the item then stays where the seagull put it.
        private static Vector3? TryDropNearPlayer(Bird bird, Item item)
        {
            try
            {
                Player target = PickTarget(bird, item);
                if (target == null) return null;

                RigidbodySync rs = item.RigidbodySync;
                if (rs == null) return null;

                if (!TryGetBody(target, out Vector3 body)) return null;

                // Negative radius or height are treated as zero.
                Vector2 jitter = UnityEngine.Random.insideUnitCircle * Mathf.Max(0f, Plugin.CfgDropRadius.Value);
                Vector3 drop = body + new Vector3(jitter.x, Mathf.Max(0f, Plugin.CfgDropHeight.Value), jitter.y);

                // Refuse a drop that would carry the item implausibly far from the seagull.
                float travel = Vector3.Distance(bird.transform.position, drop);
                // Distance is measured to the bird, not to where the item lay.
                if (travel > MaxDropTravel)
                {
                    Plugin.Log.LogWarning($"Refusing to drop poop {travel:0} m from the seagull (target resolved to {drop}). " +
                                          "Leaving it where the bird ate it.");
                    return null;
                }

                // Start simulating the body locally, then teleport it.
                rs.StartSimulateLocal(Vector3.zero, default(Quaternion));
                rs.TeleportToPosRot(drop, item.transform.rotation);

                return drop;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not drop poop near a player: {e.Message}");
                return null;
            }
        }

        /// Farthest from the seagull a drop may land, in metres.
        private const float MaxDropTravel = 250f;

        private static Player PickTarget(Bird bird, Item item)
        {
            if (Plugin.CfgTargetVictim.Value)
            {
                // The victim must still be alive; otherwise fall back to the nearest player.
                Player held = item.LastHolder;
                if (held != null && PlayerManager.AlivePlayers.Contains(held)) return held;
            }

            Player nearest = null;
            float best = float.MaxValue;
            Vector3 from = bird.transform.position;
            foreach (Player p in PlayerManager.AlivePlayers)
            {
                if (p == null) continue;
                if (!TryGetBody(p, out Vector3 pos)) continue;
                // Squared distance suffices for comparison and skips a square root.
                float d = (pos - from).sqrMagnitude;
                if (d < best) { best = d; nearest = p; }
            }
            return nearest;
        }

        /// The player's body position, taken from Player.Transform.
        private static bool TryGetBody(Player player, out Vector3 position)
        {
            position = Vector3.zero;
            if (player == null) return false;
            Transform body = player.Transform;
            if (body == null) return false;
            position = body.position;
            return true;
        }

        private static string SafeName(Item item)
        {
            try { return item.GetName(); } catch { return item != null ? item.name : "null"; }
        }
    }
}
