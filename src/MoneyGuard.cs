/*
 * Holds the balance to the worked-out result of a sale or an addition. Each prefix records the
 * balance and the change in a Pending, which Harmony passes through __state to the matching
 * postfix. Settle then writes Before + Delta, clamped to 0..int.MaxValue, whenever the game's own
 * result differs. For a sale, the change is item.TotalWorth, so poop sells for its patched worth.
 */
using System;
using HarmonyLib;

namespace SeagullDigestion
{
    /// Keeps the balance within 0..int.MaxValue when an item is sold or money is added: the
    /// expected result is worked out in a wider type beforehand and enforced afterwards, since
    /// the game's own sum can overflow.
    internal static partial class MoneyGuard
    {
        /// <summary>
        /// Priority.First makes the balance get read before other mods' prefixes can change it. A
        /// null item yields an inactive Pending, so nothing is settled.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        [HarmonyPatch(typeof(MoneyManager), nameof(MoneyManager.SellItem))]
        private static void SellItem_Pre(Item item, out Pending __state)
            => __state = item == null ? default : Capture(item.TotalWorth);

        /// <summary>
        /// Priority.Last puts the settle after other postfixes, so the clamped value is the final
        /// one.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(MoneyManager), nameof(MoneyManager.SellItem))]
        private static void SellItem_Post(Pending __state) => Settle(__state);

        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        [HarmonyPatch(typeof(MoneyManager), nameof(MoneyManager.AddMoney))]
        private static void AddMoney_Pre(int amount, out Pending __state)
            => __state = Capture(amount);

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(MoneyManager), nameof(MoneyManager.AddMoney))]
        private static void AddMoney_Post(Pending __state) => Settle(__state);

        /// <summary>
        /// Active stays false in default(Pending), which tells Settle to leave the balance alone.
        /// </summary>
        internal struct Pending
        {
            public bool Active;
            public long Before;
            public long Delta;
        }

        private static Pending Capture(long delta)
        {
            // With clamping off, or Ready failing, this returns an inactive Pending.
            if (!Plugin.CfgClampBalance.Value || !Ready(out MoneyManager mm)) return default;
            return new Pending { Active = true, Before = mm._money.Value, Delta = delta };
        }

        private static void Settle(Pending state)
        {
            if (!state.Active || !Ready(out MoneyManager mm)) return;
            long want = state.Before + state.Delta;
            // Before 2,147,483,000 plus Delta 1,000 gives 2,147,484,000, which clamps to
            // 2,147,483,647. Before 100 with Delta -500 gives -400, which clamps to 0.
            int clamped = want < 0 ? 0 : want > int.MaxValue ? int.MaxValue : (int)want;
            // Any mismatch is overwritten, in range or not. A matching balance is left untouched
            // and not logged.
            if (mm._money.Value == clamped) return;
            Plugin.Log.LogWarning($"Balance ${state.Before} {(state.Delta < 0 ? "-" : "+")} ${Math.Abs(state.Delta)} " +
                                  $"= ${want}, outside the money range, and the game does not clamp. " +
                                  $"Held at ${clamped} instead of letting it land on ${mm._money.Value}.");
            mm._money.Value = clamped;
        }
    }
}
