/*
 * Contract for a document element with dirty and locked flags, custom data, code and name, style
 * and switch lists, child IKindOwner elements, and update and layout calls that take
 * WordLayoutSettings.
 */
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal interface IDocumentPart
    {
        DocumentBase Document { get; }

        bool IsDirty { get; set; }

        bool Locked { get; set; }

        string CustomData { get; set; }

        string Code { get; set; }

        string Name { get; set; }

        InlineRichTextList Style { get; }

        FieldSwitchList Formatting { get; }

        List<IKindOwner> Elements { get; }

        bool CanUpdate { get; }

        void Update(WordLayoutSettings wlSettings);

        bool ArrangeLayout(WordLayoutSettings wlSettings);
    }
}
