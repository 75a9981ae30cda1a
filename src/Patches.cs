/*
 * Three Harmony patches connect the game to FastBuyer. The interact prefix hands bait purchases to
 * FastBuyer, the hover prefix and postfix add the bulk hint only while Hover runs, and the server
 * prefix refuses host purchases the wallet cannot cover. Each patch falls back to the game's
 * normal behaviour when it throws.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace FastBuy
{
    [HarmonyPatch(typeof(BaitPurchasable), "Interact")]
    static class BaitPurchasableInteractPatch
    {
        static bool Prefix(BaitPurchasable __instance, Player player)
        {
            try
            {
                if (FastBuyer.Instance == null) return true;
                // OnInteract returns true when it runs the purchase itself, so the original is
                // skipped; its own Interact calls set Driving, which makes OnInteract return
                // false, so those calls reach the game.
                return !FastBuyer.Instance.OnInteract(__instance, player);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("FastBuy failed, buying normally: " + e);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(Purchasable), "Hover")]
    static class PurchasableHoverPatch
    {
        /// <summary>
        /// Runs before the original Hover, which then shows the extended hover string. The
        /// Postfix puts the game's own string back, so the hint is not added again on every Hover.
        /// </summary>
        static void Prefix(Purchasable __instance, out string __state)
        {
            __state = null;
            try
            {
                var vendor = __instance as BaitPurchasable;
                if (vendor == null || FastBuyer.Instance == null) return;

                var hint = FastBuyer.Instance.HintFor(vendor);
                if (!string.IsNullOrEmpty(hint))
                {
                    // The original string goes into __state, which Harmony hands to the Postfix;
                    // null there means nothing was changed.
                    __state = GameFields.HoverString(__instance) ?? "";
                    GameFields.HoverString(__instance) = __state + "\n" + hint;
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Could not add the FastBuy hint: " + e.Message); }
        }

        static void Postfix(Purchasable __instance, string __state)
        {
            if (__state != null) GameFields.HoverString(__instance) = __state;
        }
    }

    /// <summary>
    /// On the host, refuses a bait purchase that costs more than the
    /// server's wallet holds, so repeated purchases stop at the shortfall.
    /// </summary>
    [HarmonyPatch]
    static class ServerBuyBaitPatch
    {
        static MethodBase TargetMethod()
        {
            // Only the start of the name is matched, and the first declared method that fits is
            // patched.
            return AccessTools.GetDeclaredMethods(typeof(Server))
                .FirstOrDefault(m => m.Name.StartsWith("RpcLogic___BuyBait"));
        }

        static bool Prefix(object[] __args)
        {
            try
            {
                var manager = MoneyManager.Instance;
                if (manager == null || !manager.IsServerInitialized) return true;
                // The third argument is taken as the cost; if it is missing or not an int, the
                // purchase goes through. Example: a cost of 30 with 20 in the wallet is refused,
                // while a cost of 20 passes.
                if (__args.Length < 3 || !(__args[2] is int cost)) return true;
                if (cost <= 0 || cost <= manager._money.Value) return true;

                if (FastBuyer.Instance != null && FastBuyer.Instance.LogSteps.Value)
                    Plugin.Log.LogInfo(string.Format("Refused a bait purchase of {0}: only {1} left", cost, manager._money.Value));
                return false;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not check a bait purchase, letting the game decide: " + e.Message);
                return true;
            }
        }
    }
}
