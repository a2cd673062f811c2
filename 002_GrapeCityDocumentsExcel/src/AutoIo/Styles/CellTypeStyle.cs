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
        public double? MarginTop;

        /// <summary>"marginRight"</summary>
        public double? MarginRight;

        /// <summary>"marginBottom"</summary>
        public double? MarginBottom;

        /// <summary>"marginLeft"</summary>
        public double? MarginLeft;

        /// <summary>"buttonBackColor"</summary>
        public string ButtonBackColor;

        /// <summary>"padding"</summary>
        public string Padding;

        /// <summary>"selectedBackColor"</summary>
        public string SelectedBackColor;

        /// <summary>"selectedForeColor"</summary>
        public string SelectedForeColor;

        /// <summary>"selectionMode"</summary>
        public int? SelectionMode;

        /// <summary>"caption"</summary>
        public CaptionInfo Caption;

        /// <summary>"textTrue"</summary>
        public string TextTrue;

        /// <summary>"textIndeterminate"</summary>
        public string TextIndeterminate;

        /// <summary>"textFalse"</summary>
        public string TextFalse;

        /// <summary>"isThreeState"</summary>
        public bool? IsThreeState;

        /// <summary>"mode"</summary>
        public string Mode;

        /// <summary>"hitTestMode"</summary>
        public string HitTestMode;

        /// <summary>"textEditable"</summary>
        public bool? TextEditable;

        /// <summary>"editorValueType"</summary>
        public int? EditorValueType;

        /// <summary>"itemHeight"</summary>
        public int? ItemHeight;

        /// <summary>"editable"</summary>
        public bool? Editable;

        /// <summary>"maxDropDownItems"</summary>
        public int? MaxDropDownItems;

        /// <summary>"linkColor"</summary>
        public string LinkColor;

        /// <summary>"visitedLinkColor"</summary>
        public string VisitedLinkColor;

        /// <summary>"linkToolTip"</summary>
        public string LinkToolTip;

        /// <summary>"target"</summary>
        public int? Target;

        /// <summary>"link"</summary>
        public string Link;

        /// <summary>"activeOnClick"</summary>
        public bool? ActiveOnClick;

        /// <summary>"layout"</summary>
        public CellTypeLayout Layout;

        /// <summary>"resolver"</summary>
        public CellTypeBody Resolver;

        /// <summary>"editorType"</summary>
        public int? EditorType;

        /// <summary>"format"</summary>
        public string Format;

        /// <summary>"boxSize": a size in pixels or "auto".</summary>
        public BoxSizeInfo BoxSize;

        /// <summary>"direction"</summary>
        public int? Direction;

        /// <summary>The cell type's other options, kept as the JSON they were read from (a JSON cell type).</summary>
        public Newtonsoft.Json.Linq.JObject ch;

        /// <summary>"isFlowLayout"</summary>
        public bool? IsFlowLayout;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing ItemSpacing;

        /// <summary>"maxColumnCount"</summary>
        public double? MaxColumnCount;

        /// <summary>"maxRowCount"</summary>
        public double? MaxRowCount;

        /// <summary>"text"</summary>
        public string Text;

        /// <summary>"textAlign"</summary>
        public int? TextAlign;

        /// <summary>"typeName"</summary>
        public string bh;

        /// <summary>"allowFloat"</summary>
        public bool? AllowFloat;

        /// <summary>"forStartDate"</summary>
        public bool? ForStartDate;

        /// <summary>"leftTextStyle"</summary>
        public TextStyle LeftTextStyle;

        /// <summary>"topTextStyle"</summary>
        public TextStyle TopTextStyle;

        /// <summary>"rightTextStyle"</summary>
        public TextStyle RightTextStyle;

        /// <summary>"bottomTextStyle"</summary>
        public TextStyle BottomTextStyle;

        /// <summary>"insideTextStyle"</summary>
        public TextStyle InsideTextStyle;

        /// <summary>"showDefaultTips"</summary>
        public bool? ShowDefaultTips;

        /// <summary>"allowMoveOrResizeTask"</summary>
        public bool? AllowMoveOrResizeTask;

        /// <summary>"allowLinkTask"</summary>
        public bool? AllowLinkTask;

        /// <summary>"allowChangeProgress"</summary>
        public bool? AllowChangeProgress;

        /// <summary>"allowDragNewTask"</summary>
        public bool? AllowDragNewTask;

        /// <summary>"backColor"</summary>
        public string BackColor;

        /// <summary>"topTierTextStyle"</summary>
        public TextStyle TopTierTextStyle;

        /// <summary>"middleTierTextStyle"</summary>
        public TextStyle MiddleTierTextStyle;

        /// <summary>"bottomTierTextStyle"</summary>
        public TextStyle BottomTierTextStyle;

        /// <summary>"allowDragScroll"</summary>
        public bool? AllowDragScroll;

        /// <summary>"maxSize"</summary>
        public int? MaxSize;

        /// <summary>"accept"</summary>
        public string Accept;

        /// <summary>"isPreviewEnabled"</summary>
        public bool? IsPreviewEnabled;

        /// <summary>"isDownloadEnabled"</summary>
        public bool? IsDownloadEnabled;

        /// <summary>"isClearEnabled"</summary>
        public bool? IsClearEnabled;

        /// <summary>"valuePath"</summary>
        public string ValuePath;

        /// <summary>whether "valuePath" is written even when unset (as an explicit null)</summary>
        public bool WriteNullValuePath;

        /// <summary>"resolvor" (the older spelling of resolver)</summary>
        public CellTypeBody LegacyResolver;

        /// <summary>"items": the entries of a combo box or list</summary>
        public System.Collections.Generic.IReadOnlyList<ValueEntry> Items;

        /// <summary>whether the check box is drawn checked in its three-state cycle</summary>
        public bool ThreeStateChecked;

        /// <summary>The check boxes or radio buttons of a list cell type (text and value each), in order.</summary>
        public System.Collections.Generic.List<SelectFieldItem> SelectItems;

        /// <summary>The entries of a combo box cell type (texts, or text and value items), in order.</summary>
        public System.Collections.Generic.List<object> ComboItems;

        /// <summary>
        /// The check box or radio button items, kept by the style: on first use they are the items
        /// the style was read with ("items", Items), in order.
        /// </summary>
        public System.Collections.Generic.IList<SelectFieldItem> GetSelectItems()
        {
            if (SelectItems == null)
            {
                SelectItems = new System.Collections.Generic.List<SelectFieldItem>();
                if (Items != null)
                {
                    foreach (ValueEntry entry in Items)
                    {
                        object value = EntryValue(entry);
                        SelectItems.Add(new SelectFieldItem(entry.g != null ? entry.g.Text : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), value));
                    }
                }
            }
            return SelectItems;
        }

        /// <summary>
        /// The combo box items, kept by the style: on first use they are the items the style was
        /// read with ("items", Items): a text and value item as a ComboBoxCellItem, else its value.
        /// </summary>
        public System.Collections.Generic.IList<object> GetComboItems()
        {
            if (ComboItems == null)
            {
                ComboItems = new System.Collections.Generic.List<object>();
                if (Items != null)
                {
                    foreach (ValueEntry entry in Items)
                    {
                        ComboItems.Add(entry.g != null ? new ComboBoxCellItem { Text = entry.g.Text, Value = BoxSizeInfo.GetWrittenValue(entry.g.Value) } : EntryValue(entry));
                    }
                }
            }
            return ComboItems;
        }

        /// <summary>
        /// Makes the style ready to be written or drawn: the items edited through GetSelectItems() or GetComboItems() become
        /// its "items" (Items), each a text and value pair, a text, a number or a logical.
        /// </summary>
        public void e()
        {
            if (SelectItems != null)
            {
                System.Collections.Generic.List<ValueEntry> entries = new System.Collections.Generic.List<ValueEntry>();
                foreach (SelectFieldItem item in SelectItems)
                {
                    entries.Add(new ValueEntry { g = new ItemValue { Text = item?.Text, Value = ToBoxValue(item?.Value) } });
                }
                Items = entries;
            }
            else if (ComboItems != null)
            {
                System.Collections.Generic.List<ValueEntry> entries = new System.Collections.Generic.List<ValueEntry>();
                foreach (object item in ComboItems)
                {
                    entries.Add(ToEntry(item));
                }
                Items = entries;
            }
        }

        /// <summary>The value an item of "items" holds (its value part for a text and value pair).</summary>
        private static object EntryValue(ValueEntry entry)
        {
            if (entry == null)
                return null;
            if (entry.g != null)
                return BoxSizeInfo.GetWrittenValue(entry.g.Value);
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
                    return new ValueEntry { g = new ItemValue { Text = pair.Text, Value = ToBoxValue(pair.Value) } };
                case SelectFieldItem pair:
                    return new ValueEntry { g = new ItemValue { Text = pair.Text, Value = ToBoxValue(pair.Value) } };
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
            hash.Add(Mode);
            hash.Add(TextTrue);
            hash.Add(TextFalse);
            return hash.ToHashCode();
        }
    }
}
