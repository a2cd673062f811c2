using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the CellType that contains a list of check boxes.
    /// </summary>
    public class CheckBoxListCellType : BaseCellType
    {
        private AutoIo.Styles.CellStyle _properties;
        internal CheckBoxListCellType(AutoIo.Styles.CellStyle properties)
        {
            _properties = properties;
        }
        internal AutoIo.Styles.CellStyle CellStyle
        {
            get
            {
                if (_properties == null)
                {
                    // Created lazily with cell type kind "12", so a new instance writes its
                    // settings into one style object.
                    _properties = new AutoIo.Styles.CellStyle() { bh = "12" };
                }
                return _properties;
            }
        }
        /// <summary>
        /// Initializes a new instance of the CheckBoxListCellType class.
        /// </summary>
        public CheckBoxListCellType()
        {

        }
        /// <summary>
        /// Represents the List<SelectFieldItem> that is the list of check boxes to be displayed in the corresponding cell.
        /// </summary>
        public IList<SelectFieldItem> Items
        {
            // Items are read from the shared style, so changes to the list are stored there.
            get { return CellStyle.GetSelectItems(); }
        }
        /// <summary>
        /// Represents the CellTypeDirection that indicates whether the check boxes are displayed in a horizontal or vertical direction.
        /// </summary>
        public CellTypeDirection Direction
        {
            get
            {
                // An unset value reads as Horizontal.
                if (!CellStyle.Direction.HasValue)
                {
                    return CellTypeDirection.Horizontal;
                }
                return (CellTypeDirection)CellStyle.Direction.Value;
            }
            set
            {
                CellStyle.Direction = (int)value;
            }
        }
        /// <summary>
        /// Represents a bool that indicates whether the check boxes are displayed with a flow layout or not.
        /// </summary>
        public bool IsFlowLayout
        {
            get
            {
                if (!CellStyle.IsFlowLayout.HasValue)
                {
                    // An unset value reads as true.
                    return true;
                }
                return CellStyle.IsFlowLayout.Value;
            }
            set
            {
                CellStyle.IsFlowLayout = value;
            }
        }
        /// <summary>
        /// Represents the CellTypeTextAlign that indicates whether the Check box and the text are together on the left or right side of column.
        /// </summary>
        public CellTypeTextAlign TextAlign
        {
            get
            {
                if (!CellStyle.TextAlign.HasValue)
                {
                    return CellTypeTextAlign.Right;
                }
                return (CellTypeTextAlign)CellStyle.TextAlign.Value;
            }
            set
            {
                CellStyle.TextAlign = (int)value;
            }
        }
        /// <summary>
        /// Represents the maximum number of rows.
        /// </summary>
        public int MaxRowCount
        {
            get
            {
                if (!CellStyle.MaxRowCount.HasValue)
                {
                    // An unset value reads as 1; the value is stored as a double.
                    return 1;
                }
                return Convert.ToInt32(CellStyle.MaxRowCount.Value);
            }
            set
            {
                CellStyle.MaxRowCount = (double)value;
            }
        }
        /// <summary>
        /// Represents the maximum number of columns.
        /// </summary>
        public int MaxColumnCount
        {
            get
            {
                if (!CellStyle.MaxColumnCount.HasValue)
                {
                    return 1;
                }
                return Convert.ToInt32(CellStyle.MaxColumnCount.Value);
            }
            set
            {
                CellStyle.MaxColumnCount = (double)value;
            }
        }
        /// <summary>
        /// Represents the space between horizontal elements.
        /// </summary>
        public int HorizontalSpacing
        {
            get
            {
                // Both spacings share one spacing object; an unset value reads as 20.
                if (CellStyle.ItemSpacing == null || !CellStyle.ItemSpacing.Horizontal.HasValue)
                {
                    return 20;
                }
                return Convert.ToInt32(CellStyle.ItemSpacing.Horizontal.Value);
            }
            set
            {
                // Created on the first write of either spacing.
                if (CellStyle.ItemSpacing == null)
                {
                    CellStyle.ItemSpacing = new CellTypeSpacing();
                }
                CellStyle.ItemSpacing.Horizontal = (double)value;
            }
        }
        /// <summary>
        /// Represents the space between vertical elements.
        /// </summary>
        public int VerticalSpacing
        {
            get
            {
                if (CellStyle.ItemSpacing == null || !CellStyle.ItemSpacing.Vertical.HasValue)
                {
                    return 20;
                }
                return Convert.ToInt32(CellStyle.ItemSpacing.Vertical.Value);
            }
            set
            {
                if (CellStyle.ItemSpacing == null)
                {
                    CellStyle.ItemSpacing = new CellTypeSpacing();
                }
                CellStyle.ItemSpacing.Vertical = (double)value;
            }
        }
        /// <summary>
        /// Represents the size of the check box.
        /// </summary>
        public int BoxSize
        {
            get
            {
                // Reads 12 when no size is set or when auto size is on.
                if (CellStyle.BoxSize == null || AutoBoxSize)
                {
                    return 12;
                }
                return Convert.ToInt32(BoxSizeInfo.GetWrittenValue(CellStyle.BoxSize));
            }
            set
            {
                // Zero or a negative size is ignored and the previous setting stays.
                if (value > 0)
                {
                    CellStyle.BoxSize = new BoxSizeInfo() { c = (double)value };
                    // Clears the auto flag on the new size object.
                    AutoBoxSize = false;
                }

            }
        }
        /// <summary>
        /// Represents a bool that indicates whether the Check box is auto size
        /// </summary>
        public bool AutoBoxSize
        {
            // Auto means the size object holds the text "auto"; a numeric size has no text.
            get { return CellStyle.BoxSize != null && CellStyle.BoxSize.d == "auto"; }
            set
            {
                if (value == true)
                {
                    CellStyle.BoxSize = new BoxSizeInfo() { d = "auto" };
                }
                else
                {
                    // Turning auto off clears only the flag; the earlier size object stays and is
                    // used if it holds a number.
                    if (CellStyle.BoxSize != null)
                        CellStyle.BoxSize.d = null;
                }
            }
        }
    }
}
