using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The outline (grouping) of a worksheet's rows and columns: where the summary rows and
    /// columns stand, the groups of rows and of columns, and showing the outline down to a level.
    /// </summary>
    public interface IOutline
    {
        SummaryColumn SummaryColumn { get; set; }

        SummaryRow SummaryRow { get; set; }

        /// <summary>The outermost groups of rows (each knows its children).</summary>
        List<IGroupInfo> RowGroupInfo { get; }

        List<IGroupInfo> ColumnGroupInfo { get; }

        /// <summary>Shows the rows and columns down to the given levels and hides the deeper ones.</summary>
        void ShowLevels(int rowLevel = 0, int colLevel = 0);
    }

    /// <summary>
    /// A group of rows or columns of an outline: its first and last index, its level, whether it
    /// is collapsed, the group it lies in and the groups in it.
    /// </summary>
    public interface IGroupInfo
    {
        int StartIndex { get; }

        int EndIndex { get; }

        int Level { get; }

        bool IsCollapsed { get; }

        IGroupInfo Parent { get; }

        List<IGroupInfo> Children { get; }

        void Collapse();

        void Expand();
    }
}
