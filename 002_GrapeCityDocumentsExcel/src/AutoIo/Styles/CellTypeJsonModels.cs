using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

    /// <summary>The "TypeNameOnly" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TypeNameOnly
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

    }

    /// <summary>The "ListEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ListEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"direction"</summary>
        public int? Direction;

        /// <summary>"isFlowLayout"</summary>
        public bool? IsFlowLayout;

        /// <summary>"items"</summary>
        public IReadOnlyList<DataItem> Items;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing ItemSpacing;

        /// <summary>"maxColumnCount"</summary>
        public int? MaxColumnCount;

        /// <summary>"maxRowCount"</summary>
        public int? MaxRowCount;

        /// <summary>"padding"</summary>
        public string Padding;

        /// <summary>"selectedBackColor"</summary>
        public string SelectedBackColor;

        /// <summary>"selectedForeColor"</summary>
        public string SelectedForeColor;

        /// <summary>"selectionMode"</summary>
        public int? SelectionMode;

    }

    /// <summary>The "CheckEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CheckEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"caption"</summary>
        public CaptionInfo Caption;

        /// <summary>"textTrue"</summary>
        public string TextTrue;

        /// <summary>"textIndeterminate"</summary>
        public string TextIndeterminate;

        /// <summary>"textFalse"</summary>
        public string TextFalse;

        /// <summary>"textAlign"</summary>
        public int? TextAlign;

        /// <summary>"isThreeState"</summary>
        public bool? IsThreeState;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo BoxSize;

        /// <summary>"mode"</summary>
        public string Mode;

        /// <summary>"hitTestMode"</summary>
        public string HitTestMode;

        /// <summary>"textEditable"</summary>
        public bool? TextEditable;

    }

    /// <summary>The "ComboEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ComboEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo BoxSize;

        /// <summary>"direction"</summary>
        public int? Direction;

        /// <summary>"isFlowLayout"</summary>
        public bool? IsFlowLayout;

        /// <summary>"items"</summary>
        public IReadOnlyList<ItemEntry> Items;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing ItemSpacing;

        /// <summary>"maxColumnCount"</summary>
        public int? MaxColumnCount;

        /// <summary>"maxRowCount"</summary>
        public int? MaxRowCount;

        /// <summary>"textAlign"</summary>
        public int? TextAlign;

        /// <summary>"mode"</summary>
        public string Mode;

    }

    /// <summary>The "ListBoxEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ListBoxEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"editorValueType"</summary>
        public int? EditorValueType;

        /// <summary>"items"</summary>
        public IReadOnlyList<ValueEntry> Items;

        /// <summary>"itemHeight"</summary>
        public int? ItemHeight;

        /// <summary>"editable"</summary>
        public bool? Editable;

        /// <summary>"maxDropDownItems"</summary>
        public int? MaxDropDownItems;

        /// <summary>"allowFloat"</summary>
        public bool? AllowFloat;

    }

    /// <summary>The "DropDownEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DropDownEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"boxSize"</summary>
        public BoxSizeInfo BoxSize;

        /// <summary>"direction"</summary>
        public int? Direction;

        /// <summary>"isFlowLayout"</summary>
        public bool? IsFlowLayout;

        /// <summary>"items"</summary>
        public IReadOnlyList<ItemEntry> Items;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing ItemSpacing;

        /// <summary>"maxColumnCount"</summary>
        public int? MaxColumnCount;

        /// <summary>"maxRowCount"</summary>
        public int? MaxRowCount;

        /// <summary>"textAlign"</summary>
        public int? TextAlign;

    }

    /// <summary>The "FormulaEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormulaEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"layout"</summary>
        public CellTypeLayout Layout;

        /// <summary>"resolver"</summary>
        public CellTypeBody Resolver;

        /// <summary>"resolvor" (the older spelling of resolver, written from its own field)</summary>
        public CellTypeBody Resolvor;

    }

    /// <summary>The "EditorTypeInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class EditorTypeInfo
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"editorType"</summary>
        public int? EditorType;

    }

    /// <summary>The "LayoutOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LayoutOptions
    {
        /// <summary>"direction"</summary>
        public int? Direction;

        /// <summary>"displayAs"</summary>
        public int? DisplayAs;

        /// <summary>"collapsible"</summary>
        public bool? Collapsible;

    }

    /// <summary>The "TimeValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TimeValue
    {
        /// <summary>"hour"</summary>
        public int? Hour;

        /// <summary>"minute"</summary>
        public int? Minute;

        /// <summary>"second"</summary>
        public int? Second;

    }

    /// <summary>The "ItemValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class ItemValue
    {
        /// <summary>"text"</summary>
        public string Text;

        /// <summary>"value"</summary>
        public BoxSizeInfo Value;

    }

    /// <summary>The "DataManagerSource" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DataManagerSource
    {
        /// <summary>"datamanagerTable"</summary>
        public string DatamanagerTable;

        /// <summary>"columns"</summary>
        public IReadOnlyList<ColumnValue> Columns;

        /// <summary>"viewName"</summary>
        public string ViewName;

    }

    /// <summary>The "GanttOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GanttOptions
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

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

    }

    /// <summary>The "FileUploadOptions" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FileUploadOptions
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"marginTop"</summary>
        public int? MarginTop;

        /// <summary>"marginRight"</summary>
        public int? MarginRight;

        /// <summary>"marginBottom"</summary>
        public int? MarginBottom;

        /// <summary>"marginLeft"</summary>
        public int? MarginLeft;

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

        /// <summary>"previewCommand"</summary>
        public string PreviewCommand;

    }

    /// <summary>The "CellItem" JSON object of the style files (a cell of a cell type's template), field by field as the style serializer writes it.</summary>
    internal class CellItem
    {
        /// <summary>"style"</summary>
        public CellStyleData Style;

        /// <summary>"spanWidth"</summary>
        public double? SpanWidth;

        /// <summary>"spanHeight"</summary>
        public double? SpanHeight;

        /// <summary>"isSpan"</summary>
        public bool? IsSpan;

        /// <summary>"span"</summary>
        public SpanRange Span;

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
    /// What an entry of a cell type's tree or list has under the names of its base: the text
    /// ("text", Text) and the kind of its value ("valueType", ValueType).
    /// </summary>
    internal class TreeItemBase
    {
        /// <summary>"text"</summary>
        public string Text;

        /// <summary>"valueType"</summary>
        public int? ValueType;

    }

    /// <summary>The "ListItem" JSON object of the style files (an entry of a list cell type, with its sub-items), field by field as the style serializer writes it.</summary>
    internal class ListItem : TreeItemBase
    {
        /// <summary>"value"</summary>
        public string Value;

        /// <summary>"icon"</summary>
        public string Icon;

        /// <summary>"id"</summary>
        public string Id;

        /// <summary>"layout"</summary>
        public LayoutOptions Layout;

        /// <summary>"multiSelect"</summary>
        public bool? MultiSelect;

        /// <summary>"items"</summary>
        public IReadOnlyList<ListItem> Items;

    }

    /// <summary>The "TreeItem" JSON object of the style files (a list entry with its transitions), field by field as the style serializer writes it.</summary>
    internal class TreeItem : ListItem
    {
        /// <summary>"transitions"</summary>
        public IReadOnlyList<BoxSizeInfo> Transitions;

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
