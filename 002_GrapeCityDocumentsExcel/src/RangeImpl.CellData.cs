using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    using AutoIoCellStyle = GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle;

    /// <summary>
    /// The range's cell data beside values and formats, in the sheet's cell layers (Worksheet2):
    /// the cell type (CellTypes), the binding path (CellTexts), the default value (the sheet's
    /// default-data layer, SetCellOrigin/SetRangesObject), the cell options of the SJS style
    /// (CellStyles: watermark, padding, label options, decoration, background image), standard
    /// sizes and the ignored error checks. A read gives the first cell's, a write goes to every
    /// cell of the areas (merged into each area's own options).
    /// </summary>
    internal partial class RangeImpl
    {
        // ---- cell type and control ----

        /// <summary>The first cell's cell type (its own, its row's or its column's), wrapped by its kind.</summary>
        public BaseCellType CellType
        {
            get
            {
                AutoIoCellStyle style = this.Core.CellTypes.a(this.Row, this.Column, false);
                return style == null ? null : WrapCellType(style);
            }
            set
            {
                AutoIoCellStyle style = StyleOfCellType(value);
                SheetShiftBase<AutoIoCellStyle> layer = this.Core.CellTypes;
                foreach (CellRange5 area in this.areas)
                {
                    this.LayerOf(layer, area).Add(this.LayerArea(area), style);
                }
                this.j();
            }
        }

        /// <summary>The cell type object of a stored cell type style, by its type name (as the sheet's own CellType reads it).</summary>
        internal static BaseCellType WrapCellType(AutoIoCellStyle style)
        {
            switch (style.TypeName)
            {
                case "5":
                    return new CheckBoxCellType(style);
                case "6":
                    return new ButtonCellType(style);
                case "7":
                    return new ComboBoxCellType(style);
                case "8":
                    return new HyperLinkCellType(style);
                case "12":
                    return new CheckBoxListCellType(style);
                case "16":
                    return new RangeTemplateCellType(style);
                default:
                    return new JsonCellType(style);
            }
        }

        /// <summary>The style a cell type object keeps (null for none or an unknown kind).</summary>
        internal static AutoIoCellStyle StyleOfCellType(BaseCellType cellType)
        {
            if (cellType is CheckBoxCellType)
            {
                return ((CheckBoxCellType)cellType).Style;
            }
            if (cellType is ButtonCellType)
            {
                return ((ButtonCellType)cellType).Style;
            }
            if (cellType is HyperLinkCellType)
            {
                return ((HyperLinkCellType)cellType).Style;
            }
            if (cellType is ComboBoxCellType)
            {
                return ((ComboBoxCellType)cellType).Style;
            }
            if (cellType is JsonCellType)
            {
                return ((JsonCellType)cellType).Style;
            }
            if (cellType is RangeTemplateCellType)
            {
                return ((RangeTemplateCellType)cellType).CellStyle;
            }
            if (cellType is CheckBoxListCellType)
            {
                return ((CheckBoxListCellType)cellType).CellStyle;
            }
            return null;
        }

        /// <summary>The in-cell controls (check boxes, buttons, ...) of the range's cells.</summary>
        public ICellControl CellControl => new CellControl(this.sheet, this.areas, this.scope, this.RowCount, this.ColumnCount);

        /// <summary>The layer of whole rows, whole columns or single cells an area of the range writes to.</summary>
        private CellGrid2<T> LayerOf<T>(SheetShiftBase<T> layer, CellRange5 area)
        {
            if (this.scope == SelectionScope.Row || area.IsEntireRow && !area.IsEntireColumn)
            {
                return layer.f;
            }
            if (this.scope == SelectionScope.Column || area.IsEntireColumn && !area.IsEntireRow)
            {
                return layer.g;
            }
            return layer.e;
        }

        /// <summary>An area as its layer keeps it: rows in column 0, columns in row 0.</summary>
        private CellRange5 LayerArea(CellRange5 area)
        {
            if (this.scope == SelectionScope.Row || area.IsEntireRow && !area.IsEntireColumn)
            {
                return new CellRange5(area.Row, 0, area.RowCount, 1);
            }
            if (this.scope == SelectionScope.Column || area.IsEntireColumn && !area.IsEntireRow)
            {
                return new CellRange5(0, area.Column, 1, area.ColumnCount);
            }
            return area;
        }

        // ---- binding path and default value ----

        /// <summary>The first cell's binding path (the field of the sheet's data source the cell shows).</summary>
        public string BindingPath
        {
            get { return this.Core.CellTexts.a(this.Row, this.Column, false); }
            set
            {
                SheetShiftBase<string> layer = this.Core.CellTexts;
                foreach (CellRange5 area in this.areas)
                {
                    this.LayerOf(layer, area).Add(this.LayerArea(area), value);
                }
                this.j();
            }
        }

        /// <summary>
        /// The first cell's default value (the sheet's default-data layer: shown while the cell
        /// holds nothing else); set: every cell of the areas.
        /// </summary>
        public object DefaultValue
        {
            get { return this.Core.GetCellObject(this.Row, this.Column, false); }
            set
            {
                this.Core.SetRangesObject(this.areas, value, false, true);
                this.j();
            }
        }

        /// <summary>The picture the first cell holds as its value; set: every cell of the areas.</summary>
        public CellPicture CellPicture
        {
            get { return this.Core.GetCellValue(this.Row, this.Column, false, false) as CellPicture; }
            set
            {
                this.Core.SetRangesValueObject(this.areas, value, false, true);
                this.j();
            }
        }

        // ---- the SJS cell options ----

        private CellStyleOptions FirstOptions => this.Core.CellStyles.a(this.Row, this.Column, false);

        /// <summary>
        /// Changes the cell options of every area: each area's options (its top-left cell's, or new
        /// ones) copied, changed and given back to the area.
        /// </summary>
        private void SetOptions(Action<CellStyleOptions> change)
        {
            SheetShiftBase<CellStyleOptions> layer = this.Core.CellStyles;
            foreach (CellRange5 area in this.areas)
            {
                CellStyleOptions current = layer.a(area.Row, area.Column, false);
                CellStyleOptions options = current != null ? (CellStyleOptions)current.Clone() : new CellStyleOptions();
                change(options);
                this.LayerOf(layer, area).Add(this.LayerArea(area), options);
            }
            this.j();
        }

        public string Watermark
        {
            get { return this.FirstOptions?.WaterMark; }
            set { this.SetOptions(o => o.WaterMark = value); }
        }

        /// <summary>The first cell's padding (null when it has none); set: every cell of the areas.</summary>
        public ICellPadding CellPadding
        {
            get
            {
                string text = this.FirstOptions?.CellPadding;
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }
                CellPadding padding = new CellPadding(0);
                padding.Padding = PaddingParser.b(text);
                return padding;
            }
            set
            {
                string text = null;
                if (value != null)
                {
                    text = value is CellPadding own && own.Padding != null
                        ? own.Padding.ToString()
                        : new CellPadding(value.Top, value.Right, value.Bottom, value.Left).Padding.ToString();
                }
                this.SetOptions(o => o.CellPadding = text);
            }
        }

        /// <summary>
        /// The label options of the first cell (a watermark's label shown when the cell has a
        /// value); made for the areas' cells on first use, so the facade's changes stay with them.
        /// </summary>
        public ILabelOptions LabelOptions
        {
            get
            {
                CellStyleOptions first = this.FirstOptions;
                if (first == null || first.LabelData == null)
                {
                    AutoIo.WorksheetStyles.LabelOptions created = new AutoIo.WorksheetStyles.LabelOptions();
                    this.SetOptions(o => o.LabelData = created);
                    first = this.FirstOptions;
                }
                return new LabelOptions(first.LabelData, this);
            }
        }

        /// <summary>The first cell's decoration (corner fold and icons; null when it has none); set: every cell of the areas.</summary>
        public ICellDecoration Decoration
        {
            get
            {
                List<BorderSource> decorations = this.FirstOptions?.Decorations;
                return decorations == null || decorations.Count == 0 ? null : new CellDecoration(decorations[0]);
            }
            set
            {
                CellDecoration own = value as CellDecoration;
                if (value != null && own == null)
                {
                    own = new CellDecoration(value.CornerFold, value.Icons);
                }
                this.SetOptions(o => o.Decorations = own == null ? null : new List<BorderSource> { own.style });
            }
        }

        /// <summary>The first cell's background image bytes (from the image source it keeps, a data URI); set: every cell of the areas.</summary>
        public byte[] BackgroundImage
        {
            get
            {
                string source = this.FirstOptions?.BackgroundImage?.Source;
                if (string.IsNullOrEmpty(source))
                {
                    return null;
                }
                int comma = source.LastIndexOf(',');
                try
                {
                    return Convert.FromBase64String(source.Substring(comma + 1));
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            set
            {
                this.SetOptions(o =>
                {
                    if (value == null)
                    {
                        o.BackgroundImage = null;
                        return;
                    }
                    BackgroundImage image = o.BackgroundImage ?? new BackgroundImage();
                    image.SetSource(ImageDataUris.ToDataUri(value, ImageDataUris.DetectImageFormat(value)));
                    o.BackgroundImage = image;
                });
            }
        }

        public BackgroundImageLayout BackgroundImageLayout
        {
            get { return this.FirstOptions != null ? this.FirstOptions.ImageLayout : default(BackgroundImageLayout); }
            set { this.SetOptions(o => o.ImageLayout = value); }
        }

        // ---- standard sizes ----

        /// <summary>
        /// Whether every column of the first area has the sheet's standard width; set true: gives
        /// them that width (false names no width to give, so the columns keep theirs).
        /// </summary>
        public bool UseStandardWidth
        {
            get
            {
                double standard = this.sheet.StandardWidth;
                for (int i = 0; i < this.ColumnCount; i++)
                {
                    if (Math.Abs(this.sheet.GetColumnWidth(this.Column + i) - standard) > 1e-6)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                if (value)
                {
                    this.sheet.SetColumnsWidth(this.areas, this.sheet.StandardWidth);
                    this.j();
                }
            }
        }

        /// <summary>
        /// Whether every row of the first area has the sheet's standard height; set true: gives
        /// them that height (false names no height to give, so the rows keep theirs).
        /// </summary>
        public bool UseStandardHeight
        {
            get
            {
                double standard = this.sheet.StandardHeight;
                for (int i = 0; i < this.RowCount; i++)
                {
                    if (Math.Abs(this.sheet.GetRowHeight(RenderTarget.Pdf, this.Row + i) - standard) > 1e-6)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                if (value)
                {
                    this.sheet.SetRowsHeightPixel(this.areas, this.sheet.StandardHeight * 96d / 72d);
                    this.j();
                }
            }
        }

        // ---- ignored error checks ----

        /// <summary>The error checks the first cell ignores; set: every cell of the areas.</summary>
        public IgnoredErrorType IgnoredError
        {
            get { return IgnoredErrorStore.Of(this.Core).Get(this.Row, this.Column); }
            set
            {
                IgnoredErrorStore.Of(this.Core).Set(this.areas, value);
                this.j();
            }
        }
    }

    /// <summary>
    /// The error checks a sheet's cells ignore (the ignoredErrors element of the sheet part): each
    /// range of cells with the checks it ignores, kept beside the sheet model.
    /// </summary>
    internal sealed class IgnoredErrorStore
    {
        private static readonly ConditionalWeakTable<IWorksheet2, IgnoredErrorStore> Stores = new ConditionalWeakTable<IWorksheet2, IgnoredErrorStore>();

        private readonly List<KeyValuePair<CellRange5, IgnoredErrorType>> items = new List<KeyValuePair<CellRange5, IgnoredErrorType>>();

        /// <summary>The store of a sheet (made on first use).</summary>
        public static IgnoredErrorStore Of(IWorksheet2 sheet)
        {
            return Stores.GetValue(sheet, s => new IgnoredErrorStore());
        }

        /// <summary>The ranges and the checks they ignore, in the order they were given.</summary>
        public IReadOnlyList<KeyValuePair<CellRange5, IgnoredErrorType>> Items => this.items;

        /// <summary>The checks a cell ignores (the last range given that holds it wins).</summary>
        public IgnoredErrorType Get(int row, int column)
        {
            for (int i = this.items.Count - 1; i >= 0; i--)
            {
                if (this.items[i].Key.ContainsCell(column, row))
                {
                    return this.items[i].Value;
                }
            }
            return IgnoredErrorType.None;
        }

        /// <summary>Gives the cells of the ranges the checks (None removes what they covered alone).</summary>
        public void Set(IEnumerable<CellRange5> ranges, IgnoredErrorType type)
        {
            foreach (CellRange5 range in ranges)
            {
                this.items.RemoveAll(item => range.ContainsRange(item.Key));
                if (type != IgnoredErrorType.None)
                {
                    this.items.Add(new KeyValuePair<CellRange5, IgnoredErrorType>(range, type));
                }
            }
        }
    }
}
