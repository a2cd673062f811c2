/*
 * Holds selection state: an optional selected anchor, lists of added and removed anchors, and an
 * anchor cell position.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Excel.Drawing
{
    internal class RangeSelectionState
    {
        public RangeSelectionState()
        {
            SelectedItem = null;
            // Both lists start empty rather than null, though their public setters allow later
            // replacement.
            AddedItems = new List<CellAnchor>();
            RemovedItems = new List<CellAnchor>();
        }

        public CellAnchor? SelectedItem { get; set; }

        public List<CellAnchor> AddedItems { get; set; }

        public List<CellAnchor> RemovedItems { get; set; }

        public RowCol AnchorCell { get; set; }
    }
}
