/*
 * Holds the upper-case keyword strings for the section, section-pages, page-count, page,
 * page-reference, SEQ, TC, TOC and time fields as constants; the class has no state or behavior.
 */
namespace GrapeCity.Documents.Fields
{
    internal class FieldKeywords
    {
        public const string SectionKeyword = "SECTION";
        public const string SectionPagesKeyword = "SECTIONPAGES";
        public const string NumPagesKeyword = "NUMPAGES";

        public const string PageKeyword = "PAGE";
        public const string PageRefKeyword = "PAGEREF";

        public const string SeqKeyword = "SEQ";

        public const string TcKeyword = "TC";

        public const string TocKeyword = "TOC";

        public const string TimeKeyword = "TIME";
    }
}
