using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The outline groups of a sheet axis (OutlineGroups, ISheet.Letters.cs: the top-level groups, each
    /// with its nested ones), as the public outline (ApiImplementations.cs RowGroupInfo/ColumnGroupInfo) lists
    /// them under the letter ak.
    /// </summary>
    internal partial interface ISheet
    {
        List<RowOutline> ak => OutlineGroups;
    }
}
