using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A direct PDF dictionary (&lt;&lt; /Key value ... &gt;&gt;). Keys keep the order they were added in.
    /// </summary>
    public class PdfDict : PdfObjectBase, IPdfDict, IEnumerable<KeyValuePair<PdfName, IPdfObject>>
    {
        private readonly OrderedDictionary<PdfName, IPdfObject> m_Dict;
        private bool m_Changed;

        public PdfDict()
        {
            m_Dict = new OrderedDictionary<PdfName, IPdfObject>();
        }

        public PdfDict(int capacity)
        {
            m_Dict = new OrderedDictionary<PdfName, IPdfObject>(capacity);
        }

        /// <summary>A dictionary over the entries of another (a stream object made from the dictionary read for it).</summary>
        private protected PdfDict(PdfDict entries)
        {
            m_Dict = entries?.m_Dict ?? new OrderedDictionary<PdfName, IPdfObject>();
        }

        /// <summary>How the data of a stream with this dictionary is encrypted.</summary>
        public EncryptionStreamType EncryptionStreamType { get; set; }

        /// <summary>Builds a dictionary from alternating keys and values.</summary>
        public PdfDict(params IPdfObject[] keysAndValues)
            : this(keysAndValues.Length / 2)
        {
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                m_Dict[(PdfName)keysAndValues[i]] = keysAndValues[i + 1];
        }

        public IDictionary<PdfName, IPdfObject> Dict => m_Dict;

        public bool Changed
        {
            get => m_Changed;
            set => m_Changed = value;
        }

        public int Count => m_Dict.Count;

        public override bool Empty => false;

        public IPdfObject this[PdfName key]
        {
            get => m_Dict.TryGetValue(key, out var v) ? v : null;
            set
            {
                if (value == null)
                    m_Dict.Remove(key);
                else
                    m_Dict[key] = value;
                m_Changed = true;
            }
        }

        public void Set(PdfName key, IPdfObject value) => this[key] = value;

        public bool ContainsKey(PdfName key) => m_Dict.ContainsKey(key);

        public bool Remove(PdfName key)
        {
            if (!m_Dict.Remove(key))
                return false;
            m_Changed = true;
            return true;
        }

        /// <summary>
        /// A copy of the dictionary; with merge data the values are cloned for the target document,
        /// without it the copy shares its values.
        /// </summary>
        public PdfDict CloneDict(MergeDocumentsData data)
        {
            var result = new PdfDict(m_Dict.Count);
            foreach (var kv in m_Dict)
                result.m_Dict[kv.Key] = data == null || kv.Value == null ? kv.Value : kv.Value.CloneForMerge(data);
            return result;
        }

        /// <summary>
        /// Copies the entries of a dictionary for a merge; filter (when given) picks the entries kept.
        /// </summary>
        public static PdfDict CreateForMerge(IDictionary<PdfName, IPdfObject> source, MergeDocumentsData data, Func<PdfName, IPdfObject, bool> filter = null)
        {
            var result = new PdfDict(source.Count);
            foreach (var kv in source)
            {
                if (filter != null && !filter(kv.Key, kv.Value))
                    continue;
                result.m_Dict[kv.Key] = kv.Value == null ? null : kv.Value.CloneForMerge(data);
            }
            return result;
        }

        public override IPdfObject CloneForMerge(MergeDocumentsData data) => CloneDict(data);

        public override bool IsContentChanged(EldeRaDocument doc)
        {
            if (m_Changed)
                return true;
            foreach (var v in m_Dict.Values)
                if (v != null && !v.Indirect && v.IsContentChanged(doc))
                    return true;
            return false;
        }

        public override void ResetContentChanged(EldeRaDocument doc)
        {
            m_Changed = false;
            foreach (var v in m_Dict.Values)
                if (v != null && !v.Indirect)
                    v.ResetContentChanged(doc);
        }

        public override void Write(PdfStreamWriterBase w) => w.WriteDict(m_Dict);

        public IEnumerator<KeyValuePair<PdfName, IPdfObject>> GetEnumerator() => m_Dict.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Dict.GetEnumerator();
    }

    /// <summary>
    /// A dictionary that stands alone in the file as an indirect object ("N G obj &lt;&lt;...&gt;&gt; endobj").
    /// Where it is used, a reference is written.
    /// </summary>
    public class PdfDictObject : PdfObjectBase, IPdfDict
    {
        private PdfDict m_Dict;

        public PdfDictObject()
        {
            m_Dict = new PdfDict();
        }

        public PdfDictObject(PdfDict dict)
        {
            m_Dict = dict ?? new PdfDict();
        }

        public PdfDict Dict
        {
            get => m_Dict;
            set => m_Dict = value ?? new PdfDict();
        }

        IDictionary<PdfName, IPdfObject> IPdfDict.Dict => m_Dict.Dict;

        public bool Changed
        {
            get => m_Dict.Changed;
            set => m_Dict.Changed = value;
        }

        public override bool Indirect => true;

        public override IPdfObject CloneForMerge(MergeDocumentsData data)
        {
            if (data.TryGetMapped(this, out var mapped))
                return mapped;
            var copy = new PdfDictObject();
            data.RegisterMapping(this, copy);
            copy.m_Dict = m_Dict.CloneDict(data);
            return copy;
        }

        public override bool IsContentChanged(EldeRaDocument doc) => m_Dict.IsContentChanged(doc);

        public override void ResetContentChanged(EldeRaDocument doc) => m_Dict.ResetContentChanged(doc);

        public override void Write(PdfStreamWriterBase w) => w.WriteReference(this);

        public override void WriteIndirectObject(PdfDocStreamWriter w)
        {
            w.BeginObj(ObjID, true);
            m_Dict.Write(w);
            w.EndObj();
        }
    }
}
