using System;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// The cell type of a cell (its "cellType" JSON object): the kind (bh, typeName: CheckBox,
    /// ComboBox, HyperLink, Button, RadioButtonList, ...) and the options of that kind, each under
    /// the JSON name the style serializer writes it with. A value left null is not set.
    /// </summary>
    internal class CellStyle : IEquatable<CellStyle>
    {
        /// <summary>"marginTop"</summary>
        public double? s;

        /// <summary>"marginRight"</summary>
        public double? t;

        /// <summary>"marginBottom"</summary>
        public double? u;

        /// <summary>"marginLeft"</summary>
        public double? v;

        /// <summary>"buttonBackColor"</summary>
        public string w;

        /// <summary>"padding"</summary>
        public string x;

        /// <summary>"selectedBackColor"</summary>
        public string y;

        /// <summary>"selectedForeColor"</summary>
        public string z;

        /// <summary>"selectionMode"</summary>
        public int? aa;

        /// <summary>"caption"</summary>
        public CaptionInfo ab;

        /// <summary>"textTrue"</summary>
        public string ac;

        /// <summary>"textIndeterminate"</summary>
        public string ad;

        /// <summary>"textFalse"</summary>
        public string ae;

        /// <summary>"isThreeState"</summary>
        public bool? af;

        /// <summary>"mode"</summary>
        public string ag;

        /// <summary>"hitTestMode"</summary>
        public string ah;

        /// <summary>"textEditable"</summary>
        public bool? ai;

        /// <summary>"editorValueType"</summary>
        public int? aj;

        /// <summary>"itemHeight"</summary>
        public int? ak;

        /// <summary>"editable"</summary>
        public bool? al;

        /// <summary>"maxDropDownItems"</summary>
        public int? am;

        /// <summary>"linkColor"</summary>
        public string an;

        /// <summary>"visitedLinkColor"</summary>
        public string ao;

        /// <summary>"linkToolTip"</summary>
        public string ap;

        /// <summary>"target"</summary>
        public int? aq;

        /// <summary>"link"</summary>
        public string ar;

        /// <summary>"activeOnClick"</summary>
        public bool? @as;

        /// <summary>"layout"</summary>
        public CellTypeLayout at;

        /// <summary>"resolver"</summary>
        public CellTypeBody au;

        /// <summary>"editorType"</summary>
        public int? aw;

        /// <summary>"format"</summary>
        public string ax;

        /// <summary>"boxSize": a size in pixels or "auto".</summary>
        public BoxSizeInfo ay;

        /// <summary>"direction"</summary>
        public int? az;

        /// <summary>The cell type's other options, kept as the JSON they were read from (a JSON cell type).</summary>
        public Newtonsoft.Json.Linq.JObject ch;

        /// <summary>"isFlowLayout"</summary>
        public bool? ba;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing bc;

        /// <summary>"maxColumnCount"</summary>
        public double? bd;

        /// <summary>"maxRowCount"</summary>
        public double? be;

        /// <summary>"text"</summary>
        public string bf;

        /// <summary>"textAlign"</summary>
        public int? bg;

        /// <summary>"typeName"</summary>
        public string bh;

        /// <summary>"allowFloat"</summary>
        public bool? bk;

        /// <summary>"forStartDate"</summary>
        public bool? bj;

        /// <summary>"leftTextStyle"</summary>
        public TextStyle bl;

        /// <summary>"topTextStyle"</summary>
        public TextStyle bm;

        /// <summary>"rightTextStyle"</summary>
        public TextStyle bn;

        /// <summary>"bottomTextStyle"</summary>
        public TextStyle bo;

        /// <summary>"insideTextStyle"</summary>
        public TextStyle bp;

        /// <summary>"showDefaultTips"</summary>
        public bool? bq;

        /// <summary>"allowMoveOrResizeTask"</summary>
        public bool? br;

        /// <summary>"allowLinkTask"</summary>
        public bool? bs;

        /// <summary>"allowChangeProgress"</summary>
        public bool? bt;

        /// <summary>"allowDragNewTask"</summary>
        public bool? bu;

        /// <summary>"backColor"</summary>
        public string bv;

        /// <summary>"topTierTextStyle"</summary>
        public TextStyle bw;

        /// <summary>"middleTierTextStyle"</summary>
        public TextStyle bx;

        /// <summary>"bottomTierTextStyle"</summary>
        public TextStyle by;

        /// <summary>"allowDragScroll"</summary>
        public bool? bz;

        /// <summary>"maxSize"</summary>
        public int? ca;

        /// <summary>"accept"</summary>
        public string cb;

        /// <summary>"isPreviewEnabled"</summary>
        public bool? cc;

        /// <summary>"isDownloadEnabled"</summary>
        public bool? cd;

        /// <summary>"isClearEnabled"</summary>
        public bool? ce;

        /// <summary>"valuePath"</summary>
        public string cf;

        /// <summary>whether "valuePath" is written even when unset (as an explicit null)</summary>
        public bool cg;

        /// <summary>"resolvor" (the older spelling of resolver)</summary>
        public CellTypeBody av;

        /// <summary>"items": the entries of a combo box or list</summary>
        public System.Collections.Generic.IReadOnlyList<ValueEntry> bb;

        /// <summary>whether the check box is drawn checked in its three-state cycle</summary>
        public bool bi;

        /// <summary>The check boxes or radio buttons of a list cell type (text and value each), in order.</summary>
        public System.Collections.Generic.List<SelectFieldItem> SelectItems;

        /// <summary>The entries of a combo box cell type (texts, or text and value items), in order.</summary>
        public System.Collections.Generic.List<object> ComboItems;

        /// <summary>
        /// The check box or radio button items, kept by the style: on first use they are the items
        /// the style was read with ("items", bb), in order.
        /// </summary>
        public System.Collections.Generic.IList<SelectFieldItem> b()
        {
            if (SelectItems == null)
            {
                SelectItems = new System.Collections.Generic.List<SelectFieldItem>();
                if (bb != null)
                {
                    foreach (ValueEntry entry in bb)
                    {
                        object value = EntryValue(entry);
                        SelectItems.Add(new SelectFieldItem(entry.g != null ? entry.g.b : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), value));
                    }
                }
            }
            return SelectItems;
        }

        /// <summary>
        /// The combo box items, kept by the style: on first use they are the items the style was
        /// read with ("items", bb): a text and value item as a ComboBoxCellItem, else its value.
        /// </summary>
        public System.Collections.Generic.IList<object> c()
        {
            if (ComboItems == null)
            {
                ComboItems = new System.Collections.Generic.List<object>();
                if (bb != null)
                {
                    foreach (ValueEntry entry in bb)
                    {
                        ComboItems.Add(entry.g != null ? new ComboBoxCellItem { Text = entry.g.b, Value = BoxSizeInfo.GetWrittenValue(entry.g.c) } : EntryValue(entry));
                    }
                }
            }
            return ComboItems;
        }

        /// <summary>
        /// Makes the style ready to be written or drawn: the items edited through b() or c() become
        /// its "items" (bb), each a text and value pair, a text, a number or a logical.
        /// </summary>
        public void e()
        {
            if (SelectItems != null)
            {
                System.Collections.Generic.List<ValueEntry> entries = new System.Collections.Generic.List<ValueEntry>();
                foreach (SelectFieldItem item in SelectItems)
                {
                    entries.Add(new ValueEntry { g = new ItemValue { b = item?.Text, c = ToBoxValue(item?.Value) } });
                }
                bb = entries;
            }
            else if (ComboItems != null)
            {
                System.Collections.Generic.List<ValueEntry> entries = new System.Collections.Generic.List<ValueEntry>();
                foreach (object item in ComboItems)
                {
                    entries.Add(ToEntry(item));
                }
                bb = entries;
            }
        }

        /// <summary>The value an item of "items" holds (its value part for a text and value pair).</summary>
        private static object EntryValue(ValueEntry entry)
        {
            if (entry == null)
                return null;
            if (entry.g != null)
                return BoxSizeInfo.GetWrittenValue(entry.g.c);
            if (entry.f != null)
                return entry.f;
            if (entry.i.HasValue)
                return entry.i.Value;
            if (entry.j.HasValue)
                return entry.j.Value;
            return null;
        }

        /// <summary>An item of a combo box as "items" keeps it.</summary>
        private static ValueEntry ToEntry(object item)
        {
            switch (item)
            {
                case ComboBoxCellItem pair:
                    return new ValueEntry { g = new ItemValue { b = pair.Text, c = ToBoxValue(pair.Value) } };
                case SelectFieldItem pair:
                    return new ValueEntry { g = new ItemValue { b = pair.Text, c = ToBoxValue(pair.Value) } };
                case bool flag:
                    return new ValueEntry { j = flag };
                case string text:
                    return new ValueEntry { f = text };
                case null:
                    return new ValueEntry();
                default:
                    if (item is IConvertible && !(item is DateTime) && !(item is char))
                        return new ValueEntry { i = Convert.ToDouble(item, System.Globalization.CultureInfo.InvariantCulture) };
                    return new ValueEntry { f = Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture) };
            }
        }

        /// <summary>An item's value as a number or a text (BoxSizeInfo: c the number, d the text).</summary>
        private static BoxSizeInfo ToBoxValue(object value)
        {
            if (value == null)
                return null;
            if (value is IConvertible && !(value is string) && !(value is bool) && !(value is DateTime) && !(value is char))
                return new BoxSizeInfo { c = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) };
            return new BoxSizeInfo { d = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
        }

        public string TypeName
        {
            get => bh;
            set => bh = value;
        }

        /// <summary>The kind's id ("typeName": e.g. "11", "12", "13" the kinds measured as rich text), as the sheet's row heights read it.</summary>
        public string CellTypeId
        {
            get => bh;
            set => bh = value;
        }

        /// <summary>The style made ready to be written (as e).</summary>
        public void Prepare()
        {
            this.e();
        }

        public CellStyle Clone()
        {
            return (CellStyle)MemberwiseClone();
        }

        /// <summary>Equal kind and options, field by field.</summary>
        public bool Equals(CellStyle other)
        {
            if (other == null)
                return false;
            foreach (var field in typeof(CellStyle).GetFields())
            {
                if (!Equals(field.GetValue(this), field.GetValue(other)))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CellStyle);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(bh);
            hash.Add(ag);
            hash.Add(ac);
            hash.Add(ae);
            return hash.ToHashCode();
        }
    }
}
