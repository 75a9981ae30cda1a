using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FastBuy
{
    /// <summary>
    /// The mod's own InputActionAsset, kept apart from the game's, with its
    /// rebinds saved to the config.
    /// </summary>
    public sealed class ModInput
    {
        public const string KeyboardGroup = "Keyboard";
        public const string ControllerGroup = "Controller";

        /// <summary>
        /// Fixed so rebinds survive the action, map or file ever being renamed.
        /// Saved overrides carry the binding ids, and the Controls menu row
        /// points at these same ids.
        /// </summary>
        public static readonly Guid BulkKeyboardId = new Guid("8c41d2a7-3f5e-4b19-a6d0-7e2f9b3c1a01");
        /// <summary>
        /// ControlsMenu picks between these two ids by the group of the copied entry.
        /// </summary>
        public static readonly Guid BulkControllerId = new Guid("8c41d2a7-3f5e-4b19-a6d0-7e2f9b3c1a02");

        readonly InputActionAsset _asset;
        readonly InputActionMap _map;
        readonly BepInEx.Configuration.ConfigEntry<string> _overrides;

        public static ModInput Instance { get; private set; }
        public InputAction Bulk { get; }

        public ModInput(BepInEx.Configuration.ConfigEntry<string> overrides)
        {
            Instance = this;
            _overrides = overrides;

            _asset = ScriptableObject.CreateInstance<InputActionAsset>();
            _asset.name = "FastBuyInput";
            // Created at runtime, so it is kept across scene loads to keep the action and its
            // rebinds alive.
            UnityEngine.Object.DontDestroyOnLoad(_asset);

            _map = new InputActionMap("FastBuy");
            _asset.AddActionMap(_map);

            Bulk = _map.AddAction("BuyTimesTen", InputActionType.Button);
            AddBinding(Bulk, BulkKeyboardId, "<Keyboard>/leftShift", KeyboardGroup);
            AddBinding(Bulk, BulkControllerId, "<Gamepad>/dpad/down", ControllerGroup);

            // Loaded before subscribing, so applying the saved overrides is not written straight
            // back to the config.
            Load();
            InputSystem.onActionChange += OnActionChange;
            // The map must be enabled for IsPressed on Bulk to report the key.
            _map.Enable();
        }

        void AddBinding(InputAction action, Guid id, string path, string group)
        {
            // Bound to the action by its name.
            _map.AddBinding(new InputBinding
            {
                id = id,
                path = path,
                groups = group,
                action = action.name,
            });
        }

        /// <summary>
        /// The sprite name the game uses for the action's binding, or the
        /// binding's display string when that fails.
        /// </summary>
        public static string Display(InputAction action)
        {
            try
            {
                // A null sprite name becomes empty. Only an exception falls through to the display
                // string.
                return SpriteManager.InputToSpriteName(action, InputSchemeSelection.Switch) ?? "";
            }
            catch (Exception) { }
            return action.GetBindingDisplayString();
        }

        void Load()
        {
            if (string.IsNullOrEmpty(_overrides.Value)) return;
            // Bad saved JSON is logged and the default bindings stay.
            try { _asset.LoadBindingOverridesFromJson(_overrides.Value); }
            catch (Exception e) { Plugin.Log.LogWarning("Ignoring invalid saved bindings: " + e.Message); }
        }

        void OnActionChange(object obj, InputActionChange change)
        {
            if (change != InputActionChange.BoundControlsChanged) return;
            // Reacts only to actions of this map or to the asset itself. Rebinds in the game's own
            // assets are ignored.
            if ((obj as InputAction)?.actionMap != _map && obj != _asset) return;

            var json = _asset.SaveBindingOverridesAsJson();
            // Writes only when the JSON differs, so the config is not rewritten on every change.
            if (json != _overrides.Value) _overrides.Value = json;
        }
    }
}
