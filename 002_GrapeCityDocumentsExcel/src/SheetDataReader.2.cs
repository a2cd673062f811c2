/*
 * Reads the sheet data object, whose property names are row numbers, each holding property names
 * that are column numbers, and stores every cell's value, formula, style and extra data into the
 * worksheet. ReadElements walks the top level: numeric keys go to ReadRow, and rowCount and
 * colCount go to the pending sizes. ReadRow gathers row settings and, for each cell object,
 * collects its properties before choosing how to store it. ReadLosslessProperties handles a cell's
 * nested lossless block. After all rows, row visibility is adjusted when the rows' dirty flag is
 * set, and formula spills are refreshed.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal class SheetDataReader : JsonConverterBase
    {
        private const string TagProperty = "tag";
        private const string CustomFormatProperty = "customFormat";

        #region Logger
        private static readonly ILogger log = AppLogger.CreateLogger<SheetDataReader>();
        #endregion

        private readonly Worksheet2 sheet;
        private readonly RangeMap<string> cellFormats;
        private readonly SheetViewState styles;
        private readonly bool formulaReferenceCompatible;

        public SheetDataReader(Worksheet2 sheet, RangeMap<string> cellFormats, SheetViewState styles)
        {
            this.sheet = sheet;
            this.cellFormats = cellFormats;
            this.styles = styles;
            b = "sheetData";
            // The flag is set only when the book's custom property "frc" equals a boxed int 1.
            // Equals compares type as well as value, so a boxed long 1 or the string "1" leaves it
            // false.
            if (sheet.Book.Validations.CustomProperties.TryGetValue("frc", out var option) &&
                Equals(option, 1))
            {
                formulaReferenceCompatible = true;
            }
        }

        /// <summary>
        /// Stores the current property name in reader.nh.c when that is null, then returns true for
        /// any name that parses as an integer of 0 or more. Names such as "rowCount", "-1" or "12a"
        /// fall back to the base check.
        /// </summary>
        public override bool HasNumericRef(JsonReader2 reader)
        {
            if (reader.nh.c is null)
            {
                reader.nh.c = reader.aah() as string;
            }

            if (int.TryParse(reader.nh.c, out var index) && index >= 0)
            {
                return true;
            }

            return base.HasNumericRef(reader);
        }

        public override void ReadElements(JsonReader2 reader)
        {
            // nj is cleared here. ReadRow sets it true only while it reads a formula string.
            reader.nj = false;
            CellRefSet visibleRows = new CellRefSet();
            // The pending attachment list starts empty for this block. ReadRow adds one entry for
            // each d property.
            base.a.cd.Clear();
            // This is aaa() minus one. The loop exits only at an EndObject where aaa() equals it,
            // so the ends of nested row objects do not stop the loop.
            int depth = reader.aaa() - 1;
            do
            {
                if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
                    break;
                if (reader.aaj() != JsonToken2.PropertyName)
                    continue;
                string key = reader.aah() as string;
                // Integer keys are row indexes and go to ReadRow. Every other key falls through to
                // the switch.
                if (int.TryParse(key, out var row))
                {
                    ReadRow(reader, visibleRows, row, cellFormats);
                    continue;
                }

                // rowCount sets the pending row index and continues. colCount breaks out to the
                // call after the switch. Any other non-numeric key is ignored.
                switch (key)
                {
                    case "rowCount":
                        sheet.SetPendingRowIndex(reader.aad());
                        continue;
                    case "colCount":
                        break;
                    default:
                        continue;
                }

                sheet.SetPendingColumnIndex(reader.aad());
            } while (reader.aab());

            // This runs only when Rows.IsDirty is set; SheetFormatReader sets that flag from
            // zeroHeight. A set covering 1048576 rows from index 0 is combined with visibleRows
            // through aa, and its items are passed to SetRangesVisibility with true.
            if (sheet.Rows.IsDirty)
            {
                CellRefSet allRows = new CellRefSet();
                allRows.p(0, 1048576);
                allRows.aa(visibleRows);
                sheet.Rows.SetRangesVisibility(allRows.Items, true);
            }

            // Spills are refreshed after every cell has been stored, so they see the final
            // contents of the sheet.
            sheet.ChartObjects.SpillStore.RefreshFormulaSpills();
        }

        private void ReadRow(JsonReader2 reader, CellRefSet visibleRows, int row, RangeMap<string> formats)
        {
            // The row settings start at sentinel values: height -1 means no height was given and
            // style -1 means none was given. Only properties found in the row object change them.
            int depth = reader.aaa();
            double height = -1.0;
            bool customFormat = false;
            int outlineLevel = 0;
            bool hidden = false;
            bool collapsed = false;
            int styleId = -1;
            int styleIndex = -1;
            object tag = null;
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
                    break;
                if (reader.aaj() != JsonToken2.PropertyName)
                    continue;
                string key = reader.aah() as string;
                // An integer key inside a row is a column index that holds one cell object. The
                // whole cell is read inside the try, so a failure loses only that cell and is
                // logged with its position.
                if (int.TryParse(key, out var column))
                {
                    string formula = null;
                    try
                    {
                        int cellDepth = reader.aaa();
                        bool isArrayFormula = false;
                        int sharedIndex = -1;
                        // Per-cell state. value holds a number, a boolean as 1 or 0, an error
                        // code, an integer for Text, or the result of a stored-object call, and
                        // valueType says which. hasValue false means the cell carries no value.
                        CellRange5 range = default;
                        bool hasValue = false;
                        double value = 0.0;
                        CellValueType2 valueType = CellValueType2.Empty;
                        bool hasRange = false;
                        bool isBooleanText = false;
                        int userValueIndex = -1;
                        while (reader.aab())
                        {
                            if (reader.aaj() == JsonToken2.EndObject && cellDepth == reader.aaa())
                                break;
                            if (reader.aaj() != JsonToken2.PropertyName)
                                continue;
                            string text;
                            switch (reader.aah() as string)
                            {
                                case "r":
                                    range = CellRange5.Parse(reader.aaf());
                                    hasRange = true;
                                    continue;
                                case "u":
                                    userValueIndex = reader.aad();
                                    continue;
                                case "a":
                                    isArrayFormula = reader.aac();
                                    continue;
                                case "d":
                                    text = reader.aaf();
                                    // Each d property adds a pending attachment at this row and
                                    // column with the string read. The list is the one cleared at
                                    // the start of ReadElements.
                                    base.a.cd.Add(new PendingAttachment(new IntPoint(row, column), text));
                                    continue;
                                case "f":
                                    // The formula is read only when formulas are included. CRLF
                                    // becomes LF and one leading = is removed, so "=SUM(A1)" is
                                    // kept as "SUM(A1)".
                                    reader.nj = true;
                                    if (base.a.bs.IncludeFormulas)
                                    {
                                        formula = reader.aaf().Replace("\r\n", "\n");
                                        if (formula.StartsWith("=", StringComparison.Ordinal))
                                        {
                                            formula = formula.Substring(1);
                                        }
                                    }
                                    reader.nj = false;
                                    continue;
                                case "g":
                                    // The shared-formula index is ignored when formulas are
                                    // excluded, the same as f.
                                    if (!base.a.bs.IncludeFormulas)
                                    {
                                        continue;
                                    }
                                    sharedIndex = reader.aad();
                                    continue;
                                case "b":
                                    hasValue = true;
                                    // A boolean becomes 1 or 0 with type Logical. This also sets
                                    // hasValue, so a later n or o in the same cell is skipped.
                                    value = ((reader.aac() != false) ? 1 : 0);
                                    valueType = CellValueType2.Logical;
                                    continue;
                                case "n":
                                case "o":
                                    // Only the first of b, n or o in a cell takes effect. An o
                                    // also flags the cell for the boolean-text format applied
                                    // after the cell is read.
                                    if (hasValue)
                                    {
                                        continue;
                                    }
                                    hasValue = true;
                                    if (reader.aah() as string == "o")
                                    {
                                        isBooleanText = true;
                                    }
                                    // This moves to the value token. Objects and arrays go through
                                    // ReadCellObject, and scalars are taken as they are.
                                    reader.aab();
                                    object obj = reader.aaj() == JsonToken2.StartObject || reader.aaj() == JsonToken2.StartArray ? JsonHelper.ReadCellObject(reader, sheet, reader.aaj() == JsonToken2.StartArray) : reader.aah();
                                    // Values of numeric CLR types become a double with type
                                    // Number. Anything else, such as a string, is passed to
                                    // ag.AddValue, and the result is kept with type UserDefined.
                                    if (obj is long || obj is double || obj is int || obj is float)
                                    {
                                        value = Convert.ToDouble(obj, CultureInfo.InvariantCulture);
                                        valueType = CellValueType2.Number;
                                    }
                                    else
                                    {
                                        value = sheet.ChartObjects.ag.AddValue(obj, 1);
                                        valueType = CellValueType2.UserDefined;
                                    }
                                    continue;
                                case "v":
                                    // v does not check hasValue, so it overrides an earlier b, n
                                    // or o. When the object read is null, hasValue is cleared.
                                    hasValue = true;
                                    reader.aab();
                                    object obj2;
                                    if (reader.aaj() == JsonToken2.StartObject || reader.aaj() == JsonToken2.StartArray)
                                    {
                                        obj2 = JsonHelper.ReadCellObject(reader, sheet, reader.aaj() == JsonToken2.StartArray);
                                        if (obj2 is null)
                                        {
                                            hasValue = false;
                                            continue;
                                        }
                                        // A CalcError keeps its integer code with type Error.
                                        if (obj2 is CalcError)
                                        {
                                            CalcError error = (CalcError)obj2;
                                            value = Convert.ToInt32(error);
                                            valueType = CellValueType2.Error;
                                            continue;
                                        }
                                        // A SparklineImage with base64 data is converted by
                                        // ToImageRecord before it is stored. One without data
                                        // leaves the cell without a value.
                                        if (obj2 is SparklineImage image)
                                        {
                                            if (!(image.ImageBase64Data is null))
                                            {
                                                obj2 = sheet.ToImageRecord(image);
                                            }
                                            else
                                            {
                                                hasValue = false;
                                                continue;
                                            }
                                        }
                                        value = sheet.ChartObjects.ag.AddValue(obj2, 1);
                                        valueType = CellValueType2.UserDefined;
                                    }
                                    else
                                    {
                                        // A scalar v must convert to an int and is typed Text, so
                                        // a Text cell carries an integer, not a string. If the
                                        // conversion throws, for example on "abc", the type
                                        // becomes Error while value keeps what it held before.
                                        object obj3 = reader.aah();
                                        if (obj3 is null)
                                        {
                                            hasValue = false;
                                            continue;
                                        }
                                        try
                                        {
                                            value = Convert.ToInt32(obj3);
                                            valueType = CellValueType2.Text;
                                        }
                                        catch (Exception)
                                        {
                                            valueType = CellValueType2.Error;
                                        }
                                    }
                                    continue;
                                case "e":
                                    {
                                        // The style index is applied to the cell at once, before
                                        // the cell's value is stored.
                                        int num = reader.aad();
                                        if (base.a.bs.IncludeStyles)
                                        {
                                            styles.SetCellStyle(row, column, num);
                                        }
                                        continue;
                                    }
                                case "t":
                                    {
                                        // This reads the value token. "e" sets the type to Error
                                        // without applying a style. A number, or a string that
                                        // parses as an int, gives the id, which is complemented,
                                        // so 3 becomes -4, before SetCellStyle, as with column and
                                        // row ids. A result of -1 is skipped.
                                        reader.aab();
                                        object obj4 = reader.aah();
                                        // A null t also clears hasValue, even if a value was read
                                        // earlier in the same cell.
                                        if (obj4 is null)
                                        {
                                            hasValue = false;
                                            continue;
                                        }
                                        int num2 = -1;
                                        if ("e".Equals(obj4))
                                        {
                                            valueType = CellValueType2.Error;
                                        }
                                        else if (obj4 is int || obj4 is long || obj4 is short || obj4 is double || obj4 is float || obj4 is decimal)
                                        {
                                            num2 = Convert.ToInt32(obj4);
                                        }
                                        else
                                        {
                                            string numberText;
                                            if ((numberText = (obj4 as string)) != null && int.TryParse(numberText, out var result))
                                            {
                                                num2 = result;
                                            }
                                        }
                                        if (num2 == -1)
                                        {
                                            continue;
                                        }
                                        num2 = ~num2;
                                        if (base.a.bs.IncludeStyles)
                                        {
                                            styles.SetCellStyle(row, column, num2);
                                        }
                                        continue;
                                    }
                                case "lossless":
                                    break;
                                default:
                                    continue;
                            }
                            // Only the lossless key reaches this call. Its nested object is read
                            // before the cell loop goes on.
                            ReadLosslessProperties(reader, row, column);
                        }
                        // The u index is looked up after all properties have been read. A non-null
                        // result from UserValues replaces any value from b, n, o or v and is
                        // passed through ah.jc as UserDefined.
                        if (userValueIndex >= 0)
                        {
                            object userValue = base.a?.UserValues?.ValueAt(userValueIndex);
                            if (userValue is not null)
                            {
                                hasValue = true;
                                value = sheet.ChartObjects.ah.jc(userValue);
                                valueType = CellValueType2.UserDefined;
                            }
                        }
                        // A shared index comes first. If a formula is also present, ep gets both.
                        // With only the index, dl.ke resolves it and ex stores the cell.
                        // Otherwise, a formula with an r range goes to eq and one without goes to
                        // eo. Each call gets !hasValue.
                        if (sharedIndex >= 0 || formula is not null)
                        {
                            if (sharedIndex >= 0)
                            {
                                if (formula is not null)
                                {
                                    sheet.Data.ep(row, column, sharedIndex, value, valueType, formula, range, !hasValue, formulaReferenceCompatible);
                                    continue;
                                }
                                int num3 = sheet.Data.dl.ke(sharedIndex, true);
                                sheet.Data.ex(row, column, num3, value, valueType, sheet.Data.RowCount, !hasValue);
                            }
                            else if (hasRange)
                            {
                                // A spill error whose range spans more than one cell is cut down
                                // to this cell alone. A 3-by-2 range read at (5, 1) becomes the
                                // single cell (5, 1).
                                if (valueType == CellValueType2.Error && value == Convert.ToInt32(CalcError.Spill) && (range.RowCount > 1 || range.ColumnCount > 1))
                                {
                                    range = new CellRange5(row, column, 1, 1);
                                }
                                // formulaReferenceCompatible is passed together with its negation.
                                sheet.Data.eq(row, column, formula, range, value, valueType, isArrayFormula, formulaReferenceCompatible, !formulaReferenceCompatible, !hasValue);
                            }
                            else
                            {
                                sheet.Data.eo(row, column, formula, value, valueType, formulaReferenceCompatible, !formulaReferenceCompatible, !hasValue);
                            }
                        }
                        else if (hasValue)
                        {
                            // Cells with no formula store their value according to its type. Text,
                            // Error and UserDefined values are stored as the integer held in
                            // value.
                            switch (valueType)
                            {
                                case CellValueType2.Number:
                                    sheet.Data.eu(row, column, value, sheet.Data.RowCount);
                                    break;
                                case CellValueType2.Text:
                                    sheet.Data.es(row, column, Convert.ToInt32(value), sheet.Data.RowCount);
                                    break;
                                case CellValueType2.Logical:
                                    sheet.Data.ev(row, column, Convert.ToBoolean(value), sheet.Data.RowCount);
                                    break;
                                case CellValueType2.Error:
                                    sheet.Data.ew(row, column, (CalcError)Convert.ToInt32(value), sheet.Data.RowCount);
                                    break;
                                case CellValueType2.UserDefined:
                                    sheet.ChartObjects.em(row, column, Convert.ToInt32(value));
                                    break;
                            }
                        }
                        // For an o cell with styles included, a one-cell format is added. It uses
                        // entry 13 of Culture.cp when ComparisonHelper.d(value, 1.0) holds, and
                        // entry 20 otherwise.
                        if (isBooleanText && base.a.bs.IncludeStyles)
                        {
                            string trueText = sheet.Book.Culture.cp[13];
                            string falseText = sheet.Book.Culture.cp[20];
                            formats.ac(new CellRange5(row, column, 1, 1), ComparisonHelper.d(value, 1.0) ? trueText : falseText);
                        }
                    }
                    catch (InvalidFormulaException ex)
                    {
                        // Both handlers log the sheet name, the cell position and the formula,
                        // which is null if no f was read. The loop then goes on to the next cell.
                        log.LogWarning(ex, $"Catch InvalidFormulaException in: sheet[{sheet.Name}], cell[{row},{column}], formula[{formula}].");
                    }
                    catch (Exception ex2)
                    {
                        log.LogWarning(ex2, $"Catch InvalidFormulaException in: sheet[{sheet.Name}], cell[{row},{column}], formula[{formula}].");
                    }
                    continue;
                }

                // Non-numeric keys are row settings. Inside a row, v and f mean hidden and
                // collapsed, not value and formula as they do inside a cell.
                switch (key)
                {
                    case "e":
                        styleIndex = reader.aad();
                        continue;
                    case "t":
                        styleId = reader.aad();
                        continue;
                    case "h":
                        height = reader.aae();
                        continue;
                    case "v":
                        hidden = reader.aac();
                        continue;
                    case "f":
                        collapsed = reader.aac();
                        continue;
                    case "l":
                        if (!base.a.bs.IncludeStyles)
                        {
                            continue;
                        }
                        outlineLevel = reader.aad();
                        continue;
                    case CustomFormatProperty:
                        customFormat = reader.aac();
                        continue;
                    case TagProperty:
                        break;
                    default:
                        continue;
                }

                // The tag value is read by JsonHelper.d and attached to the row after the loop.
                tag = JsonHelper.d(reader);
            }
            // The height is applied only when it is positive. The default -1 means no height was
            // given, while an explicit 0 hides the row further down.
            if (height > 0.0)
            {
                sheet.Rows.ApplyHeight(row, 1, height);
            }
            if (customFormat)
            {
                sheet.Rows.FontRanges.f(row, 1, true);
            }
            if (base.a.bs.IncludeStyles)
            {
                // A row style index wins. The style id is used only when there is no index, and it
                // is complemented first, so 2 becomes -3.
                if (styleIndex >= 0)
                {
                    styles.SetRowStyle(row, styleIndex);
                }
                else if (styleId >= 0)
                {
                    styleId = ~styleId;
                    styles.SetRowStyle(row, styleId);
                }
            }
            // Rows that are marked hidden or have height 0 go to HiddenRanges.
            if (hidden || height == 0.0)
            {
                sheet.Rows.HiddenRanges.f(row, 1, true);
            }
            if (outlineLevel > 0)
            {
                sheet.Rows.at.SetValue(row, 1, outlineLevel, true);
            }
            if (collapsed)
            {
                sheet.Rows.au.Add(row);
            }
            // Rows not flagged hidden are recorded in visibleRows, even if their height is 0.
            // ReadElements uses this set after the last row.
            if (!hidden)
            {
                visibleRows.p(row, 1);
            }
            if (tag is not null)
            {
                // The row tag is stored at column 0 of the row.
                sheet.RowOptions.f.Add(row, 0, tag);
            }
        }

        /// <summary>
        /// Reads one cell's nested lossless object up to its matching EndObject. A tag goes to
        /// RowOptions.e, an altText that JsonHelper.e returns non-null goes to ColumnOptions.e, and
        /// a bindingPath goes to CellTexts.e, each keyed by the cell's row and column.
        /// </summary>
        private void ReadLosslessProperties(JsonReader2 reader, int row, int column)
        {
            int depth = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
                    break;
                if (reader.aaj() != JsonToken2.PropertyName)
                    continue;
                object obj;
                switch (reader.aah() as string)
                {
                    case TagProperty:
                        obj = JsonHelper.d(reader);
                        sheet.RowOptions.e.Add(row, column, obj);
                        continue;
                    case "altText":
                        obj = JsonHelper.e(reader);
                        if (obj == null)
                        {
                            continue;
                        }
                        sheet.ColumnOptions.e.Add(row, column, obj);
                        continue;
                    case "bindingPath":
                        break;
                    default:
                        continue;
                }

                string text = JsonHelper.f(reader);
                // A null or empty binding path is not stored.
                if (!string.IsNullOrEmpty(text))
                {
                    sheet.CellTexts.e.Add(row, column, text);
                }
            }
        }
    }
}
