namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A format of a pivot table (a &lt;format&gt; of the pivot table definition): the area it
    /// formats (lxw), its action (b: apply a format or not), its differential format index (c),
    /// and its extension list as read (d). The readable names are the same values.
    /// </summary>
    internal class CellFormat3
    {
        public PivotChangeKind b;

        public int c = -1;

        public string d;

        public Condition lxw;

        public PivotChangeKind Action { get => b; set => b = value; }

        public int DxfIndex { get => c; set => c = value; }

        public string ExtLstRaw { get => d; set => d = value; }

        public Condition PivotArea { get => lxw; set => lxw = value; }

        /// <summary>A copy with its own area.</summary>
        public CellFormat3 Clone()
        {
            var copy = (CellFormat3)MemberwiseClone();
            copy.lxw = lxw?.Copy();
            return copy;
        }
    }

    /// <summary>
    /// A chart format of a pivot table (a &lt;chartFormat&gt;): the chart (a) and format (b) it
    /// belongs to, whether it formats a whole series (c), and the area it formats (d).
    /// </summary>
    internal class PivotChartFormat
    {
        public int a;

        public int b;

        public bool c;

        public Condition d;

        public int Chart { get => a; set => a = value; }

        public int Format { get => b; set => b = value; }

        public bool Series { get => c; set => c = value; }

        public Condition PivotArea { get => d; set => d = value; }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A format rule of a pivot table's layout: the area it applies to (mkx, Scope) and the index
    /// of its cell style in the table's styles (c, StyleIndex; -1 none).
    /// </summary>
    internal class CellFormatRule
    {
        public int c = -1;

        public RuleOptions mkx;

        public int StyleIndex { get => c; set => c = value; }

        public RuleOptions Scope { get => mkx; set => mkx = value; }

        public CellFormatRule Clone() => (CellFormatRule)MemberwiseClone();
    }

    /// <summary>
    /// A shared string with phonetic guides (an &lt;si&gt; with rPh runs): its text (a), the
    /// phonetic runs (PhoneticRuns) and the phonetic properties (PhoneticProperties).
    /// </summary>
    internal class RichTextEntry
    {
        public string a;

        public System.Collections.Generic.List<PhoneticRun> PhoneticRuns;

        public PhoneticProperties PhoneticProperties;

        public string Text => a;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>The filters of one pivot field: the field's index (FieldIndex) and its filters (Filters).</summary>
    internal class PivotFilterSet
    {
        public PivotFilterSet(int fieldIndex)
        {
            FieldIndex = fieldIndex;
        }

        public readonly int FieldIndex;

        public readonly System.Collections.Generic.List<PivotFieldInfo> Filters = new System.Collections.Generic.List<PivotFieldInfo>();

        /// <summary>
        /// The field's filter as a slicer on the field shows it (SlicerCache4, SlicerDisplaySettings:
        /// its type and criteria): the first of the field's filters, or null when it has none.
        /// </summary>
        public PivotFieldInfo f => Filters.Count > 0 ? Filters[0] : null;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One record of a style record list: either the style parts kept in it (Detail: fonts,
    /// borders, fills) or a whole cell style (Style).
    /// </summary>
    internal class FontEntry
    {
        public StyleDetail Detail;

        public CellFormat4 Style;
    }

    /// <summary>
    /// The style parts of one record of a style record list (StyleRecordList): a single border or
    /// fill (Item), or the list of fonts, borders, fills or number formats it was given (Items).
    /// </summary>
    internal class StyleDetail
    {
        public AutoIo.Styles.BorderItem Item;

        public System.Collections.Generic.List<AutoIo.Styles.ButtonCellType2> Items;
    }
}
