/*
 * Exposes GetCells, which returns a read-only list of value holders for a given context.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface ICellSource
    {
        IReadOnlyList<IValueHolder> GetCells(csu context);
    }
}
