using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace FastBuy
{
    /// <summary>
    /// Our own key is added to the game's Controls menu by copying its
    /// "Change Bait" entry. Nothing is drawn by hand, so the menu keeps its own
    /// layout, font and look, and the row reads exactly like a stock one.
    /// </summary>
    public static class ControlsMenu
    {
        /// <summary>The copied entry: Change Bait.</summary>
        const string TemplateAction = "ChangeBait";

        /// <summary>
        /// Both are private fields of RebindActionUI found by name. Either is null when it is
        /// missing, which makes Ready false.
        /// </summary>
        static readonly FieldInfo ActionField =
            AccessTools.Field(typeof(RebindActionUI), "m_Action");
        static readonly FieldInfo BindingIdField =
            AccessTools.Field(typeof(RebindActionUI), "m_BindingId");

        static ModInput _input;

        /// <summary>
        /// A set, so an entry enabled several times is noted only once.
        /// </summary>
        readonly static HashSet<RebindActionUI> Pending = new HashSet<RebindActionUI>();

        /// <summary>Every text the copied rows show, so a language change re-reads them.</summary>
        readonly static List<TextMeshProUGUI> Labels = new List<TextMeshProUGUI>();

        /// <summary>
        /// False when the rebind entry's fields could not be found; the menu
        /// is then left exactly as the game made it.
        /// </summary>
        public static bool Ready { get { return ActionField != null && BindingIdField != null; } }

        /// <summary>
        /// Must run before any entry is noticed. Until then _input is null and Notice ignores
        /// everything.
        /// </summary>
        public static void Init(ModInput input)
        {
            _input = input;
            Strings.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Called for every rebind entry as it wakes up. Only entries showing
        /// the template action are interesting, and their row has to be found
        /// again once the menu has settled, so just note them here.
        /// </summary>
        public static void Notice(RebindActionUI ui)
        {
            // Ready has to be checked before ActionName, which reads through ActionField and would
            // fail while it is null.
            if (_input != null && Ready && ActionName(ui) == TemplateAction)
                Pending.Add(ui);
        }

        /// <summary>
        /// Copies the row of every noted entry that has not been copied yet.
        /// </summary>
        public static void ProcessPending()
        {
            if (Pending.Count == 0) return;
            // The copy is taken before clearing because instantiating a row wakes the clone's own
            // entries. Their OnEnable calls Notice, which adds them to the next batch instead of
            // changing the set being walked.
            var batch = Pending.ToList();
            Pending.Clear();

            foreach (var ui in batch)
            {
                try
                {
                    // An entry may have been destroyed or retargeted since it was noted. A clone
                    // noted mid-batch already shows our action by now and is skipped here.
                    if (ui == null || ActionName(ui) != TemplateAction) continue;
                    // Entries inside a clone carry FastBuyRow above them and are never copied
                    // from.
                    if (ui.GetComponentInParent<FastBuyRow>(true) != null) continue;

                    // The row is the highest ancestor whose rebind entries all show the template
                    // action. This takes in both its keyboard and controller entries.
                    var row = FindRow(ui.transform);
                    // An entry at the root has nowhere to insert a sibling.
                    if (row.parent == null) continue;
                    // The menu can be enabled again and again, noting the same template each time.
                    if (AlreadyInjected(row)) continue;
                    var column = FindTargetColumn(row);
                    Inject(row, column);
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError("Could not add the FastBuy row to the Controls menu: " + e);
                }
            }
        }

        static Transform FindRow(Transform t)
        {
            var row = t;
            while (row.parent != null)
            {
                var siblings = row.parent.GetComponentsInChildren<RebindActionUI>(true);
                if (siblings.Any(u => ActionName(u) != TemplateAction)) break;
                row = row.parent;
            }
            return row;
        }

        /// <summary>
        /// Moves the copy to a sibling layout column that holds fewer rows, but at least one. On a
        /// tie the template's own column is kept. Example: own column 8 rows, others 7 and 0; the
        /// one with 7 is chosen.
        /// </summary>
        static Transform FindTargetColumn(Transform row)
        {
            var column = row.parent;
            if (column.parent == null) return column;
            Transform best = column;
            var min = RowCount(column);
            foreach (Transform sibling in column.parent)
            {
                if (sibling == column) continue;
                if (sibling.GetComponent<LayoutGroup>() == null) continue;
                var n = RowCount(sibling);
                if (n > 0 && n < min) { best = sibling; min = n; }
            }
            return best;
        }

        /// <summary>
        /// Counts direct children that hold a rebind entry somewhere below them.
        /// </summary>
        static int RowCount(Transform column)
        {
            return column.Cast<Transform>()
                .Count(c => c.GetComponentInChildren<RebindActionUI>(true) != null);
        }

        /// <summary>
        /// Searches one level above the column, so a copy placed in a sibling column is still found
        /// through its Source.
        /// </summary>
        static bool AlreadyInjected(Transform row)
        {
            var parent = row.parent.parent != null ? row.parent.parent : row.parent;
            return parent.GetComponentsInChildren<FastBuyRow>(true).Any(m => m.Source == row);
        }

        static void Inject(Transform row, Transform column)
        {
            // The copy goes after the last rebind row of the target column, falling back to the
            // template row.
            var last = column.Cast<Transform>()
                .LastOrDefault(c => c.GetComponentInChildren<RebindActionUI>(true) != null)
                ?? row;
            // When the anchor is not a child of the column, the index points at the end, so the
            // copy lands last.
            var siblingIndex = last.parent == column ? last.GetSiblingIndex() : column.childCount - 1;

            // False keeps the local layout values, letting the column's layout position the copy.
            var obj = Object.Instantiate(row.gameObject, column, false);
            obj.name = "FastBuy_" + _input.Bulk.name;
            obj.transform.SetSiblingIndex(siblingIndex + 1);

            // The marker is added before anything can notice the clone's entries again.
            obj.AddComponent<FastBuyRow>().Source = row;
            Retarget(obj.transform);
            ChainNavigation(last, obj.transform);

            Plugin.Log.LogInfo("Added the FastBuy row to the Controls menu under '" + column.name + "'");
        }

        /// <summary>
        /// The copy shows our key: entries that showed a controller binding
        /// now show the controller binding of our action, all others its
        /// keyboard binding. The label is switched from the game's localized
        /// text to our own.
        /// </summary>
        static void Retarget(Transform clone)
        {
            var excluded = new HashSet<TextMeshProUGUI>();
            var overlays = new List<Transform>();
            TextMeshProUGUI label = null;
            foreach (var ui in clone.GetComponentsInChildren<RebindActionUI>(true))
            {
                // This has to be read before ActionField is overwritten below, because it resolves
                // through the entry's original action and binding id.
                bool controllerRow = ui.ResolveActionAndBinding(out var action, out var index)
                    && InputBinding.MaskByGroup(ModInput.ControllerGroup).Matches(action.bindings[index]);
                ActionField.SetValue(ui, InputActionReference.Create(_input.Bulk));
                // The binding id field holds a string, so the Guid is stored in its text form.
                BindingIdField.SetValue(ui, (controllerRow
                    ? ModInput.BulkControllerId : ModInput.BulkKeyboardId).ToString());
                // The fields were set by reflection, so the shown binding text is refreshed by
                // hand.
                ui.UpdateBindingDisplay();

                // Binding texts and prompts are excluded so the fallback search never takes one of
                // them as the label.
                foreach (var t in new[] { ui.bindingText, ui.rebindPrompt, ui.rebindInfo })
                    if (t != null) excluded.Add(t);
                if (ui.rebindOverlay != null) overlays.Add(ui.rebindOverlay.transform);
                // The first action label that belongs to the copy itself.
                if (label == null && ui.actionLabel != null
                    && ui.actionLabel.transform.IsChildOf(clone)) label = ui.actionLabel;
            }

            // Fallback: the first text in the copy that is neither a binding text nor inside a
            // rebind overlay.
            if (label == null)
                label = clone.GetComponentsInChildren<TextMeshProUGUI>(true)
                    .FirstOrDefault(t => !excluded.Contains(t)
                        && !overlays.Any(o => t.transform.IsChildOf(o)));
            if (label == null)
            {
                Plugin.Log.LogWarning("No label found in the cloned Controls row");
                return;
            }

            var localized = label.GetComponent<LocalizeStringEvent>();
            // Left enabled, it would write the game's localized "Change Bait" text back over ours.
            if (localized != null) localized.enabled = false;
            label.text = Strings.Get("BulkRow");
            // Kept so later language changes can rewrite it.
            Labels.Add(label);
        }

        /// <summary>
        /// Links the copied entries into the menu's explicit navigation, each
        /// one right below the matching entry of the anchor row.
        /// </summary>
        static void ChainNavigation(Transform anchor, Transform clone)
        {
            var original = anchor.GetComponentsInChildren<Selectable>(true);
            var copy = clone.GetComponentsInChildren<Selectable>(true);
            // Selectables are paired by index in hierarchy order, which only holds when both rows
            // have the same shape.
            if (copy.Length != original.Length) return; // a foreign prefab shape, leave it be

            for (int i = 0; i < original.Length; i++)
            {
                var o = original[i];
                if (o.navigation.mode != Navigation.Mode.Explicit) continue;

                // Read before o.navigation is changed further down.
                var below = o.navigation.selectOnDown;
                var c = copy[i];

                // Navigation is a struct, so it is copied, changed and assigned back. The same
                // applies below.
                var nav = c.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = o;
                nav.selectOnDown = below;
                // Left and right targets inside the anchor row map to the matching selectable of
                // the copy. Targets outside the row stay as they are.
                nav.selectOnLeft = MapWithinRow(o.navigation.selectOnLeft, original, copy);
                nav.selectOnRight = MapWithinRow(o.navigation.selectOnRight, original, copy);
                c.navigation = nav;

                var up = o.navigation;
                up.selectOnDown = c;
                o.navigation = up;

                // A neighbour that still reaches back has to pass through this
                // row, otherwise stepping back up skipped straight over it.
                if (below != null
                    && below.navigation.mode == Navigation.Mode.Explicit
                    && below.navigation.selectOnUp == o)
                {
                    var nav2 = below.navigation;
                    nav2.selectOnUp = c;
                    below.navigation = nav2;
                }
            }
        }

        static Selectable MapWithinRow(Selectable target, Selectable[] original, Selectable[] clone)
        {
            var i = System.Array.IndexOf(original, target);
            return i >= 0 ? clone[i] : target;
        }

        /// <summary>
        /// The copied labels are no longer fed by their LocalizeStringEvent,
        /// so they are rewritten whenever the language changes.
        /// </summary>
        static void OnLanguageChanged()
        {
            // Labels destroyed with their menu compare equal to null and are dropped here.
            Labels.RemoveAll(l => l == null);
            foreach (var label in Labels) label.text = Strings.Get("BulkRow");
        }

        static string ActionName(RebindActionUI ui)
        {
            // Any other kind of reference gives null, so the entry never matches the template.
            var reference = ActionField.GetValue(ui) as InputActionReference;
            return reference != null && reference.action != null ? reference.action.name : null;
        }
    }
}
