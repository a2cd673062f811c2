using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The anchor of a form control in the sheet's controls extension (x14:anchor): whether the
    /// control moves (e) and sizes (f) with its cells (1 when it does, null when not written), and
    /// its from (g) and to (h) corners. The control files name it ChartStyle, the name the chart
    /// style (OOModels.ChartStyle) has.
    /// </summary>
    internal class ControlAnchor
    {
        /// <summary>moveWithCells</summary>
        public int? e;
        /// <summary>sizeWithCells</summary>
        public int? f;
        /// <summary>from</summary>
        public AnchorMarker g;
        /// <summary>to</summary>
        public AnchorMarker h;

        /// <summary>A copy with its own corners.</summary>
        public ControlAnchor Clone()
        {
            ControlAnchor copy = (ControlAnchor)this.MemberwiseClone();
            if (this.g != null)
            {
                copy.g = new AnchorMarker { e = this.g.e, f = this.g.f, g = this.g.g, h = this.g.h };
            }
            if (this.h != null)
            {
                copy.h = new AnchorMarker { e = this.h.e, f = this.h.f, g = this.h.g, h = this.h.h };
            }
            return copy;
        }
    }

    /// <summary>The data of a series that can be written: its name, values, x values, bubble sizes.</summary>
    internal enum SeriesDataKind
    {
        Name,
        Values,
        XValues,
        BubbleSzies,
    }
}
