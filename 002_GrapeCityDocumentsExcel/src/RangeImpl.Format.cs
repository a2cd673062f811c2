using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range's alignment, number format and protection (the print layout reads the first two, PrintLayoutParts.cs):
    /// read from the first cell's format (CellFormat4, as the sheet resolves it), set on every cell of
    /// the areas as a format of that one part (Worksheet2.SetRangesOutline applies only the parts a
    /// format says it sets).
    /// </summary>
    internal partial class RangeImpl
    {
        private AlignmentInfo FirstAlignment
        {
            get
            {
                CellFormat4 format = this.sheet.GetCellFormat(this.Row, this.Column);
                return format != null && format.Alignment != null ? format.Alignment : new AlignmentInfo();
            }
        }

        /// <summary>Applies an alignment that sets only the given property to every cell of the areas.</summary>
        private void SetAlignment(AlignmentProperties part, Action<AlignmentInfo> set)
        {
            AlignmentInfo alignment = new AlignmentInfo();
            set(alignment);
            alignment.nat = part;
            CellFormat4 format = new CellFormat4();
            format.Alignment = alignment;
            format.appliedFlags = StyleParts.Alignment;
            this.Core.SetRangesOutline(this.areas, format, true);
            this.j();
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return this.FirstAlignment.Horizontal; }
            set { this.SetAlignment(AlignmentProperties.HAlignment, a => a.Horizontal = value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return this.FirstAlignment.Vertical; }
            set { this.SetAlignment(AlignmentProperties.VAlignment, a => a.Vertical = value); }
        }

        public int IndentLevel
        {
            get { return this.FirstAlignment.Indent; }
            set { this.SetAlignment(AlignmentProperties.Indent, a => a.Indent = value); }
        }

        public bool WrapText
        {
            get { return this.FirstAlignment.WrapText; }
            set { this.SetAlignment(AlignmentProperties.WrapText, a => a.WrapText = value); }
        }

        public bool ShrinkToFit
        {
            get { return this.FirstAlignment.ShrinkToFit; }
            set { this.SetAlignment(AlignmentProperties.ShrinkToFit, a => a.ShrinkToFit = value); }
        }

        /// <summary>
        /// The text rotation in degrees as the public API gives it (-90..90; 255 vertical text): the
        /// styles part keeps 91..180 for downward angles (91 is -1).
        /// </summary>
        public int Orientation
        {
            get
            {
                int rotation = (int)this.FirstAlignment.TextRotation;
                return rotation > 90 && rotation <= 180 ? 90 - rotation : rotation;
            }
            set
            {
                double stored = value < 0 && value >= -90 ? 90 - value : value;
                this.SetAlignment(AlignmentProperties.TextRotation, a => a.TextRotation = stored);
            }
        }

        /// <summary>
        /// Whether the first cell is locked when the sheet is protected (a cell is locked unless its
        /// format says otherwise); set: every cell of the areas.
        /// </summary>
        public bool Locked
        {
            get
            {
                CellFormat4 format = this.sheet.GetCellFormat(this.Row, this.Column);
                CellProtection protection = format != null ? format.Protection : default(CellProtection);
                return (protection.Flags & ProtectionFlags.Locked) == 0 || protection.IsLocked;
            }
            set { this.SetProtection(ProtectionFlags.Locked, value); }
        }

        /// <summary>Whether the first cell's formula is hidden when the sheet is protected; set: every cell of the areas.</summary>
        public bool FormulaHidden
        {
            get
            {
                CellFormat4 format = this.sheet.GetCellFormat(this.Row, this.Column);
                CellProtection protection = format != null ? format.Protection : default(CellProtection);
                return (protection.Flags & ProtectionFlags.Hidden) != 0 && protection.IsHidden;
            }
            set { this.SetProtection(ProtectionFlags.Hidden, value); }
        }

        /// <summary>Applies a protection that sets only the given part (locked or hidden) to every cell of the areas.</summary>
        private void SetProtection(ProtectionFlags part, bool value)
        {
            CellProtection protection = new CellProtection();
            if (part == ProtectionFlags.Locked)
            {
                protection.IsLocked = value;
            }
            else
            {
                protection.IsHidden = value;
            }
            protection.Flags = part;
            CellFormat4 format = new CellFormat4();
            format.Protection = protection;
            format.appliedFlags = StyleParts.Protection;
            this.Core.SetRangesOutline(this.areas, format, true);
            this.j();
        }

        /// <summary>The first cell's number format code ("General" when it has none).</summary>
        public string NumberFormat
        {
            get
            {
                CellFormat4 format = this.sheet.GetCellFormat(this.Row, this.Column);
                return format != null && !string.IsNullOrEmpty(format.FormatCode) ? format.FormatCode : "General";
            }
            set
            {
                CellFormat4 format = new CellFormat4();
                format.FormatCode = value;
                format.appliedFlags = StyleParts.FormatCode;
                this.Core.SetRangesOutline(this.areas, format, true);
                this.j();
            }
        }
    }
}
