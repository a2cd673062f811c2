using System;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.MarkedContent
{
    /// <summary>
    /// The tag of a marked-content sequence (PDF 32000-1, 14.6): a name, and properties written
    /// inline with BDC (or none, written with BMC).
    /// </summary>
    public abstract class TagBase
    {
        /// <summary>Initializes a tag with a name.</summary>
        protected TagBase(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A tag needs a name.", nameof(name));
            Name = name;
        }

        /// <summary>Gets the name of the tag (P, Span, Artifact...).</summary>
        public string Name { get; }

        /// <summary>The properties of the sequence, written inline with BDC; null for BMC.</summary>
        internal abstract PdfDict GetProperties();
    }

    /// <summary>A tag with no properties (BMC).</summary>
    public class TagSimple : TagBase
    {
        /// <summary>Initializes a tag with a name and no properties.</summary>
        public TagSimple(string name) : base(name)
        {
        }

        internal override PdfDict GetProperties() => null;
    }

    /// <summary>
    /// A tag with a marked-content identifier (MCID): the content it marks belongs to the structure
    /// element whose content items hold a <see cref="Structure.McidContentItemLink"/> with the same
    /// MCID on the same page.
    /// </summary>
    public class TagMcid : TagBase
    {
        /// <summary>Initializes a tag with a name and an MCID (unique on its page).</summary>
        public TagMcid(string name, int mcid) : base(name)
        {
            if (mcid < 0)
                throw new ArgumentOutOfRangeException(nameof(mcid));
            Mcid = mcid;
        }

        /// <summary>Gets the marked-content identifier.</summary>
        public int Mcid { get; }

        internal override PdfDict GetProperties()
        {
            var d = new PdfDict();
            d.Set(PdfName.Std.MCID, new PdfNumber(Mcid));
            return d;
        }
    }
}
