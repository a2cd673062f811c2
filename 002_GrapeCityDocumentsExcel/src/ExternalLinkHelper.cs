using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell reading of a workbook's XML sheets: a worksheet part (xl/worksheets/sheetN.xml)
    /// read into a sheet (<see cref="ReadWorksheetPart"/>, which WorkbookLoader.LoadSheets calls for each sheet
    /// Workbook.Open loads), the cached cells of an external workbook's sheet
    /// (<see cref="LoadSheetCells"/>), and the decoding of the _xHHHH_ escapes the parts write in
    /// text (<see cref="Unescape"/>, <see cref="DecodeName"/>).
    /// </summary>
    /// <remarks>
    /// A worksheet part is read in one pass: the cells of its sheetData go straight into the sheet
    /// (values, formulas with their cached results, style indexes, row heights and hidden rows);
    /// every other element is turned into the part's JSON element form ({"n_": name,
    /// attributes..., "c_": children or text}) and handed to the element readers the JSON sheet
    /// loader uses for the same elements (dimension, sheet views and properties, format, columns,
    /// protection, merged cells, print options, page margins, page setup, header and footer, row
    /// and column breaks).
    /// </remarks>
    internal static class ExternalLinkHelper
    {
        /// <summary>
        /// A cell's value type as its t attribute gives it: n (or none), s, e, b, str, inlineStr.
        /// </summary>
        internal enum CellValueType
        {
            Number,
            SharedString,
            Error,
            Boolean,
            FormulaString,
            InlineString,
        }

        private static readonly XmlReaderSettings Settings = new XmlReaderSettings
        {
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
            DtdProcessing = DtdProcessing.Prohibit,
        };

        /// <summary>
        /// Text as the parts write it with the _xHHHH_ escapes turned back into characters.
        /// </summary>
        public static string Unescape(string text)
        {
            return AutoIo.ColorConverter.Decode(text);
        }

        /// <summary>
        /// A sheet name or a target as the external link parts write it, decoded like any text.
        /// </summary>
        public static string DecodeName(string text)
        {
            return Unescape(text);
        }

        /// <summary>
        /// Reads a worksheet part into the sheet: its cells, then its other elements through the
        /// sheet element readers. The relationships map the part's r:id values to their targets.
        /// </summary>
        public static void ReadWorksheetPart(IPackageEntry entry, Worksheet2 sheet, SpreadsheetDocument book, Dictionary<string, string> relationships, IPackage package, Dictionary<string, object> extraData, ImportOptions options, Dictionary<object, string> saveRelCache)
        {
            if (entry == null)
            {
                return;
            }
            LoadOptions context = new LoadOptions(book)
            {
                OpenOptions = new SjsOpenOptions
                {
                    IncludeStyles = options.IncludesStyle,
                    IncludeFormulas = options.IncludesFormulas,
                },
            };
            SheetViewState styles = new DefaultSheetViewState();
            XmlElementForm root = null;
            using (Stream stream = entry.Open())
            using (XmlReader reader = XmlReader.Create(stream, Settings))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // The cells go straight into the sheet; every other element is kept in
                        // its JSON element form for the element readers.
                        root = XmlElementForm.Read(reader, child =>
                        {
                            if (child.LocalName != "sheetData" || child.Depth != 1)
                            {
                                return false;
                            }
                            ReadSheetData(child, sheet, book, styles, options);
                            return true;
                        });
                        break;
                    }
                }
            }
            if (root == null)
            {
                return;
            }
            // A column's style index is its "style" in the file and "e" for the column reader
            // (the JSON sheet part's name; a cell's "s" is read above).
            foreach (object child in root.Children)
            {
                XmlElementForm cols = child as XmlElementForm;
                if (cols == null || cols.Name != "cols")
                {
                    continue;
                }
                foreach (object item in cols.Children)
                {
                    XmlElementForm column = item as XmlElementForm;
                    if (column == null)
                    {
                        continue;
                    }
                    int index = column.Attributes.FindIndex(attribute => attribute.Key == "style");
                    if (index >= 0)
                    {
                        column.Attributes[index] = new KeyValuePair<string, string>("e", column.Attributes[index].Value);
                    }
                }
            }
            // The cells are in before the dimension is read (the file gives it first), so the
            // sheet keeps at least the rows and columns its cells reach.
            int rowCount = sheet.Data.RowCount;
            int columnCount = sheet.Data.ColumnCount;
            SheetPartReader partReader = new SheetPartReader(sheet, context, styles);
            using (MemoryStream json = new MemoryStream(Encoding.UTF8.GetBytes(root.ToJson())))
            {
                partReader.Read(json);
            }
            sheet.Data.RowCount = Math.Max(sheet.Data.RowCount, rowCount);
            sheet.Data.ColumnCount = Math.Max(sheet.Data.ColumnCount, columnCount);
            // The drawing part the sheet's drawing element names ("../drawings/drawing1.xml" is
            // xl/drawings/drawing1.xml) gives the sheet's drawing layer its anchors.
            foreach (object child in root.Children)
            {
                XmlElementForm drawing = child as XmlElementForm;
                string target;
                if (drawing != null && drawing.Name == "drawing" && relationships.TryGetValue(drawing.Attributes.Find(attribute => attribute.Key.EndsWith(":id", StringComparison.Ordinal)).Value ?? "", out target))
                {
                    ChartXmlReader.ResolveDrawingParts((PackagePart)package.GetEntry("xl" + target.Substring(2)), sheet, (OutputPackage)package);
                }
            }
            // The style indexes the readers collected (cells, rows, column runs) go to the
            // sheet's format store.
            sheet.ApplyLoadedStyles(styles);
        }

        /// <summary>
        /// Reads the cached cells of an external workbook's sheet: the reader stands on the
        /// sheetData element (or one of its attributes); each row's cells (r, t, and the value v)
        /// go into the sheet, numbers as numbers, flags, errors, and text as text.
        /// </summary>
        public static void LoadSheetCells(Worksheet2 sheet, SpreadsheetDocument book, CellReader reader, ImportOptions options)
        {
            if (!options.IncludesData)
            {
                return;
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            int row = -1;
            int column = -1;
            CellValueType type = CellValueType.Number;
            bool inValue = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "row":
                            row++;
                            column = -1;
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.GetName() == "r")
                                {
                                    row = reader.GetIntValue() - 1;
                                }
                            }
                            break;
                        case "cell":
                            column++;
                            type = CellValueType.Number;
                            while (reader.MoveToNextAttribute())
                            {
                                string name = reader.GetName();
                                if (name == "r")
                                {
                                    CellRange5 cell = CellRange5.Parse(reader.GetValue());
                                    row = cell.Row;
                                    column = cell.Column;
                                }
                                else if (name == "t")
                                {
                                    type = ValueType(reader.GetValue());
                                }
                            }
                            break;
                        case "v":
                            inValue = true;
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "v")
                {
                    inValue = false;
                }
                else if (inValue && (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.SignificantWhitespace || reader.NodeType == XmlNodeType.Whitespace) && row >= 0 && column >= 0)
                {
                    SetCell(sheet, book, row, column, type, reader.GetValue());
                }
            }
        }

        private static CellValueType ValueType(string t)
        {
            switch (t)
            {
                case "s":
                    return CellValueType.SharedString;
                case "e":
                    return CellValueType.Error;
                case "b":
                    return CellValueType.Boolean;
                case "str":
                    return CellValueType.FormulaString;
                case "inlineStr":
                    return CellValueType.InlineString;
                default:
                    return CellValueType.Number;
            }
        }

        /// <summary>
        /// Stores a cell's value text by its type: a number, a shared string index, a flag, an
        /// error, or text kept in the book's string table.
        /// </summary>
        private static void SetCell(Worksheet2 sheet, SpreadsheetDocument book, int row, int column, CellValueType type, string text)
        {
            Worksheet4 data = sheet.Data;
            if (column >= data.ColumnCount)
            {
                data.ColumnCount = column + 1;
            }
            if (row >= data.RowCount)
            {
                data.RowCount = row + 1;
            }
            switch (type)
            {
                case CellValueType.Number:
                    double number;
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        data.SetFormatDouble(row, column, number, data.RowCount);
                    }
                    break;
                case CellValueType.SharedString:
                    data.SetFormatNumber(row, column, int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture), data.RowCount);
                    break;
                case CellValueType.Boolean:
                    data.SetFormatBool(row, column, text.Trim() == "1" || text.Trim() == "true", data.RowCount);
                    break;
                case CellValueType.Error:
                    CalcError error;
                    CalcErrors.TryParseErrorText(text, out error);
                    data.SetFormatError(row, column, error, data.RowCount);
                    break;
                default:
                    data.SetFormatNumber(row, column, book.CellMap.fc(Unescape(text)), data.RowCount);
                    break;
            }
        }

        /// <summary>
        /// Reads sheetData: rows (r, ht, hidden, s with customFormat) and their cells (r, s, t,
        /// the formula f with its t, ref and si, the value v and the inline string is). A row or
        /// cell without r follows the one before it.
        /// </summary>
        private static void ReadSheetData(XmlReader reader, Worksheet2 sheet, SpreadsheetDocument book, SheetViewState styles, ImportOptions options)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            int row = -1;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "row")
                {
                    row = ReadRow(reader, sheet, book, styles, options, row + 1);
                }
            }
            Worksheet4 data = sheet.Data;
            if (row >= data.RowCount)
            {
                data.RowCount = row + 1;
            }
        }

        private static int ReadRow(XmlReader reader, Worksheet2 sheet, SpreadsheetDocument book, SheetViewState styles, ImportOptions options, int row)
        {
            string r = reader.GetAttribute("r");
            if (!string.IsNullOrEmpty(r))
            {
                row = int.Parse(r, NumberStyles.Integer, CultureInfo.InvariantCulture) - 1;
            }
            string height = reader.GetAttribute("ht");
            string customHeight = reader.GetAttribute("customHeight");
            if (!string.IsNullOrEmpty(height) && IsTrue(customHeight))
            {
                double points = double.Parse(height, NumberStyles.Float, CultureInfo.InvariantCulture);
                if (points > 0.0)
                {
                    sheet.Rows.ApplyHeight(row, 1, points);
                }
            }
            if (IsTrue(reader.GetAttribute("hidden")))
            {
                sheet.Rows.HiddenRanges.f(row, 1, true);
            }
            string rowStyle = reader.GetAttribute("s");
            if (options.IncludesStyle && !string.IsNullOrEmpty(rowStyle) && IsTrue(reader.GetAttribute("customFormat")))
            {
                styles.SetRowStyle(row, int.Parse(rowStyle, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            if (reader.IsEmptyElement)
            {
                return row;
            }
            int depth = reader.Depth;
            int column = -1;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "c")
                {
                    column = ReadCell(reader, sheet, book, styles, options, row, column + 1);
                }
            }
            return row;
        }

        private static int ReadCell(XmlReader reader, Worksheet2 sheet, SpreadsheetDocument book, SheetViewState styles, ImportOptions options, int row, int column)
        {
            string r = reader.GetAttribute("r");
            if (!string.IsNullOrEmpty(r))
            {
                CellRange5 cell = CellRange5.Parse(r);
                column = cell.Column;
            }
            string style = reader.GetAttribute("s");
            if (options.IncludesStyle && !string.IsNullOrEmpty(style))
            {
                styles.SetCellStyle(row, column, int.Parse(style, NumberStyles.Integer, CultureInfo.InvariantCulture));
            }
            CellValueType type = ValueType(reader.GetAttribute("t"));
            Worksheet4 data = sheet.Data;
            if (column >= data.ColumnCount)
            {
                data.ColumnCount = column + 1;
            }
            if (row >= data.RowCount)
            {
                data.RowCount = row + 1;
            }
            if (reader.IsEmptyElement)
            {
                return column;
            }
            string value = null;
            string formula = null;
            string formulaType = null;
            string formulaRef = null;
            int sharedIndex = -1;
            StringBuilder inline = null;
            int depth = reader.Depth;
            reader.Read();
            // ReadElementContentAsString and Skip leave the reader on the node after the element
            // they read, so the loop reads on only past nodes it does not take.
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "v":
                            value = reader.ReadElementContentAsString();
                            continue;
                        case "f":
                            formulaType = reader.GetAttribute("t");
                            formulaRef = reader.GetAttribute("ref");
                            string si = reader.GetAttribute("si");
                            if (!string.IsNullOrEmpty(si))
                            {
                                sharedIndex = int.Parse(si, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            }
                            formula = reader.ReadElementContentAsString();
                            continue;
                        case "t":
                            // The text runs of an inline string (is/t, is/r/t), joined.
                            (inline ?? (inline = new StringBuilder())).Append(reader.ReadElementContentAsString());
                            continue;
                        case "rPh":
                            // A phonetic run's text is no part of the cell's text.
                            reader.Skip();
                            continue;
                    }
                }
                reader.Read();
            }
            if (type == CellValueType.InlineString && inline != null)
            {
                value = inline.ToString();
            }
            if (!options.IncludesData && formula == null)
            {
                return column;
            }
            if (formula != null && options.IncludesFormulas)
            {
                SetFormula(sheet, book, row, column, type, value, formula, formulaType, formulaRef, sharedIndex);
            }
            else if (value != null)
            {
                SetCell(sheet, book, row, column, type, value);
            }
            return column;
        }

        /// <summary>
        /// Stores a formula with its cached result: a shared formula's first cell (its text and
        /// ref) defines it under its si, the others point at it; an array formula (t="array")
        /// covers its ref; any other is the cell's own.
        /// </summary>
        private static void SetFormula(Worksheet2 sheet, SpreadsheetDocument book, int row, int column, CellValueType type, string text, string formula, string formulaType, string formulaRef, int sharedIndex)
        {
            Worksheet4 data = sheet.Data;
            double value = 0.0;
            CellValueType2 valueType = CellValueType2.Empty;
            bool hasValue = text != null;
            if (hasValue)
            {
                switch (type)
                {
                    case CellValueType.Boolean:
                        value = text.Trim() == "1" || text.Trim() == "true" ? 1.0 : 0.0;
                        valueType = CellValueType2.Logical;
                        break;
                    case CellValueType.Error:
                        CalcError error;
                        CalcErrors.TryParseErrorText(text, out error);
                        value = Convert.ToInt32(error);
                        valueType = CellValueType2.Error;
                        break;
                    case CellValueType.Number:
                        hasValue = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                        valueType = hasValue ? CellValueType2.Number : CellValueType2.Empty;
                        break;
                    default:
                        value = book.CellMap.fc(Unescape(text));
                        valueType = CellValueType2.Text;
                        break;
                }
            }
            formula = formula.Replace("\r\n", "\n");
            if (formulaType == "shared" && sharedIndex >= 0)
            {
                if (formula.Length > 0)
                {
                    CellRange5 range = string.IsNullOrEmpty(formulaRef) ? new CellRange5(row, column, 1, 1) : CellRange5.Parse(formulaRef);
                    data.ep(row, column, sharedIndex, value, valueType, formula, range, !hasValue, false);
                }
                else
                {
                    int formulaId = data.dl.ke(sharedIndex, true);
                    data.ex(row, column, formulaId, value, valueType, data.RowCount, !hasValue);
                }
            }
            else if (formulaType == "array" && !string.IsNullOrEmpty(formulaRef))
            {
                data.eq(row, column, formula, CellRange5.Parse(formulaRef), value, valueType, true, false, true, !hasValue);
            }
            else if (formula.Length > 0)
            {
                data.eo(row, column, formula, value, valueType, false, true, !hasValue);
            }
        }

        private static bool IsTrue(string value)
        {
            return value == "1" || value == "true";
        }

        /// <summary>
        /// The reader of a worksheet part's root element in its JSON element form, with the
        /// element readers of the sheet's settings.
        /// </summary>
        private sealed class SheetPartReader : JsonConverterBase
        {
            public SheetPartReader(Worksheet2 sheet, LoadOptions context, SheetViewState styles)
            {
                b = "worksheet";
                Context = context;
                ChildReaders.Add(new DimensionReader(sheet, styles));
                ChildReaders.Add(new SheetViewsReader(sheet, context));
                ChildReaders.Add(new SheetPropertiesReader(sheet, context));
                ChildReaders.Add(new SheetFormatReader(sheet));
                ChildReaders.Add(new ColumnsReader(sheet, context, styles));
                ChildReaders.Add(new SheetProtectionReader(sheet));
                ChildReaders.Add(new MergeCellsReader(sheet));
                ChildReaders.Add(new PrintOptionsReader(sheet));
                ChildReaders.Add(new PageMarginsReader(sheet));
                ChildReaders.Add(new PageSetupReader(sheet));
                ChildReaders.Add(new HeaderFooterReader(sheet));
                ChildReaders.Add(new PageBreaksReader(sheet, true));
                ChildReaders.Add(new PageBreaksReader(sheet, false));
                foreach (JsonConverterBase child in ChildReaders)
                {
                    child.Context = context;
                }
            }
        }
    }
}
