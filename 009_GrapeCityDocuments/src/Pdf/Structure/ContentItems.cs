using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>A content item of a structure element (an entry of its K that is not an element).</summary>
    public abstract class ContentItemBase
    {
        /// <summary>Gets or sets the page of the content; null for the element's default page.</summary>
        public Page Page { get; set; }

        /// <summary>The K entry for the item, for an element whose default page is the one given.</summary>
        internal abstract IPdfObject ToPdfObject(Page defaultPage);
    }

    /// <summary>
    /// A link to a marked-content sequence of a page by its MCID (an integer in K, or a marked
    /// content reference dictionary, MCR, for a page other than the element's).
    /// </summary>
    public class McidContentItemLink : ContentItemBase
    {
        internal static readonly PdfName s_MCR = PdfName.GetOrCreate("MCR");
        internal static readonly PdfName s_Pg = PdfName.GetOrCreate("Pg");

        /// <summary>Initializes a link to the sequence with this MCID on the element's page.</summary>
        public McidContentItemLink(int mcid)
        {
            Mcid = mcid;
        }

        /// <summary>Initializes a link to the sequence with this MCID on a page.</summary>
        public McidContentItemLink(int mcid, Page page) : this(mcid)
        {
            Page = page;
        }

        /// <summary>Gets the marked-content identifier.</summary>
        public int Mcid { get; }

        internal override IPdfObject ToPdfObject(Page defaultPage)
        {
            if (Page == null || ReferenceEquals(Page, defaultPage))
                return new PdfNumber(Mcid);
            var d = new PdfDict();
            d.Set(PdfName.Std.Type, s_MCR);
            // A page is written by reference only; a page dictionary that is not an indirect
            // object is left out rather than copied.
            if (Page.PdfObject is IPdfObject pg && pg.Indirect)
                d.Set(s_Pg, pg);
            d.Set(PdfName.Std.MCID, new PdfNumber(Mcid));
            return d;
        }
    }
}
