namespace SeagullDigestion
{
    internal static partial class MoneyGuard
    {
        /// True, with the game's money manager, when there is one and its balance exists.
        private static bool Ready(out MoneyManager mm)
        {
            mm = MoneyManager.Instance;
            return mm != null && mm._money != null;
        }
    }
}
