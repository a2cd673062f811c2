using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The decoration of a cell: a folded corner and icons.
    /// </summary>
    public interface ICellDecoration
    {
        /// <summary>Gets the folded corner, or null.</summary>
        ICornerFold CornerFold { get; }

        /// <summary>Gets the icons, or null.</summary>
        IReadOnlyList<ICellDecorationIcon> Icons { get; }
    }
}
