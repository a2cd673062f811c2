using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
    ///<exclude/>
    internal class FieldRunState
    {
        ///<exclude/>
        internal IDocumentPart Layout { get; set; }
        ///<exclude/>
        internal FieldFormatOptions FormatOptions { get; set; }
        ///<exclude/>
        internal ParagraphItem Range { get; set; }
        ///<exclude/>
        internal TextRun CurrentRun { get; set; }
        ///<exclude/>
        internal SectionLayout Cursor { get; set; }
        ///<exclude/>
        internal int Index { get; set; }
    }
}
