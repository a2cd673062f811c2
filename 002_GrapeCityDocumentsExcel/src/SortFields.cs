using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sort fields of a sort (SortFieldCollection makes them by the kind of their sort
    /// condition, SortFieldData): each gives the sheet's sorter its sort state (the key range, the
    /// order, and what it sorts on: values in a custom order, a cell fill or font colour of a
    /// differential format, an icon of an icon set).
    /// </summary>
    public class ValueSortField : SortFieldBase, IValueSortField
    {
        internal ValueSortField(SortFieldData data, WorksheetImpl sheet)
        {
            this.fieldData = data;
            this.sheet = sheet;
        }

        /// <summary>A field that sorts by the values of the key's cells (a column of the sorted range, or a row for a sort by rows).</summary>
        public ValueSortField(IRange key, SortOrder sortOrder = SortOrder.Ascending)
            : this(new SortFieldData { Range = ((RangeImpl)key).CellRanges[0], Type = SortOnType.Values, IsDescending = sortOrder == SortOrder.Descending }, ((RangeImpl)key).OwnerSheet)
        {
        }

        public override SortOnType SortOn => SortOnType.Values;

        public SortOrder SortOrder
        {
            get { return this.FieldData.IsDescending ? SortOrder.Descending : SortOrder.Ascending; }
            set { this.FieldData.IsDescending = value == SortOrder.Descending; }
        }

        /// <summary>The texts of a custom order (a custom list), first to last; null for the plain order.</summary>
        public string[] CustomOrder
        {
            get { return this.FieldData.CustomList; }
            set { this.FieldData.CustomList = value; }
        }

        internal override SortState GetSortCondition()
        {
            SortState state = SortFieldStates.Make(this.FieldData, SortOnType.Values);
            if (this.FieldData.CustomList != null)
            {
                state.CustomOrder = this.FieldData.CustomList.Cast<object>().ToList();
            }
            return state;
        }
    }

    /// <summary>A sort field that puts the cells of one fill colour (its differential format's fill) first or last.</summary>
    public class CellColorSortField : SortFieldBase
    {
        internal CellColorSortField(SortFieldData data, WorksheetImpl sheet)
        {
            this.fieldData = data;
            this.sheet = sheet;
        }

        public override SortOnType SortOn => SortOnType.CellColor;

        public SortOrder SortOrder
        {
            get { return this.FieldData.IsDescending ? SortOrder.Descending : SortOrder.Ascending; }
            set { this.FieldData.IsDescending = value == SortOrder.Descending; }
        }

        internal override SortState GetSortCondition()
        {
            SortState state = SortFieldStates.Make(this.FieldData, SortOnType.CellColor);
            CellFormat4 format = SortFieldStates.Differential(this.sheet, this.FieldData.DxfId);
            if (format != null)
            {
                state.Style = format.Fill;
            }
            return state;
        }
    }

    /// <summary>A sort field that puts the cells of one font colour (its differential format's font colour) first or last.</summary>
    public class FontColorSortField : SortFieldBase
    {
        internal FontColorSortField(SortFieldData data, WorksheetImpl sheet)
        {
            this.fieldData = data;
            this.sheet = sheet;
        }

        public override SortOnType SortOn => SortOnType.FontColor;

        public SortOrder SortOrder
        {
            get { return this.FieldData.IsDescending ? SortOrder.Descending : SortOrder.Ascending; }
            set { this.FieldData.IsDescending = value == SortOrder.Descending; }
        }

        internal override SortState GetSortCondition()
        {
            SortState state = SortFieldStates.Make(this.FieldData, SortOnType.FontColor);
            CellFormat4 format = SortFieldStates.Differential(this.sheet, this.FieldData.DxfId);
            if (format != null && format.Font != null)
            {
                state.CustomList = this.sheet.ParentWorkbook.GetModelStyle(format.Font.Color);
            }
            return state;
        }
    }

    /// <summary>A sort field that puts the cells showing one icon of an icon set first or last.</summary>
    public class IconSortField : SortFieldBase
    {
        internal IconSortField(SortFieldData data, WorksheetImpl sheet)
        {
            this.fieldData = data;
            this.sheet = sheet;
        }

        public override SortOnType SortOn => SortOnType.CellIcon;

        public SortOrder SortOrder
        {
            get { return this.FieldData.IsDescending ? SortOrder.Descending : SortOrder.Ascending; }
            set { this.FieldData.IsDescending = value == SortOrder.Descending; }
        }

        internal override SortState GetSortCondition()
        {
            SortState state = SortFieldStates.Make(this.FieldData, SortOnType.CellIcon);
            state.IconCriterion = new IconSetSpec { Icon = this.FieldData.IconSet, IconIndex = this.FieldData.IconId };
            return state;
        }
    }

    /// <summary>The parts the sort fields' sort states share.</summary>
    internal static class SortFieldStates
    {
        /// <summary>A sort state over the field's key range and order, sorting on the kind.</summary>
        public static SortState Make(SortFieldData data, SortOnType kind)
        {
            SortState state = new SortState();
            state.Range = data.Range;
            state.Condition = data;
            state.SortOn = kind;
            return state;
        }

        /// <summary>The workbook's differential format at an index (the dxfs of the styles part); null for none.</summary>
        public static CellFormat4 Differential(WorksheetImpl sheet, int index)
        {
            if (index < 0)
            {
                return null;
            }
            return ((Worksheet2)sheet.SheetDataAccess).Book.Events.sr.GetStyleAt(index);
        }
    }
}
