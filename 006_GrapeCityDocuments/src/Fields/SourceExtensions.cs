/*
 * Gives a field part's range: a complex field spans from its begin character's content start to
 * its end character's content end, a simple field uses its own range, and other parts throw
 * NotSupportedException.
 */
using System;

using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal static class SourceExtensions
    {
        public static Range GetRange(this IDocumentPart part)
        {
            if (part is ComplexField complexField) return new Range(complexField.ParentBody, complexField.BeginChar.ParentContent.Start, complexField.EndChar.ParentContent.End);
            else
            {
                if (part is SimpleField simpleField) return simpleField.GetRange();
            }
            throw new NotSupportedException();
        }
    }
}
