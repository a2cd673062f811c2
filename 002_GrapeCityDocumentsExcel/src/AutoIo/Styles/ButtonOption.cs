namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// The options of a button cell type's drop-down (colour picker, date-time picker, slider,
    /// calendar, list, tree, multi-column, work flow ...) as the style JSON writes them, under
    /// the letters the writer uses; each is written only when set.
    /// </summary>
    internal class ButtonOption
    {
        /// <summary>colorBlockSize</summary>
        public int? p;
        /// <summary>groups</summary>
        public System.Collections.Generic.IReadOnlyList<ColorScaleRule> q;
        /// <summary>showTime</summary>
        public bool? r;
        /// <summary>calendarPage</summary>
        public int? s;
        /// <summary>startDay</summary>
        public int? t;
        /// <summary>max</summary>
        public LengthValue u;
        /// <summary>min</summary>
        public LengthValue v;
        /// <summary>step</summary>
        public LengthValue w;
        /// <summary>formatString</summary>
        public string x;
        /// <summary>height</summary>
        public double? y;
        /// <summary>startYear</summary>
        public int? z;
        /// <summary>stopYear</summary>
        public int? aa;
        /// <summary>text</summary>
        public string ab;
        /// <summary>layout</summary>
        public LayoutOptions ac;
        /// <summary>multiSelect</summary>
        public bool? ad;
        /// <summary>valueType</summary>
        public int? ae;
        /// <summary>scaleVisible</summary>
        public bool? af;
        /// <summary>tooltipVisible</summary>
        public bool? ag;
        /// <summary>width</summary>
        public double? ah;
        /// <summary>direction</summary>
        public int? ai;
        /// <summary>marks</summary>
        public System.Collections.Generic.IReadOnlyList<BoxSizeInfo> aj;
        /// <summary>items</summary>
        public System.Collections.Generic.IReadOnlyList<TreeItem> ak;
        /// <summary>dataSource</summary>
        public DataSourceValue al;
        /// <summary>bindingInfos</summary>
        public System.Collections.Generic.IReadOnlyList<ColumnInfo> am;
        /// <summary>key</summary>
        public string an;
        /// <summary>dropDownDirection</summary>
        public int? ao;
        /// <summary>dropDownAlignment</summary>
        public int? ap;
        /// <summary>textEllipsis</summary>
        public bool? aq;
        /// <summary>showDateRange</summary>
        public bool? ar;
        /// <summary>showBuiltInDateRange</summary>
        public bool? @as;
        /// <summary>defaultDateTime</summary>
        public DateTimeValue at;
        /// <summary>minDate</summary>
        public string au;
        /// <summary>maxDate</summary>
        public string av;
        /// <summary>masks</summary>
        public System.Collections.Generic.IReadOnlyList<EmptyValue> aw;
        /// <summary>showNumberRange</summary>
        public bool? ax;
        /// <summary>valuePath</summary>
        public string ay;
        /// <summary>the options the writer does not know, written as they are</summary>
        public Newtonsoft.Json.Linq.JObject az;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// A button or drop-down of a cell format (CellFormat.CellButtons/DropDowns): a cell button
    /// (the style converter copies the letters add..adq between the two) plus what a drop-down
    /// adds — its type, submit command, options, corner fold, icons, input pattern, placeholder
    /// and whether literals and placeholders are left out of the value.
    /// </summary>
    internal class ButtonCellType2 : CellButton, IFillStyle
    {
        // A drop-down's type, submit command and options under the names of the drop-down
        // interface (IFillStyle), as CellDropDown has them.
        int? IFillStyle.Transparency { get { return this.adv; } set { this.adv = value; } }

        string IFillStyle.Background { get { return this.adw; } set { this.adw = value; } }

        ButtonOption IFillStyle.Pattern { get { return this.adx; } set { this.adx = value; } }

        /// <summary>pattern</summary>
        public string adr;
        /// <summary>placeholder</summary>
        public string ads;
        /// <summary>excludeLiteral</summary>
        public bool? adt;
        /// <summary>excludePlaceholder</summary>
        public bool? adu;
        /// <summary>type</summary>
        public int? adv;
        /// <summary>submitCommand</summary>
        public string adw;
        /// <summary>option</summary>
        public ButtonOption adx;
        /// <summary>cornerFold</summary>
        public CornerFold2 ady;
        /// <summary>icons</summary>
        public System.Collections.Generic.IReadOnlyList<IconImage> adz;

        public string ButtonBackColor { get { return this.add; } set { this.add = value; } }

        public bool? HasOverlay { get { return base.HasOverlay; } set { base.HasOverlay = value; } }

        public int? Type { get { return this.adv; } set { this.adv = value; } }

        public string SubmitCommand { get { return this.adw; } set { this.adw = value; } }

        public ButtonOption Option { get { return this.adx; } set { this.adx = value; } }

        public CornerFold2 CornerFold { get { return this.ady; } set { this.ady = value; } }

        public System.Collections.Generic.IReadOnlyList<IconImage> Icons { get { return this.adz; } set { this.adz = value; } }

        public string Pattern { get { return this.adr; } set { this.adr = value; } }

        public string Placeholder { get { return this.ads; } set { this.ads = value; } }

        public bool? ExcludeLiteral { get { return this.adt; } set { this.adt = value; } }

        public bool? ExcludePlaceholder { get { return this.adu; } set { this.adu = value; } }
    }
}
