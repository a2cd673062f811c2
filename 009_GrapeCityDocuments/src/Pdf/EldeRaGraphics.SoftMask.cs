using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A soft mask of the graphics state (the SMask entry of an ExtGState): a mask dictionary, or
    /// <see cref="None"/>, which turns the mask off.
    /// </summary>
    public abstract class SoftMaskBase : PdfDictWrapper
    {
        /// <summary>No soft mask (SMask /None).</summary>
        public static readonly SoftMaskBase None = new NoSoftMask();

        internal SoftMaskBase(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>The value of the SMask entry.</summary>
        internal virtual IPdfObject SMaskEntry => m_PdfObject;

        private sealed class NoSoftMask : SoftMaskBase
        {
            public NoSoftMask() : base(null)
            {
            }

            internal override IPdfObject SMaskEntry => PdfName.Std.None;
        }
    }

    public partial class EldeRaGraphics
    {
        private static readonly PdfName s_ExtGState = PdfName.GetOrCreate("ExtGState");
        private static readonly PdfName s_SMask = PdfName.GetOrCreate("SMask");

        private SoftMaskBase m_SoftMask = SoftMaskBase.None;

        /// <summary>The graphics states used, by the resource names the content uses for them.</summary>
        private readonly List<KeyValuePair<PdfName, PdfDictObject>> m_ExtGStates = new List<KeyValuePair<PdfName, PdfDictObject>>();

        /// <summary>
        /// Gets or sets the soft mask of what is drawn from now on; <see cref="SoftMaskBase.None"/>
        /// (or null) turns it off. A change writes a graphics state with the mask (gs).
        /// </summary>
        public SoftMaskBase SoftMask
        {
            get => m_SoftMask;
            set
            {
                value = value ?? SoftMaskBase.None;
                if (ReferenceEquals(value, m_SoftMask))
                    return;
                m_SoftMask = value;
                WriteExtGState(s_SMask, value.SMaskEntry);
            }
        }

        /// <summary>The graphics states of the alphas written, by entry (ca or CA) and value, to use each once.</summary>
        private readonly Dictionary<(string, float), PdfName> m_AlphaStates = new Dictionary<(string, float), PdfName>();

        /// <summary>
        /// Writes a graphics state (gs) with one entry, made a resource of the content under the
        /// next free name (GS1, GS2...).
        /// </summary>
        private PdfName WriteExtGState(PdfName key, IPdfObject value)
        {
            var state = new PdfDictObject();
            state.Set(PdfName.Std.Type, s_ExtGState);
            state.Set(key, value);
            PdfName name;
            int n = m_ExtGStates.Count + 1;
            do
                name = PdfName.GetOrCreate("GS" + n++);
            while (m_ReservedNames != null && m_ReservedNames.Contains(name.AsString()));
            m_ExtGStates.Add(new KeyValuePair<PdfName, PdfDictObject>(name, state));
            WriteGs(name);
            return name;
        }

        private void WriteGs(PdfName name)
        {
            m_Writer.StartNewLine();
            m_Writer.WriteName(name);
            m_Writer.WriteOperator("gs");
        }

        /// <summary>
        /// Writes the alpha of what is filled (ca) or stroked (CA) next, until the enclosing Q; a
        /// graphics state of an alpha already written is used again.
        /// </summary>
        private void WriteAlpha(bool fill, float alpha)
        {
            var key = (fill ? "ca" : "CA", alpha);
            if (m_AlphaStates.TryGetValue(key, out var name))
                WriteGs(name);
            else
                m_AlphaStates[key] = WriteExtGState(PdfName.GetOrCreate(key.Item1), new PdfNumber(alpha));
        }

        /// <summary>
        /// Makes the ExtGState entry of the resources of the content: each graphics state used,
        /// under its name; null when there is none.
        /// </summary>
        internal PdfDict BuildExtGStateResources()
        {
            if (m_ExtGStates.Count == 0)
                return null;
            var states = new PdfDict();
            foreach (var kv in m_ExtGStates)
                states.Set(kv.Key, kv.Value);
            return states;
        }
    }
}
