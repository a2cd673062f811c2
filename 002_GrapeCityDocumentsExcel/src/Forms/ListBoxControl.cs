/*
 * List box control whose selection is stored twice, as one-based item indices: in the parent
 * model's Values and in the drawing state's cl list. In Single mode, selection is delegated to the
 * base selector. In Multiple and Extended mode, SelectedItems returns a collection that writes
 * each addition and removal through to both lists, and StoredIndex maps to the first stored index.
 * Changing SelectionMode clears the selection store of the old mode, but only when the change
 * crosses the single/non-single boundary.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="IListBox"/> for form controls.
    /// </summary>
    internal class ListBoxControl : SelectorControlBase<ListBoxControl, IListBox, ListBoxItem>, IListBox
    {
        /// <inheritdoc/>
        public SelectionMode SelectionMode
        {
            get
            {
                // Any stored mode other than Single or Multi reads back as Extended.
                switch (ControlModel.Parent.Anchor)
                {
                    case ListSelectionMode.Single: return SelectionMode.Single;
                    case ListSelectionMode.Multi: return SelectionMode.Multiple;
                    default: return SelectionMode.Extended;
                }
            }
            set
            {
                ListSelectionMode type;

                switch (value)
                {
                    case SelectionMode.Single: type = ListSelectionMode.Single; break;
                    case SelectionMode.Multiple: type = ListSelectionMode.Multi; break;
                    case SelectionMode.Extended: type = ListSelectionMode.Extended; break;
                    // Undefined enum values are rejected before any state is touched.
                    default: throw new ArgumentException("Invalid SelectionMode value.", "value");
                }

                // This has to run before Anchor is overwritten, because it compares the new mode
                // against the old one.
                ClearSelectionOnModeChange(value);
                ControlModel.Parent.Anchor = type;
                ControlModel.Drawing.at.bm = type;
            }
        }

        private void ClearSelectionOnModeChange(SelectionMode newMode)
        {
            bool wasSingle = ControlModel.Parent.Anchor == ListSelectionMode.Single;
            bool toSingle = newMode == SelectionMode.Single;
            // Only a change across the single/non-single boundary clears anything. For example,
            // Multiple to Extended keeps the selection, while Single to Multiple resets Priority
            // and bp to 0.
            if (wasSingle != toSingle)
            {
                if (toSingle)
                {
                    List<int> values = ControlModel.Parent.Values;
                    List<int> stateValues = ControlModel.Drawing.at.cl;
                    // Both index lists are cleared together so they keep holding the same indices.
                    values.Clear();
                    stateValues.Clear();
                }
                else
                {
                    ControlModel.Parent.Priority = 0;
                    ControlModel.Drawing.at.bp = 0;
                }
            }
        }

        /// <inheritdoc/>
        public ICollection<ListBoxItem> SelectedItems
        {
            get
            {
                var model = ControlModel.Parent;
                var mode = model.Anchor;
                if (mode == ListSelectionMode.Single)
                {
                    if (SelectedIndex < 0)
                    {
                        // With nothing selected in Single mode, the result is an empty array
                        // rather than a one-element array holding null.
                        return Array.Empty<ListBoxItem>();
                    }

                    return new[] { SelectedItem };
                }

                List<int> values = ControlModel.Parent.Values;
                List<int> stateValues = ControlModel.Drawing.at.cl;
                // The returned collection holds the live lists, so adding or removing through it
                // changes the control's stored selection.
                return new SelectedListBoxItems(values, stateValues, Items);
            }
        }

        /// <summary>
        /// Keeps a set of selected items, built once from the model indices, and mirrors each Add,
        /// Remove and Clear into both index lists. Changes made to the lists by other code
        /// afterwards are not reflected in the set.
        /// </summary>
        private class SelectedListBoxItems : ICollection<ListBoxItem>
        {
            private readonly List<int> modelIndices;
            private readonly List<int> stateIndices;
            private readonly IList<ListBoxItem> items;
            private readonly HashSet<ListBoxItem> selected = new HashSet<ListBoxItem>();

            public SelectedListBoxItems(List<int> modelIndices, List<int> stateIndices, IList<ListBoxItem> items)
            {
                this.modelIndices = modelIndices;
                this.stateIndices = stateIndices;
                this.items = items;
                foreach (int index in modelIndices)
                {
                    // Stored indices are one-based, so a stored 3 selects items[2]. Zero, negative
                    // and too-large indices are skipped.
                    int i = index - 1;
                    if (i >= 0 && i < items.Count)
                    {
                        var item = items[i];
                        this.selected.Add(item);
                    }
                }
            }

            /// <inheritdoc/>
            public int Count => this.selected.Count;

            /// <inheritdoc/>
            public bool IsReadOnly => ((ICollection<ListBoxItem>)this.selected).IsReadOnly;

            /// <inheritdoc/>
            public void Add(ListBoxItem item)
            {
                // Only items that belong to the list can be selected; any other item throws.
                int index = this.items.IndexOf(item);
                if (index < 0)
                {
                    throw new ArgumentException(ResourceStrings.ExceptionSelectedItemNotFound);
                }

                // An item that is already selected is ignored, so no duplicate index is appended.
                if (this.selected.Add(item))
                {
                    // Converts back to the one-based form used by both lists; for example, item
                    // position 0 is stored as 1.
                    int oneBasedIndex = index + 1;
                    this.modelIndices.Add(oneBasedIndex);
                    this.stateIndices.Add(oneBasedIndex);
                }
            }

            /// <inheritdoc/>
            public void Clear()
            {
                // All three stores are emptied so the set and the lists stay consistent.
                this.selected.Clear();
                this.modelIndices.Clear();
                this.stateIndices.Clear();
            }

            /// <inheritdoc/>
            public bool Contains(ListBoxItem item) => this.selected.Contains(item);

            /// <inheritdoc/>
            public void CopyTo(ListBoxItem[] array, int index) => this.selected.CopyTo(array, index);

            /// <inheritdoc/>
            public bool Remove(ListBoxItem item)
            {
                bool removed = this.selected.Remove(item);
                if (removed)
                {
                    // The position is recomputed with IndexOf. List.Remove drops only the first
                    // matching index from each list.
                    int index = this.items.IndexOf(item) + 1;
                    this.modelIndices.Remove(index);
                    this.stateIndices.Remove(index);
                }

                return removed;
            }

            /// <inheritdoc/>
            public IEnumerator<ListBoxItem> GetEnumerator() => this.selected.GetEnumerator();

            /// <inheritdoc/>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.selected.GetEnumerator();
        }

        /// <inheritdoc/>
        public override int StoredIndex
        {
            get
            {
                var model = ControlModel.Parent;
                var mode = model.Anchor;
                if (mode == ListSelectionMode.Single)
                {
                    // In Single mode the base selector's index is authoritative.
                    return base.StoredIndex;
                }

                List<int> values = ControlModel.Parent.Values;
                if (values.Count == 0)
                {
                    // In the multi-select modes, 0 means no item is selected.
                    return 0;
                }

                // Returns the first index in insertion order; for example, Values [4, 2] gives 4.
                return values[0];
            }
            set
            {
                var model = ControlModel.Parent;
                var mode = model.Anchor;
                if (mode == ListSelectionMode.Single)
                {
                    base.StoredIndex = value;
                    return;
                }

                List<int> values = ControlModel.Parent.Values;
                List<int> stateValues = ControlModel.Drawing.at.cl;
                // Setting a value replaces the whole multi-selection with at most one index. The
                // clear happens first, so a value that is then rejected leaves nothing selected.
                values.Clear();
                stateValues.Clear();

                // A value of 0 just clears the selection.
                if (value == 0)
                {
                    return;
                }

                // Valid values are 1 through Items.Count. For example, with 5 items, the value 5
                // selects the last item and 6 throws.
                if (value < 0 || value > ControlModel.Parent.Items.Count)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Value must be between 0 and ItemList.Count.");
                }

                values.Add(value);
                stateValues.Add(value);
            }
        }

        /// <inheritdoc/>
        public override FormControlType FormControlType => FormControlType.ListBox;

        /// <inheritdoc/>
        public override ControlPeer CreateRenderer() => new ListBoxPeer(Locale);
    }
}
