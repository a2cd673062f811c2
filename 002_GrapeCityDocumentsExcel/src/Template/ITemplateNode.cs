/*
 * Enumerable template node linked through settable Previous and Next, with a name-resolving Source
 * and settable Metadata.
 */
using System.Collections;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface ITemplateNode : IEnumerable
    {
        INameResolver Source { get; }

        bool IsSameAs(ITemplateNode other);

        ITemplateNode Previous { get; set; }

        ITemplateNode Next { get; set; }

        ICoreHost Metadata { get; set; }
    }
}
