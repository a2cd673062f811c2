/*
 * Turns a field's code into a name and segments through FieldRangeConverter, but returns at once
 * for a complex field whose code range is empty.
 */
using System;
using System.Linq;
using System.Text;

using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class FieldConversion
    {
        public static void ConvertFields(IDocumentPart part)
        {
            if (part is ComplexField complexField && !complexField.GetCodeRange().Any()) return;
            new RichTextBuilder.FieldRangeConverter(part).Convert(part);
        }
    }
}
