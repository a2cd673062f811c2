/*
 * Keeps the option-button groups of one control collection in a dictionary keyed by group box.
 * NullGroupBox.Default is the key for buttons that lie inside no box. A button joins the first
 * registered box whose rectangle fully contains it, otherwise the default group. With reset, the
 * button is inserted at the position that matches its index in Controls, found by
 * FindInsertionIndex, so group order follows control order. Group boxes are registered with a null
 * placeholder and get an OptionButtonGroup only when a button is assigned to them. Removals may
 * prune empty groups once enough of them pile up.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace GrapeCity.Documents.Excel.Forms
{
    internal class OptionButtonGroupManager
    {
        /// <summary>
        /// A value may be null, which marks a registered box that has no group yet.
        /// </summary>
        private readonly Dictionary<IGroupBox, OptionButtonGroup> groups = new Dictionary<IGroupBox, OptionButtonGroup>();
        private readonly ControlCollection controls;

        /// <summary>
        /// Below this many dictionary entries, PruneEmptyGroups does nothing.
        /// </summary>
        public const int CleanupThreshold = 100;

        /// <summary>
        /// Counts only groups with at least one button; null placeholders are skipped.
        /// </summary>
        public int NonEmptyGroupCount => GroupCount != 0 ? groups.Values.Where(group => group != null && group.Count > 0).Count() : 0;
        public int GroupCount => groups.Count;

        public ControlCollection Controls
        {
            get
            {
                return controls;
            }
        }

        public OptionButtonGroupManager(ControlCollection controls)
        {
            this.controls = controls;
        }

        /// <summary>
        /// Each existing group recomputes its SelectedIndex from its buttons' checked states.
        /// </summary>
        public void RecalculateSelections()
        {
            foreach (var bindings in groups.Values)
            {
                bindings?.FindCheckedIndex();
            }
        }

        /// <summary>
        /// Only option buttons and group boxes are tracked; every other control type is ignored.
        /// Option buttons are appended with binding updates rather than inserted by position.
        /// </summary>
        public void RegisterControl(ControlBase control)
        {
            if (control.FormControlType == FormControlType.OptionButton)
            {
                var ctl = (OptionButtonControl)control;
                AssignToGroup(ctl, true, false);
            }
            else
            {
                if (control.FormControlType == FormControlType.GroupBox)
                {
                    GroupBoxControl ctl = (GroupBoxControl)control;
                    AddGroupBox(ctl, true);
                }
            }
        }

        public void UnregisterControl(ControlBase control)
        {
            if (control.FormControlType == FormControlType.OptionButton)
            {
                var ctl = (OptionButtonControl)control;
                UnassignFromGroup(ctl);
            }
            else
            {
                if (control.FormControlType == FormControlType.GroupBox)
                {
                    GroupBoxControl ctl = (GroupBoxControl)control;
                    RemoveGroupBox(ctl);
                }
            }
        }

        private void PruneEmptyGroups()
        {
            if (groups.Count < CleanupThreshold)
            {
                return;
            }

            int removable = 0;
            foreach (var bindings in groups.Values)
            {
                if (bindings == null || bindings.Count == 0)
                {
                    removable++;
                }
            }

            // Pruning needs more than 100 empty entries. For example, 150 entries with exactly 100
            // empty ones are left alone, while 101 empty ones trigger the prune.
            if (removable <= CleanupThreshold) return;
            // Registered boxes keep their keys with a null placeholder; the default group, if
            // removed here, is recreated by GetOrCreateGroup when next needed.
            var toRemove = groups.Keys.ToArray();
            // Iterates over a key snapshot because entries are removed or overwritten inside the
            // loop.
            foreach (var key in toRemove)
            {
                if (groups[key] == null || groups[key].Count == 0)
                {
                    if (key == NullGroupBox.Default) groups.Remove(key);
                    else groups[key] = null;
                }
            }
        }

        public void AddGroupBox(GroupBoxControl groupBox, bool reset)
        {
            // Dictionary.Add throws if this box is already registered.
            groups.Add(groupBox, null);
            // Only default-group buttons that have no box are candidates. The snapshot is taken
            // because assignment with reset removes buttons from the default group during the
            // loop.
            foreach (var item in GetOrCreateGroup(null).Buttons.ToArray())
            {
                if (item.GroupBox == null)
                {
                    AssignToGroupBox(item, groupBox, reset);
                }
            }
        }

        public void RemoveGroupBox(GroupBoxControl groupBox)
        {
            if (groupBox == null) throw new ArgumentNullException(nameof(groupBox));

            // The lookup happens before Remove so the box's buttons can still be reassigned.
            bool found = groups.TryGetValue(groupBox, out var bindings);
            groups.Remove(groupBox);
            if (found)
            {
                if (bindings != null)
                {
                    foreach (var item in bindings.Buttons)
                    {
                        // Each former member is cleared of its box and then placed by position,
                        // which can land it in another box or in the default group.
                        item.GroupBox = null;
                        AssignToGroup(item, true, reset: true);
                    }
                }

                PruneEmptyGroups();
            }
        }

        /// <summary>
        /// The first containing box in dictionary enumeration order wins. With reset the button is
        /// inserted in Controls order; without reset it is appended.
        /// </summary>
        public void AssignToGroup(OptionButtonControl optionButton, bool updateCellBindingProperties, bool reset)
        {
            double w = optionButton.Width;
            double h = optionButton.Height;
            double left = optionButton.Left;
            double top = optionButton.Top;
            double right = left + w;
            double bottom = top + h;

            bool found = false;
            foreach (var ctrl in groups.Keys)
            {
                // The default key is skipped because its bounds members throw.
                if (ctrl == NullGroupBox.Default) continue;
                found = TryAssignToGroupBox(optionButton, left, top, right, bottom, ctrl, updateCellBindingProperties, reset);
                if (found)
                {
                    break;
                }
            }

            if (!found)
            {
                optionButton.GroupBox = null;

                OptionButtonGroup bindings = GetOrCreateGroup(null);
                if (reset)
                {
                    int currentIndex = Controls.IndexOf(optionButton);
                    // Controls.IndexOf supplies each member's collection position for the sorted
                    // insertion.
                    int newIndex = FindInsertionIndex(currentIndex, bindings.Buttons, Controls.IndexOf);
                    bindings.InsertButton(newIndex, optionButton, Controls.IndexOf, currentIndex);
                }
                else
                {
                    bindings.Add(optionButton, updateCellBindingProperties);
                }
            }
        }

        private void AssignToGroupBox(OptionButtonControl optionButton, IGroupBox group, bool reset)
        {
            double w = optionButton.Width;
            double h = optionButton.Height;
            double left = optionButton.Left;
            double top = optionButton.Top;
            double right = left + w;
            double bottom = top + h;
            // The reset flag is passed both as the binding-update flag and as the reset flag.
            TryAssignToGroupBox(optionButton, left, top, right, bottom, group, reset, reset);
        }

        private bool TryAssignToGroupBox(OptionButtonControl optionButton, double left, double top, double right, double bottom, IGroupBox item, bool updateCellBindingProperties, bool reset)
        {
            double w = item.Width;
            double h = item.Height;
            double groupLeft = item.Left;
            double groupTop = item.Top;
            double groupRight = groupLeft + w;
            double groupBottom = groupTop + h;
            // Containment is inclusive. For example, a box at (10, 10) sized 200x100 spans to
            // (210, 110), so a 50x20 button at (20, 30), ending at (70, 50), fits, and touching an
            // edge still counts.
            if (left >= groupLeft && right <= groupRight && top >= groupTop && bottom <= groupBottom)
            {
                var bindings = groups[item];
                if (bindings == null)
                {
                    bindings = new OptionButtonGroup();
                    groups[item] = bindings;
                }

                // This is looked up before GroupBox is reassigned, so it returns the button's
                // previous group (created if missing).
                var previousGroupBindings = GetOrCreateGroup(optionButton);

                optionButton.GroupBox = item;

                if (reset)
                {
                    // The control index is captured before the button leaves its old group; it is
                    // used both for placement and for the primary handover.
                    int currentIndex = Controls.IndexOf(optionButton);
                    previousGroupBindings?.RemoveButton(optionButton);
                    int newIndex = FindInsertionIndex(currentIndex, bindings.Buttons, Controls.IndexOf);
                    bindings.InsertButton(newIndex, optionButton, Controls.IndexOf, currentIndex);
                }
                else
                {
                    bindings.Add(optionButton, updateCellBindingProperties);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Binary search over a list kept sorted by indexOf values. It returns the position of an
        /// exact match, otherwise the first position whose value is greater, or list.Count when
        /// every value is smaller. For example, with values [2, 5, 9], index 6 gives 2 and index 10
        /// gives 3.
        /// </summary>
        public static int FindInsertionIndex<T>(int index, IReadOnlyList<T> list, Func<T, int> indexOf)
        {
            if (list.Count == 0)
            {
                // we need to place it on index 0
                return 0;
            }

            int Left = 0;
            int Right = list.Count - 1;
            while (Left <= Right)
            {
                int Middle = Left + ((Right - Left) >> 1);
                int found = indexOf(list[Middle]) - index;
                if (found == 0)
                {
                    return Middle;
                }

                if (found < 0)
                {
                    Left = Middle + 1;
                }
                else
                {
                    Right = Middle - 1;
                }
            }

            // After a miss, the search steps back one slot and clamps to a valid position; the
            // linear scan below then moves forward to the first value that is not smaller.
            Right = Math.Min(list.Count - 1, Math.Max(0, Right - 1));
            while (indexOf(list[Right]) < index)
            {
                Right++;
                if (Right >= list.Count)
                {
                    break;
                }
            }

            return Right;
        }

        public void UnassignFromGroup(OptionButtonControl optionButton)
        {
            // The button is removed from the group of its current box, which is created empty if
            // missing.
            GetOrCreateGroup(optionButton).RemoveButton(optionButton);
            PruneEmptyGroups();
        }

        public OptionButtonGroup GetOrCreateGroup(IOptionButton optionButton)
        {
            // A null button, or a button with no box, maps to the shared default key.
            var group = optionButton?.GroupBox ?? NullGroupBox.Default;
            bool found = groups.TryGetValue(group, out var bindings);
            // A null placeholder is replaced by a fresh group just as a missing key would be.
            if (!found || bindings == null)
            {
                // This optionButton wasn't assigned to a group box. We have one that we keep around for such cases for numbered group behavior (This is how Excel behaves)
                bindings = new OptionButtonGroup();
                groups[group] = bindings;
            }
            return bindings;
        }

        public void RefreshLinkedCells()
        {
            foreach (var kvp in groups.Values)
            {
                OptionButtonControl first = kvp?.GetPrimaryButton();
                if (first != null)
                {
                    // Re-flags each group so that only its primary button carries the Sheet flag
                    // and the link, and every other button's link is cleared.
                    kvp.SetSelectedButton(first, ControlCellHelper.GetLinkedRange(first.ControlModel, ((ControlBase)first).Sheet));
                }
            }
        }

        public void SyncAllFromCells()
        {
            foreach (var kvp in groups.Values)
            {
                // Each group re-reads its linked cell and reapplies the selection to its buttons.
                kvp?.SyncFromCell();
            }
        }

        public void Clear()
        {
            // This drops the group box keys as well, so boxes have to be added again before
            // buttons can be assigned to them.
            groups.Clear();
        }

        /// <summary>
        /// A dummy group box that assumes all option buttons are siblings
        /// </summary>
        [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
        private sealed class NullGroupBox : IGroupBox
        {
            private NullGroupBox() { }

            /// <summary>
            /// The single instance is used only as a dictionary key; its members throw and are
            /// never read by the manager.
            /// </summary>
            private static readonly IGroupBox instance = new NullGroupBox();
            public static IGroupBox Default => instance;

            public bool Display3DShading { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public bool LockedText { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public string Text { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public object Parent => throw new NotSupportedException();

            public FormControlType FormControlType => throw new NotSupportedException();

            public bool Enabled { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public double Height { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public double Left { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public bool Locked { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public Placement Placement { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public bool PrintObject { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public double Top { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public bool Visible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public double Width { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public int ZOrder => throw new NotSupportedException();
            public IShapeRange ShapeRange => throw new NotSupportedException();
            public IRange BottomRightCell => throw new NotSupportedException();
            public string Name { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public IRange TopLeftCell => throw new NotSupportedException();

            public bool BringToFront()
            {
                throw new NotSupportedException();
            }

            public IGroupBox Copy(double left, double top)
            {
                throw new NotSupportedException();
            }

            public IGroupBox Cut(double left, double top)
            {
                throw new NotSupportedException();
            }

            public void Delete()
            {
                throw new NotSupportedException();
            }

            public IGroupBox Duplicate()
            {
                throw new NotSupportedException();
            }

            public bool SendToBack()
            {
                throw new NotSupportedException();
            }

            private string GetDebuggerDisplay() => "Default Group";
        }
    }
}
