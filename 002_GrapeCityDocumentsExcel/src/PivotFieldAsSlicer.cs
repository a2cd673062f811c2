/*
 * Exposes pivot table fields through the public IPivotField and IPivotFields interfaces by
 * wrapping internal field models. PivotFieldSlot is either a field-backed slot (a PivotField plus
 * optional data-field settings) or an empty slot that stands for the values pseudo-field, located
 * by the -2 entry in the table's row or column axis list. PivotFieldCollection holds a list of
 * slots and hands out PivotField2 wrappers, caching one wrapper per data-field settings object.
 * PivotField2 forwards most properties to the PivotField model or to its DataFieldModel, and
 * refreshes the owning table after edits that change layout, sorting, formats or filters.
 * Grouping, sorting and orientation changes go through table-level calls such as ApplyFieldUpdate,
 * MoveField and Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One position in a pivot field list. A slot built from a PivotField and DataFieldModel leaves
    /// Orientation and Layout unset. A slot built from a table and orientation leaves Field and
    /// Settings null, so IsEmpty is true and it stands for the values pseudo-field on that axis.
    /// </summary>
    internal class PivotFieldSlot
    {
        /// <summary>
        /// Only set by the table-and-orientation constructor; it tells an empty slot whether its -2
        /// marker lives in colAxis or in rowAxis.
        /// </summary>
        private readonly PivotFieldOrientation _orientation;
        /// <summary>
        /// Only set for empty slots. Field-backed slots reach their table through Field instead.
        /// </summary>
        private readonly PivotTableModel _pivotTable;
        private PivotField _pivotField;
        /// <summary>
        /// Data-field settings for this slot. Null for slots that are not on the values area, and
        /// for empty slots.
        /// </summary>
        private DataFieldModel _labelField;
        public PivotFieldSlot(PivotField pivotField, DataFieldModel labelField)
        {
            _pivotField = pivotField;
            _labelField = labelField;
        }
        public PivotFieldSlot(PivotTableModel pivotTable, PivotFieldOrientation orientation)
        {
            _pivotTable = pivotTable;
            _orientation = orientation;
        }

        public PivotFieldOrientation Orientation => _orientation;
        public PivotTableModel Layout => _pivotTable;
        /// <summary>
        /// True only for an empty slot, which represents the values pseudo-field rather than a real
        /// field.
        /// </summary>
        public bool IsEmpty => _pivotField == null && _labelField == null;

        public PivotField Field { get { return _pivotField; } private set { _pivotField = value; } }
        public DataFieldModel Settings { get { return _labelField; } private set { _labelField = value; } }


        /// <summary>
        /// Shared comparer that orders slots by their position on the axis, so a mixed list of real
        /// and empty slots sorts into layout order.
        /// </summary>
        public static IComparer<PivotFieldSlot> SlotComparer => _comparer;

        private static readonly IComparer<PivotFieldSlot> _comparer = new PivotFieldSlotComparer();
        private class PivotFieldSlotComparer : IComparer<PivotFieldSlot>
        {
            /// <summary>
            /// A real field's key is its ItemPosition. An empty slot's key is the index of -2 in
            /// colAxis for a column slot, and in rowAxis otherwise. Example: with rowAxis [4, -2,
            /// 1], an empty row slot gets key 1, so it sorts before a field whose ItemPosition is
            /// 2.
            /// </summary>
            public int Compare(PivotFieldSlot x, PivotFieldSlot y)
            {
                int xi;
                if (x.Field != null)
                {
                    xi = x.Field.ItemPosition;
                }
                else
                {
                    if (x.Orientation == PivotFieldOrientation.ColumnField)
                        xi = x._pivotTable.colAxis.IndexOf(-2);
                    else
                        xi = x._pivotTable.rowAxis.IndexOf(-2);
                }
                int yi;
                if (y.Field != null)
                {
                    yi = y.Field.ItemPosition;
                }
                else
                {
                    if (y.Orientation == PivotFieldOrientation.ColumnField)
                        yi = y._pivotTable.colAxis.IndexOf(-2);
                    else
                        yi = y._pivotTable.rowAxis.IndexOf(-2);
                }
                // The sign of the difference gives the order. Equal positions compare as 0.
                return xi - yi;
            }
        }
    }

    /// <summary>
    /// Read-only view over a list of slots, used either for data fields or for axis fields as
    /// chosen by the constructor flag. The slot list is stored by reference, not copied.
    /// </summary>
    internal class PivotFieldCollection : IPivotFields
    {
        /// <summary>
        /// Slots in the order callers index them. The list may include empty slots, which the
        /// enumerator skips.
        /// </summary>
        private readonly List<PivotFieldSlot>  _pivotFieldsDescriptions;
        /// <summary>
        /// When true, every slot is expected to carry non-null Settings, because the indexer reads
        /// Settings.Wrapper.
        /// </summary>
        private readonly bool _isDataField;

        public PivotFieldCollection(List<PivotFieldSlot> pivotFields, bool isDataField)
        {
            _pivotFieldsDescriptions = pivotFields;
            _isDataField = isDataField;
        }
        /// <summary>
        /// Reports true as soon as any slot is empty, that is, when the list contains the values
        /// pseudo-field slot.
        /// </summary>
        private bool HasValues
        {
            get
            {
                bool hasValues = false;
                foreach (var pivotFieldDescription in _pivotFieldsDescriptions)
                {
                    if (pivotFieldDescription.IsEmpty)
                    {
                        hasValues = true;
                        break;
                    }
                }
                return hasValues;
            }
        }

        /// <summary>
        /// Counts every slot, including empty ones, so it can be larger than the number of items
        /// the enumerator yields.
        /// </summary>
        public int Count => _pivotFieldsDescriptions.Count;

        /// <summary>
        /// Yields wrappers only for non-empty slots, in list order. Use the integer or string
        /// indexer to reach the values slot.
        /// </summary>
        public IEnumerator<IPivotField> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                PivotFieldSlot item = _pivotFieldsDescriptions[i];
                if (!item.IsEmpty)
                {
                    yield return this[i];
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// For data fields, the wrapper is created once and stored on the DataFieldModel, so
        /// repeated lookups return the same PivotField2 along with its cached items and filters.
        /// For other fields, each call builds a new wrapper, so state cached inside a wrapper is
        /// not shared between calls.
        /// </summary>
        public IPivotField this[int index]
        {
            get
            {
                var pivotFieldDescription = _pivotFieldsDescriptions[index];
                if (_isDataField)
                {
                    if (pivotFieldDescription.Settings.Wrapper == null)
                    {
                        pivotFieldDescription.Settings.Wrapper = new PivotField2(pivotFieldDescription, _isDataField);
                    }
                    return pivotFieldDescription.Settings.Wrapper as IPivotField;
                }
                return new PivotField2(pivotFieldDescription, _isDataField);
            }
        }

        /// <summary>
        /// Searches in list order and returns the first wrapper whose Name matches, using a
        /// case-sensitive ordinal comparison. An empty slot's wrapper names itself "Values", so it
        /// can match here as well. Throws ArgumentOutOfRangeException when nothing matches.
        /// </summary>
        public IPivotField this[string name]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    IPivotField pivotField = this[i];
                    if (!(pivotField is null) && pivotField.Name.Equals(name))
                    {
                        return pivotField;
                    }
                }

                // As a fallback, the exact name "Values" yields a non-data wrapper for the first
                // empty slot, if there is one.
                if (string.Equals("Values", name, StringComparison.Ordinal))
                {
                    foreach (var item in _pivotFieldsDescriptions)
                    {
                        if (item.IsEmpty)
                        {
                            return new PivotField2(item, false);
                        }
                    }
                }
                throw new ArgumentOutOfRangeException(nameof(name), name, "Field not found.");
            }
        }
    }

    /// <summary>
    /// Wraps one slot as an IPivotField. Most members forward to Model, the slot's PivotField.
    /// Data-only members use _sliceLabelField and throw NotSupportedException when it is null. For
    /// an empty values slot, Model is null, so only Name, Orientation and Position are handled
    /// without a model.
    /// </summary>
    internal class PivotField2 : IPivotField
    {
        /// <summary>
        /// The wrapped field model. Null when the slot is empty.
        /// </summary>
        private readonly PivotField _slicerPivot;
        /// <summary>
        /// Data-field settings used for Calculation, BaseField, BaseItem, Function and
        /// NumberFormat. The Orientation setter and AddDataField reassign it, and it is null
        /// whenever the field is not on the values area.
        /// </summary>
        private DataFieldModel _sliceLabelField;
        /// <summary>
        /// Starts from the constructor flag but changes when Orientation moves the field to or from
        /// the values area, or when AddDataField runs.
        /// </summary>
        private bool _isDataField;
        private PivotFilterCollection _pivotFilters;
        private CalculatedItems _calculatedItems;
        private readonly PivotFieldSlot _pivotFieldDescription;
        /// <summary>
        /// Caption that BaseItem maps to and from its special "(previous)" index value.
        /// </summary>
        private const string Previous = "(previous)";
        private const string Next = "(next)";
        /// <summary>
        /// Lazily built item list. It is cleared after Group and Ungroup so that the next
        /// PivotItems read rebuilds it from the regrouped field.
        /// </summary>
        private PivotItemCollection _pivotItemsAsSlicer;
        public PivotField2(PivotFieldSlot pivotFieldDescription, bool isDataField)
        {
            _pivotFieldDescription = pivotFieldDescription;
            _slicerPivot = pivotFieldDescription.Field;
            _sliceLabelField = pivotFieldDescription.Settings;
            _isDataField = isDataField;
        }
        public PivotField Model { get { return _slicerPivot; } }
        public bool AllItemsVisible
        {
            get
            {
                // Treats an empty selection as "all items visible". Any selected item means a
                // manual filter is active.
                return Model.SelectedItems.Count == 0;
            }
        }
        public string AutoSortField
        {
            get
            {
                if (Model.Filter == null)
                {
                    return null;
                }
                // Filter holds the sort-by condition that AutoSort builds. This returns the name
                // of the data field that condition targets, or null when the table finds no such
                // field.
                return Model.Table.GetDataFieldOf(Model.Filter)?.Name;
            }
        }
        public SortOrder? AutoSortOrder
        {
            get
            {
                // Manual maps to null, Ascending maps to Ascending, and every other mode maps to
                // Descending.
                if (Model.LayoutMode == PivotSortMode.Manual)
                {
                    return null;
                }
                else if (Model.LayoutMode == PivotSortMode.Ascending)
                    return SortOrder.Ascending;
                else
                    return SortOrder.Descending;
            }
        }
        public string BaseField
        {
            get
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);

                }
                // Resolves the stored base field index to the display name of that field in the
                // table's field list.
                return Model.Table.fields[_sliceLabelField.BaseFieldIndex].DisplayName;
            }
            set
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);

                }
                // Allowed only for the "show values as" calculations listed in
                // IsCalulationWithBaseItemOrField. For any other calculation the message starts
                // with the calculation's name.
                if (!IsCalulationWithBaseItemOrField())
                {
                    throw new NotSupportedException(Calculation.ToString() + ResourceStrings.ShowValueAsNotSupportSetBaseField2);
                }
                int i;
                // Picks the first field whose DisplayName matches exactly. Its items are rebuilt
                // if empty, so that a later BaseItem lookup by caption has items to search.
                for (i = 0; i < Model.Table.fields.Count; i++)
                {
                    var item = Model.Table.fields[i];
                    if (item.DisplayName == value)
                    {
                        if (item.Items.Count == 0)
                        {
                            item.RebuildItems();
                        }
                        _sliceLabelField.BaseFieldIndex = i;
                        break;
                    }
                }
                // The loop ran to the end without a break, so no field matched and the base field
                // index is left unchanged.
                if (i == Model.Table.fields.Count)
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Calculations for which a base field may be set. BaseField's setter uses this as its
        /// guard.
        /// </summary>
        private bool IsCalulationWithBaseItemOrField()
        {
            switch (Calculation)
            {
                case PivotFieldCalculation.DifferenceFrom:
                case PivotFieldCalculation.NoAdditionalCalculation:
                case PivotFieldCalculation.PercentDifferenceFrom:
                case PivotFieldCalculation.PercentOf:
                case PivotFieldCalculation.PercentOfParent:
                case PivotFieldCalculation.PercentRunningTotal:
                case PivotFieldCalculation.RankAscending:
                case PivotFieldCalculation.RankDecending:
                case PivotFieldCalculation.RunningTotal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The narrower set of calculations that also take a base item. BaseItem's setter uses it.
        /// </summary>
        private bool IsCalculationWithBaseItemOnly()
        {
            switch (Calculation)
            {
                case PivotFieldCalculation.DifferenceFrom:
                case PivotFieldCalculation.PercentDifferenceFrom:
                case PivotFieldCalculation.PercentOf:
                    return true;
                default:
                    return false;
            }
        }
        public string BaseItem
        {
            get
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
                }
                // These two reserved index values map to the "(previous)" and "(next)" captions.
                // Any other index is looked up among the base field's items.
                if (_sliceLabelField.BaseItemIndex == 0x1000FC)
                {
                    return Previous;
                }
                if (_sliceLabelField.BaseItemIndex == 0x1000FD)
                {
                    return Next;
                }
                return Model.Table.fields[_sliceLabelField.BaseFieldIndex].Items[_sliceLabelField.BaseItemIndex].Caption;

            }
            set
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
                }
                if (!IsCalculationWithBaseItemOnly())
                {
                    throw new NotSupportedException(Calculation.ToString() + ResourceStrings.ShowValueAsNotSupportSetBaseItem2);
                }

                // Captions are compared case-sensitively. The two special captions store their
                // reserved index values, and any other caption must match an item in the current
                // base field.
                if (value == Previous)
                {
                    _sliceLabelField.BaseItemIndex = 0x1000FC;
                    return;
                }
                if (value == Next)
                {
                    _sliceLabelField.BaseItemIndex = 0x1000FD;
                    return;
                }
                var pivotField = Model.Table.fields[_sliceLabelField.BaseFieldIndex];
                int i;
                for (i = 0; i < pivotField.Items.Count; i++)
                {
                    if (pivotField.Items[i].Caption == value)
                    {
                        _sliceLabelField.BaseItemIndex = i;
                        break;
                    }
                }
                // No item caption matched, so the index stays as it was and the setter throws.
                if (i == pivotField.Items.Count)
                {
                    throw new NotSupportedException();
                }
            }
        }
        public PivotFieldCalculation Calculation
        {
            get
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
                }
                return _sliceLabelField.Calculation;
            }
            set
            {
                if (_sliceLabelField == null)
                {
                    throw new NotSupportedException(ResourceStrings.ExceptionPivotDataOnly2);
                }
                // Changing the calculation also replaces the data field's number format, which
                // discards any format the caller had set before.
                _sliceLabelField.Calculation = value;
                ResetNumberFormat(value);
            }
        }
        /// <summary>
        /// Relies on the enum's declared order: every value from PercentDifferenceFrom through
        /// PercentRunningTotal gets the "0.00%" format id from the host's format table, and all
        /// others get id 0. The renderer state is then reset so the new format takes effect.
        /// </summary>
        private void ResetNumberFormat(PivotFieldCalculation a)
        {
            if (a >= PivotFieldCalculation.PercentDifferenceFrom && a <= PivotFieldCalculation.PercentRunningTotal)
            {
                int i = PivotSheetFormats.GetFormatId(Model.Table.Host, "0.00%");
                _sliceLabelField.NumberFormatId = i;
            }
            else
            {
                _sliceLabelField.NumberFormatId = 0;
            }
            Model.Table.ResetRendererState();
        }
        public int CurrentPage
        {
            get
            {
                return Model.SelectedPageItem;
            }
            set
            {
                Model.SelectedPageItem = value;
            }
        }
        public bool DragToColumn
        {
            get
            {
                return Model.AllowColumnAxis;
            }
            set
            {
                Model.AllowColumnAxis = value;
            }
        }
        public bool DragToData
        {
            get
            {
                return Model.AllowValuesAxis;
            }
            set
            {
                Model.AllowValuesAxis = value;
            }
        }
        public bool DragToHide
        {
            get
            {
                return Model.AllowHiddenAxis;
            }
            set
            {
                Model.AllowHiddenAxis = value;
            }
        }
        public bool DragToPage
        {
            get
            {
                return Model.AllowPageAxis;
            }
            set
            {
                Model.AllowPageAxis = value;
            }
        }
        public bool DragToRow
        {
            get
            {
                return Model.AllowRowAxis;
            }
            set
            {
                Model.AllowRowAxis = value;
            }
        }
        public bool EnableMultiplePageItems
        {
            get
            {
                // Exposed as NeedsRebuild on the model. The setter only writes it for page-axis
                // fields, and skips the write when the value is unchanged.
                return Model.NeedsRebuild;
            }
            set
            {
                if (_slicerPivot.Axis != AxisType2.AxisPage)
                {
                    return;
                }
                if (_slicerPivot.NeedsRebuild == value)
                {
                    return;
                }
                Model.NeedsRebuild = value;
            }
        }
        public ConsolidationFunction Function
        {
            get
            {
                // Reading the function needs data settings. Writing without them sets the model's
                // DataFunction instead.
                if (_sliceLabelField == null)
                    throw new NotSupportedException();
                return _sliceLabelField.Function;
            }
            set
            {
                if (_sliceLabelField != null)
                {
                    _sliceLabelField.Function = value;
                }
                else
                {
                    Model.DataFunction = value;
                }
            }
        }
        public bool LayoutBlankLine
        {
            get
            {
                return Model.ShowEmptyItems;
            }
            set
            {
                Model.ShowEmptyItems = value;
            }
        }
        public bool LayoutCompactRow
        {
            get
            {
                return Model.IsCompact;
            }
            set
            {
                Model.IsCompact = value;
            }
        }
        public PivotLayoutForm LayoutForm
        {
            get
            {
                // UseTabularLayout is true exactly when the form is Outline. The getter turns
                // false into Tabular, and the setter stores whether the value equals Outline, so
                // Compact is stored as false and reads back as Tabular.
                if (!Model.UseTabularLayout)
                {
                    return PivotLayoutForm.Tabular;
                }
                return PivotLayoutForm.Outline;
            }
            set
            {
                Model.UseTabularLayout = (value == PivotLayoutForm.Outline);
            }
        }
        public SubtotalLocationType LayoutSubtotalLocation
        {
            get
            {
                // IsIncluded true means subtotals at the top, and false means the bottom.
                if (Model.IsIncluded)
                {
                    return SubtotalLocationType.Top;
                }
                return SubtotalLocationType.Bottom;
            }
            set
            {
                if (value == SubtotalLocationType.Top)
                {
                    Model.IsIncluded = true;
                }
                else
                {
                    Model.IsIncluded = false;
                }
            }
        }
        public string Name
        {
            get
            {
                // Order matters here: a data field reports its settings name, an empty slot
                // reports "Values", and any other field reports the model's display name.
                if (_isDataField)
                {
                    return _sliceLabelField.Name;
                }
                if (_slicerPivot == null)
                {
                    return strValues;
                }
                return Model.DisplayName;
            }
            set
            {
                if (_isDataField)
                {
                    _sliceLabelField.Name = value;
                }
                else
                {
                    Model.DisplayName = value;
                }
            }
        }
        public PivotFieldOrientation Orientation
        {
            get
            {
                // A data field is reported as DataField whatever its axis is. An empty slot
                // reports the orientation it was built with.
                if (_isDataField)
                {
                    return PivotFieldOrientation.DataField;
                }
                if (_slicerPivot == null && _pivotFieldDescription.IsEmpty)
                {
                    return _pivotFieldDescription.Orientation;
                }
                switch (Model.Axis)
                {
                    case AxisType2.AxisPage:
                        return PivotFieldOrientation.PageField;
                    case AxisType2.AxisRow:
                        return PivotFieldOrientation.RowField;
                    case AxisType2.AxisCol:
                        return PivotFieldOrientation.ColumnField;
                    // AxisValues maps to Hidden because data-field status is reported through
                    // _isDataField, which was checked above.
                    case AxisType2.AxisValues:
                        return PivotFieldOrientation.Hidden;
                    default:
                        return PivotFieldOrientation.Hidden;
                }
            }
            set
            {
                // Setting the current orientation again does nothing, and so does not trigger
                // MoveField or a refresh.
                if (Orientation == value) return;
                // A field marked IsHiddenByCache can only become a data field or be hidden. Row,
                // column and page placement is rejected.
                if (_slicerPivot != null && _slicerPivot.IsHiddenByCache)
                {
                    if (value != PivotFieldOrientation.DataField && value != PivotFieldOrientation.Hidden)
                    {
                        throw new ArgumentException(ResourceStrings.ExceptionCalculatedFieldOrientation2);
                    }
                }

                // The values slot has no field model. Moving it only relocates the table's values
                // marker, and it may go to rows, columns or hidden. Page and data throw
                // InvalidOperationException.
                if (_slicerPivot == null && _pivotFieldDescription.IsEmpty)
                {
                    switch (value)
                    {
                        case PivotFieldOrientation.RowField:
                            _pivotFieldDescription.Layout.MoveAxis(AxisType2.AxisRow);
                            return;
                        case PivotFieldOrientation.ColumnField:
                            _pivotFieldDescription.Layout.MoveAxis(AxisType2.AxisCol);
                            return;
                        case PivotFieldOrientation.Hidden:
                            _pivotFieldDescription.Layout.MoveAxis(AxisType2.Hidden);
                            return;
                        default:
                            throw new InvalidOperationException();
                    }
                }

                // The previous axis is captured before any state changes. A field that currently
                // has data settings counts as coming from AxisValues.
                AxisType2 previousAxis = (_sliceLabelField == null) ? Model.Axis : AxisType2.AxisValues;
                // This check must run before _isDataField changes, because Orientation reads it.
                // Moving into or out of the values area resets the field's own number format id to
                // -1, which NumberFormat reads as "General".
                if (value == PivotFieldOrientation.DataField || Orientation == PivotFieldOrientation.DataField)
                {
                    Model.NumberFormatId = -1;
                }

                switch (value)
                {
                    case PivotFieldOrientation.Hidden:
                        _isDataField = false;
                        Model.Axis = AxisType2.Hidden;
                        break;
                    case PivotFieldOrientation.RowField:
                        _isDataField = false;
                        Model.Axis = AxisType2.AxisRow;
                        break;
                    case PivotFieldOrientation.ColumnField:
                        _isDataField = false;
                        Model.Axis = AxisType2.AxisCol;
                        break;
                    case PivotFieldOrientation.PageField:
                        _isDataField = false;
                        Model.Axis = AxisType2.AxisPage;
                        break;
                    case PivotFieldOrientation.DataField:
                        _isDataField = true;
                        Model.IsDataField = true;
                        Model.Axis = AxisType2.AxisValues;
                        break;
                }
                // Passes the field index, the current data field index, the previous axis, whether
                // the field is now a data field, and whether it is now hidden. List.IndexOf
                // returns -1 when there are no settings to pass.
                Model.Table.MoveField(Model.FieldIndex, Model.Table.dataFields.IndexOf(_sliceLabelField), previousAxis, _isDataField, value == PivotFieldOrientation.Hidden);
                if (_isDataField)
                {
                    // After the move, settings are fetched again from the table's data field list
                    // using GetValuesField, so this wrapper points at the DataFieldModel the table
                    // now holds.
                    _sliceLabelField = GetValuesField();
                }
                else
                {
                    _sliceLabelField = null;
                }
            }
        }

       

        public int Position
        {
            get
            {
                // For the values slot, the position is the index of the -2 marker in the axis that
                // matches the slot's orientation.
                if (_slicerPivot == null && _pivotFieldDescription.IsEmpty)
                {
                    if (_pivotFieldDescription.Orientation == PivotFieldOrientation.ColumnField)
                        return _pivotFieldDescription.Layout.colAxis.IndexOf(-2);
                    else
                        return _pivotFieldDescription.Layout.rowAxis.IndexOf(-2);
                }
                return Model.ItemPosition;
            }
            set
            {
                if (_slicerPivot == null && _pivotFieldDescription.IsEmpty)
                {

                    if (_pivotFieldDescription.Orientation == PivotFieldOrientation.ColumnField)
                    {
                        // The index must be valid before the marker is removed. Example: colAxis
                        // [0, -2, 3] set to 2 gives [0, 3] after removal, 2 is not below the new
                        // count 2, so the marker is appended and the result is [0, 3, -2].
                        if (value >= 0 && value < _pivotFieldDescription.Layout.colAxis.Count)
                        {
                            _pivotFieldDescription.Layout.colAxis.Remove(-2);
                            if (value < _pivotFieldDescription.Layout.colAxis.Count)
                                _pivotFieldDescription.Layout.colAxis.Insert(value, -2);
                            else
                                _pivotFieldDescription.Layout.colAxis.Add(-2);
                            // The table is refreshed only when the values marker moves. A real
                            // field's position is written straight to the model.
                            _pivotFieldDescription.Layout.Refresh();
                            return;
                        }
                        throw new IndexOutOfRangeException();
                    }
                    if (value >= 0 && value < _pivotFieldDescription.Layout.rowAxis.Count)
                    {
                        _pivotFieldDescription.Layout.rowAxis.Remove(-2);
                        if (value < _pivotFieldDescription.Layout.rowAxis.Count)
                            _pivotFieldDescription.Layout.rowAxis.Insert(value, -2);
                        else
                            _pivotFieldDescription.Layout.rowAxis.Add(-2);
                        _pivotFieldDescription.Layout.Refresh();
                        return;
                    }
                    throw new IndexOutOfRangeException();
                }
                Model.ItemPosition = value;
            }
        }
        public bool RepeatLabels
        {
            get
            {
                return Model.IsOutlineCollapsed;
            }
            set
            {
                Model.IsOutlineCollapsed = value;
            }
        }
        /// <summary>
        /// Turns this field into a data field by appending a new DataFieldModel with a unique name.
        /// Its number format id is first reset to -1.
        /// </summary>
        internal void AddDataField()
        {
            Model.NumberFormatId = -1;
            Model.IsDataField = true;
            _isDataField = true;
            DataFieldModel labelField = new DataFieldModel(Model.Table)
            {
                FieldIndex = Model.FieldIndex
            };
            labelField.Name = Model.Table.UniqueDataName(labelField.Name);
            Model.Table.dataFields.Add(labelField);
            // Once there are two or more data fields, the table needs a -2 values marker on some
            // axis. If neither axis has one, it is added at the end of the column axis.
            if (Model.Table.dataFields.Count > 1 && !Model.Table.rowAxis.Contains(-2) && !Model.Table.colAxis.Contains(-2))
            {
                Model.Table.colAxis.Add(-2);
            }
            // The new settings object is the last entry in dataFields, so the backward search in
            // GetValuesField finds it first.
            _sliceLabelField = GetValuesField();
        }
        /// <summary>
        /// Scans data fields from last to first and returns the last one built from this field's
        /// index, or null if there is none. A field can be added as a data field more than once,
        /// and this picks the newest entry.
        /// </summary>
        private DataFieldModel GetValuesField()
        {
            int i = Model.FieldIndex;
            List<DataFieldModel> dataFields = Model.Table.dataFields;
            for (int j = dataFields.Count - 1; j >= 0; j--)
            {
                DataFieldModel labelField = dataFields[j];
                if (labelField.FieldIndex == i)
                {
                    return labelField;
                }
            }
            return null;
        }
        public bool ShowAllItems
        {
            get
            {
                return Model.IsVisibleInLayout;
            }
            set
            {
                Model.IsVisibleInLayout = value;
            }
        }
        public string SourceName
        {
            get
            {
                return Model.SourceName;
            }
        }
        public SubtotalType Subtotals
        {
            get
            {
                return Model.Subtotals;
            }
            set
            {
                Model.Subtotals = value;
            }
        }
        /// <summary>
        /// The order argument chooses the sort mode: null means manual order. sortByName chooses
        /// whether items sort by their own labels or by a data field's values.
        /// </summary>
        public void AutoSort(SortOrder? order, string sortByName = null)
        {
            if (order == null)
            {
                Model.LayoutMode = PivotSortMode.Manual;
            }
            else if (order == SortOrder.Ascending)
            {
                Model.LayoutMode = PivotSortMode.Ascending;
            }
            else
            {
                Model.LayoutMode = PivotSortMode.Descending;
            }
            // A null order, an empty name, or the field's own name (ignoring case) clears the
            // sort-by condition, so the items sort by their own values.
            if (order == null || string.IsNullOrEmpty(sortByName))
            {
                Model.Filter = null;
            }
            else if (string.Compare(sortByName, Name, StringComparison.OrdinalIgnoreCase) == 0)
            {
                Model.Filter = null;
            }
            else
            {
                // The data field is matched by name, ignoring case. If none matches, any existing
                // Filter is left in place.
                DataFieldModel labelField = Model.Table.dataFields.FirstOrDefault<DataFieldModel>((DataFieldModel item) => string.Compare(sortByName, item.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (labelField != null)
                {
                    Condition sortData = new Condition
                    {
                        IsEnabled = false,
                        IsCompound = false,
                        Weight = 0
                    };
                    // The condition holds a single item that targets the chosen data field by its
                    // index in dataFields.
                    ConditionItem item = new ConditionItem
                    {
                        Index = -2,
                        IsCanonical = false
                    };
                    item.Targets.Add(Model.Table.dataFields.IndexOf(labelField));
                    sortData.Items.Add(item);
                    Model.Filter = sortData;
                }
            }
            // Items are reordered in place only for label sorts. A sort by data field values is
            // left to the table refresh.
            if (Model.LayoutMode != PivotSortMode.Manual && Model.Filter == null)
            {
                List<FilterItem> list = new List<FilterItem>();
                List<FilterItem> list2 = new List<FilterItem>();
                foreach (FilterItem pivotItem in Model.Items)
                {
                    // Only items of type Index are sorted. All other items keep their relative
                    // order and are appended after the sorted ones.
                    if (pivotItem.ItemType == PivotSummaryFunction.Index)
                    {
                        list.Add(pivotItem);
                        continue;
                    }
                    list2.Add(pivotItem);
                }
                LookupOptions pivotCacheField = Model.Table.cache.CacheFields[Model.FieldIndex].Shared;
                CultureComparer collator = Model.Table.Host.Workbook.Culture.h;
                // Month and quarter groupings are sorted by item index rather than by caption.
                // Example for ascending: [A,B,C,D,E] drops A to give [B,C,D,E], then reinserts it
                // at Count-2 = 2, giving [B,C,A,D,E].
                if (pivotCacheField != null && (pivotCacheField.Format == CalcAnchor.Months || pivotCacheField.Format == CalcAnchor.Quarters))
                {
                    list.Sort((FilterItem a, FilterItem b) => CompareValues((double)a.Index, (double)b.Index, collator));
                    if (order == SortOrder.Ascending)
                    {
                        FilterItem item2 = list[0];
                        list.RemoveAt(0);
                        list.Insert(list.Count - 2, item2);
                    }
                    else if (order == SortOrder.Descending)
                    {
                        // For descending, the list is reversed and its last item is moved to index
                        // 1. Example: [E,D,C,B,A] becomes [E,A,D,C,B].
                        list.Reverse();
                        FilterItem item3 = list[list.Count - 1];
                        list.RemoveAt(list.Count - 1);
                        list.Insert(1, item3);
                    }
                }
                else
                {
                    list.Sort((FilterItem a, FilterItem b) =>
                    {
                        // Other fields sort by their cached values through CompareItems. The
                        // result is negated for descending.
                        int num = CompareItems(a, b, collator);
                        if (Model.LayoutMode == PivotSortMode.Descending)
                        {
                            num *= -1;
                        }
                        return num;
                    });
                }
                // The model's item list is rebuilt in place, with the sorted items first and all
                // remaining items after them.
                Model.Items.Clear();
                Model.Items.AddRange(list);
                Model.Items.AddRange(list2);
            }
            Model.Table.Refresh();
        }
        private int CompareItems(FilterItem x, FilterItem y, CultureComparer comparer)
        {
            return CompareValues(GetSortValue(x), GetSortValue(y), comparer);
        }
        /// <summary>
        /// Reads the item's value from the shared group values when the cache field has them, and
        /// from the cache field's own items otherwise. Dates become OLE Automation doubles so they
        /// sort with numbers.
        /// </summary>
        private object GetSortValue(FilterItem item)
        {
            CellFormula cacheField = Model.Table.cache.CacheFields[Model.FieldIndex];
            object value;
            if (cacheField.Shared != null)
            {
                value = cacheField.Shared.Values[item.Index].Value;
            }
            else
            {
                value = cacheField.Items[item.Index].Value;
            }
            if (value is DateTime)
            {
                value = ((DateTime)value).ToOADate();
            }
            return value;
        }
        /// <summary>
        /// Orders values by type: numbers, then strings, then booleans, then errors, then null or
        /// any other type. Within a type, numbers compare numerically, strings use the culture
        /// comparer, false comes before true, and errors use their enum order. Example: 3.0 against
        /// "a" returns -1.
        /// </summary>
        private int CompareValues(object x, object y, CultureComparer comparer)
        {
            if (x is double)
            {
                if (y is double)
                {
                    double xNumber = (double)x;
                    double yNumber = (double)y;
                    if (xNumber.Equals(yNumber))
                    {
                        return 0;
                    }
                    return xNumber < yNumber ? -1 : 1;
                }
                return -1;
            }
            if (x is string)
            {
                if (y is double)
                {
                    return 1;
                }
                if (y is string)
                {
                    return comparer.Compare((string)x, (string)y);
                }
                return -1;
            }
            if (x is bool)
            {
                if (y is double || y is string)
                {
                    return 1;
                }
                if (y is bool)
                {
                    bool xFlag = (bool)x;
                    bool yFlag = (bool)y;
                    if (xFlag == yFlag)
                    {
                        return 0;
                    }
                    return xFlag ? 1 : -1;
                }
                return -1;
            }
            if (x is CalcError)
            {
                if (y is CalcError)
                {
                    CalcError xError = (CalcError)x;
                    CalcError yError = (CalcError)y;
                    if (xError == yError)
                    {
                        return 0;
                    }
                    return xError < yError ? -1 : 1;
                }
                return y != null ? 1 : -1;
            }
            // Reached when x is null or of another type. It sorts after any non-null y, and equals
            // another such value.
            return y != null ? 1 : 0;
        }
        public void ClearAllFilters()
        {
            Model.ClearSelection(true);
        }
        /// <summary>
        /// Each Group overload needs a real field, so an empty slot throws NotSupportedException.
        /// It passes a grouping state to the table, then drops the cached item list.
        /// </summary>
        public void Group(PivotFieldDateGroupOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            PivotField pivotField = Need();
            pivotField.Table.ApplyFieldUpdate(pivotField.FieldIndex, GetGroupOption(options));
            _pivotItemsAsSlicer = null;
        }
        public void Group(PivotFieldNumberGroupOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            PivotField pivotField = Need();
            pivotField.Table.ApplyFieldUpdate(pivotField.FieldIndex, new NumericRangeState(options.Start, options.End, options.AutoStart, options.AutoEnd, options.Interval));
            _pivotItemsAsSlicer = null;
        }
        public void Group(PivotFieldCustomGroupOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            PivotField pivotField = Need();
            pivotField.Table.ApplyFieldUpdate(pivotField.FieldIndex, new TextListState(GetManualGroupItems(options.Items), options.Name, options.AddGeneratedFieldsToLayout));
            _pivotItemsAsSlicer = null;
        }

        /// <summary>
        /// Maps each requested name to an item's OriginalName, trying original names first, then
        /// captions, then tags, each ignoring case. Names that match nothing, and null entries,
        /// pass through unchanged, so the result keeps the input's length and order. Example: a
        /// caption "Q1" whose original is "Qtr1" becomes "Qtr1".
        /// </summary>
        private IList<string> GetManualGroupItems(IList<string> names)
        {
            if (names == null || names.Count == 0)
            {
                return names;
            }
            var mapOriginal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var mapCaption = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var mapTag = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (FilterItem item in GetAppropriatePivotItems())
            {
                // Items of the default ItemType are not used as mapping sources.
                if (item != null && item.ItemType != default(PivotSummaryFunction))
                {
                    string original = item.OriginalName;
                    SetIfNotContains(mapOriginal, original, original);
                    SetIfNotContains(mapCaption, item.Caption, original);
                    SetIfNotContains(mapTag, item.Tag, original);
                }
            }
            var list = new List<string>(names.Count);
            foreach (string name in names)
            {
                if (name != null)
                {
                    string original;
                    if (mapOriginal.TryGetValue(name, out original))
                    {
                        list.Add(original);
                    }
                    else if (mapCaption.TryGetValue(name, out original))
                    {
                        list.Add(original);
                    }
                    else if (mapTag.TryGetValue(name, out original))
                    {
                        list.Add(original);
                    }
                    else
                    {
                        list.Add(name);
                    }
                }
                else
                {
                    list.Add(name);
                }
            }
            return list;
        }
        /// <summary>
        /// The first item to claim a key wins. Null keys are skipped, since Dictionary rejects
        /// them.
        /// </summary>
        private static void SetIfNotContains(Dictionary<string, string> map, string key, string value)
        {
            if (key != null)
            {
                if (!map.ContainsKey(key))
                {
                    map.Add(key, value);
                }
            }
        }
        /// <summary>
        /// Removes the grouping through the table and drops the cached item list so PivotItems
        /// reflects the ungrouped field.
        /// </summary>
        public void Ungroup()
        {
            PivotField pivotField = Need();
            pivotField.Table.ApplyFieldRemoval(pivotField.FieldIndex);
            _pivotItemsAsSlicer = null;
        }
        /// <summary>
        /// Guard for operations that need a real field. It throws NotSupportedException for the
        /// values slot.
        /// </summary>
        private PivotField Need()
        {
            if (_slicerPivot == null)
            {
                throw new NotSupportedException();
            }
            return _slicerPivot;
        }
        /// <summary>
        /// Translates the GroupBy flags into a list of anchors ordered from seconds up to years,
        /// whatever order the flags were combined in.
        /// </summary>
        private static DateRangeState GetGroupOption(PivotFieldDateGroupOptions options)
        {
            List<CalcAnchor> list = new List<CalcAnchor>();
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Seconds))
            {
                list.Add(CalcAnchor.Seconds);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Minutes))
            {
                list.Add(CalcAnchor.Minutes);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Hours))
            {
                list.Add(CalcAnchor.Hours);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Days))
            {
                list.Add(CalcAnchor.Days);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Months))
            {
                list.Add(CalcAnchor.Months);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Quarters))
            {
                list.Add(CalcAnchor.Quarters);
            }
            if (options.GroupBy.HasFlag(PivotFieldDateGroupBy.Years))
            {
                list.Add(CalcAnchor.Years);
            }
            return new DateRangeState(options.Start, options.End, options.AutoStart, options.AutoEnd, list, options.Days, options.AddGeneratedFieldsToLayout);
        }
        public void ClearManualFilter()
        {
            Model.ClearSelectedItems(true);
        }
        /// <summary>
        /// Calculated items are refused when any cache field is marked Descending in its group
        /// info, or when this field is grouped without being an active grouped child (TopCount
        /// below 0 and a non-negative ColumnIndex). Each call builds a new collection from the
        /// table's current items for this field.
        /// </summary>
        public ICalculatedItems CalculatedItems()
        {
            CellFormula cacheField = Model.Table.cache.CacheFields[Model.FieldIndex];
            LookupOptions groupInfo = cacheField.Shared;
            bool isGroupedChild = cacheField.IsActive && groupInfo != null && groupInfo.TopCount < 0 && !(groupInfo.ColumnIndex < 0);
            if (Model.Table.cache.CacheFields.Any((CellFormula a) => a.Shared != null && a.Shared.Descending) || (groupInfo != null && !isGroupedChild))
            {
                throw new NotSupportedException(ResourceStrings.CalculatedItemGroupedField2);
            }

            List<FilterItem> originalItems;
           
            originalItems = Model.Table.GetFieldItems(Model);

            _calculatedItems = new CalculatedItems(originalItems, this);
            return _calculatedItems;
        }

        public IPivotItems PivotItems
        {
            get
            {
                if (_pivotItemsAsSlicer == null)
                {
                    _pivotItemsAsSlicer = new PivotItemCollection(GetAppropriatePivotItems());
                }
                return _pivotItemsAsSlicer;
            }
        }
        /// <summary>
        /// For an active grouped child, the items come from the base field when that base cache
        /// field is inactive and lists column indexes. In every other case, the field's own items
        /// are used.
        /// </summary>
        private List<FilterItem> GetAppropriatePivotItems()
        {
            CellFormula cacheField =
                 Model.Table.cache.CacheFields[Model.FieldIndex];
            if (cacheField.Shared != null && cacheField.Shared.TopCount < 0 && cacheField.Shared.ColumnIndex >= 0)
            {
                int baseIndex = cacheField.Shared.ColumnIndex;
                // The base index is checked against the table's field list before that list is
                // indexed.
                if (baseIndex < Model.Table.fields.Count)
                {
                    CellFormula baseCacheField = Model.Table.cache.CacheFields[baseIndex];
                    if (!baseCacheField.IsActive && baseCacheField.Shared != null && baseCacheField.Shared.ColumnIndexes.Count > 0)
                    {
                        return Model.Table.fields[baseIndex].Items;
                    }
                }
            }
            return Model.Items;
        }
        public string NumberFormat
        {
            get
            {
                // A negative format id, on the data settings for a data field or on the model
                // otherwise, reads as "General".
                if ((!_isDataField && Model.NumberFormatId < 0) || (_isDataField && _sliceLabelField.NumberFormatId < 0))
                {
                    return "General";
                }
                int ndx;
                if (_isDataField)
                {
                    ndx = _sliceLabelField.NumberFormatId;
                }
                else
                {
                    ndx = Model.NumberFormatId;
                }
                return PivotSheetFormats.GetFormatCode(Model.Table.Host, ndx);
            }
            set
            {
                // A null value is ignored without refreshing the table.
                if (value == null)
                {
                    return;
                }
                int value2 = PivotSheetFormats.GetFormatId(Model.Table.Host, value);
                if (_sliceLabelField != null)
                {
                    _sliceLabelField.NumberFormatId = value2;
                }
                else
                {
                    // Changing a non-data field's format invalidates each item's cached text, so
                    // labels are formatted again on the next refresh.
                    Model.NumberFormatId = value2;
                    foreach (FilterItem item in Model.Items)
                    {
                        item.InvalidateText();
                    }
                }
                Model.Table.Refresh();
            }
        }
        public string Formula
        {
            get
            {
                return Model.Formula;
            }
            set
            {
                Model.Formula = value;
                // A formula change refreshes every table bound to the same cache, not just this
                // one.
                Model.Table.SheetBinding.RefreshTablesOf(Model.Table.cache);
            }
        }
        public void ClearLabelFilter()
        {
            // Both Clear...Filter methods remove this field's filters of one kind from the table's
            // renderer and then refresh the table.
            Model.Table.Renderer.RemoveLabelFilters(Model.FieldIndex);
            Model.Table.Refresh();
        }
        public void ClearValueFilter()
        {
            Model.Table.Renderer.RemoveValueFilters(Model.FieldIndex);
            Model.Table.Refresh();
        }

        /// <summary>
        /// Built on first read from the renderer's current filters for this field and reused after
        /// that. ClearLabelFilter and ClearValueFilter do not reset it.
        /// </summary>
        public IPivotFilters PivotFilters
        {
            get
            {
                if (_pivotFilters == null)
                {
                    _pivotFilters = new PivotFilterCollection(Model.Table.Renderer.GetFieldFilters(Model.FieldIndex), Model.Table);
                }

                return _pivotFilters;
            }
        }

        /// <summary>
        /// Name reported for the values slot, which has no field model.
        /// </summary>
        private const string strValues = "Values";


    }
}
