using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

    /// <summary>The "TypeNameOnly" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TypeNameOnly
    {
        /// <summary>"typeName"</summary>
        public string b;

    }

    /// <summary>The "ListEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ListEditor
    {
        /// <summary>"typeName"</summary>
        public string l;

        /// <summary>"direction"</summary>
        public int? m;

        /// <summary>"isFlowLayout"</summary>
        public bool? n;

        /// <summary>"items"</summary>
        public IReadOnlyList<DataItem> o;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing p;

        /// <summary>"maxColumnCount"</summary>
        public int? q;

        /// <summary>"maxRowCount"</summary>
        public int? r;

        /// <summary>"padding"</summary>
        public string s;

        /// <summary>"selectedBackColor"</summary>
        public string t;

        /// <summary>"selectedForeColor"</summary>
        public string u;

        /// <summary>"selectionMode"</summary>
        public int? v;

    }

    /// <summary>The "CheckEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CheckEditor
    {
        /// <summary>"typeName"</summary>
        public string l;

        /// <summary>"caption"</summary>
        public CaptionInfo m;

        /// <summary>"textTrue"</summary>
        public string n;

        /// <summary>"textIndeterminate"</summary>
        public string o;

        /// <summary>"textFalse"</summary>
        public string p;

        /// <summary>"textAlign"</summary>
        public int? q;

        /// <summary>"isThreeState"</summary>
        public bool? r;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo s;

        /// <summary>"mode"</summary>
        public string t;

        /// <summary>"hitTestMode"</summary>
        public string u;

        /// <summary>"textEditable"</summary>
        public bool? v;

    }

    /// <summary>The "ComboEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ComboEditor
    {
        /// <summary>"typeName"</summary>
        public string k;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo l;

        /// <summary>"direction"</summary>
        public int? m;

        /// <summary>"isFlowLayout"</summary>
        public bool? n;

        /// <summary>"items"</summary>
        public IReadOnlyList<ItemEntry> o;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing p;

        /// <summary>"maxColumnCount"</summary>
        public int? q;

        /// <summary>"maxRowCount"</summary>
        public int? r;

        /// <summary>"textAlign"</summary>
        public int? s;

        /// <summary>"mode"</summary>
        public string t;

    }

    /// <summary>The "ListBoxEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ListBoxEditor
    {
        /// <summary>"typeName"</summary>
        public string h;

        /// <summary>"editorValueType"</summary>
        public int? i;

        /// <summary>"items"</summary>
        public IReadOnlyList<ValueEntry> j;

        /// <summary>"itemHeight"</summary>
        public int? k;

        /// <summary>"editable"</summary>
        public bool? l;

        /// <summary>"maxDropDownItems"</summary>
        public int? m;

        /// <summary>"allowFloat"</summary>
        public bool? n;

    }

    /// <summary>The "DropDownEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DropDownEditor
    {
        /// <summary>"typeName"</summary>
        public string j;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo k;

        /// <summary>"direction"</summary>
        public int? l;

        /// <summary>"isFlowLayout"</summary>
        public bool? m;

        /// <summary>"items"</summary>
        public IReadOnlyList<ItemEntry> n;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing o;

        /// <summary>"maxColumnCount"</summary>
        public int? p;

        /// <summary>"maxRowCount"</summary>
        public int? q;

        /// <summary>"textAlign"</summary>
        public int? r;

    }

    /// <summary>The "FormulaEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormulaEditor
    {
        /// <summary>"typeName"</summary>
        public string d;

        /// <summary>"layout"</summary>
        public CellTypeLayout e;

        /// <summary>"resolver"</summary>
        public CellTypeBody f;

        /// <summary>"resolvor" (the older spelling of resolver, written from its own field)</summary>
        public CellTypeBody g;

    }

    /// <summary>The "EditorTypeInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class EditorTypeInfo
    {
        /// <summary>"typeName"</summary>
        public string c;

        /// <summary>"editorType"</summary>
        public int? d;

    }

    /// <summary>The "LayoutOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LayoutOptions
    {
        /// <summary>"direction"</summary>
        public int? d;

        /// <summary>"displayAs"</summary>
        public int? e;

        /// <summary>"collapsible"</summary>
        public bool? f;

    }

    /// <summary>The "TimeValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TimeValue
    {
        /// <summary>"hour"</summary>
        public int? d;

        /// <summary>"minute"</summary>
        public int? e;

        /// <summary>"second"</summary>
        public int? f;

    }

    /// <summary>The "ItemValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ItemValue
    {
        /// <summary>"text"</summary>
        public string b;

        /// <summary>"value"</summary>
        public BoxSizeInfo c;

    }

    /// <summary>The "DataManagerSource" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DataManagerSource
    {
        /// <summary>"datamanagerTable"</summary>
        public string d;

        /// <summary>"columns"</summary>
        public IReadOnlyList<ColumnValue> e;

        /// <summary>"viewName"</summary>
        public string f;

    }

    /// <summary>The "GanttOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GanttOptions
    {
        /// <summary>"typeName"</summary>
        public string l;

        /// <summary>"leftTextStyle"</summary>
        public TextStyle m;

        /// <summary>"topTextStyle"</summary>
        public TextStyle n;

        /// <summary>"rightTextStyle"</summary>
        public TextStyle o;

        /// <summary>"bottomTextStyle"</summary>
        public TextStyle p;

        /// <summary>"insideTextStyle"</summary>
        public TextStyle q;

        /// <summary>"showDefaultTips"</summary>
        public bool? r;

        /// <summary>"allowMoveOrResizeTask"</summary>
        public bool? s;

        /// <summary>"allowLinkTask"</summary>
        public bool? t;

        /// <summary>"allowChangeProgress"</summary>
        public bool? u;

        /// <summary>"allowDragNewTask"</summary>
        public bool? v;

    }

    /// <summary>The "FileUploadOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FileUploadOptions
    {
        /// <summary>"typeName"</summary>
        public string n;

        /// <summary>"marginTop"</summary>
        public int? o;

        /// <summary>"marginRight"</summary>
        public int? p;

        /// <summary>"marginBottom"</summary>
        public int? q;

        /// <summary>"marginLeft"</summary>
        public int? r;

        /// <summary>"maxSize"</summary>
        public int? s;

        /// <summary>"accept"</summary>
        public string t;

        /// <summary>"isPreviewEnabled"</summary>
        public bool? u;

        /// <summary>"isDownloadEnabled"</summary>
        public bool? v;

        /// <summary>"isClearEnabled"</summary>
        public bool? w;

        /// <summary>"valuePath"</summary>
        public string x;

        /// <summary>"previewCommand"</summary>
        public string z;

    }

    /// <summary>The "CellItem" JSON object of the style files (a cell of a cell type's template), field by field as the style serializer writes it.</summary>
    internal class CellItem
    {
        /// <summary>"style"</summary>
        public CellStyleData f;

        /// <summary>"spanWidth"</summary>
        public double? g;

        /// <summary>"spanHeight"</summary>
        public double? h;

        /// <summary>"isSpan"</summary>
        public bool? i;

        /// <summary>"span"</summary>
        public SpanRange j;

    }

    /// <summary>
    /// The cell types whose JSON object holds nothing but their kind ("typeName"), each its own class as the
    /// style serializer names it.
    /// </summary>
    internal class TypeNameOnlyEditor : TypeNameOnly
    {
    }

    internal class TypeNameMarker : TypeNameOnly
    {
    }

    internal class TypeNameDescriptor : TypeNameOnly
    {
    }

    internal class TypeDescriptorOnly : TypeNameOnly
    {
    }

    internal class TypeNameHolder : TypeNameOnly
    {
    }

    internal class TypeNameCarrier : TypeNameOnly
    {
    }

    internal class TypeNameWrapper : TypeNameOnly
    {
    }

    internal class TypeNameBox : TypeNameOnly
    {
    }

    /// <summary>
    /// What an entry of a cell type's tree or list has under the names of its base: the text ("text", a)
    /// and the kind of its value ("valueType", d).
    /// </summary>
    internal class TreeItemBase
    {
        /// <summary>"text"</summary>
        public string a;

        /// <summary>"valueType"</summary>
        public int? d;

    }

    /// <summary>The "ListItem" JSON object of the style files (an entry of a list cell type, with its sub-items), field by field as the style serializer writes it.</summary>
    internal class ListItem : TreeItemBase
    {
        /// <summary>"value"</summary>
        public new string d;

        /// <summary>"icon"</summary>
        public string e;

        /// <summary>"id"</summary>
        public string f;

        /// <summary>"layout"</summary>
        public LayoutOptions b;

        /// <summary>"multiSelect"</summary>
        public bool? c;

        /// <summary>"items"</summary>
        public IReadOnlyList<ListItem> j;

    }

    /// <summary>The "TreeItem" JSON object of the style files (a list entry with its transitions), field by field as the style serializer writes it.</summary>
    internal class TreeItem : ListItem
    {
        /// <summary>"transitions"</summary>
        public new IReadOnlyList<BoxSizeInfo> a;

    }

    /// <summary>An entry written as {} (an item of a list of empty objects).</summary>
    internal class EmptyValue
    {
    }

    /// <summary>
    /// An item of a list cell type: its text alone (c) or a text and value pair (d); the first set
    /// is written.
    /// </summary>
    internal class DataItem
    {
        public string c;

        public TextValuePair d;

    }

    /// <summary>
    /// A number (c) or a time of day (d), as the max, min and step of a cell type are written; the
    /// number is preferred.
    /// </summary>
    internal class LengthValue
    {
        public double? c;

        public TimeValue d;

    }

    /// <summary>
    /// A cell type's data source: a string (d), any object (e, written by the default JSON
    /// serializer) or a data-manager source (f); the first set is written.
    /// </summary>
    internal class DataSourceValue
    {
        public string d;

        public object e;

        public DataManagerSource f;

    }

    /// <summary>
    /// An item of a combo box or list box: a string (f), a text and value object (g), a list of
    /// empty objects (h), a number (i) or a true/false value (j); the first set is written.
    /// </summary>
    internal class ValueEntry
    {
        public string f;

        public ItemValue g;

        public IReadOnlyList<EmptyValue> h;

        public double? i;

        public bool? j;

    }
}
