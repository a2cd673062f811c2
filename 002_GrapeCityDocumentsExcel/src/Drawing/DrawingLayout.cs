// Worksheet2 builds a sheet's drawing layout under another version's name (new DefaultDrawingLayout()):
// it is DrawingLayout.
global using DefaultDrawingLayout = GrapeCity.Documents.Excel.Drawing.DrawingLayout;

using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A sheet's drawing layer as the sheet and its shape list share it: the anchors of the sheet's
    /// drawing part (as read, and as the shape list rebuilds them before a save), the VML layers of
    /// its linked pictures, and the events by which the shapes follow the sheet's rows and columns
    /// (before and after they are inserted, deleted, hidden, shown, copied or resized), its shifted
    /// cell blocks and the number formats of its cells.
    /// The names of another version: aet = Anchors, aex = LinkedPictureLayers, aeu the drawing
    /// part's alternate content beside its anchors.
    /// </summary>
    internal partial class DrawingLayout : ISheetDrawingLayer
    {
        private readonly List<OOModels.DrawingAnchor> anchors = new List<OOModels.DrawingAnchor>();
        private readonly List<OOModels.AlternateContentShape> alternateContents = new List<OOModels.AlternateContentShape>();
        private readonly DrawingData linkedPictureLayers = new DrawingData();

        /// <summary>Raised before rows or columns change (the shapes drop their computed layout).</summary>
        public event EventHandler<RowColumnChangeArgs> RowColumnChanging;

        /// <summary>Raised after rows or columns changed (the shapes follow their cells).</summary>
        public event EventHandler<RowColumnChangeArgs> RowColumnChanged;

        /// <summary>Raised after a block of cells was inserted or deleted and the cells beside it moved.</summary>
        public event EventHandler<RangeShiftArgs> RangeShifted;

        /// <summary>Raised after cells got a new format (charts follow their cells' number formats).</summary>
        public event EventHandler<FormatChangeArgs> FormatChanged;

        /// <summary>The anchors of the sheet's drawing part (xdr:twoCellAnchor, ...), in order.</summary>
        public IList<OOModels.DrawingAnchor> Anchors
        {
            get { return this.anchors; }
        }

        public IList<OOModels.DrawingAnchor> aet
        {
            get { return this.anchors; }
        }

        /// <summary>The alternate content the sheet's drawing part holds beside its anchors, kept as read.</summary>
        public IList<OOModels.AlternateContentShape> aeu
        {
            get { return this.alternateContents; }
        }

        /// <summary>The VML layers that hold the sheet's linked pictures.</summary>
        public DrawingData LinkedPictureLayers
        {
            get { return this.linkedPictureLayers; }
        }

        public DrawingData aex
        {
            get { return this.linkedPictureLayers; }
        }

        /// <summary>Whether the sheet has a drawing part to write (it has anchors).</summary>
        public bool HasDrawingPart
        {
            get { return this.anchors.Count > 0; }
        }

        /// <summary>Whether anything follows the number formats of the sheet's cells.</summary>
        public bool FollowsNumberFormats
        {
            get { return this.FormatChanged != null; }
        }

        /// <summary>Tells the shapes that rows (isRow) or columns are about to change.</summary>
        public void ApplyPositions(CellRefSet spans, bool isRow, RangeAction action)
        {
            EventHandler<RowColumnChangeArgs> handler = this.RowColumnChanging;
            if (handler != null)
            {
                handler(this, new RowColumnChangeArgs(ToKind(action), ToReferences(spans, isRow)));
            }
        }

        /// <summary>Tells the shapes that rows (isRow) or columns have changed.</summary>
        public void ApplySizes(CellRefSet spans, bool isRow, RangeAction action)
        {
            EventHandler<RowColumnChangeArgs> handler = this.RowColumnChanged;
            if (handler != null)
            {
                handler(this, new RowColumnChangeArgs(ToKind(action), ToReferences(spans, isRow)));
            }
        }

        /// <summary>
        /// Tells the shapes that a block of cells was inserted (insert) or deleted; shift says the
        /// cells beside it moved sideways (right on insert, left on delete) rather than down or up.
        /// </summary>
        public void OnCellsInsertedOrDeleted(CellRange5 range, bool shift, bool insert)
        {
            EventHandler<RangeShiftArgs> handler = this.RangeShifted;
            if (handler == null)
            {
                return;
            }
            CellReference reference = new CellReference();
            reference.StartRow = range.Row;
            reference.StartColumn = range.Column;
            reference.EndRow = range.Row + range.RowCount - 1;
            reference.EndColumn = range.Column + range.ColumnCount - 1;
            CellShiftDirection direction = insert
                ? (shift ? CellShiftDirection.Right : CellShiftDirection.Down)
                : (shift ? CellShiftDirection.Left : CellShiftDirection.Up);
            handler(this, new RangeShiftArgs(insert ? VisibilityChange.Insert : VisibilityChange.Delete, reference, direction));
        }

        /// <summary>Tells the shapes that the cells of the ranges got a new format.</summary>
        public void OnCellsFormatted(IEnumerable<CellRange5> ranges, CellFormat4 format)
        {
            EventHandler<FormatChangeArgs> handler = this.FormatChanged;
            if (handler == null)
            {
                return;
            }
            foreach (CellRange5 range in ranges)
            {
                handler(this, new FormatChangeArgs(range, format));
            }
        }

        private static VisibilityChange ToKind(RangeAction action)
        {
            switch (action)
            {
                case RangeAction.Insert:
                    return VisibilityChange.Insert;
                case RangeAction.Delete:
                    return VisibilityChange.Delete;
                case RangeAction.Hide:
                    return VisibilityChange.Hidden;
                case RangeAction.Unhide:
                    return VisibilityChange.UnHidden;
                default:
                    // Copied, cut or resized rows: the shapes keep their cells and take their new
                    // bounds from them.
                    return VisibilityChange.Resize;
            }
        }

        /// <summary>The spans as whole rows (isRow) or whole columns.</summary>
        private static List<CellReference> ToReferences(CellRefSet spans, bool isRow)
        {
            List<CellReference> references = new List<CellReference>();
            if (spans == null)
            {
                return references;
            }
            foreach (IndexSpan span in spans)
            {
                if (span.c <= 0)
                {
                    continue;
                }
                CellReference reference = new CellReference();
                if (isRow)
                {
                    reference.StartRow = span.iux;
                    reference.EndRow = span.iuy - 1;
                }
                else
                {
                    reference.StartColumn = span.iux;
                    reference.EndColumn = span.iuy - 1;
                }
                references.Add(reference);
            }
            return references;
        }
    }

    /// <summary>
    /// A sheet's drawing layer as the drawing part writers of another version reach it: whether the
    /// sheet has a drawing part (HasDrawingPart), its anchors (aet) and the alternate content beside
    /// them (aeu).
    /// </summary>
    internal interface ISheetDrawingLayer
    {
        bool HasDrawingPart { get; }

        IList<OOModels.DrawingAnchor> aet { get; }

        IList<OOModels.AlternateContentShape> aeu { get; }
    }

    /// <summary>
    /// Cells got a new format: the cells (Key) and the format given to them (Format, with the parts
    /// of it that were set).
    /// </summary>
    internal sealed class FormatChangeArgs : EventArgs
    {
        public FormatChangeArgs(CellRange5 key, CellFormat4 format)
        {
            this.Key = key;
            this.Format = format;
        }

        public CellRange5 Key { get; }

        public CellFormat4 Format { get; }
    }
}
