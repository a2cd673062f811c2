using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A template cell's style as a cell type: the template writer makes one per output cell
    /// (CreateCellType) and keeps it in the target sheet's per-cell layer (Worksheet2.RowStyles).
    /// Each such cell type is a named field: Name (the writer's Kind) is made unique in the book
    /// (Worksheet3.ResolveKind, over Worksheet2.MakeUniqueName: "field 1", "field 2", ... when the
    /// style names none), and Value is the cell's value as the field holds it. Name and Value are
    /// keys of the style like its other properties, so the style text of a template cell can set
    /// them ("name: Total") and the sheet's shared table keeps apart cells that differ in them.
    /// </summary>
    internal partial class CellFormat2
    {
        public static readonly PropertyKey NameProperty = PropertyKey.Define("Name", null, typeof(string), typeof(CellFormat2));
        public static readonly PropertyKey ValueProperty = PropertyKey.Define("Value", null, typeof(string), typeof(CellFormat2));

        private FontStyle2 font;

        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>The field's name, as the template writer resolves it against the target sheet.</summary>
        public string Kind
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>The cell's value as the field holds it: a logical for a check box, else the cell's text.</summary>
        public object Value
        {
            get { return GetValue<object>(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The font of the field's text (visible, 9 points, black until set).</summary>
        public FontStyle2 Font
        {
            get
            {
                if (this.font == null)
                {
                    this.font = new FontStyle2();
                }
                return this.font;
            }
            set { this.font = value; }
        }

        /// <summary>
        /// A new cell type derived from this style, with a copy of its properties and its font. Its
        /// kind comes from the style's CellType, read as the id the sheet's cell types name their
        /// kinds with: 5 a check box (BoolCellFormat), 19 a file upload (ImageCellFormat), 7 a combo
        /// box and 11, 12, 13 the radio button, check box and button lists (ListCellFormat; the radio
        /// button and check box lists with an on/off item type as Inner); any other id a plain field.
        /// A value the style gives reads as a logical for a check box.
        /// </summary>
        public CellFormat2 CreateCellType()
        {
            DerivedCellFormat cellType;
            switch (this.CellType)
            {
                case 5:
                    cellType = new BoolCellFormat();
                    break;
                case 19:
                    cellType = new ImageCellFormat();
                    break;
                case 7:
                case 13:
                    cellType = new ListCellFormat();
                    break;
                case 11:
                case 12:
                    cellType = new ListCellFormat { Inner = new BoolCellFormat { Parent = this } };
                    break;
                default:
                    cellType = new DerivedCellFormat();
                    break;
            }
            cellType.Parent = this;
            foreach (KeyValuePair<PropertyKey, object> entry in this.Properties)
            {
                object value = entry.Value is System.ICloneable cloneable ? cloneable.Clone() : entry.Value;
                cellType.SetValue(entry.Key, value);
            }
            cellType.font = this.font;
            bool flag;
            if (cellType is BoolCellFormat && cellType.Value is string text && bool.TryParse(text, out flag))
            {
                cellType.Value = flag;
            }
            return cellType;
        }
    }

    /// <summary>A cell type made from a template style (CellFormat2.CreateCellType): Parent is that style.</summary>
    internal class DerivedCellFormat : CellFormat2
    {
        public new CellFormat2 Parent { get; set; }
    }

    /// <summary>A check box field: its Value is a logical.</summary>
    internal class BoolCellFormat : DerivedCellFormat
    {
    }

    /// <summary>A file upload field: it holds a picture, so its Value is not taken from the cell's text.</summary>
    internal class ImageCellFormat : DerivedCellFormat
    {
    }

    /// <summary>
    /// A list field (combo box, radio button, check box or button list): Text is the cell's text,
    /// Inner the cell type of its items where they have one (a named field of its own).
    /// </summary>
    internal class ListCellFormat : DerivedCellFormat
    {
        public static readonly PropertyKey TextProperty = PropertyKey.Define("Text", null, typeof(string), typeof(ListCellFormat));
        public static readonly PropertyKey InnerProperty = PropertyKey.Define("Inner", null, typeof(CellFormat2), typeof(ListCellFormat));

        public string Text
        {
            get { return GetValue<string>(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public CellFormat2 Inner
        {
            get { return GetValue<CellFormat2>(InnerProperty); }
            set { SetValue(InnerProperty, value); }
        }
    }

    /// <summary>The names of the fields (cell types) of a sheet's cells.</summary>
    internal static class CellTypeNames
    {
        /// <summary>The name made unique among the fields of the sheet's book ("field 1" ... for none).</summary>
        public static string ResolveKind(this Worksheet3 sheet, string kind)
        {
            return ((Worksheet2)sheet).MakeUniqueName(kind);
        }
    }
}
