using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The way cells move when a block of cells is inserted or deleted.</summary>
    internal enum CellShiftDirection
    {
        /// <summary>Inserted cells push the cells below them down.</summary>
        Down,
        /// <summary>Inserted cells push the cells to their right further right.</summary>
        Right,
        /// <summary>Deleted cells pull the cells below them up.</summary>
        Up,
        /// <summary>Deleted cells pull the cells to their right left.</summary>
        Left
    }

    /// <summary>
    /// Whole rows or columns of a sheet were (or are about to be) inserted, deleted, hidden or
    /// shown: what happened (Kind) and the rows or columns it happened to (Ranges). The sheet's
    /// drawing layout raises it so the shapes follow their cells.
    /// </summary>
    internal sealed class RowColumnChangeArgs : EventArgs
    {
        public RowColumnChangeArgs(VisibilityChange kind, List<CellReference> ranges)
        {
            this.Kind = kind;
            this.Ranges = ranges ?? new List<CellReference>();
        }

        public VisibilityChange Kind { get; }

        public List<CellReference> Ranges { get; }
    }

    /// <summary>
    /// A block of cells was inserted or deleted (Kind Insert or Delete) and the cells beside it
    /// moved in Direction: the block (Range) and the way the others moved.
    /// </summary>
    internal sealed class RangeShiftArgs : EventArgs
    {
        public RangeShiftArgs(VisibilityChange kind, CellReference range, CellShiftDirection direction)
        {
            this.Kind = kind;
            this.Range = range;
            this.Direction = direction;
        }

        public VisibilityChange Kind { get; }

        public CellReference Range { get; }

        public CellShiftDirection Direction { get; }
    }
}
