/*
 * Plugin entry point: Awake binds every setting into static fields that the other classes read,
 * then applies the Harmony patches and adds the DigestionRunner component, and OnDestroy removes
 * those patches again. Settings are bound before patching so patched code never reads a null
 * entry, and Log is set first so any step after it can log.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SeagullDigestion
{
    /// <summary>
    /// Guid is also the Harmony id below, which limits UnpatchSelf to this plugin's patches.
    /// </summary>
    [BepInPlugin(Guid, "Seagull Digestion", "1.7.1")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "example.seagulldigestion";

        /// <summary>
        /// Static so classes with no plugin reference, such as BirdFood and PoopVisual, can log; it
        /// is set at the start of Awake.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool>  CfgEnabled, CfgOnlyFish;
        internal static ConfigEntry<string> CfgNeverDigest;
        internal static ConfigEntry<float> CfgMinSeconds, CfgMaxSeconds, CfgCooldown;
        internal static ConfigEntry<int>   CfgMinWorth, CfgMaxWorth;
        internal static ConfigEntry<bool>  CfgClampBalance;
        internal static ConfigEntry<string> CfgPoopName;
        internal static ConfigEntry<bool>  CfgReplaceModel;
        internal static ConfigEntry<float> CfgPoopScale;
        internal static ConfigEntry<string> CfgPoopColor;
        internal static ConfigEntry<float> CfgPoopCookness;
        internal static ConfigEntry<bool>  CfgSound, CfgDisarmWeapons, CfgSwapToRealItem;
        internal static ConfigEntry<string> CfgChassisItem;
        internal static ConfigEntry<int>   CfgHungerCost;
        internal static ConfigEntry<bool>  CfgDamageOnEmptyStomach, CfgPoison, CfgBlockOtherFoodEffects;
        internal static ConfigEntry<bool>  CfgDropNearPlayer, CfgTargetVictim;
        internal static ConfigEntry<float> CfgDropRadius, CfgDropHeight;

        Harmony _harmony;

        void Awake()
        {
            Log = Logger;

            CfgEnabled  = Config.Bind("General", "Enabled", true,
                "Master switch. Seagulls digest the food they steal.");
            CfgOnlyFish = Config.Bind("General", "OnlyFish", false,
                "Only digest fish. When false, anything a seagull steals can be digested.");
            CfgNeverDigest = Config.Bind("General", "NeverDigest", "",
                "Comma separated list of things seagulls will never digest, even if OnlyFish is off. Matches the " +
                "prefab name, which does not change with language, or the display name, or a numeric item id. " +
                "Spaces and underscores are ignored, and matching is case insensitive.");
            // MinSeconds and MaxSeconds are each clamped to 0.5–600 on their own by their
            // acceptable ranges.
            CfgMinSeconds = Config.Bind("Timing", "MinSeconds", 8f, new ConfigDescription(
                "Shortest time a seagull holds stolen food before eating it.", new AcceptableValueRange<float>(0.5f, 600f)));
            CfgMaxSeconds = Config.Bind("Timing", "MaxSeconds", 25f, new ConfigDescription(
                "Longest time a seagull holds stolen food before eating it.", new AcceptableValueRange<float>(0.5f, 600f)));
            // The range reaches 100000 seconds, a little over 27 hours, which is the huge value
            // the description means.
            CfgCooldown = Config.Bind("Timing", "CooldownAfterEating", 30f, new ConfigDescription(
                "Seconds a seagull refuses to hunt after a meal. 0 disables the cooldown; a huge value means " +
                "it never steals again.", new AcceptableValueRange<float>(0f, 100000f)));
            // These bounds are the range the worth encoding clamps to.
            CfgMinWorth = Config.Bind("Worth", "MinWorth", -60, new ConfigDescription(
                "Low end of the random sell price. Negative costs you money.",
                new AcceptableValueRange<int>(PoopMarker.MinWorth, PoopMarker.MaxWorth)));
            // With the defaults a poop sells for between -60 and 20. PoopMarker.Encode clamps
            // again, so a worth outside ±50000 never reaches the marker.
            CfgMaxWorth = Config.Bind("Worth", "MaxWorth", 20, new ConfigDescription(
                "High end of the random sell price. Set both to the same number for a fixed price.",
                new AcceptableValueRange<int>(PoopMarker.MinWorth, PoopMarker.MaxWorth)));
            // 2,147,483,647 is int.MaxValue; in unchecked C# arithmetic one more wraps to
            // int.MinValue, the -2,147,483,648 named here.
            CfgClampBalance = Config.Bind("Worth", "ClampBalance", true,
                "Keep the balance between $0 and the $2,147,483,647 limit. Leave this on: a negative balance " +
                "makes How To Fish - Extended reset you to the limit, and the next sale then overflows to " +
                "-$2,147,483,648.");
            CfgPoopName = Config.Bind("Poop", "Name", "Seagull Poop", "Display name of the resulting item.");
            // When off, PoopVisual.Apply recolours the item's own materials in place instead of
            // hiding its renderers and adding the generated mesh.
            CfgReplaceModel = Config.Bind("Poop", "ReplaceModel", true,
                "Swap the item's model for a procedurally generated poop. Off = the original model, recoloured.");
            // PoopVisual.FitScale turns this into a height of half the original longest side times
            // Scale, kept within 0.04–0.6 m. For example, a 0.8 m fish at Scale 1 gives 0.4 m,
            // which is a mesh scale of 0.4 / 1.2 ≈ 0.333.
            CfgPoopScale = Config.Bind("Poop", "Scale", 1f, new ConfigDescription(
                "Size multiplier. The poop is sized from the item it replaced, so 1 keeps it in proportion " +
                "to that fish. Capped so it cannot fill the screen when held.", new AcceptableValueRange<float>(0.1f, 3f)));
            // Read by PoopVisual.PoopColor, which trims whitespace and a leading '#'. A string
            // that fails to parse gives a fixed dark brown.
            CfgPoopColor = Config.Bind("Poop", "Colour", "4A2E17", "Poop colour as an RRGGBB hex string.");
            // Written to a material only when its shader has a _Cookness property.
            CfgPoopCookness = Config.Bind("Poop", "Cookness", 0.85f, new ConfigDescription(
                "Feeds the game's own cookness shader input, which darkens the surface.",
                new AcceptableValueRange<float>(0f, 1f)));
            CfgSound = Config.Bind("Poop", "PlaySound", true, "Play a seagull squawk at the moment of digestion.");
            CfgSwapToRealItem = Config.Bind("Poop", "SwapToRealItem", true,
                "When a seagull digests a weapon, a tool, or anything that was not already a creature, replace " +
                "it with a fresh ordinary item and turn that into the poop, instead of dressing up the weapon " +
                "where it stands. The result was never a weapon, so there is nothing left to fire. Fish are " +
                "always transformed in place either way. Quest and boss items are never swapped.");
            CfgChassisItem = Config.Bind("Poop", "ChassisItem", "",
                "Which item the replacement above is built from. Leave empty to pick the lowest numbered " +
                "ordinary fish automatically; the choice is written to the log on first use. Takes a prefab " +
                "name, spaces ignored and case insensitive.");
            // PoopVisual.Apply calls Disarm.Strip on each item it turns into poop.
            CfgDisarmWeapons = Config.Bind("Poop", "DisarmWeapons", true,
                "Safety net for anything that still ends up transformed in place - a quest item, or a lobby " +
                "where no ordinary fish could be found. It stops being a weapon: no firing, reloading, " +
                "swinging or aiming, and the HUD dot goes from weapon orange to ordinary white.");
            CfgHungerCost = Config.Bind("Eating", "HungerCost", 25, new ConfigDescription(
                "Fullness a mouthful of poop costs. Paid out of your stomach first.",
                new AcceptableValueRange<int>(0, 100)));
            CfgDamageOnEmptyStomach = Config.Bind("Eating", "DamageOnEmptyStomach", true,
                "Whatever fullness you did not have to pay with is dealt as direct damage instead.");
            CfgPoison = Config.Bind("Eating", "Poison", true,
                "Apply the game's own poison, exactly like raw pufferfish. Happens regardless of fullness.");
            CfgBlockOtherFoodEffects = Config.Bind("Eating", "BlockOtherFoodEffects", true,
                "Stop other food-effect mods (Fish Effects) from granting poop a positive effect.");

            CfgDropNearPlayer = Config.Bind("Drop", "DropNearPlayer", true,
                "The instant a seagull finishes digesting, teleport the poop to a random spot near a player and " +
                "let it fall from there, instead of leaving it to drop wherever the bird happens to be flying " +
                "(often out over the water or off in the distance, easy to lose). Turn off to go back to that old " +
                "behaviour.");
            CfgTargetVictim = Config.Bind("Drop", "TargetVictim", true,
                "Aim for the player the item was stolen from, if they are still connected and alive. Falls back " +
                "to whichever player is currently nearest the bird otherwise.");
            CfgDropRadius = Config.Bind("Drop", "DropRadius", 6f, new ConfigDescription(
                "Random horizontal distance from the target player the poop can land within, in metres. 0 always " +
                "drops it right on top of them.", new AcceptableValueRange<float>(0f, 50f)));
            CfgDropHeight = Config.Bind("Drop", "DropHeight", 6f, new ConfigDescription(
                "Height above the target's feet the poop is placed at before gravity takes it the rest of the " +
                "way, in metres. Gives it a visible moment of falling instead of popping straight into the grass.",
                new AcceptableValueRange<float>(0f, 50f)));

            // Changing ChassisItem while the game runs calls Chassis.Reset.
            CfgChassisItem.SettingChanged += (_, __) => Chassis.Reset();

            // One Harmony instance keyed by Guid owns every patch, so OnDestroy can remove them
            // all together.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Patches));
            _harmony.PatchAll(typeof(Eating));
            _harmony.PatchAll(typeof(MoneyGuard));
            // ForeignEffects receives the same instance rather than patching on its own, so
            // whatever it patches is still tied to this Guid.
            ForeignEffects.Apply(_harmony);

            // DigestionRunner is added to the plugin's own GameObject, so it lives and is
            // destroyed along with the plugin.
            gameObject.AddComponent<DigestionRunner>();
            Log.LogInfo("Seagull Digestion loaded. Seagulls now finish what they start.");
        }

        /// <summary>
        /// The null check covers Awake having thrown before _harmony was assigned.
        /// </summary>
        void OnDestroy() => _harmony?.UnpatchSelf();
    }
}
