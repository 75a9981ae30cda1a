using HarmonyLib;
using UnityEngine.InputSystem.Samples.RebindUI;

namespace FastBuy
{
    /// <summary>
    /// Hands every rebind entry to the Controls menu injection as it is enabled.
    /// </summary>
    [HarmonyPatch(typeof(RebindActionUI), "OnEnable")]
    static class RebindActionUIOnEnablePatch
    {
        /// <summary>
        /// Postfix, so the entry's own OnEnable has finished. Notice only records it.
        /// </summary>
        static void Postfix(RebindActionUI __instance)
        {
            ControlsMenu.Notice(__instance);
        }
    }
}
