using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Wrappers
{
    /// <summary>
    /// A wrapper over a dictionary; it can be used wherever a dictionary is expected.
    /// </summary>
    public class PdfDictWrapper : PdfWrapperBase, IPdfDict
    {
        private protected IPdfDict m_PdfObject;
        /// <summary>State bits of the wrapper; the subclasses give them their meaning.</summary>
        private protected int m_PdfFlags;

        internal PdfDictWrapper(IPdfDict pdfObject)
        {
            m_PdfObject = pdfObject;
        }

        public override IPdfObject PdfObject
        {
            get => m_PdfObject;
            internal set => m_PdfObject = (IPdfDict)value;
        }

        /// <summary>True once the wrapper has read its dictionary (the parts it keeps apart).</summary>
        internal bool IsParsed
        {
            get => (m_PdfFlags & FlagParsed) != 0;
            set => m_PdfFlags = value ? m_PdfFlags | FlagParsed : m_PdfFlags & ~FlagParsed;
        }

        /// <summary>The bit of m_PdfFlags that IsParsed keeps; subclasses use the lower bits.</summary>
        private const int FlagParsed = 1 << 30;

        /// <summary>Sets a text entry; null or empty text removes it.</summary>
        internal void SetStringNotEmpty(PdfName key, string value) => m_PdfObject.SetString(key, string.IsNullOrEmpty(value) ? null : value);

        internal PdfDateTime? GetPdfDateTime(PdfName key) => m_PdfObject.GetPdfDateTime(key, null);

        internal void SetPdfDateTime(PdfName key, PdfDateTime? value) => m_PdfObject.SetPdfDateTime(key, value, null);

        /// <summary>A dictionary without entries is not written.</summary>
        internal override bool Empty => m_PdfObject == null || m_PdfObject.Dict.Count == 0;

        IDictionary<PdfName, IPdfObject> IPdfDict.Dict => m_PdfObject.Dict;

        bool IPdfDict.Changed
        {
            get => m_PdfObject.Changed;
            set => m_PdfObject.Changed = value;
        }
    }

    /// <summary>
    /// A wrapper over an array; it can be used wherever an array is expected.
    /// </summary>
    public class PdfArrayWrapper : PdfWrapperBase, IPdfArray
    {
        private protected IPdfArray m_PdfObject;

        internal PdfArrayWrapper(IPdfArray pdfObject)
        {
            m_PdfObject = pdfObject;
        }

        public override IPdfObject PdfObject
        {
            get => m_PdfObject;
            internal set => m_PdfObject = (IPdfArray)value;
        }

        internal override bool Empty => m_PdfObject == null || m_PdfObject.Array.Count == 0;

        IList<IPdfObject> IPdfArray.Array => m_PdfObject.Array;

        bool IPdfArray.Changed
        {
            get => m_PdfObject.Changed;
            set => m_PdfObject.Changed = value;
        }

        bool IPdfArray.IsCollection => m_PdfObject.IsCollection;
    }
}
