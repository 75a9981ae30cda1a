// Stand-in for Unity's Input System (UnityEngine.InputSystem) and its rebinding UI sample. Controls are
// held by path ("<Keyboard>/e"); InputSystem.Press and Release act for the devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TMPro;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Button }
    public enum InputActionChange { BoundControlsChanged }

    public struct InputBinding
    {
        public Guid id;
        public string path, overridePath, groups, action;

        public string effectivePath { get { return overridePath ?? path; } }

        public static InputBinding MaskByGroup(string group) { return new InputBinding { groups = group }; }
        /// <summary>
        /// Only the groups are compared here, and only by exact equality. Unity instead treats this
        /// binding as a mask, where other set fields count too and a group can match one of a
        /// ';'-separated list.
        /// </summary>
        public bool Matches(InputBinding binding) { return binding.groups == groups; }
    }

    public static class InputSystem
    {
        static readonly HashSet<string> Held = new HashSet<string>();
        static readonly Dictionary<string, int> DownFrame = new Dictionary<string, int>();
        /// <summary>An interactive rebind waiting for the next control pressed.</summary>
        internal static Action<string> PendingRebind;

        public static event Action<object, InputActionChange> onActionChange;
        /// <summary>The device part of the last control pressed, such as "&lt;Keyboard&gt;".</summary>
        public static string LastDevice { get; private set; } = "<Keyboard>";

        /// <summary>A press between frames counts as performed in the next frame.</summary>
        public static void Press(string path)
        {
            if (PendingRebind != null)
            {
                var rebind = PendingRebind;
                PendingRebind = null;
                rebind(path);
                return;
            }
            if (!Held.Add(path)) return;
            DownFrame[path] = Time.frameCount + 1;
            LastDevice = path.Substring(0, path.IndexOf('>') + 1);
        }

        public static void Release(string path) { Held.Remove(path); }

        internal static bool IsHeld(string path) { return Held.Contains(path); }
        internal static bool WentDown(string path) { return DownFrame.TryGetValue(path, out var frame) && frame == Time.frameCount; }
        internal static void Changed(object action) { onActionChange?.Invoke(action, InputActionChange.BoundControlsChanged); }
    }

    public class InputAction
    {
        public string name { get; internal set; }
        public InputActionMap actionMap { get; internal set; }
        public List<InputBinding> bindings { get { return actionMap.bindings.Where(b => b.action == name).ToList(); } }

        public bool IsPressed() { return actionMap.enabled && bindings.Any(b => InputSystem.IsHeld(b.effectivePath)); }
        public bool WasPerformedThisFrame() { return actionMap.enabled && bindings.Any(b => InputSystem.WentDown(b.effectivePath)); }

        /// <summary>The effective paths of all bindings, or of one, without their device part.</summary>
        public string GetBindingDisplayString(int bindingIndex = -1)
        {
            // This stub gives the raw control path, such as "leftShift". Unity gives readable
            // names, such as "Left Shift".
            return string.Join(" | ", bindings.Where((b, i) => bindingIndex < 0 || i == bindingIndex)
                .Select(b => b.effectivePath.Substring(b.effectivePath.IndexOf('/') + 1)));
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var id = bindings[bindingIndex].id;
            var i = actionMap.bindings.FindIndex(b => b.id == id);
            var binding = actionMap.bindings[i];
            binding.overridePath = path;
            actionMap.bindings[i] = binding;
            InputSystem.Changed(this);
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputBinding> bindings = new List<InputBinding>();
        internal readonly List<InputAction> actions = new List<InputAction>();
        internal bool enabled;

        /// <summary>
        /// The name is ignored here, unlike Unity, where it becomes the map's name.
        /// </summary>
        public InputActionMap(string name) { }

        /// <summary>
        /// The action type is ignored in this stub, which keeps only the name and the map.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type)
        {
            var action = new InputAction { name = name, actionMap = this };
            actions.Add(action);
            return action;
        }

        public void AddBinding(InputBinding binding) { bindings.Add(binding); }
        public void Enable() { enabled = true; }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> _maps = new List<InputActionMap>();

        public void AddActionMap(InputActionMap map) { _maps.Add(map); }
        public InputAction FindAction(string name) { return _maps.SelectMany(m => m.actions).FirstOrDefault(a => a.name == name); }

        /// <summary>Each overridden binding's id and path.</summary>
        public string SaveBindingOverridesAsJson()
        {
            return JsonSerializer.Serialize(new
            {
                bindings = _maps.SelectMany(m => m.bindings).Where(b => b.overridePath != null)
                    .Select(b => new { id = b.id.ToString(), path = b.overridePath })
            });
        }

        /// <summary>Applies saved overrides; throws on JSON that is not valid.</summary>
        public void LoadBindingOverridesFromJson(string json)
        {
            foreach (var saved in JsonDocument.Parse(json).RootElement.GetProperty("bindings").EnumerateArray())
            {
                var id = Guid.Parse(saved.GetProperty("id").GetString());
                foreach (var action in _maps.SelectMany(m => m.actions))
                {
                    var index = action.bindings.FindIndex(b => b.id == id);
                    if (index >= 0) action.ApplyBindingOverride(index, saved.GetProperty("path").GetString());
                }
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
    }
}

namespace UnityEngine.InputSystem.Samples.RebindUI
{
    /// <summary>One entry of a rebinding menu: shows a binding of an action and rebinds it.</summary>
    public class RebindActionUI : MonoBehaviour
    {
        InputActionReference m_Action;
        string m_BindingId;

        public TextMeshProUGUI actionLabel, bindingText, rebindPrompt, rebindInfo;
        public GameObject rebindOverlay;

        public InputActionReference actionReference { get { return m_Action; } set { m_Action = value; } }
        public string bindingId { get { return m_BindingId; } set { m_BindingId = value; } }

        public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
        {
            action = m_Action != null ? m_Action.action : null;
            bindingIndex = action == null ? -1 : action.bindings.FindIndex(b => b.id.ToString() == m_BindingId);
            return bindingIndex >= 0;
        }

        public void UpdateBindingDisplay()
        {
            if (bindingText != null && ResolveActionAndBinding(out var action, out var index))
                bindingText.text = action.GetBindingDisplayString(index);
        }

        void OnEnable() { UpdateBindingDisplay(); }

        /// <summary>The next control pressed becomes the binding's override.</summary>
        public void StartInteractiveRebind()
        {
            if (!ResolveActionAndBinding(out var action, out var index)) return;
            InputSystem.PendingRebind = path => { action.ApplyBindingOverride(index, path); UpdateBindingDisplay(); };
        }
    }
}
