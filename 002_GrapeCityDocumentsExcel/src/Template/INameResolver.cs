/*
 * Resolves a single name, or an array of names starting at an index, against a context and a
 * template node.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface INameResolver
    {
        cxh Resolve(string name);

        IReadOnlyList<IValueHolder> ResolveAll(string[] names, int index, cxd context, ITemplateNode node);
    }
}
