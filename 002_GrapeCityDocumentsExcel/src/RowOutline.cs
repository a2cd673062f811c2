/*
 * Models one outline group over a contiguous index range of a sheet, with a level, a collapsed
 * flag and parent and child links, and pushes state changes through ISheet calls. Collapse marks
 * the whole range and the summary index. Expand clears the flag, restores the summary index, walks
 * the range for indices at this level and recurses into children that are not collapsed. The
 * constructor does not fill Parent and Children, so callers must link the tree first.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Stores axes group.
    /// </summary>
    internal class RowOutline
    {
        private readonly int _head;
        private int _length;
        private readonly int _lod;
        private bool _hidden;

        private readonly ISheet _axes;
        public RowOutline? Parent;
        public List<RowOutline> Children = new List<RowOutline>();

        public RowOutline(ISheet axes, int head, int length, int lod = 1, bool hidden = false)
        {
            _head = head;
            _length = length;
            _lod = lod;
            _hidden = hidden;

            _axes = axes;
        }

        public int Start => _head;

        /// <summary>
        /// Inclusive last index: head 5 and length 3 cover 5, 6 and 7, so End is 7.
        /// </summary>
        public int End => _head + _length - 1;

        public int Count
        {
            get => _length;
            set => _length = value;
        }

        public int Level => _lod;

        public bool IsCollapsed
        {
            get => _hidden;
            set => _hidden = value;
        }

        public void Expand(bool hidden = true)
        {
            // Returns early only when called with true on a group that is not collapsed; the
            // recursive call with false never returns here.
            if (!(_hidden || !hidden))
                return;

            if (hidden)
            {
                _hidden = false;
                CollapseIntl(false);
            }

            // With hidden false this always runs; with true it is skipped when an ancestor is
            // collapsed, leaving only the flag and summary index changed.
            if (!IsEffectivelyCollapsed(false) || !hidden)
            {
                for (var i = Start; i < Start + _length; i++)
                {
                    // Only indices at this group's level are touched, and deeper ones are left to
                    // the children.
                    if (_axes.GetOutlineLevelIndex(i) == _lod)
                    {
                        _axes.SetCollapsed(i, 1, false, false);
                    }
                }

                foreach (var child in Children)
                {
                    // Collapsed children are skipped, so their ranges keep their collapsed state.
                    if (child._hidden == false)
                        child.Expand(false);
                }
            }
        }

        public void Collapse()
        {
            if (_hidden)
                return;

            _axes.SetCollapsed(Start, _length, true, false);

            _hidden = true;

            CollapseIntl(true);
        }

        private void CollapseIntl(bool collapsed)
        {
            int axis;
            if (_axes.SummaryBelow)
            {
                // Start 5 and Count 3 give a summary index of 8 below or 4 above.
                axis = Start + Count;
            }
            else
            {
                axis = Start - 1;
            }

            // Keeps a group starting at 0 with its summary above from passing -1.
            axis = Math.Max(axis, 0);
            _axes.SetCollapsedIntl(axis, collapsed);
        }

        public bool IsEffectivelyCollapsed(bool peek = false)
        {
            // Returns true if any ancestor is collapsed. peek only matters at the root, where it
            // lets the root's own flag count.
            if (Parent != null)
            {
                if (Parent._hidden)
                    return true;

                return Parent.IsEffectivelyCollapsed(true);
            }

            return peek && _hidden;
        }

        public RowOutline Clone()
        {
            // This is a shallow copy, so the clone shares the Children list, Parent and sheet with
            // this instance.
            return (RowOutline)MemberwiseClone();
        }
    }
}
