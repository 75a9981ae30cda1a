using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FastBuy
{
    public sealed class FastBuyer : MonoBehaviour
    {
        /// <summary>
        /// Seconds an order may stay unconfirmed before it is counted as
        /// settled anyway.
        /// </summary>
        const float ConfirmTimeout = 1f;

        /// <summary>
        /// Set in Awake. The patches treat null as the mod being absent and let the game act
        /// normally.
        /// </summary>
        public static FastBuyer Instance { get; private set; }

        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<int> BulkAmount;
        internal ConfigEntry<float> RepeatDelay;
        internal ConfigEntry<float> StartRate;
        internal ConfigEntry<float> MaxRate;
        internal ConfigEntry<float> RampTime;
        internal ConfigEntry<bool> LogSteps;
        internal ModInput Input;

        BaitPurchasable _vendor;
        Player _player;
        bool _holding;
        float _repeatStart;
        float _nextStep;

        bool _pending;
        int _pendingBefore;
        int _pendingCount;
        int _pendingMoney;
        float _waitUntil;

        /// <summary>
        /// True only while Interact below calls the vendor, so the prefix lets those calls through
        /// to the game.
        /// </summary>
        public static bool Driving { get; private set; }

        /// <summary>Bait bought during the current press, for the hover hint.</summary>
        public int Bought { get; private set; }

        public BaitPurchasable LastVendor { get { return _vendor; } }

        void Awake() { Instance = this; }

        /// <summary>
        /// Settles the pending order, then repeats Step while the buy key is held and the player
        /// still looks at the vendor.
        /// </summary>
        void Update()
        {
            float now = Time.unscaledTime;
            // Nothing else happens until the last order is settled, even after the press ended, so
            // Bought counts it.
            if (_pending && !Settle(now)) return;
            if (!_holding) return;

            var buy = BuyAction();
            var holding = _player != null ? _player.GetComponent<PlayerHolding>() : null;
            if (buy == null || !buy.IsPressed() || holding == null || GameFields.Hovered(holding) != _vendor)
            {
                _holding = false;
                return;
            }
            if (now < _nextStep) return;
            if (!Step())
            {
                _holding = false;
                return;
            }

            // The rate goes linearly from StartRate to MaxRate over RampTime seconds from the
            // first repeat. Example: StartRate 2, MaxRate 10, RampTime 2, one second in: the next
            // step comes 1/6 s later.
            float ramp = RampTime.Value > 0f ? (now - _repeatStart) / RampTime.Value : 1f;
            _nextStep = now + 1f / Mathf.Lerp(StartRate.Value, MaxRate.Value, ramp);
        }

        /// <summary>Called before the game sees a purchase packet. False lets it through untouched.</summary>
        public bool OnInteract(BaitPurchasable vendor, Player player)
        {
            // A call made by the mod itself returns false here, so the game's own purchase runs
            // instead of looping back.
            if (Driving || !Enabled.Value || vendor == null || player == null) return false;
            // The local player's own wallet is the only one this client can be
            // responsible for; a purchase aimed at another player still passes
            // through untouched.
            if (player != Player.LocalPlayer) return false;
            // A free or zero-cost vendor has no wallet limit to respect, so the game handles it.
            if (GameFields.Free(vendor) || GameFields.Cost(vendor) <= 0) return false;

            var buy = BuyAction();
            // Only the frame the buy action fires starts a press. Every other call to Interact
            // passes through.
            if (buy == null || !buy.WasPerformedThisFrame()) return false;

            _vendor = vendor;
            _player = player;
            _holding = true;
            Bought = 0;
            _pending = false;

            // A negative delay counts as zero.
            _repeatStart = Time.unscaledTime + Mathf.Max(0f, RepeatDelay.Value);
            _nextStep = _repeatStart;
            // The first purchase happens at once. Returning true then skips the game's own
            // purchase for this call.
            Step();
            return true;
        }

        /// <summary>Issues one (possibly bulk) purchase. False ends the repeating.</summary>
        bool Step()
        {
            // Example: BulkAmount 10, cost 25, money 180 gives affordable 7 and count 7. A
            // BulkAmount below 1 still buys one.
            int wanted = Input != null && Input.Bulk.IsPressed() ? Mathf.Max(1, BulkAmount.Value) : 1;
            int cost = GameFields.Cost(_vendor);
            int money = CurrentMoney();
            int affordable = cost > 0 ? money / cost : wanted;
            int count = Mathf.Min(wanted, affordable);

            if (count <= 0)
            {
                Interact(); // lets the game report the shortfall
                return false;
            }

            // Taken before buying so Settle can measure growth. It is -1 when the count cannot be
            // read.
            int before = OwnedCount();
            for (int i = 0; i < count; i++) Interact();

            _pending = true;
            _pendingBefore = before;
            _pendingCount = count;
            _pendingMoney = money;
            _waitUntil = Time.unscaledTime + ConfirmTimeout;

            if (LogSteps.Value) Plugin.Log.LogInfo(string.Format("Bought {0} x {1} (owned before {2}, money before {3})", count, cost, before, money));
            return true;
        }

        /// <summary>True once the last order went through and the next may start.</summary>
        bool Settle(float now)
        {
            int after = OwnedCount();
            // An unknown count before the order counts as grown.
            bool ownedGrew = _pendingBefore < 0 || after >= _pendingBefore + _pendingCount;
            // The order counts as through once the bait arrived and the wallet
            // changed, or once the timeout ran out.
            bool paid = CurrentMoney() != _pendingMoney;
            if (!(ownedGrew && paid) && now < _waitUntil) return false;

            // Only the growth actually seen is added, kept within 0 to the amount ordered.
            // Example: before 3, count 5, after 6 adds 3.
            Bought += _pendingBefore >= 0 && after >= 0
                ? Mathf.Clamp(after - _pendingBefore, 0, _pendingCount)
                : _pendingCount;
            _pending = false;
            return true;
        }

        /// <summary>
        /// The money available for a purchase. On the server the synced
        /// wallet is read directly, elsewhere the game's own value.
        /// </summary>
        internal static int CurrentMoney()
        {
            try
            {
                var manager = MoneyManager.Instance;
                // Any failure reading the synced wallet falls back to the game's value below.
                if (manager != null && manager.IsServerInitialized) return manager._money.Value;
            }
            catch (System.Exception) { }
            return MoneyManager.Money;
        }

        void Interact()
        {
            // The finally resets Driving even if the game throws. A stuck true would let every
            // later purchase bypass the mod.
            Driving = true;
            try { _vendor.Interact(_player); }
            finally { Driving = false; }
        }

        /// <summary>Local count of the vendor's bait, used only for the log and the hint's "+N".</summary>
        int OwnedCount()
        {
            try
            {
                var bait = GameFields.Bait(_vendor);
                if (bait == null) return -1;
                // Uses the game's bait index minus one into _ownedBaits. Anything outside the list
                // gives -1.
                int index = GameInfo.GetIndexOfBait(bait) - 1;
                var owned = _player.Inventory._ownedBaits;
                return index >= 0 && index < owned.Count ? owned[index] : -1;
            }
            catch (System.Exception) { return -1; }
        }

        /// <summary>The context InputAction that buys from a vendor. Never our own.</summary>
        static InputAction BuyAction()
        {
            try { return GameInfo.Input != null ? GameInfo.Input.actions.FindAction("PlayerPickUp") : null; }
            catch (System.Exception) { return null; }
        }

        /// <summary>Text appended to the vendor's hover string, or null.</summary>
        public string HintFor(BaitPurchasable vendor)
        {
            if (!Enabled.Value || Input == null || GameFields.Free(vendor) || GameFields.Cost(vendor) <= 0) return null;
            // Shows at least ×1, matching the minimum that Step buys.
            string text = string.Format("{0} ×{1}", ModInput.Display(Input.Bulk), Mathf.Max(1, BulkAmount.Value));
            // "+N" appears only at the vendor of the last press, once more than one bait was
            // bought.
            if (vendor == _vendor && Bought > 1) text += string.Format("   +{0}", Bought);
            return text;
        }
    }
}
