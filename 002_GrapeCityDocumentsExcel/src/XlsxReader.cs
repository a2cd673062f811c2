/*
 * Loads the cell values of one named sheet from an xlsx package into a Workbook2. LoadWorkbook
 * opens the package through ActiveWorkbook and stops at once when RuntimeFlags.nzn.k is set.
 * Otherwise it runs CellStorageWriter.a, the shared string load and LoadSheets, in that order.
 * LoadSheets gathers sheet entries from xl/workbook.xml, and CreateSheets rebuilds workbook.al
 * with the entries whose b equals sheetName. ReadWorksheet scans each sheet part with
 * PullXmlReader until sheetData, which ReadSheetData walks row by row and cell by cell. It writes
 * values into the sheet's ActiveCellStore within the bounds given by range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Excel
{
    internal class XlsxReader
    {
        public static WorkbookPackage ActiveWorkbook
        {
            get
            {
                // as yields null when ApplicationContext.d.q is not a WorkbookPackage.
                return ApplicationContext.d.q as WorkbookPackage;
            }
        }

        internal static void LoadWorkbook(Workbook2 workbook, Stream stream, string sheetName, CellRange range)
        {
            // The using block disposes the package when the method leaves, including on the early
            // return.
            using (OutputPackage package = XlsxReader.ActiveWorkbook.a(stream, PackageFileMode.Read, true))
            {
                if (RuntimeFlags.nzn.k)
                {
                    return;
                }
                CellStorageWriter.a(package, stream, workbook);
                // Shared strings are loaded into workbook.ai, aj and ak before any sheet part is
                // parsed.
                SharedStringsReader.LoadSharedStrings(package, workbook.ai, workbook.aj, workbook.ak);
                XlsxReader.LoadSheets(package, workbook, sheetName, range);
            }
        }

        internal static void LoadSheets(OutputPackage package, Workbook2 workbook, string sheetName, CellRange range)
        {
            // The relationship map is built once and passed to SheetContentWriter.e for every
            // sheet element.
            Dictionary<string, string> relationships = adm.a(package.f("xl/_rels/workbook.xml.rels"));
            List<SheetContentWriter.hjr> list = new List<SheetContentWriter.hjr>();
            PackagePart part;
            // Without xl/workbook.xml the list stays empty, and CreateSheets only clears the
            // existing sheets.
            if ((part = package.f("xl/workbook.xml")) != null)
            {
                using (XmlReader reader = XmlReader.Create(part.b()))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "sheet")
                        {
                            list.Add(SheetContentWriter.e(reader, relationships));
                        }
                    }
                }
            }
            XlsxReader.CreateSheets(package, workbook, list, sheetName, range);
        }

        private static void CreateSheets(OutputPackage package, Workbook2 workbook, IList<SheetContentWriter.hjr> sheetInfos, string sheetName, CellRange range)
        {
            // Existing sheets are discarded even if no entry matches sheetName, which leaves the
            // workbook with no sheets.
            workbook.al.Clear();
            workbook.an = null;
            int index = 0;
            CalcEngine2 nextStore = null;
            foreach (SheetContentWriter.hjr current in sheetInfos)
            {
                // Only entries whose b equals sheetName are created. The others are skipped
                // without advancing index.
                if (!(current.b != sheetName))
                {
                    Worksheet sheet = new Worksheet();
                    workbook.al.Add(sheet);
                    // A store kept from the previously created sheet has fc() called on it and
                    // becomes this sheet's ActiveCellStore.
                    if (nextStore != null)
                    {
                        nextStore.fc();
                        sheet.ActiveCellStore = nextStore;
                    }
                    sheet.Rename(current.b);
                    // Every created sheet gets SheetId 1.
                    sheet.SheetId = 1;
                    sheet.Visible = current.d;
                    // An entry with an empty e has no part to read, so the sheet is marked
                    // IsLocked instead.
                    if (!string.IsNullOrEmpty(current.e))
                    {
                        XlsxReader.ReadWorksheet(package.f(current.e), sheet, workbook, range);
                    }
                    else
                    {
                        sheet.IsLocked = true;
                    }
                    // index counts created sheets. While it is below sheetInfos.Count - 1, w() is
                    // called on this sheet's store and the result is kept for the next created
                    // sheet.
                    if (index < sheetInfos.Count - 1)
                    {
                        nextStore = sheet.ActiveCellStore.w();
                    }
                    sheet.InvalidateCaches();
                    index++;
                }
            }
        }

        /// <summary>
        /// Reads a sheet part up to and through its sheetData. If the element at kym 0 has a name
        /// ending in :worksheet, the first pass stops. The whole part is then read as text, that
        /// prefix is removed from the element tags, and the rewritten text is parsed. rewritten
        /// blocks a second rewrite, so there are at most two passes. For example, prefix x turns
        /// &lt;x:row into &lt;row and &lt;/x:row into &lt;/row, while prefixed attributes are left
        /// unchanged.
        /// </summary>
        internal static void ReadWorksheet(PackagePart part, Worksheet sheet, Workbook2 workbook, CellRange range)
        {
            string prefix = null;
            bool needsRewrite = false;
            bool rewritten = false;
            bool done = false;
            while (!done)
            {
                TextReader textReader;
                if (needsRewrite)
                {
                    string s;
                    using (StreamReader streamReader = new StreamReader(part.b()))
                    {
                        textReader = streamReader;
                        StringBuilder stringBuilder = XlsxReader.ReadAll(textReader);
                        stringBuilder.Replace("<" + prefix + ":", "<");
                        stringBuilder.Replace("</" + prefix + ":", "</");
                        s = stringBuilder.ToString();
                    }
                    textReader = new StringReader(s);
                    rewritten = true;
                    needsRewrite = false;
                }
                else
                {
                    textReader = new StreamReader(part.b());
                }
                using (PullXmlReader reader = new PullXmlReader(textReader))
                {
                    while (!done && reader.d())
                    {
                        string name = reader.u;
                        if (reader.kym == 0 && reader.kyl == XmlNodeKind.Start)
                        {
                            if (!rewritten && name.EndsWith(":worksheet", StringComparison.Ordinal))
                            {
                                prefix = name.Substring(0, name.IndexOf(":", StringComparison.Ordinal));
                                // A name that starts with the colon gives an empty prefix. No
                                // rewrite is done and the scan continues.
                                if (string.IsNullOrEmpty(prefix))
                                {
                                    continue;
                                }
                                needsRewrite = true;
                                // break leaves the inner loop with needsRewrite set, so the outer
                                // loop runs again on the rewritten text.
                                break;
                            }
                            if (name == "chartsheet")
                            {
                                // A chartsheet element at kym 0 only sets IsSelected2; the scan
                                // still looks for sheetData.
                                sheet.IsSelected2 = true;
                            }
                        }
                        else if (reader.kym == 1 && reader.kyl != XmlNodeKind.End && name == "sheetData")
                        {
                            XlsxReader.ReadSheetData(sheet, workbook, reader, range);
                            done = true;
                        }
                    }
                }
                // With no rewrite pending the method ends, whether sheetData was read or the part
                // ended without one.
                if (!needsRewrite)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the text reader to its end in 4096-character chunks into one StringBuilder, which
        /// the caller then edits in place.
        /// </summary>
        private static StringBuilder ReadAll(TextReader textReader)
        {
            char[] array = new char[4096];
            StringBuilder stringBuilder = new StringBuilder(4096);
            int length;
            while ((length = textReader.Read(array, 0, array.Length)) != 0)
            {
                stringBuilder.Append(array, 0, length);
            }
            return stringBuilder;
        }

        /// <summary>
        /// Walks sheetData with PullXmlReader, keeping a zero-based row and column for each cell. A
        /// row takes the previous row plus one unless a j item with kyq 1 and first character r
        /// sets it to o() - 1. If o() gives 5, row is 4, and an unmarked row after it becomes 5. A
        /// cell takes the previous column plus one unless CellReferenceHelper.d supplies one.
        /// </summary>
        internal static void ReadSheetData(Worksheet sheet, Workbook2 workbook, PullXmlReader reader, CellRange range)
        {
            // A self-closed sheetData has no rows and leaves the store untouched.
            if (reader.kyl == XmlNodeKind.StartEnd)
            {
                return;
            }
            int sheetDataDepth = reader.kym;
            int row = -1;
            int column = -1;
            do
            {
                // column restarts at -1 for each row, so an unmarked first cell lands in column 0.
                column = -1;
                row++;
                reader.h();
                if (reader.kym <= sheetDataDepth)
                {
                    break;
                }
                while (reader.j())
                {
                    if (reader.kyq == 1 && reader.kyk[reader.kyp] == 'r')
                    {
                        row = reader.o() - 1;
                    }
                }
                // Returns at the first row at or past range.r, by its r when it has one, and
                // leaves the rest of sheetData unread. The caller stops reading the part after
                // this.
                if (row >= range.r)
                {
                    return;
                }
                // Rows before range.p are consumed without reading their cells and do not raise
                // RowCount. A self-closed row is passed over in the same way.
                if (reader.kyl != XmlNodeKind.StartEnd)
                {
                    int rowDepth = reader.kym;
                    if (row < range.p)
                    {
                        do
                        {
                            reader.h();
                        }
                        while (reader.kym > rowDepth);
                    }
                    else
                    {
                        do
                        {
                            column++;
                            reader.h();
                            if (reader.kym <= rowDepth)
                            {
                                break;
                            }
                            // Number is the default and is kept when no type item below matches.
                            CellValues.CellValueType cellValueType = CellValues.CellValueType.Number;
                            while (reader.j())
                            {
                                if (reader.kyq == 1)
                                {
                                    char c = reader.kyk[reader.kyp];
                                    if (c != 'r')
                                    {
                                        if (c == 't')
                                        {
                                            // The type is chosen by the length of the kyr..kys
                                            // span and its first character. A one-character s, e
                                            // or b gives SharedString, Error or Boolean; three
                                            // characters starting with s give FormulaString; nine
                                            // starting with i give InlineString. Any other span
                                            // leaves Number.
                                            if (reader.kys - reader.kyr == 1)
                                            {
                                                if (reader.kyk[reader.kyr] == 's')
                                                {
                                                    cellValueType = CellValues.CellValueType.SharedString;
                                                }
                                                else if (reader.kyk[reader.kyr] == 'e')
                                                {
                                                    cellValueType = CellValues.CellValueType.Error;
                                                }
                                                else if (reader.kyk[reader.kyr] == 'b')
                                                {
                                                    cellValueType = CellValues.CellValueType.Boolean;
                                                }
                                            }
                                            else if (reader.kys - reader.kyr == 3)
                                            {
                                                if (reader.kyk[reader.kyr] == 's')
                                                {
                                                    cellValueType = CellValues.CellValueType.FormulaString;
                                                }
                                            }
                                            else if (reader.kys - reader.kyr == 9 && reader.kyk[reader.kyr] == 'i')
                                            {
                                                cellValueType = CellValues.CellValueType.InlineString;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // column is replaced from the span rather than counted, so
                                        // gaps between cells are kept.
                                        column = CellReferenceHelper.d(reader.kyk, reader.kyr, reader.kys);
                                    }
                                }
                            }
                            // The first cell at or past range.q, by its r when it has one, ends the
                            // row. The remaining cells are consumed unread.
                            if (column >= range.q)
                            {
                                do
                                {
                                    reader.h();
                                }
                                while (reader.kym > rowDepth);
                                break;
                            }
                            // The store grows before the range.o check, so cells left of range.o
                            // still raise the counts, while cells at or past range.q never do. For
                            // example, with ai.Count 5 a cell in column 7 sets ColumnCount to 8.
                            if (column >= sheet.ActiveCellStore.ai.Count)
                            {
                                sheet.ActiveCellStore.ColumnCount = column + 1;
                            }
                            if (row >= sheet.ActiveCellStore.RowCount)
                            {
                                sheet.ActiveCellStore.RowCount = row + 1;
                            }
                            if (reader.kyl != XmlNodeKind.StartEnd)
                            {
                                int cellDepth = reader.kym;
                                // Cells left of range.o are consumed without storing a value.
                                if (column < range.o)
                                {
                                    do
                                    {
                                        reader.h();
                                    }
                                    while (reader.kym > cellDepth);
                                }
                                else
                                {
                                    do
                                    {
                                        reader.h();
                                        if (reader.kym <= cellDepth)
                                        {
                                            break;
                                        }
                                        char elementChar = reader.kyk[reader.kyn];
                                        // Only a v start with x true yields a value; other
                                        // children of the cell are passed over.
                                        if ((reader.kyl & XmlNodeKind.Start) == XmlNodeKind.Start && elementChar == 'v' && reader.kyl == XmlNodeKind.Start && reader.x)
                                        {
                                            if (cellValueType == CellValues.CellValueType.Number)
                                            {
                                                double number = reader.s();
                                                sheet.ActiveCellStore.ey(row, column, number, sheet.ActiveCellStore.RowCount);
                                            }
                                            else if (cellValueType == CellValues.CellValueType.SharedString)
                                            {
                                                int stringIndex = reader.r();
                                                sheet.ActiveCellStore.ew(row, column, stringIndex, sheet.ActiveCellStore.RowCount);
                                            }
                                            else if (cellValueType == CellValues.CellValueType.FormulaString)
                                            {
                                                // The formula string is not stored as text. It goes
                                                // through CellValues.b and FormulaText.g, is added
                                                // through workbook.dn.fd, and the cell keeps the
                                                // returned index via ew, like a shared string.
                                                // HasPreserveSpace runs first, as the argument, and
                                                // consumes the remaining j items before t is called.
                                                int stringIndex = workbook.dn.fd(FormulaText.g(CellValues.b(reader.t(XlsxReader.HasPreserveSpace(reader)))));
                                                sheet.ActiveCellStore.ew(row, column, stringIndex, sheet.ActiveCellStore.RowCount);
                                            }
                                            else if (cellValueType == CellValues.CellValueType.Boolean)
                                            {
                                                bool value = reader.w();
                                                sheet.ActiveCellStore.ez(row, column, value, sheet.ActiveCellStore.RowCount);
                                            }
                                            else if (cellValueType == CellValues.CellValueType.Error)
                                            {
                                                CalcError calcError;
                                                // t is called with false here, with no
                                                // preserve-space check. Whatever ErrorText.b writes
                                                // to calcError is stored in the cell.
                                                ErrorText.b(reader.t(false), out calcError);
                                                sheet.ActiveCellStore.fa(row, column, calcError, sheet.ActiveCellStore.RowCount);
                                            }
                                        }
                                    }
                                    while (reader.kym > cellDepth);
                                }
                            }
                        }
                        while (reader.kym > rowDepth);
                    }
                }
            }
            while (reader.kym > sheetDataDepth);
        }

        /// <summary>
        /// Consumes j items until one has kyq 9 and a span spelling exactly preserve, and returns
        /// false once j has nothing left. It stops at the first match, leaving any later items
        /// unread.
        /// </summary>
        private static bool HasPreserveSpace(PullXmlReader reader)
        {
            while (reader.j())
            {
                if (reader.kyq == 9 && reader.kys - reader.kyr == 8 && reader.kyk[reader.kyr] == 'p' && reader.kyk[reader.kyr + 1] == 'r' && reader.kyk[reader.kyr + 2] == 'e' && reader.kyk[reader.kyr + 3] == 's' && reader.kyk[reader.kyr + 4] == 'e' && reader.kyk[reader.kyr + 5] == 'r' && reader.kyk[reader.kyr + 6] == 'v' && reader.kyk[reader.kyr + 7] == 'e')
                {
                    return true;
                }
            }
            return false;
        }
    }
}
