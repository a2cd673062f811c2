/*
 * Named page item with a path and a read-only container sheet; it accepts a list of child items,
 * lays itself out on a sheet, and renders to a sheet with options, a flag and a CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface IPageItem
    {
        string Name { get; set; }

        string Path { get; set; }

        IWorksheet2 Container { get; }

        void Render(IWorksheet2 sheet, cda options, bool flag, CancellationToken cancellationToken);

        void AddChildren(System.Collections.Generic.IList<IPageItem> children);

        void Layout(IWorksheet2 sheet, dau layout);
    }
}
