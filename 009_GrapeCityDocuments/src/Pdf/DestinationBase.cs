using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Writer;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.ColorSpaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PdfName = GrapeCity.Documents.Pdf.Spec.PdfName;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Base class for destinations.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class DestinationBase : DocAction
    {
        /// <summary>
        /// A string or name is a named destination reference, and an array is an explicit
        /// destination. Any other object yields null.
        /// </summary>
        internal static DestinationBase? FromObject(EldeRaDocument? doc, IPdfObject obj)
        {
            if (obj is IPdfString s)
            {
                return new DestinationRef(s);
            }
            else if (obj is IPdfName n)
            {
                return new DestinationRef(n);
            }
            else if (obj is IPdfArray a)
            {
                return Destination.FromArray(doc, a);
            }
            else
            {
                Debug.Assert(false);
                return null;
            }
        }
    }

    /// <summary>
    /// Defines a destination.
    /// </summary>
    public abstract partial class Destination : DestinationBase, IPdfArray, IDestination
    {
        /// <summary>
        /// Set while coordinate operands are in page (top-left) space and still need converting to
        /// PDF space when written. c_flgMax marks the highest bit used here.
        /// </summary>
        private protected const int c_flgTopLeftCoords = 1 << 1;
        private protected const int c_flgMax = c_flgTopLeftCoords;
        private protected IPdfArray m_Array;

        private protected abstract Destination CreateBlank(MergeDocumentsData data);

        private protected Destination(IPdfArray array)
        {
            m_Array = array;
        }
        /// <summary>
        /// The page-index form stores a number in element 0. Its coordinates are taken as PDF
        /// coordinates, so no conversion is needed.
        /// </summary>
        private protected Destination(int c, PdfName name, int pageIndex)
            : this(new PdfArray(c))
        {
            m_Array.SetCount(c);
            m_Array.Set(0, new PdfNumber(pageIndex));
            m_Array.Set(1, name);
            UsesPageCoords = false;
        }
        /// <summary>
        /// Page and structure element forms take coordinates in page space. They are converted
        /// once, at write time.
        /// </summary>
        private protected Destination(int c, PdfName name, Page page)
            : this(new PdfArray(c))
        {
            m_Array.SetCount(c);
            m_Array.Set(0, page);
            m_Array.Set(1, name);
            UsesPageCoords = true;
        }
        private protected Destination(int c, PdfName name, StructElement structElement)
            : this(new PdfArray(c))
        {
            m_Array.SetCount(c);
            m_Array.Set(0, structElement);
            m_Array.Set(1, name);
            UsesPageCoords = true;
        }

        //creates a page unaware destination:
        internal static Destination FromArray(EldeRaDocument? doc, IPdfArray array)
        {
            int c = array.Count();
            if (c >= 2)
            {
                PdfName? name = array.Get<PdfName>(1, true);
                if (name == null)
                {
                    if (c == 5)
                        return new DestinationXYZ(array);
                    else if (c > 2)
                        return new DestinationFitBV(array);
                    else
                        return new DestinationFit(array);
                }
                if (name == (PdfName?)PdfName.Std.XYZ)
                    return new DestinationXYZ(array);
                else if (name == (PdfName?)PdfName.Std.Fit)
                    return new DestinationFit(array);
                else if (name == (PdfName?)PdfName.Std.FitH)
                    return new DestinationFitH(array);
                else if (name == (PdfName?)PdfName.Std.FitV)
                    return new DestinationFitV(array);
                else if (name == (PdfName?)PdfName.Std.FitR)
                    return new DestinationFitR(array);
                else if (name == (PdfName?)PdfName.Std.FitB)
                    return new DestinationFitB(array);
                else if (name == (PdfName?)PdfName.Std.FitBH)
                    return new DestinationFitBH(array);
                else if (name == (PdfName?)PdfName.Std.FitBV)
                    return new DestinationFitBV(array);
            }
            return new DestinationUnknown(array);
        }

        /// <summary>
        /// A destination whose page is not part of the merge is dropped by returning null. A
        /// destination with no resolvable page is still copied.
        /// </summary>
        private protected override PdfWrapperBase? CreateForMerge(MergeDocumentsData data)
        {
            var pg = Page;
            if (pg != null && !data.PageProcessed(pg))
                return null;
            return CreateBlank(data);
        }

        private protected override void MergeInto(PdfWrapperBase obj, MergeDocumentsData data)
        {
            var dest = (obj as Destination);
            if (dest != null)
            {
                // The blank made by CreateBlank has a null array, so this clone supplies its
                // contents.
                m_Array = (IPdfArray)dest.m_Array.CloneForMerge(data);
            }
        }

        private protected virtual void NormalizeCoordinates() { }
        /// <summary>
        /// Conversion runs once. Clearing the flag makes later writes and getters treat the stored
        /// values as PDF coordinates.
        /// </summary>
        internal override void Write(PdfStreamWriterBase writer)
        {
            if (UsesPageCoords)
            {
                NormalizeCoordinates();
                UsesPageCoords = false;
            }
            base.Write(writer);
        }
        /// <summary>
        /// Element 0 may be a Page or a reference to one. If the reference points to a dictionary
        /// with a D entry instead, the page is taken from that entry's array.
        /// </summary>
        private static Page? AsPage(IPdfArray array)
        {
            if (array.Count() < 2)
                return null;
            var obj = array.GetItem(0);
            if (obj == null)
                return null;
            if (obj is Page pg)
                return pg;
            else if (obj is IPdfRef r)
            {
                if (r.TryGetObject(out obj))
                {
                    if (obj is Page pg2)
                        return pg2;
                }
                //if page reference hasn't come yet, take it from 'D':
                if (r.TryResolve<IPdfDict>(out var dict, false))
                {
                    if (dict.TryGet<IPdfArray>(PdfName.Std.D, out var dest, false))
                        return AsPage(dest);
                }
            }
            Debug.Assert(false);
            return null;
        }
        /// <summary>
        /// Resolving the reference requires the document's read lock.
        /// </summary>
        private static StructElement? AsStructElement(IPdfArray array)
        {
            if (array.Count() < 2)
                return null;
            var obj = array.GetItem(0);
            if (obj == null)
                return null;
            if (obj is StructElement pg)
                return pg;
            else if (obj is IPdfRef r)
            {
                var doc = (r as PdfRef)?.Document;
                if (doc != null)
                {
                    if (r.TryGetObject(out obj))
                    {
                        if (obj is StructElement pg2)
                            return pg2;
                    }
                }
            }
            Debug.Assert(false);
            return null;
        }

        private protected bool UsesPageCoords
        {
            get => m_PdfFlags.GetFlag(c_flgTopLeftCoords);
            set => m_PdfFlags.SetFlag(c_flgTopLeftCoords, value);
        }

        /// <summary>
        /// Used for horizontal and zoom values, which need no vertical conversion.
        /// </summary>
        private protected float? GetRawValue(int i)
        {
            return m_Array.GetFloat(i);
        }
        /// <summary>
        /// Returns the value in page (top-left) coordinates, converting only when it is stored as
        /// PDF coordinates.
        /// </summary>
        private protected float? GetDisplayValue(int i)
        {
            var z = m_Array.GetFloat(i);
            if (z == null)
                return z;
            if (UsesPageCoords)
                return z;
            return Page?.ConvertVerticalCoord(z.Value) ?? z;
        }
        /// <summary>
        /// Returns the value in PDF coordinates, converting only when it is stored in page
        /// coordinates.
        /// </summary>
        private protected float? GetNativeValue(int i)
        {
            var z = m_Array.GetFloat(i);
            if (z == null)
                return z;
            if (!UsesPageCoords)
                return z;
            return Page?.ConvertVerticalCoord(z.Value) ?? z;
        }
        /// <summary>
        /// A missing value, or a page that cannot be resolved, leaves the element untouched.
        /// </summary>
        private protected void NormalizeValueAt(int i)
        {
            var z = m_Array.GetFloat(i);
            if (z != null)
            {
                var p = Page;
                if (p != null)
                {
                    float zz = z.Value;
                    zz = p.ConvertVerticalCoord(zz);
                    m_Array.SetSilent(i, new PdfNumber(zz));
                }
            }
        }

        /// <summary>
        /// Gets the underlying PDF array.
        /// </summary>
        public override IPdfObject PdfObject
        {
            get => m_Array;
            internal set => m_Array = (IPdfArray)value;
        }

        #region IDestination
        /// <summary>
        /// Gets the page that this destination refers to, or null if it can't be resolved.
        /// </summary>
        /// <remarks>This property is provided for compatibility, use <see cref="Destination.Page"/> instead.
        /// </remarks>
        public int? PageIndex
        {
            // Only a numeric element 0 gives an index. A Page object or a reference yields null.
            get
            {
                if (m_Array.Count() < 2)
                    return null;
                var r0 = m_Array.GetItem(0);
                if (r0 == null)
                    return null;
                if (r0 is IPdfNumber num)
                    return num.AsInt();
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the target page, or null if it can't be resolved.
        /// </summary>
        public Page? Page => AsPage(m_Array);


        /// <summary>
        /// Gets the target structure element, or null if it can't be resolved.
        /// </summary>
        public StructElement? StructElement => AsStructElement(m_Array);
        #endregion

        /// <summary>
        /// These members let the destination itself stand in wherever a PDF array is expected.
        /// </summary>
        IList<IPdfObject> IPdfArray.Array => m_Array.Array;

        bool IPdfArray.Changed
        {
            get => m_Array.Changed;
            set => m_Array.Changed = value;
        }

        bool IPdfArray.IsCollection => false;
    }

    //PDF32000 12.3.2.2 XYZ
    public class DestinationXYZ : Destination
    {
        internal DestinationXYZ(IPdfArray array)
            : base(array)
        {
        }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        public DestinationXYZ(int pageIndex)
            : base(5, PdfName.Std.XYZ, pageIndex)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        /// <param name="zoom">The zoom factor, null to leave unchanged</param>
        public DestinationXYZ(int pageIndex, float? left, float? pdfTop, float? zoom)
            : this(pageIndex)
        {
            // Slots 2 to 4 hold left, top and zoom in the order an XYZ destination defines.
            m_Array.Set(2, PdfNumber.Create(left));
            m_Array.Set(3, PdfNumber.Create(pdfTop));
            m_Array.Set(4, PdfNumber.Create(zoom));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationXYZ(int pageIndex, float? left, float? pdfTop)
            : this(pageIndex, left, pdfTop, null)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationXYZ(int pageIndex, float? pdfTop)
            : this(pageIndex, null, pdfTop, null)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="page">The target page</param>
        public DestinationXYZ(Page page)
            : base(5, PdfName.Std.XYZ, page)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="page">The target page.</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="top">The top edge, in user space units, null to leave unchanged</param>
        /// <param name="zoom">The zoom factor, null to leave unchanged</param>
        public DestinationXYZ(Page page, float? left, float? top, float? zoom)
            : this(page)
        {
            // Here top is in page coordinates, because UsesPageCoords is set. It is converted when
            // written.
            m_Array.Set(2, PdfNumber.Create(left));
            m_Array.Set(3, PdfNumber.Create(top));
            m_Array.Set(4, PdfNumber.Create(zoom));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="page">The target page.</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="top">The top edge, in user space units, null to leave unchanged</param>
        public DestinationXYZ(Page page, float? left, float? top)
            : this(page, left, top, null)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="page">The target page.</param>
        /// <param name="top">The top edge, in user space units, null to leave unchanged</param>
        public DestinationXYZ(Page page, float? top)
            : this(page, null, top, null)
        { }

        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        public DestinationXYZ(StructElement structElement)
            : base(5, PdfName.Std.XYZ, structElement)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        /// <param name="zoom">The zoom factor, null to leave unchanged</param>
        public DestinationXYZ(StructElement structElement, float? left, float? pdfTop, float? zoom)
            : this(structElement)
        {
            m_Array.Set(2, PdfNumber.Create(left));
            m_Array.Set(3, PdfNumber.Create(pdfTop));
            m_Array.Set(4, PdfNumber.Create(zoom));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationXYZ(StructElement structElement, float? left, float? pdfTop)
            : this(structElement, left, pdfTop, null)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationXYZ class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationXYZ(StructElement structElement, float? pdfTop)
            : this(structElement, null, pdfTop, null)
        { }

        /// <summary>
        /// The array is left null and filled by MergeFrom.
        /// </summary>
        private protected override Destination CreateBlank(MergeDocumentsData data)
        {
            return new DestinationXYZ((IPdfArray?)null);
        }

        //PDF32000 12.3.2.2:
        private protected override void NormalizeCoordinates()
        {
            // Only top (index 3) is vertical. Left and zoom keep their values.
            NormalizeValueAt(3);
        }

        /// <summary>
        /// Gets the left edge.
        /// </summary>
        public float? Left => GetRawValue(2);
        /// <summary>
        /// Gets the top edge.
        /// </summary>
        public float? Top => GetDisplayValue(3);
        /// <summary>
        /// Gets the top edge, in PDF coordinates.
        /// </summary>
        public float? PdfTop => GetNativeValue(3);
        /// <summary>
        /// Gets the zoom factor.
        /// </summary>
        public float? Zoom => GetRawValue(4);
    }

    //PDF32000 12.3.2.2 Fit
    public class DestinationFit : Destination
    {
        /// <summary>
        /// Fit has no operands, only the target and the name.
        /// </summary>
        internal DestinationFit(IPdfArray array)
            : base(array)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DestinationFit class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        public DestinationFit(int pageIndex)
            : base(2, PdfName.Std.Fit, pageIndex)
        { }
        /// <summary>
        /// Initializes a new instance of the DestinationFit class.
        /// </summary>
        /// <param name="page">The target page</param>
        public DestinationFit(Page page)
            : base(2, PdfName.Std.Fit, page)
        { }

        /// <summary>
        /// Initializes a new instance of the DestinationFit class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        public DestinationFit(StructElement structElement)
            : base(2, PdfName.Std.Fit, structElement)
        { }

        private protected override Destination CreateBlank(MergeDocumentsData data)
        {
            return new DestinationFit((IPdfArray?)null);
        }
    }

    //PDF32000 12.3.2.2 FitH
    public class DestinationFitH : Destination
    {
        internal DestinationFitH(IPdfArray array)
            : base(array)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DestinationFitH class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationFitH(int pageIndex, float? pdfTop = null)
            : base(3, PdfName.Std.FitH, pageIndex)
        {
            // FitH has a single vertical operand, top, at index 2.
            m_Array.Set(2, PdfNumber.Create(pdfTop));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationFitH class.
        /// </summary>
        /// <param name="page">The target page</param>
        /// <param name="top">The top edge, in user space units, null to leave unchanged</param>
        public DestinationFitH(Page page, float? top = null)
            : base(3, PdfName.Std.FitH, page)
        {
            m_Array.Set(2, PdfNumber.Create(top));
        }

        /// <summary>
        /// Initializes a new instance of the DestinationFitH class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        /// <param name="pdfTop">The top edge, in PDF coordinates, null to leave unchanged</param>
        public DestinationFitH(StructElement structElement, float? pdfTop = null)
            : base(3, PdfName.Std.FitH, structElement)
        {
            m_Array.Set(2, PdfNumber.Create(pdfTop));
        }

        private protected override Destination CreateBlank(MergeDocumentsData data)
        {
            return new DestinationFitH((IPdfArray?)null);
        }

        //PDF32000 12.3.2.2:
        private protected override void NormalizeCoordinates()
        {
            // Index 2 holds top, the only vertical operand.
            NormalizeValueAt(2);
        }

        /// <summary>
        /// Gets the top edge.
        /// </summary>
        public float? Top => GetDisplayValue(2);

        /// <summary>
        /// Gets the top edge, in PDF coordinates.
        /// </summary>
        public float? PdfTop => GetNativeValue(2);
    }

    //PDF32000 12.3.2.2 FitV
    public class DestinationFitV : Destination
    {
        internal DestinationFitV(IPdfArray array)
            : base(array)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DestinationFitV class.
        /// </summary>
        /// <param name="pageIndex">The index of target page</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        public DestinationFitV(int pageIndex, float? left = null)
            : base(3, PdfName.Std.FitV, pageIndex)
        {
            // FitV's only operand is horizontal, so FitV needs no coordinate normalization.
            m_Array.Set(2, PdfNumber.Create(left));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationFitV class.
        /// </summary>
        /// <param name="page">The target page</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        public DestinationFitV(Page page, float? left = null)
            : base(3, PdfName.Std.FitV, page)
        {
            m_Array.Set(2, PdfNumber.Create(left));
        }
        /// <summary>
        /// Initializes a new instance of the DestinationFitV class.
        /// </summary>
        /// <param name="structElement">The target structure element.</param>
        /// <param name="left">The left edge, null to leave unchanged</param>
        public DestinationFitV(StructElement structElement, float? left = null)
            : base(3, PdfName.Std.FitV, structElement)
        {
            m_Array.Set(2, PdfNumber.Create(left));
        }
        private protected override Destination CreateBlank(MergeDocumentsData data)
        {
            return new DestinationFitV((IPdfArray?)null);
        }

        /// <summary>
        /// Gets the left edge.
        /// </summary>
        public float? Left => GetRawValue(2);
    }
}
