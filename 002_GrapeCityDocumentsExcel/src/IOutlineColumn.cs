using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The outline column of a worksheet: the column that shows the rows' outline levels as an
    /// indented tree, with an expand or collapse indicator, a check box and an image per level.
    /// </summary>
    public interface IOutlineColumn
    {
        /// <summary>The column that shows the outline.</summary>
        int ColumnIndex { get; set; }

        bool ShowImage { get; set; }

        bool ShowCheckBox { get; set; }

        bool ShowIndicator { get; set; }

        int MaxLevel { get; set; }

        /// <summary>The images of the levels, the first for level 0.</summary>
        IList<ImageSource> Images { get; }

        ImageSource ExpandIndicator { get; set; }

        ImageSource CollapseIndicator { get; set; }

        /// <summary>Lays the outline out again after the rows changed.</summary>
        void Refresh();

        bool GetCheckStatus(int rowIndex);

        void SetCheckStatus(int rowIndex, bool value);

        bool GetCollapsed(int rowIndex);

        void SetCollapsed(int rowIndex, bool value);
    }
}
