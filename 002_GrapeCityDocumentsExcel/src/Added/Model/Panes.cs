using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The panes of a sheet's window (IWorksheet.Panes) over its view settings (ViewOptions.Pane):
    /// one pane while the sheet is not split or frozen, two when only rows or only columns are,
    /// four when both are. Index 0 is the top-left pane, then top-right, bottom-left and
    /// bottom-right (with two panes, index 1 is the right or the bottom one).
    /// </summary>
    internal sealed class PanesImpl : IPanes
    {
        private readonly IWorksheet2 sheet;

        public PanesImpl(IWorksheet2 sheet)
        {
            this.sheet = sheet;
        }

        private PaneSettings Pane
        {
            get { return this.sheet.SheetView.Pane; }
        }

        public int Count
        {
            get
            {
                PaneSettings pane = this.Pane;
                if (pane == null)
                {
                    return 1;
                }
                bool rows = pane.FrozenRows > 0;
                bool columns = pane.FrozenColumns > 0;
                if (rows && columns)
                {
                    return 4;
                }
                return rows || columns ? 2 : 1;
            }
        }

        public IPane this[int index]
        {
            get
            {
                int count = this.Count;
                if (index < 0 || index >= count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                if (count == 2 && index == 1)
                {
                    // Columns split: the second pane is the right one; rows split: the bottom one.
                    return new PaneImpl(this.sheet, this.Pane.FrozenColumns > 0 ? 1 : 2);
                }
                return new PaneImpl(this.sheet, index);
            }
        }
    }

    /// <summary>
    /// One pane of a sheet's window by its region (0 top-left, 1 top-right, 2 bottom-left,
    /// 3 bottom-right). The top and left panes scroll with the window's top-left cell
    /// (ViewOptions.Margins: X the row, Y the column); the bottom and right panes of a split or
    /// frozen window scroll from the pane's own top-left cell (PaneSettings.FreezeOffset).
    /// </summary>
    internal sealed class PaneImpl : IPane
    {
        private readonly IWorksheet2 sheet;
        private readonly int region;

        public PaneImpl(IWorksheet2 sheet, int region)
        {
            this.sheet = sheet;
            this.region = region;
        }

        private ViewOptions View
        {
            get { return this.sheet.SheetView; }
        }

        private bool IsBottom
        {
            get { return (this.region == 2 || this.region == 3) && this.View.Pane != null && this.View.Pane.FrozenRows > 0; }
        }

        private bool IsRight
        {
            get { return (this.region == 1 || this.region == 3) && this.View.Pane != null && this.View.Pane.FrozenColumns > 0; }
        }

        public int ScrollRow
        {
            get { return this.IsBottom ? this.View.Pane.FreezeOffset.X : this.View.Margins.X; }
            set
            {
                if (this.IsBottom)
                {
                    IntPoint offset = this.View.Pane.FreezeOffset;
                    this.View.Pane.FreezeOffset = new IntPoint(value, offset.Y);
                }
                else
                {
                    IntPoint topLeft = this.View.Margins;
                    this.View.Margins = new IntPoint(value, topLeft.Y);
                }
            }
        }

        public int ScrollColumn
        {
            get { return this.IsRight ? this.View.Pane.FreezeOffset.Y : this.View.Margins.Y; }
            set
            {
                if (this.IsRight)
                {
                    IntPoint offset = this.View.Pane.FreezeOffset;
                    this.View.Pane.FreezeOffset = new IntPoint(offset.X, value);
                }
                else
                {
                    IntPoint topLeft = this.View.Margins;
                    this.View.Margins = new IntPoint(topLeft.X, value);
                }
            }
        }
    }
}
