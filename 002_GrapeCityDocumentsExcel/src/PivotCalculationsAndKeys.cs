/*
 * Builds the cached fields of a pivot table from a worksheet range, adds automatic date groupings,
 * and supplies the aggregate and show-values-as helpers for pivot values. BuildCacheFields walks
 * the range one column at a time. The header cell names a new field, each data cell becomes a
 * distinct item, and the row's item index is appended to pivot.dataManagerCache, so row r's list
 * ends up with one index per column. Image cells are deduplicated through CacheKeys, first by
 * image id plus alt text and then by a hash of the image bytes that is cached for the whole build.
 * RowKeyComparer orders those per-row index lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal static class PivotCalculations
    {
        /// <summary>
        /// Returns the first field whose Text equals name, using an ordinal, case-sensitive
        /// comparison. Returns null when the list is null or nothing matches, and BuildCacheFields
        /// treats null as having no earlier field to reuse.
        /// </summary>
        private static CellFormula FindField(List<CellFormula> fields, string name)
        {
            if (fields == null)
            {
                return null;
            }
            foreach (CellFormula item in fields)
            {
                if (string.Equals(item.Text, name, StringComparison.Ordinal))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the fields from scratch, so no earlier items are carried over.
        /// </summary>
        public static void Build(IWorksheet2 worksheet, CellRange range, PivotTable2 pivot)
        {
            BuildCacheFields(worksheet, range, pivot, null);
        }

        /// <summary>
        /// Adds one field per column of range to pivot.Fields, and the column-0 pass adds one row
        /// list to the data manager cache for each data row. When previousFields has a field with
        /// the same final name and no grouping, its non-volatile items come first, in their earlier
        /// order, ahead of values found in the sheet. Items of that field that no current cell
        /// matches get IsArray set. A null header throws InvalidOperationException, which can leave
        /// pivot.Fields with only some of the columns.
        /// </summary>
        public static void BuildCacheFields(IWorksheet2 worksheet, CellRange range, PivotTable2 pivot, List<CellFormula> previousFields)
        {
            // fields is the same list as pivot.Fields, so each Add below raises pivot.Fields.Count
            // and gives the next field the next index.
            List<CellFormula> fields = pivot.Fields;
            IndexGroups matrix = pivot.dataManagerCache;
            WorkbookModel workbook = worksheet.Workbook as WorkbookModel;
            // These two collections live for the whole build and are shared across columns. An
            // image's byte hash is computed at most once per type key, and a failed hash is not
            // tried again.
            Dictionary<string, ulong> hashCache = new Dictionary<string, ulong>();
            HashSet<string> unhashable = new HashSet<string>();
            // Counts how often each header text has appeared, so that repeated headers get a
            // numeric suffix.
            Dictionary<string, int> nameCounts = new Dictionary<string, int>();
            // Used data range of the whole sheet. Its last row limits how far each column's data
            // range reaches, so empty rows below the data are not read.
            CellRange usedRange = worksheet.GetUsedRange(UsedRangeType.Data, new CellRange(0, 0, 1048576, 16384), ExportMode.Default, false);
            int lastRow = (usedRange.EndRow - 1);
            for (int i = 0; i < range.ColumnCount; i++)
            {
                // The index passed in is the current field count, which is the position the field
                // takes when it is added at the end of this iteration.
                CellFormula field = new CellFormula(pivot, pivot.Fields.Count);
                // Change indexes are checked against the column offset i within the range, not
                // against the field index.
                if (pivot.ChangedFieldIndexes.Contains(i))
                {
                    field.IsDirty = true;
                }
                object header = worksheet.GetCellValue(range.Row, range.Column + i, false, true);
                if (header == null)
                {
                    throw new InvalidOperationException(Resources.ResourceStrings.ExceptionPivotNullFieldName);
                }
                // Duplicate headers are renamed by occurrence. Three columns headed "Qty" become
                // "Qty", "Qty2" and "Qty3".
                string name = header.ToString();
                if (!nameCounts.ContainsKey(name))
                {
                    field.Text = name;
                    nameCounts.Add(name, 1);
                }
                else
                {
                    int count = nameCounts[name] + 1;
                    field.Text = name + count.ToString();
                    nameCounts[name] = count;
                }
                // Data starts one row below the header row and covers the rest of the range in
                // this column only.
                CellRange dataRange = new CellRange
                {
                    Row = range.Row + 1,
                    RowCount = range.RowCount - 1,
                    Column = range.Column + i,
                    ColumnCount = 1
                };
                // Shortens the data range so that its last row is lastRow whenever it would reach
                // past the used range.
                if (lastRow < (dataRange.EndRow - 1))
                {
                    dataRange.RowCount = lastRow - dataRange.Row + 1;
                }
                IEnumerable<object> values = ((Worksheet2)worksheet).GetValues(new CellRange[1] { dataRange }, true);
                // Field.Length is only set when the count is positive. Otherwise it keeps the
                // value given by the constructor.
                int cellCount = ((Worksheet3)worksheet).ii(dataRange);
                if (cellCount > 0)
                {
                    field.Length = cellCount;
                }
                // Summary flags for the whole column. They start false, or true for allIntegers,
                // and each value can only move them one way. The min and max start at opposite
                // extremes so that the first value replaces both.
                bool hasString = false;
                bool hasNonDate = false;
                bool hasNumber = false;
                bool allIntegers = true;
                double minNumber = double.MaxValue;
                double maxNumber = double.MinValue;
                DateTime minDate = DateTime.MaxValue;
                DateTime maxDate = DateTime.MinValue;
                // Maps each distinct item to its position in field.Items. Equal cell values share
                // one index, which relies on CellValue2 equality and hashing.
                Dictionary<CellValue2, int> valueIndexes = new Dictionary<CellValue2, int>();
                // Image lookup tables for this column. keyIndexes is keyed by image id plus alt
                // text, and hashIndexes by content hash plus alt text. Both map to an item index.
                Dictionary<string, int> keyIndexes = new Dictionary<string, int> ();
                Dictionary<string, int> hashIndexes = new Dictionary<string, int> ();
                // Counts images without alt text in this column, so that each one gets a numbered
                // default name.
                int imageCount = 0;
                int rowIndex = 0;
                CellFormula previous = FindField(previousFields, field.Text);
                bool[] seen = null;
                // Only an ungrouped earlier field (Shared == null) gives its items as seed values.
                if (previous != null && previous.Shared == null)
                {
                    foreach (CellValue2 item in previous.Items)
                    {
                        // Volatile items are dropped, so they do not keep their slot in the
                        // rebuilt list.
                        if (item.IsVolatile)
                        {
                            continue;
                        }

                        switch (item.Kind)
                        {
                            case PivotAxisCode.M:
                                field.IsRequired = true;
                                break;
                            case PivotAxisCode.S:
                                hasString = true;
                                hasNonDate = true;
                                break;
                            case PivotAxisCode.B:
                            case PivotAxisCode.E:
                                hasNonDate = true;
                                break;
                            case PivotAxisCode.N:
                                hasNumber = true;
                                hasNonDate = true;
                                allIntegers &= item.NumberValue == Math.Floor(item.NumberValue);
                                minNumber = Math.Min(minNumber, item.NumberValue);
                                maxNumber = Math.Max(maxNumber, item.NumberValue);
                                break;
                            case PivotAxisCode.D:
                                field.IsAbsolute = true;
                                if (item.DateValue < minDate)
                                {
                                    minDate = item.DateValue;
                                }
                                if (item.DateValue > maxDate)
                                {
                                    maxDate = item.DateValue;
                                }
                                break;
                        }
                        // The seeded item is added before the data values, so it keeps a low
                        // index. If two seeds are equal, the dictionary keeps the first index.
                        field.Items.Add(item);
                        if (!valueIndexes.ContainsKey(item))
                        {
                            valueIndexes.Add(item, field.Items.Count - 1);
                        }
                        switch (item.Kind)
                        {
                            case PivotAxisCode.S:
                                hasString = true;
                                hasNonDate = true;
                                break;
                            case PivotAxisCode.B:
                            case PivotAxisCode.E:
                                hasNonDate = true;
                                break;
                            case PivotAxisCode.N:
                                hasNumber = true;
                                hasNonDate = true;
                                if (item.NumberValue < minNumber)
                                {
                                    minNumber = item.NumberValue;
                                }
                                if (item.NumberValue > maxNumber)
                                {
                                    maxNumber = item.NumberValue;
                                }
                                if (!allIntegers || item.NumberValue == Math.Floor(item.NumberValue))
                                {
                                    break;
                                }
                                allIntegers = false;
                                break;
                            case PivotAxisCode.D:
                                if (item.DateValue < minDate)
                                {
                                    minDate = item.DateValue;
                                }
                                if (item.DateValue > maxDate)
                                {
                                    maxDate = item.DateValue;
                                }
                                field.IsAbsolute = true;
                                break;
                            case PivotAxisCode.M:
                                field.IsRequired = true;
                                break;
                        }
                    }
                    // One flag per seeded item. Only indexes below this length are marked while
                    // the column is scanned, so new items are never tracked.
                    seen = new bool[field.Items.Count];
                }
                // Each cell yields exactly one entry in matrix.Groups for its row. Column 0
                // creates the row lists and later columns append to them, so every column must
                // yield the same number of values in the same row order.
                foreach (object value in values)
                {
                    CellValue2 calcValue = new CellValue2();
                    // An empty cell becomes a missing item (kind M), which is deduplicated like
                    // any other value, and it marks the field as required.
                    if (value == null)
                    {
                        calcValue.Kind = PivotAxisCode.M;
                        field.IsRequired = true;
                    }
                    else if (value is LocalImageValue || value is WebImageValue)
                    {
                        // Image cells take their own path and always end with continue, so they
                        // skip the shared item handling below.
                        string typeKey = CacheKeys.GetTypeKey(value);
                        string lookupName = CacheKeys.GetLookupName(value);
                        string combinedKey = CacheKeys.CombineKey(typeKey, lookupName);
                        string hashKey = null;
                        int existingIndex = -1;
                        // Tries the cheap id plus alt-text key first. The byte hash is only
                        // computed when that key has not been seen in this column.
                        bool found = combinedKey != null ? keyIndexes.TryGetValue(combinedKey, out existingIndex) : false;
                        if (!found)
                        {
                            hashKey = CacheKeys.GetHashKey(value, typeKey, lookupName, workbook, hashCache, unhashable);
                            found = (hashKey != null ? hashIndexes.TryGetValue(hashKey, out existingIndex) : false);
                        }

                        // A different image id with the same bytes and alt text reuses the
                        // existing item. Its id key is registered so the next lookup for it skips
                        // hashing.
                        if (found)
                        {
                            if (combinedKey != null)
                            {
                                keyIndexes[combinedKey] = existingIndex;
                            }
                            if (i == 0)
                            {
                                matrix.Groups.Add(new List<int> { existingIndex });
                            }
                            else
                            {
                                matrix.Groups[rowIndex].Add(existingIndex);
                            }
                            rowIndex++;
                            continue;
                        }

                        // A new image becomes a string item named by its alt text or a numbered
                        // default. A copy of the image value is attached as its reference.
                        string displayName = GetImageDisplayName(value, worksheet, ref imageCount);
                        calcValue.Kind = PivotAxisCode.S;
                        calcValue.StringValue = displayName;
                        calcValue.Reference = CloneImageForCache(value);
                        calcValue.ReferenceKey = combinedKey;
                        hasString = true;
                        hasNonDate = true;
                        int imageIndex;
                        // Two images can still produce an equal CellValue2 (for example the same
                        // alt text), and in that case the existing index is reused.
                        if (!valueIndexes.TryGetValue(calcValue, out imageIndex))
                        {
                            field.Items.Add(calcValue);
                            imageIndex = field.Items.Count - 1;
                            valueIndexes.Add(calcValue, imageIndex);
                        }
                        if (combinedKey != null)
                        {
                            keyIndexes[combinedKey] = imageIndex;
                        }

                        if (hashKey != null)
                        {
                            hashIndexes[hashKey] = imageIndex;
                        }

                        if (seen != null && imageIndex < seen.Length)
                        {
                            seen[imageIndex] = true;
                        }
                        if (i == 0)
                        {
                            matrix.Groups.Add(new List<int> { imageIndex });
                        }
                        else
                        {
                            matrix.Groups[rowIndex].Add(imageIndex);
                        }
                        rowIndex++;
                        continue;
                    }
                    else if (value is string)
                    {
                        calcValue.Kind = PivotAxisCode.S;
                        calcValue.StringValue = value.ToString();
                        hasString = true;
                        hasNonDate = true;
                    }
                    else if (value is bool)
                    {
                        calcValue.Kind = PivotAxisCode.B;
                        calcValue.BoolValue = (bool)value;
                        hasNonDate = true;
                    }
                    else if (value is double)
                    {
                        calcValue.Kind = PivotAxisCode.N;
                        // A double updates the numeric range and can only turn allIntegers from
                        // true to false. For example, 3 keeps it true and 2.5 clears it.
                        double number = (double)value;
                        calcValue.NumberValue = number;
                        if (number < minNumber)
                        {
                            minNumber = number;
                        }
                        if (number > maxNumber)
                        {
                            maxNumber = number;
                        }
                        hasNumber = true;
                        if (allIntegers && number != Math.Floor(number))
                        {
                            allIntegers = false;
                        }
                        hasNonDate = true;
                    }
                    else if (value is DateTime)
                    {
                        calcValue.Kind = PivotAxisCode.D;
                        DateTime date = (DateTime)value;
                        calcValue.DateValue = date;
                        if (date < minDate)
                        {
                            minDate = date;
                        }
                        if (date > maxDate)
                        {
                            maxDate = date;
                        }
                        field.IsAbsolute = true;
                    }
                    else if (value is TimeSpan)
                    {
                        calcValue.Kind = PivotAxisCode.D;
                        // A time span becomes a date whose OLE Automation serial is its total
                        // days. Six hours (0.25 days) becomes serial 0.25, the time 06:00 on day
                        // zero of that calendar.
                        DateTime time = DateTime.FromOADate(((TimeSpan)value).TotalDays);
                        calcValue.DateValue = time;
                        if (time < minDate)
                        {
                            minDate = time;
                        }
                        if (time > maxDate)
                        {
                            maxDate = time;
                        }
                        field.IsAbsolute = true;
                    }
                    else if (value is CalcError)
                    {
                        calcValue.Kind = PivotAxisCode.E;
                        calcValue.ErrorValue = (CalcError)value;
                        hasNonDate = true;
                    }

                    // Adds the value only the first time it is seen. Later equal values reuse the
                    // stored index.
                    if (!valueIndexes.TryGetValue(calcValue, out int valueIndex))
                    {
                        field.Items.Add(calcValue);
                        valueIndex = field.Items.Count - 1;
                        valueIndexes.Add(calcValue, valueIndex);
                    }
                    // Marks an earlier item as still present. The bound check leaves out items
                    // first added during this scan.
                    if (seen != null && valueIndex < seen.Length)
                    {
                        seen[valueIndex] = true;
                    }
                    if (i == 0)
                    {
                        matrix.Groups.Add(new List<int> { valueIndex });
                    }
                    else
                    {
                        matrix.Groups[rowIndex].Add(valueIndex);
                    }
                    rowIndex++;
                }
                if (seen != null)
                {
                    // Earlier items with no matching cell in the current data get IsArray set.
                    for (int j = 0; j < seen.Length; j++)
                    {
                        field.Items[j].IsArray = !seen[j];
                    }
                }
                // Field flags are set from what the column holds. IsEditable means some string,
                // IsSelectable means some non-date value, IsWrapped means some number, and
                // IsRelative means numbers that are all whole.
                field.IsEditable = hasString;
                field.IsSelectable = hasNonDate;
                field.IsWrapped = hasNumber;
                field.IsRelative = hasNumber && allIntegers;
                int k;
                // Skips leading missing items, so k is the first item with a real kind, or Count
                // if every item is missing.
                for (k = 0; k < field.Items.Count && field.Items[k].Kind == PivotAxisCode.M; k++)
                {
                }
                // IsMerged is set when at least two real kinds occur. For example, items of kind
                // M, N, S give k = 1, and S differs from N, so it is set. M items never count as a
                // second kind.
                if (k < field.Items.Count - 1)
                {
                    PivotAxisCode firstKind = field.Items[k].Kind;
                    for (int l = k + 1; l < field.Items.Count; l++)
                    {
                        PivotAxisCode kind = field.Items[l].Kind;
                        if (kind != firstKind && kind != PivotAxisCode.M)
                        {
                            field.IsMerged = true;
                            break;
                        }
                    }
                }
                // IsResizable is set when there are strings or blanks.
                field.IsResizable = (hasString || field.IsRequired);
                if (hasNumber)
                {
                    // Numeric fields store their smallest value in Offset and their largest in
                    // Scale. For values 2, 7 and 5, that gives Offset 2 and Scale 7.
                    field.Offset = minNumber;
                    field.Scale = maxNumber;
                }
                // The sentinels are still in place when the column had no date, so both date
                // properties keep their previous values.
                if (minDate != DateTime.MaxValue)
                {
                    field.ModifiedAt = minDate;
                }
                if (maxDate != DateTime.MinValue)
                {
                    // CreatedAt is one day past the latest date, except for time-only values
                    // (serial at most 1) or dates within a day of DateTime.MaxValue, where AddDays
                    // would overflow. A latest serial of 45000.5 gives CreatedAt 45001.5, while
                    // 0.75 stays at 0.75.
                    if (maxDate.ToOADate() > 1.0 && DateTime.MaxValue.ToOADate() - maxDate.ToOADate() >= 1.0)
                    {
                        field.CreatedAt = maxDate.AddDays(1.0);
                    }
                    else
                    {
                        field.CreatedAt = maxDate;
                    }
                }
                // A field that has an item group is forced to be editable, merged and resizable
                // even when it has no strings.
                if (pivot.HasItemGroup(field.Index) && !field.IsEditable)
                {
                    field.IsEditable = true;
                    field.IsMerged = true;
                    field.IsResizable = true;
                }
                // Any field containing dates is marked dirty.
                if (field.IsAbsolute)
                {
                    field.IsDirty = true;
                }
                fields.Add(field);
            }

            // Date grouping runs when the workbook is not a WorkbookModel, or when its
            // AutoGroupDates is on. It runs only after every column field exists, because it
            // appends group fields after them.
            if (!(worksheet.Workbook is WorkbookModel) || (worksheet.Workbook as WorkbookModel).AutoGroupDates)
            {
                ExpandDateGroups(pivot);
            }
        }

        /// <summary>
        /// The count is read before the loop, so group fields added during the loop are not visited
        /// again. The pivot is recalculated once, and only when some field was grouped.
        /// </summary>
        private static void ExpandDateGroups(PivotTable2 pivot)
        {
            bool changed = false;
            int count = pivot.Fields.Count;
            for (int i = 0; i < count; i++)
            {
                changed |= TryCreateDateGroups(pivot, pivot.Fields[i], false);
            }
            if (changed)
            {
                pivot.Recalculate();
            }
        }

        /// <summary>
        /// An index out of range returns false and does nothing. Otherwise the field is grouped
        /// and, if that succeeds, the pivot is recalculated right away.
        /// </summary>
        internal static bool TryExpandDateGroup(PivotTable2 pivot, int fieldIndex)
        {
            if (fieldIndex < 0 || fieldIndex >= pivot.Fields.Count)
            {
                return false;
            }
            return TryCreateDateGroups(pivot, pivot.Fields[fieldIndex], true);
        }

        /// <summary>
        /// Only groups a field that contains dates, has no non-date values and is not already
        /// grouped. The span from ModifiedAt (earliest) to CreatedAt (adjusted latest) picks the
        /// levels by comparing calendar parts one at a time.
        /// </summary>
        private static bool TryCreateDateGroups(PivotTable2 pivot, CellFormula field, bool recalculate)
        {
            if (field == null || field.Shared != null || !field.IsAbsolute || field.IsSelectable)
            {
                return false;
            }
            bool result = false;
            bool sameYear = field.ModifiedAt.Year == field.CreatedAt.Year;
            bool sameMonth = field.ModifiedAt.Month == field.CreatedAt.Month;
            bool sameDay = field.ModifiedAt.Day == field.CreatedAt.Day;
            bool sameHour = field.ModifiedAt.Hour == field.CreatedAt.Hour;
            bool sameMinute = field.ModifiedAt.Minute == field.CreatedAt.Minute;
            bool sameSecond = field.ModifiedAt.Second == field.CreatedAt.Second;
            // If the years differ, Quarters and Years fields are added and the field itself is
            // grouped by months. If only the months differ, a Months field is added and the field
            // is grouped by days. Same day but a different time adds Minutes and Hours and groups
            // by seconds. Same month with different days creates nothing.
            if (sameYear)
            {
                if (sameMonth)
                {
                    if (sameDay && (!sameHour || !sameMinute || !sameSecond))
                    {
                        CellFormula minutesField = CreateGroupField(field, pivot, CalcAnchor.Minutes);
                        pivot.Fields.Add(minutesField);
                        CellFormula hoursField = CreateGroupField(field, pivot, CalcAnchor.Hours);
                        pivot.Fields.Add(hoursField);
                        // Setting Shared marks the base field as grouped. Its ColumnIndex points
                        // to the last added group field, hours, months or years.
                        field.Shared = CreateGroupRange(field, pivot, CalcAnchor.Seconds, hoursField.Index);
                        result = true;
                    }
                }
                else
                {
                    CellFormula monthsField = CreateGroupField(field, pivot, CalcAnchor.Months);
                    pivot.Fields.Add(monthsField);
                    field.Shared = CreateGroupRange(field, pivot, CalcAnchor.Days, monthsField.Index);
                    result = true;
                }
            }
            else
            {
                CellFormula quartersField = CreateGroupField(field, pivot, CalcAnchor.Quarters);
                pivot.Fields.Add(quartersField);
                CellFormula yearsField = CreateGroupField(field, pivot, CalcAnchor.Years);
                pivot.Fields.Add(yearsField);
                field.Shared = CreateGroupRange(field, pivot, CalcAnchor.Months, yearsField.Index);
                result = true;
            }
            if (result && recalculate)
            {
                pivot.Recalculate();
            }
            return result;
        }

        /// <summary>
        /// The new field takes the next index, so the caller must add it to pivot.Fields before
        /// creating another field. It starts inactive and holds its grouping in Shared.
        /// </summary>
        private static CellFormula CreateGroupField(CellFormula field, PivotTable2 pivot, CalcAnchor groupBy)
        {
            return new CellFormula(pivot, pivot.Fields.Count)
            {
                Text = GetUniqueGroupName(pivot, groupBy),
                IsActive = false,
                Shared = CreateGroupRange(field, pivot, groupBy)
            };
        }

        /// <summary>
        /// Builds the grouping descriptor for the field. TopCount stores the source field's index,
        /// and ColumnIndex is set only when a base field is passed. Values always holds the
        /// below-range label, then one label per group from the helper, then the above-range label.
        /// </summary>
        private static LookupOptions CreateGroupRange(CellFormula field, PivotTable2 pivot, CalcAnchor groupBy, int baseField = -1)
        {
            LookupOptions rangeInfo = new LookupOptions();
            rangeInfo.TopCount = field.Index;
            if (baseField >= 0)
            {
                rangeInfo.ColumnIndex = baseField;
            }
            rangeInfo.Descending = true;
            rangeInfo.Format = groupBy;
            rangeInfo.StartDate = field.ModifiedAt;
            rangeInfo.EndDate = field.CreatedAt;
            CultureInfo culture = GetCulture(pivot);
            List<string> list = new List<string>();
            // Hours, minutes and seconds use fixed boundary labels. The other levels ask the date
            // helper for culture-dependent labels.
            if (groupBy == CalcAnchor.Hours || groupBy == CalcAnchor.Minutes || groupBy == CalcAnchor.Seconds)
            {
                list.Add("<1/0/1900");
            }
            else
            {
                list.Add(PivotDateGroupHelper.GetLessThanLabel(groupBy, rangeInfo.StartDate, culture));
            }
            list.AddRange(GetGroupItemLabels(groupBy, field.ModifiedAt, field.CreatedAt, culture));
            if (groupBy == CalcAnchor.Hours || groupBy == CalcAnchor.Minutes || groupBy == CalcAnchor.Seconds)
            {
                list.Add(">1/0/1900");
            }
            else
            {
                list.Add(PivotDateGroupHelper.GetGreaterThanLabel(groupBy, rangeInfo.EndDate, culture));
            }
            foreach (string label in list)
            {
                CellValue2 item = new CellValue2
                {
                    Kind = PivotAxisCode.S,
                    StringValue = label
                };
                rangeInfo.Values.Add(item);
            }
            return rangeInfo;
        }

        /// <summary>
        /// Uses the workbook's culture when the pivot, sheet, workbook and culture are all present,
        /// and otherwise the current thread culture.
        /// </summary>
        private static CultureInfo GetCulture(PivotTable2 pivot)
        {
            IWorksheet2 sheet = pivot == null ? null : pivot.Sheet;
            if (sheet != null && sheet.Workbook != null && sheet.Workbook.Culture != null)
            {
                return sheet.Workbook.Culture.ch;
            }
            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Returns the level name, such as "Months", when no field already has it. On each clash
        /// the next counter value is appended to the text built so far, so the candidates run
        /// "Months", "Months1", "Months12", and so on. Field names are compared with ordinal string
        /// equality.
        /// </summary>
        private static string GetUniqueGroupName(PivotTable2 pivot, CalcAnchor groupBy)
        {
            int suffix = 1;
            string text = groupBy.ToString();
            var sb = new System.Text.StringBuilder(text);
            while (true)
            {
                string candidate = sb.ToString();
                bool exists = false;
                foreach (CellFormula existing in pivot.Fields)
                {
                    if (existing.Text == candidate)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    break;
                }
                sb.Append(suffix);
                suffix++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Grouping by None gives no item labels. Otherwise one label is produced per step of 1.0
        /// between the two dates.
        /// </summary>
        private static IReadOnlyList<string> GetGroupItemLabels(CalcAnchor dateGroupBy, DateTime minDate, DateTime maxDate, CultureInfo culture)
        {
            List<string> list = new List<string>();
            if (dateGroupBy == CalcAnchor.None)
            {
                return list;
            }
            return PivotDateGroupHelper.GetGroupLabels(dateGroupBy, minDate, maxDate, 1.0, culture);
        }

        /// <summary>
        /// The aggregate helpers return null for a null or empty list rather than zero. Sum adds
        /// the values in list order.
        /// </summary>
        public static double? Sum(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            double total = 0.0;
            foreach (double item in values)
            {
                total += item;
            }
            return total;
        }

        /// <summary>
        /// Mean of the values, for example 2, 4, 9 gives 15 / 3 = 5.
        /// </summary>
        public static double? Average(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            return Sum(values) / (double)values.Count;
        }

        public static double? Max(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            // Max and Min start from the first element and scan the rest. Comparisons involving
            // NaN are false, so a NaN after the first element never replaces the result.
            double result = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static double? Min(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            double result = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static double? Product(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            // Multiplies left to right starting from the first value. Any zero gives 0, and very
            // large values can overflow to infinity.
            double result = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                result *= values[i];
            }
            return result;
        }

        /// <summary>
        /// Returns object because Variance can return an error. A double variance is square-rooted,
        /// while the Div0 error for a single value, or null, is passed through unchanged.
        /// </summary>
        public static object StdDev(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            object variance = Variance(values);
            if (variance is double)
            {
                return Math.Sqrt((double)variance);
            }
            return variance;
        }

        public static double? StdDevP(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            // Population standard deviation. The list is known to be non-empty here, so VarianceP
            // always has a value.
            return Math.Sqrt(VarianceP(values).Value);
        }

        /// <summary>
        /// Sample variance, found by scaling the population variance by n/(n-1). For 2 and 4, the
        /// population variance is 1 and the result is 1 × 2/1 = 2. A single value returns
        /// CalcError.Div0 instead of dividing by zero.
        /// </summary>
        public static object Variance(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            if (values.Count == 1)
            {
                return CalcError.Div0;
            }
            double? populationVariance = VarianceP(values);
            double factor = (double)values.Count * 1.0 / (double)(values.Count - 1);
            return (!populationVariance.HasValue) ? ((double?)null) : new double?(populationVariance.GetValueOrDefault() * factor);
        }

        /// <summary>
        /// Population variance is the mean squared distance from the average. For 2, 4, 9 the mean
        /// is 5, the squares are 9, 1 and 16, and the result is 26/3.
        /// </summary>
        public static double? VarianceP(List<double> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }
            double mean = Average(values).Value;
            double sum = 0.0;
            foreach (double item in values)
            {
                sum += Math.Pow(item - mean, 2.0);
            }
            return sum / (double)values.Count;
        }

        /// <summary>
        /// Maps each show-values-as option to a cached delegate, which always takes an object
        /// array. PercentOf and both difference options read four arguments: value, base value,
        /// whether a base item exists, and whether this is the base item. Options not listed return
        /// null.
        /// </summary>
        public static Func<object[], object> GetCalculationFunc(PivotFieldCalculation calculation)
        {
            switch (calculation)
            {
                case PivotFieldCalculation.PercentOf:
                    return DivideCheckedFunc;
                case PivotFieldCalculation.PercentDifferenceFrom:
                    return PercentDifferenceFunc;
                case PivotFieldCalculation.DifferenceFrom:
                    return DifferenceFunc;
                case PivotFieldCalculation.PercentOfTotal:
                case PivotFieldCalculation.PercentOfRow:
                case PivotFieldCalculation.PercentOfColumn:
                case PivotFieldCalculation.PercentOfParent:
                case PivotFieldCalculation.PercentOfParentRow:
                case PivotFieldCalculation.PercentOfParentColumn:
                case PivotFieldCalculation.PercentRunningTotal:
                    return DivideFunc;
                case PivotFieldCalculation.RunningTotal:
                case PivotFieldCalculation.RankAscending:
                case PivotFieldCalculation.RankDecending:
                case PivotFieldCalculation.Index:
                    return IdentityFunc;
                default:
                    return null;
            }
        }

        public static object Divide(object[] args)
        {
            object value = args[0];
            object baseValue = args[1];
            CalcError error = CalcError.None;
            GetError(value, baseValue, ref error);
            if (error != CalcError.None)
            {
                return error;
            }
            if (baseValue == null)
            {
                return null;
            }
            return Convert.ToDouble(value) / Convert.ToDouble(baseValue);
        }

        /// <summary>
        /// Like Divide, but a missing value in a non-base item gives CalcError.Null when a base
        /// item exists. Both flags default to false when their slot is null, but the array still
        /// needs at least four elements.
        /// </summary>
        public static object DivideChecked(object[] args)
        {
            object value = args[0];
            object baseValue = args[1];
            bool hasBaseItem = args[2] != null && (bool)args[2];
            bool isBaseItem = args[3] != null && (bool)args[3];
            CalcError error = CalcError.None;
            GetError(value, baseValue, ref error);
            if (error != CalcError.None)
            {
                return error;
            }
            if (hasBaseItem && !isBaseItem && value == null)
            {
                return CalcError.Null;
            }
            if (baseValue == null)
            {
                return null;
            }
            return Convert.ToDouble(value) / Convert.ToDouble(baseValue);
        }

        /// <summary>
        /// Leaves error unchanged when neither argument is a CalcError, so callers must set it to
        /// None first.
        /// </summary>
        private static void GetError(object value, object baseValue, ref CalcError error)
        {
            if (value is CalcError calcError)
            {
                error = calcError;
            }
            else if (baseValue is CalcError calcError2)
            {
                error = calcError2;
            }
        }

        /// <summary>
        /// Gives null for the base item itself and when no base item exists. Otherwise missing
        /// values count as 0, so value 5 with base 3 gives 2, and a missing value with base 3 gives
        /// -3.
        /// </summary>
        private static object Difference(object[] args)
        {
            object value = args[0];
            object baseValue = args[1];
            bool hasBaseItem = args[2] != null && (bool)args[2];
            bool isBaseItem = args[3] != null && (bool)args[3];
            CalcError error = CalcError.None;
            GetError(value, baseValue, ref error);
            if (error != CalcError.None)
            {
                return error;
            }
            if (isBaseItem || !hasBaseItem)
            {
                return null;
            }
            if (value == null)
            {
                value = 0;
            }
            if (baseValue == null)
            {
                baseValue = 0;
            }
            return Convert.ToDouble(value) - Convert.ToDouble(baseValue);
        }

        /// <summary>
        /// Returns (value - base) / base, so 5 with base 4 gives 0.25. args[0] is overwritten with
        /// the difference before Divide runs, which changes the caller's array. An error from
        /// Difference passes through Divide unchanged.
        /// </summary>
        private static object PercentDifference(object[] args)
        {
            if (args[3] != null && (bool)args[3])
            {
                return null;
            }
            if (args[0] == null)
            {
                return CalcError.Null;
            }
            args[0] = Difference(args);
            if (args[0] == null)
            {
                return null;
            }
            return Divide(args);
        }

        private static object Identity(object[] args)
        {
            return args[0];
        }

        /// <summary>
        /// Uses the alt text when it is non-empty. Otherwise the column's counter is raised and the
        /// localized default text is returned, bare for the first unnamed image and with the
        /// counter appended from the second on: default, default2, default3.
        /// </summary>
        private static string GetImageDisplayName(object value, IWorksheet2 worksheet, ref int index)
        {
            string text = CacheKeys.GetLookupName(value);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            index++;
            string defaultText = Resources.ResourceStrings.DefaultPictureDisplayText((CultureInfo)worksheet.Workbook.Culture);
            if (index != 1)
            {
                return defaultText + index.ToString(CultureInfo.InvariantCulture);
            }
            return defaultText;
        }

        /// <summary>
        /// Stores a copy of the image in the cache item with Sizing forced to 4, so the worksheet's
        /// own image value is not changed. Any other value type gives null.
        /// </summary>
        private static object CloneImageForCache(object value)
        {
            if (value is LocalImageValue localImage)
            {
                LocalImageValue copy = (LocalImageValue)localImage.Clone();
                copy.Sizing = 4;
                return copy;
            }
            if (value is WebImageValue webImage)
            {
                WebImageValue copy2 = (WebImageValue)webImage.Clone();
                copy2.Sizing = 4;
                return copy2;
            }
            return null;
        }

        public static readonly string MaxCalcName = "max";

        /// <summary>
        /// Public constants and the fixed order of table style elements. The order array holds
        /// exactly 25 element types.
        /// </summary>
        public static readonly int MaxRowCount = 1048832;

        public static readonly TableStyleElementType[] TableStyleElementOrder = new TableStyleElementType[25]
        {
            TableStyleElementType.WholeTable,
            TableStyleElementType.PageFieldLabels,
            TableStyleElementType.PageFieldValues,
            TableStyleElementType.FirstColumnStripe,
            TableStyleElementType.SecondColumnStripe,
            TableStyleElementType.FirstRowStripe,
            TableStyleElementType.SecondRowStripe,
            TableStyleElementType.FirstColumn,
            TableStyleElementType.HeaderRow,
            TableStyleElementType.FirstHeaderCell,
            TableStyleElementType.FirstSubtotalColumn,
            TableStyleElementType.SecondSubtotalColumn,
            TableStyleElementType.ThirdSubtotalColumn,
            TableStyleElementType.BlankRow,
            TableStyleElementType.FirstSubtotalRow,
            TableStyleElementType.SecondSubtotalRow,
            TableStyleElementType.ThirdSubtotalRow,
            TableStyleElementType.FirstColumnSubheading,
            TableStyleElementType.SecondColumnSubheading,
            TableStyleElementType.ThirdColumnSubheading,
            TableStyleElementType.FirstRowSubheading,
            TableStyleElementType.SecondRowSubheading,
            TableStyleElementType.ThirdRowSubheading,
            TableStyleElementType.GrandTotalColumn,
            TableStyleElementType.GrandTotalRow
        };


        /// <summary>
        /// The delegates are created once, so GetCalculationFunc returns the same instance for the
        /// same option.
        /// </summary>
        private static readonly Func<object[], object> DivideFunc = Divide;

        private static readonly Func<object[], object> DivideCheckedFunc = DivideChecked;

        private static readonly Func<object[], object> DifferenceFunc = Difference;

        private static readonly Func<object[], object> PercentDifferenceFunc = PercentDifference;

        private static readonly Func<object[], object> IdentityFunc = Identity;
    }

    internal static partial class CacheKeys
    {
        /// <summary>
        /// Returns null when the image bytes cannot be hashed. Otherwise it builds "H:" plus the
        /// 16-digit uppercase hex hash, joined to the alt text in the same way as the id key, so
        /// equal bytes with different alt text stay separate.
        /// </summary>
        internal static string GetHashKey(object item, string typeKey, string lookupName, WorkbookModel workbook, Dictionary<string, ulong> hashCache, HashSet<string> unhashable)
        {
            if (!TryGetHash(item, typeKey, workbook, hashCache, unhashable, out ulong hashVal))
            {
                return null;
            }
            return CombineKey("H:" + hashVal.ToString("X16", CultureInfo.InvariantCulture), lookupName);
        }

        /// <summary>
        /// Joins the parts with the unit separator character. A null or empty alt text becomes a
        /// NUL character, so an image with no alt text still gets a distinct key. A null first part
        /// gives a null key.
        /// </summary>
        internal static string CombineKey(string hashed, string lookupName)
        {
            if (hashed == null)
            {
                return null;
            }
            return hashed + "\u001F" + (string.IsNullOrEmpty(lookupName) ? "\0" : lookupName);
        }

        /// <summary>
        /// Type key from the image kind and its id, "L:" for local images and "W:" for web images,
        /// formatted with the invariant culture. Any other value gives null.
        /// </summary>
        internal static string GetTypeKey(object item)
        {
            if (item is LocalImageValue localImage)
            {
                return "L:" + localImage.ImageId.ToString(CultureInfo.InvariantCulture);
            }
            if (item is WebImageValue webImage)
            {
                return "W:" + webImage.ImageId.ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        internal static string GetLookupName(object item)
        {
            if (item is LocalImageValue localImage)
            {
                return localImage.AltText;
            }
            if (item is WebImageValue webImage)
            {
                return webImage.AltText;
            }
            return null;
        }

        /// <summary>
        /// Cache lookups are keyed by the type key, so images with the same id share one hash, and
        /// a failure is remembered so the bytes are not fetched again. When the type key is null
        /// nothing is cached, and a null workbook always gives false.
        /// </summary>
        private static bool TryGetHash(object item, string typeKey, WorkbookModel workbook, Dictionary<string, ulong> hashCache, HashSet<string> unhashable, out ulong val)
        {
            if (typeKey != null)
            {
                if (hashCache.TryGetValue(typeKey, out val))
                {
                    return true;
                }
                if (unhashable.Contains(typeKey))
                {
                    val = 0uL;
                    return false;
                }
            }
            byte[] array = workbook?.GetImageBytes(item);
            if (array != null)
            {
                val = ComputeHash(array);
                if (typeKey != null)
                {
                    hashCache[typeKey] = val;
                }
                return true;
            }
            if (typeKey != null)
            {
                unhashable.Add(typeKey);
            }
            val = 0uL;
            return false;
        }

        /// <summary>
        /// 64-bit FNV-1a hash. Each byte is XORed into the running value and then multiplied by the
        /// FNV prime, with overflow wrapping in unchecked arithmetic. An empty array gives the
        /// offset basis unchanged.
        /// </summary>
        private static ulong ComputeHash(byte[] data)
        {
            ulong hash = 14695981039346656037uL;
            foreach (byte b in data)
            {
                hash ^= b;
                hash *= 1099511628211uL;
            }
            return hash;
        }
    }

    /// <summary>
    /// Orders the per-row item index lists element by element, like dictionary order on numbers, so
    /// [0, 2] sorts before [1, 0]. py must be at least as long as px. A shorter px whose elements
    /// match py's first elements compares as equal.
    /// </summary>
    internal class RowKeyComparer : IComparer<List<int>>
    {
        public int Compare(List<int> px, List<int> py)
        {
            for (int i = 0; i < px.Count; i++)
            {
                int result = px[i].CompareTo(py[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
