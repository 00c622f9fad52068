// Stand-in for the Fish Effects mod, not the mod itself: like it, a plug-in that patches its
// Postfix onto the server's eat RPC to grant the eater a food effect, and whose inspect Prefix
// sets the effect text shown for the inspected item.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace FishEffects
{
    [BepInPlugin(Guid, "Fish Effects", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        const string Guid = "example.fisheffects";

        /// The food effect each eater was granted.
        public static readonly Dictionary<Player, string> Granted = new Dictionary<Player, string>();

        /// The effect text shown for the inspected item.
        public static string EffectText;

        Harmony _harmony;

        void Awake()
        {
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(FinishEatingCreaturePatch));
        }

        void OnDestroy() => _harmony.UnpatchSelf();

        static string Effect(Item food) => "Well fed: " + food.GetName();

        [HarmonyPatch(typeof(Server), "RpcLogic___FinishEatingCreature___1039939981")]
        public static class FinishEatingCreaturePatch
        {
            public static void Postfix(Creature __0, Player __1) => Granted[__1] = Effect(__0);
        }

        public static class UpdateInspectedItemTextPatch
        {
            public static void Prefix(Item item) => EffectText = Effect(item);
        }
    }
}
