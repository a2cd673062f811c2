#nullable enable

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The parts of a cell format under the letters the page view model reads them by (its cell
    /// format: CellContentBase.Format, CellTextElement, CellIconRenderer ...), in the order the
    /// format keeps them: nqu font, nqv fill, nqw border, nqx alignment, nqy protection, nqz number
    /// format code; and under the letters the PDF renderer and the sheet serializer use: ndb the
    /// applied parts, ndc font, ndd fill, nde border, ndf alignment, ndg protection, ndh format
    /// code.
    /// </summary>
    internal partial class CellFormat4
    {
        public FontInfo2? nqu { get => Font; set => Font = value; }

        public SortFormat? nqv { get => Fill; set => Fill = value; }

        public BorderCollection? nqw { get => Border; set => Border = value; }

        public AlignmentInfo? nqx { get => Alignment; set => Alignment = value; }

        public CellProtection nqy { get => Protection; set => Protection = value; }

        public string? nqz { get => FormatCode; set => FormatCode = value; }

        public StyleParts ndb { get => appliedFlags; set => appliedFlags = value; }

        public FontInfo2? ndc { get => Font; set => Font = value; }

        public SortFormat? ndd { get => Fill; set => Fill = value; }

        public BorderCollection? nde { get => Border; set => Border = value; }

        public AlignmentInfo? ndf { get => Alignment; set => Alignment = value; }

        public CellProtection ndg { get => Protection; set => Protection = value; }

        public string? ndh { get => FormatCode; set => FormatCode = value; }
    }
}
