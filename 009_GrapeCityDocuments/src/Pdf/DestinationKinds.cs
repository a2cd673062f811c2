#nullable enable

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A destination given by name: a name or string to look up in the document's named
    /// destinations (Dests, or the Dests name tree).
    /// </summary>
    public class DestinationRef : DestinationBase
    {
        private IPdfObject? m_Name;

        internal DestinationRef(IPdfString name)
        {
            m_Name = name;
        }

        internal DestinationRef(IPdfName name)
        {
            m_Name = name;
        }

        /// <summary>Initializes a reference to a named destination.</summary>
        public DestinationRef(string name)
        {
            m_Name = PdfString.FromString(name);
        }

        public override IPdfObject PdfObject
        {
            get => m_Name!;
            internal set => m_Name = value;
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new DestinationRef(string.Empty);

        /// <summary>Gets the name of the destination.</summary>
        public string? Name => m_Name is IPdfString s ? s.AsString() : (m_Name as IPdfName)?.AsString();
    }

    //PDF32000 12.3.2.2 FitR
    /// <summary>Shows the rectangle left, bottom, right, top of the page, as large as it fits.</summary>
    public class DestinationFitR : Destination
    {
        internal DestinationFitR(IPdfArray? array) : base(array!)
        {
        }

        public DestinationFitR(int pageIndex, float left, float pdfBottom, float right, float pdfTop)
            : base(6, PdfName.Std.FitR, pageIndex)
        {
            m_Array.Set(2, new PdfNumber(left));
            m_Array.Set(3, new PdfNumber(pdfBottom));
            m_Array.Set(4, new PdfNumber(right));
            m_Array.Set(5, new PdfNumber(pdfTop));
        }

        private protected override Destination CreateBlank(MergeDocumentsData data) => new DestinationFitR((IPdfArray?)null);

        private protected override void NormalizeCoordinates()
        {
            // Bottom and top are the vertical operands.
            NormalizeValueAt(3);
            NormalizeValueAt(5);
        }

        public float? Left => GetRawValue(2);
        public float? Bottom => GetDisplayValue(3);
        public float? Right => GetRawValue(4);
        public float? Top => GetDisplayValue(5);
    }

    //PDF32000 12.3.2.2 FitB
    /// <summary>Shows the bounding box of the page's content, as large as it fits.</summary>
    public class DestinationFitB : Destination
    {
        internal DestinationFitB(IPdfArray? array) : base(array!)
        {
        }

        public DestinationFitB(int pageIndex) : base(2, PdfName.Std.FitB, pageIndex)
        {
        }

        private protected override Destination CreateBlank(MergeDocumentsData data) => new DestinationFitB((IPdfArray?)null);
    }

    //PDF32000 12.3.2.2 FitBH
    /// <summary>Shows the width of the content's bounding box, with the given top at the top of the window.</summary>
    public class DestinationFitBH : Destination
    {
        internal DestinationFitBH(IPdfArray? array) : base(array!)
        {
        }

        public DestinationFitBH(int pageIndex, float? pdfTop = null) : base(3, PdfName.Std.FitBH, pageIndex)
        {
            m_Array.Set(2, PdfNumber.Create(pdfTop));
        }

        private protected override Destination CreateBlank(MergeDocumentsData data) => new DestinationFitBH((IPdfArray?)null);

        private protected override void NormalizeCoordinates() => NormalizeValueAt(2);

        public float? Top => GetDisplayValue(2);
    }

    //PDF32000 12.3.2.2 FitBV
    /// <summary>Shows the height of the content's bounding box, with the given left at the left of the window.</summary>
    public class DestinationFitBV : Destination
    {
        internal DestinationFitBV(IPdfArray? array) : base(array!)
        {
        }

        public DestinationFitBV(int pageIndex, float? left = null) : base(3, PdfName.Std.FitBV, pageIndex)
        {
            m_Array.Set(2, PdfNumber.Create(left));
        }

        private protected override Destination CreateBlank(MergeDocumentsData data) => new DestinationFitBV((IPdfArray?)null);

        public float? Left => GetRawValue(2);
    }

    /// <summary>A destination array of a kind this library does not know; it is kept as it is.</summary>
    public class DestinationUnknown : Destination
    {
        internal DestinationUnknown(IPdfArray? array) : base(array!)
        {
        }

        private protected override Destination CreateBlank(MergeDocumentsData data) => new DestinationUnknown((IPdfArray?)null);
    }
}
