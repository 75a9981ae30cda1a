/*
 * Resolves non-public game fields into Harmony field references once, turning a missing field into
 * null plus a warning instead of an exception. The two flags then tell callers which features can
 * run: buying needs the hovered interactable, cost and free flag, and the hover hint needs the
 * hover string, cost and free flag. Resolve has to run before any reference is used, since they
 * all start null.
 */
using HarmonyLib;

namespace FastBuy
{
    /// <summary>Non-public game members, resolved once at load so a game update cannot keep crashing the patches.</summary>
    internal static class GameFields
    {
        internal static AccessTools.FieldRef<PlayerHolding, Interactable> Hovered;
        /// <summary>
        /// Bait is in neither flag; calling it while null throws inside OwnedCount, which then
        /// returns -1.
        /// </summary>
        internal static AccessTools.FieldRef<BaitPurchasable, BaitInfo> Bait;
        internal static AccessTools.FieldRef<Purchasable, int> Cost;
        internal static AccessTools.FieldRef<Purchasable, bool> Free;
        internal static AccessTools.FieldRef<Purchasable, string> HoverString;

        internal static bool BuyingReady { get { return Hovered != null && Cost != null && Free != null; } }
        internal static bool HintReady { get { return HoverString != null && Cost != null && Free != null; } }

        internal static void Resolve()
        {
            Hovered = Get<PlayerHolding, Interactable>("_interactable");
            Bait = Get<BaitPurchasable, BaitInfo>("_bait");
            Cost = Get<Purchasable, int>("_customCost");
            Free = Get<Purchasable, bool>("_isFree");
            HoverString = Get<Purchasable, string>("_hoverString");
        }

        static AccessTools.FieldRef<T, F> Get<T, F>(string name) where T : class
        {
            try { return AccessTools.FieldRefAccess<T, F>(name); }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Game field " + typeof(T).Name + "." + name + " not found, the game was probably updated: " + e.GetBaseException().Message);
                return null;
            }
        }
    }
}
