/*
 * Sets the mod up when the loader adds its component. Awake resolves GameFields, adds a FastBuyer
 * beside the plugin and fills it with every config entry and the input wrapper, then hands that
 * input to ControlsMenu. Last it applies each Harmony patch, but only if the members it needs were
 * found. From then on Update hands ControlsMenu its pending work every frame.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace FastBuy
{
    /// <summary>The start: BepInEx adds this to a GameObject, and Awake wires up the rest.</summary>
    [BepInPlugin(Guid, "FastBuy", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "fastbuy";

        /// <summary>
        /// This is static so the patch classes can log too. It is set first in Awake, before
        /// anything that might log.
        /// </summary>
        internal static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;
            // This must run before the patches are applied, because Apply reads
            // GameFields.BuyingReady and GameFields.HintReady.
            GameFields.Resolve();

            var buyer = gameObject.AddComponent<FastBuyer>();
            buyer.Enabled = Config.Bind("General", "Enabled", true, "Buy in bulk and on hold at bait vendors.");
            buyer.BulkAmount = Config.Bind("General", "BulkAmount", 10, "Bait bought per press while the bulk key is held.");
            buyer.RepeatDelay = Config.Bind("Repeat", "RepeatDelay", 0.5f, "Seconds the buy key is held before buying repeats.");
            buyer.StartRate = Config.Bind("Repeat", "StartRate", 2f, "Purchases per second when repeating starts.");
            buyer.MaxRate = Config.Bind("Repeat", "MaxRate", 10f, "Purchases per second once the ramp is over.");
            buyer.RampTime = Config.Bind("Repeat", "RampTime", 2f, "Seconds the rate takes to go from StartRate to MaxRate.");
            buyer.LogSteps = Config.Bind("Debug", "LogSteps", false, "Log every purchase step.");
            // The rebinds live in one string entry. ControlsMenu gets this same ModInput, so a
            // rebind made in the menu changes the keys FastBuyer reads.
            buyer.Input = new ModInput(Config.Bind("Controls", "BindingOverrides", "", "The bulk key's rebinds, saved by the Controls menu."));
            ControlsMenu.Init(buyer.Input);

            // One Harmony instance under the plugin's id applies all four patch classes.
            var harmony = new Harmony(Guid);
            Apply(harmony, typeof(BaitPurchasableInteractPatch), GameFields.BuyingReady);
            Apply(harmony, typeof(ServerBuyBaitPatch), GameFields.BuyingReady);
            Apply(harmony, typeof(PurchasableHoverPatch), GameFields.HintReady);
            Apply(harmony, typeof(RebindActionUIOnEnablePatch), ControlsMenu.Ready);
            Log.LogInfo("FastBuy loaded");
        }

        /// <summary>A patch that cannot be applied is logged, and the others still go on.</summary>
        static void Apply(Harmony harmony, Type patch, bool ready)
        {
            // When ready is false the patch is never handed to Harmony, so the game code it
            // targets stays untouched.
            if (!ready)
            {
                Log.LogWarning("Skipping " + patch.Name + ": a game member it needs is missing");
                return;
            }
            // Each class is patched on its own, so an exception here leaves the patches already
            // applied in place.
            try { harmony.CreateClassProcessor(patch).Patch(); }
            catch (Exception e) { Log.LogWarning("Could not apply " + patch.Name + ": " + e.Message); }
        }

        /// <summary>
        /// This runs every frame while the plugin's object is active.
        /// </summary>
        void Update() { ControlsMenu.ProcessPending(); }
    }
}
