using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The model's field grouping (the other version's PivotTableModel.cs:1163-1577, its names mapped
    /// to this model's: PivotCache = cache, Fields = fields, RowAxisItems = rowAxis, ColumnAxisItems =
    /// colAxis, RefreshFields = SyncFields, RequestRefresh = Refresh; the cache field's Range = Shared
    /// (LookupOptions: ColumnOffset = TopCount, RowOffset = ColumnIndex, Positions = ColumnIndexes)).
    /// ApplyFieldUpdate groups a field (dates, numbers or items: the cache adds the group fields,
    /// then every table on the cache puts them where the base field was), ApplyFieldRemoval ungroups
    /// it, RefreshRange expands a date group while a workbook loads.
    /// </summary>
    internal partial class PivotTableModel
    {
        /// <summary>
        /// SourceName is read on every linked table's fields before ApplyFilterToField changes the
        /// cache, so the names are worked out from the cache as it was before.
        /// </summary>
        internal void ApplyFieldUpdate(int fieldIndex, FormulaState state)
        {
            foreach (PivotTableModel table in GetLinkedTables())
            {
                table.EnsureFieldNames();
            }
            QualifiedName name = this.cache.ApplyFilterToField(fieldIndex, state);
            UpdateLinkedTables(name, state.AllowsCopy, false);
        }

        internal void ApplyFieldRemoval(int fieldIndex)
        {
            QualifiedName name = this.cache.RemoveGroupField(fieldIndex);
            UpdateLinkedTables(name, false, true);
        }

        /// <summary>
        /// Acts only while the workbook loads (or with no workbook): an out-of-range index or a
        /// failed date-group expansion leaves the fields as they are.
        /// </summary>
        internal void RefreshRange(int cacheIndex)
        {
            SpreadsheetDocument workbook = this.Host == null ? null : this.Host.Workbook as SpreadsheetDocument;
            if (workbook != null && !workbook.IsDeserializing)
            {
                return;
            }
            if (cacheIndex < 0 || cacheIndex >= this.cache.Fields.Count)
            {
                return;
            }
            if (!PivotCalculations.TryExpandDateGroup(this.cache, cacheIndex))
            {
                return;
            }
            foreach (PivotTableModel table in GetLinkedTables())
            {
                table.SyncFields();
            }
        }

        /// <summary>
        /// For each table the field's axis and position are looked up before SyncFields, which
        /// rebuilds the fields and remaps indexes; the saved position places the new or restored
        /// fields afterwards.
        /// </summary>
        private void UpdateLinkedTables(QualifiedName name, bool grouped, bool ungrouped)
        {
            foreach (PivotTableModel table in GetLinkedTables())
            {
                AxisType2 axis = AxisType2.Hidden;
                int index = -1;
                if (grouped)
                {
                    table.FindGroupFieldPosition(name, out axis, out index);
                }
                else if (ungrouped)
                {
                    table.FindSegmentPosition(name, out axis, out index);
                }
                table.SyncFields();
                if (grouped)
                {
                    table.PlaceGroupFields(name, axis, index);
                }
                else if (ungrouped)
                {
                    table.RestoreFieldPosition(name, axis, index);
                }
                table.RebuildAffectedFields(name);
                table.Refresh();
            }
        }

        /// <summary>When the cache reports no tables, this model is updated on its own.</summary>
        private List<PivotTableModel> GetLinkedTables()
        {
            List<PivotTableModel> tables = this.cache.FindTableReferences();
            if (tables.Count == 0)
            {
                tables.Add(this);
            }
            return tables;
        }

        private void EnsureFieldNames()
        {
            foreach (PivotField field in this.fields)
            {
                _ = field.SourceName;
            }
        }

        /// <summary>
        /// Puts the fields named by name.Segments where the base field name.Alias sits (on its own
        /// axis when on rows or columns, else the axis found before the refresh). With no segment
        /// field only the base field moves; otherwise the segment fields leave both axes and go in
        /// order at the base field's position (or at index, clamped to the end).
        /// </summary>
        private void PlaceGroupFields(QualifiedName name, AxisType2 axis, int index)
        {
            PivotField field = FindFieldBySourceName(name.Alias);
            if (field == null)
            {
                return;
            }
            List<int> axisItems = null;
            AxisType2 targetAxis = field.Axis;
            if (targetAxis != AxisType2.AxisRow && targetAxis != AxisType2.AxisCol)
            {
                targetAxis = axis;
            }
            if (targetAxis == AxisType2.AxisRow)
            {
                axisItems = this.rowAxis;
            }
            else if (targetAxis == AxisType2.AxisCol)
            {
                axisItems = this.colAxis;
            }
            if (axisItems == null)
            {
                return;
            }
            List<PivotField> segmentFields = new List<PivotField>();
            foreach (string segment in name.Segments)
            {
                PivotField segmentField = FindFieldBySourceName(segment);
                if (segmentField != null)
                {
                    segmentFields.Add(segmentField);
                }
            }
            if (segmentFields.Count == 0)
            {
                if (field.Axis != targetAxis)
                {
                    this.rowAxis.Remove(field.FieldIndex);
                    this.colAxis.Remove(field.FieldIndex);
                    SetAxisSilently(field, targetAxis);
                    if (index < 0 || index > axisItems.Count)
                    {
                        index = axisItems.Count;
                    }
                    axisItems.Insert(index, field.FieldIndex);
                }
                return;
            }
            bool hideBaseField = ShouldHideBaseField(field.FieldIndex, segmentFields);
            foreach (PivotField segmentField in segmentFields)
            {
                if (segmentField.Axis != targetAxis)
                {
                    segmentField.Axis = targetAxis;
                }
                this.rowAxis.Remove(segmentField.FieldIndex);
                this.colAxis.Remove(segmentField.FieldIndex);
            }
            int insertAt = axisItems.IndexOf(field.FieldIndex);
            if (insertAt < 0)
            {
                insertAt = index >= 0 && index <= axisItems.Count ? index : axisItems.Count;
            }
            else if (hideBaseField)
            {
                axisItems.RemoveAt(insertAt);
            }
            if (hideBaseField)
            {
                field.Axis = AxisType2.Hidden;
            }
            for (int i = 0; i < segmentFields.Count; i++)
            {
                axisItems.Insert(insertAt + i, segmentFields[i].FieldIndex);
            }
        }

        private void FindGroupFieldPosition(QualifiedName name, out AxisType2 axis, out int index)
        {
            axis = AxisType2.Hidden;
            index = -1;
            PivotField field = FindFieldBySourceName(name.Alias);
            if (field == null)
            {
                return;
            }
            index = this.rowAxis.IndexOf(field.FieldIndex);
            if (index >= 0)
            {
                axis = AxisType2.AxisRow;
                return;
            }
            index = this.colAxis.IndexOf(field.FieldIndex);
            if (index >= 0)
            {
                axis = AxisType2.AxisCol;
                return;
            }
            int cacheIndex = FindCacheFieldIndex(name.Expression);
            if (cacheIndex < 0)
            {
                return;
            }
            if (FindFieldInAxis(this.rowAxis, cacheIndex, out index))
            {
                axis = AxisType2.AxisRow;
                return;
            }
            if (FindFieldInAxis(this.colAxis, cacheIndex, out index))
            {
                axis = AxisType2.AxisCol;
            }
        }

        private bool FindFieldInAxis(List<int> axisItems, int cacheIndex, out int index)
        {
            for (int i = 0; i < axisItems.Count; i++)
            {
                int fieldIndex = axisItems[i];
                if (fieldIndex >= 0 && fieldIndex < this.fields.Count && IsRelatedField(this.fields[fieldIndex], cacheIndex))
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// A field whose SourceName is not in the cache counts as related; the field that is itself
        /// cacheIndex does not; any other is related when its cache field is inactive and its
        /// group's base (TopCount) is cacheIndex.
        /// </summary>
        private bool IsRelatedField(PivotField field, int cacheIndex)
        {
            int index = FindCacheFieldIndex(field.SourceName);
            if (index < 0)
            {
                return true;
            }
            if (index == cacheIndex)
            {
                return false;
            }
            CellFormula cacheField = this.cache.Fields[index];
            LookupOptions range = cacheField.Shared;
            return !cacheField.IsActive && range != null && range.TopCount == cacheIndex;
        }

        /// <summary>Sets Axis with isLoaded forced on, restoring it even if the setter throws.</summary>
        private static void SetAxisSilently(PivotField field, AxisType2 axis)
        {
            bool wasLoaded = field.isLoaded;
            field.isLoaded = true;
            try
            {
                field.Axis = axis;
            }
            finally
            {
                field.isLoaded = wasLoaded;
            }
        }

        /// <summary>Ignores case; the first match wins, and -1 means no match.</summary>
        private int FindCacheFieldIndex(string name)
        {
            for (int i = 0; i < this.cache.Fields.Count; i++)
            {
                if (string.Equals(this.cache.Fields[i].Text, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Applies only when the base cache field's group has a negative TopCount and a
        /// non-negative ColumnIndex: that index is matched against the segment fields, and the base
        /// field is hidden unless that segment is a group of it.
        /// </summary>
        private bool ShouldHideBaseField(int fieldIndex, List<PivotField> segmentFields)
        {
            LookupOptions range = this.cache.Fields[fieldIndex].Shared;
            if (range == null || range.TopCount >= 0 || range.ColumnIndex < 0)
            {
                return false;
            }
            foreach (PivotField segmentField in segmentFields)
            {
                if (segmentField.FieldIndex == range.ColumnIndex)
                {
                    return !IsGroupOf(fieldIndex, segmentField.FieldIndex);
                }
            }
            return false;
        }

        private bool IsGroupOf(int baseIndex, int groupIndex)
        {
            if (groupIndex < 0 || groupIndex >= this.cache.Fields.Count)
            {
                return false;
            }
            CellFormula cacheField = this.cache.Fields[groupIndex];
            LookupOptions range = cacheField.Shared;
            return !cacheField.IsActive && range != null && range.TopCount == baseIndex && range.ColumnIndexes.Count > 0;
        }

        private void FindSegmentPosition(QualifiedName name, out AxisType2 axis, out int index)
        {
            axis = AxisType2.Hidden;
            index = -1;
            foreach (string segment in name.Segments)
            {
                PivotField field = FindFieldBySourceName(segment);
                if (field != null)
                {
                    index = this.rowAxis.IndexOf(field.FieldIndex);
                    if (index >= 0)
                    {
                        axis = AxisType2.AxisRow;
                        return;
                    }
                    index = this.colAxis.IndexOf(field.FieldIndex);
                    if (index >= 0)
                    {
                        axis = AxisType2.AxisCol;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only row and column positions are restored; the field leaves both axes first so it is
        /// never listed twice, and an out-of-range index appends it.
        /// </summary>
        private void RestoreFieldPosition(QualifiedName name, AxisType2 axis, int index)
        {
            if (axis != AxisType2.AxisRow && axis != AxisType2.AxisCol)
            {
                return;
            }
            PivotField field = FindFieldBySourceName(name.Expression);
            if (field == null)
            {
                return;
            }
            List<int> axisItems = axis == AxisType2.AxisRow ? this.rowAxis : this.colAxis;
            this.rowAxis.Remove(field.FieldIndex);
            this.colAxis.Remove(field.FieldIndex);
            field.Axis = axis;
            if (index < 0 || index > axisItems.Count)
            {
                index = axisItems.Count;
            }
            axisItems.Insert(index, field.FieldIndex);
        }

        private void RebuildAffectedFields(QualifiedName name)
        {
            PivotField field = FindFieldBySourceName(name.Expression);
            if (field != null && field.FieldIndex < this.cache.Fields.Count)
            {
                field.RebuildItems();
            }
            foreach (string segment in name.Segments)
            {
                PivotField segmentField = FindFieldBySourceName(segment);
                if (segmentField != null && segmentField.FieldIndex < this.cache.Fields.Count && this.cache.Fields[segmentField.FieldIndex].Shared != null)
                {
                    segmentField.RebuildItems();
                }
            }
        }

        private PivotField FindFieldBySourceName(string name)
        {
            foreach (PivotField field in this.fields)
            {
                if (string.Equals(field.SourceName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }
            return null;
        }
    }
}
