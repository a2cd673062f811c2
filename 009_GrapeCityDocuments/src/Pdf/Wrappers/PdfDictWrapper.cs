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

        /// <summary>True once the wrapper was set up from its dictionary (Load) or made ready anew.</summary>
        internal bool IsInitialized
        {
            get => (m_PdfFlags & FlagInitialized) != 0;
            set => m_PdfFlags = value ? m_PdfFlags | FlagInitialized : m_PdfFlags & ~FlagInitialized;
        }

        private const int FlagInitialized = 1 << 29;

        // Entry access for the wrappers' own code (calls without 'this.', which do not reach the
        // IPdfDict extension methods).

        private protected bool ContainsKey(PdfName key) => m_PdfObject.ContainsKey(key);

        private protected void Set(PdfName key, IPdfObject value) => m_PdfObject.Set(key, value);

        private protected T Get<T>(PdfName key, bool silent = true) where T : class, IPdfObject => m_PdfObject.Get<T>(key, silent);

        private protected bool TryGet<T>(PdfName key, out T value, bool silent = true) where T : class, IPdfObject => m_PdfObject.TryGet(key, out value, silent);

        /// <summary>An int entry; 0 when there is none.</summary>
        private protected int GetInt(PdfName key) => m_PdfObject.GetInt(key, 0);

        /// <summary>The text of a name entry; null when there is none.</summary>
        private protected string GetName(PdfName key) => m_PdfObject.GetName(key)?.AsString();

        /// <summary>Sets a name entry; null or empty removes it.</summary>
        private protected void SetNameNotEmpty(PdfName key, string value) => m_PdfObject.SetName(key, string.IsNullOrEmpty(value) ? null : value);

        private protected string GetString(PdfName key) => m_PdfObject.GetString(key);

        /// <summary>The bytes of a string entry; null when there is none.</summary>
        private protected byte[] GetPdfStringBytes(PdfName key) => m_PdfObject.Get<PdfString>(key)?.Bytes;

        /// <summary>Sets a string entry from bytes; null removes it.</summary>
        private protected void SetPdfStringBytes(PdfName key, byte[] value) => m_PdfObject.Set(key, value == null ? null : new PdfString(value));

        /// <summary>The items of an array entry that are of type T (null when the entry is missing).</summary>
        internal T[] GetArray<T>(PdfName key, bool silent) where T : class, IPdfObject
        {
            if (!(m_PdfObject.Get<IPdfArray>(key, silent) is IPdfArray array))
                return null;
            var result = new System.Collections.Generic.List<T>(array.Array.Count);
            foreach (var item in array.Array)
                if (item.Resolve() is T value)
                    result.Add(value);
            return result.ToArray();
        }

        /// <summary>The numbers of an array entry; false when it is missing or holds something else.</summary>
        internal bool TryGetIntArray(PdfName key, out long[] values, bool silent)
        {
            values = null;
            if (!(m_PdfObject.Get<IPdfArray>(key, silent) is IPdfArray array))
                return false;
            var result = new long[array.Array.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!(array.Array[i].Resolve() is IPdfNumber n))
                    return false;
                result[i] = (long)n.Number;
            }
            values = result;
            return true;
        }

        /// <summary>Sets a text entry; null or empty text removes it.</summary>
        internal void SetStringNotEmpty(PdfName key, string value) => m_PdfObject.SetString(key, string.IsNullOrEmpty(value) ? null : value);

        internal PdfDateTime? GetPdfDateTime(PdfName key) => m_PdfObject.GetPdfDateTime(key, null);

        internal void SetPdfDateTime(PdfName key, PdfDateTime? value) => m_PdfObject.SetPdfDateTime(key, value, null);

        /// <summary>The decoded data when the wrapped object is a stream; null else.</summary>
        internal System.IO.Stream GetPdfStream() => (m_PdfObject as PdfStreamObjectBase)?.GetStream();

        /// <summary>
        /// Makes the wrapped object a stream of the given data (read from its start), keeping the
        /// entries of its dictionary but those of the data it had (Length, Filter, DecodeParms).
        /// </summary>
        internal void SetPdfStream(System.IO.Stream stream)
        {
            var target = AsStreamPdfObject();
            target.SetData(stream);
            m_PdfObject = target;
        }

        /// <summary>Makes the wrapped object a stream whose data the content object builds.</summary>
        internal void SetImpl(PdfStreamContent impl)
        {
            var target = AsStreamPdfObject();
            target.Impl = impl;
            target.Changed = true;
            m_PdfObject = target;
        }

        private StreamPdfObject AsStreamPdfObject()
        {
            if (m_PdfObject is StreamPdfObject existing)
                return existing;
            var target = new StreamPdfObject();
            if (m_PdfObject != null)
            {
                foreach (var kv in m_PdfObject.Dict)
                {
                    if (kv.Key != PdfName.Std.Length && kv.Key != PdfName.Std.Filter && kv.Key != PdfName.Std.DecodeParms)
                        target.Dict[kv.Key] = kv.Value;
                }
                target.ObjID = m_PdfObject.ObjID;
                if (m_PdfObject is PdfDict d)
                    target.EncryptionStreamType = d.EncryptionStreamType;
            }
            return target;
        }

        /// <summary>A dictionary without entries is not written (a stream always is).</summary>
        internal override bool Empty => m_PdfObject == null || (!(m_PdfObject is PdfStreamObjectBase) && m_PdfObject.Dict.Count == 0);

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
    public partial class PdfArrayWrapper : PdfWrapperBase, IPdfArray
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
