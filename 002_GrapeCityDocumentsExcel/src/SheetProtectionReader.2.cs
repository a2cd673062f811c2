using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal class SheetProtectionReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        public SheetProtectionReader(Worksheet2 sheet)
        {
            this.sheet = sheet;
            b = "sheetProtection";
            c = 2;
            // Both flags default to true before reading, so a missing "objects" or "scenarios" key
            // leaves them true.
            this.sheet.RowHeaders.f = true;
            this.sheet.RowHeaders.g = true;
        }

        /// <summary>
        /// Most permission keys are stored negated, so a JSON true becomes false in the model.
        /// </summary>
        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "password":
                    sheet.RowHeaders.nmp = reader.aaf();
                    // Either a password or a hash value sets ab to true.
                    sheet.RowHeaders.ab = true;
                    return;
                case "algorithmName":
                    sheet.RowHeaders.ac = reader.aaf();
                    return;
                case "hashValue":
                    sheet.RowHeaders.z = reader.aaf();
                    sheet.RowHeaders.ab = true;
                    return;
                case "saltValue":
                    sheet.RowHeaders.aa = reader.aaf();
                    return;
                case "spinCount":
                    // The spin count is applied only when the next token is an integer; any other
                    // token is ignored.
                    reader.aab();
                    if (reader.aaj() != JsonToken2.Integer)
                    {
                        break;
                    }
                    sheet.RowHeaders.y = Convert.ToInt32(reader.aah(), CultureInfo.InvariantCulture);
                    return;
                case "sheet":
                    sheet.RowHeaders.e = reader.aac();
                    // nmq always mirrors the "sheet" flag.
                    sheet.RowHeaders.nmq = sheet.RowHeaders.e;
                    return;
                case "objects":
                    sheet.RowHeaders.f = !reader.aac();
                    return;
                case "scenarios":
                    sheet.RowHeaders.g = !reader.aac();
                    return;
                case "formatCells":
                    sheet.RowHeaders.h = !reader.aac();
                    return;
                case "formatColumns":
                    sheet.RowHeaders.i = !reader.aac();
                    return;
                case "formatRows":
                    sheet.RowHeaders.j = !reader.aac();
                    return;
                case "insertColumns":
                    sheet.RowHeaders.k = !reader.aac();
                    return;
                case "insertRows":
                    sheet.RowHeaders.l = !reader.aac();
                    return;
                case "insertHyperlinks":
                    sheet.RowHeaders.m = !reader.aac();
                    return;
                case "deleteColumns":
                    sheet.RowHeaders.n = !reader.aac();
                    return;
                case "deleteRows":
                    sheet.RowHeaders.o = !reader.aac();
                    return;
                case "selectLockedCells":
                    sheet.RowHeaders.p = !reader.aac();
                    return;
                case "sort":
                    sheet.RowHeaders.q = !reader.aac();
                    return;
                case "autoFilter":
                    sheet.RowHeaders.r = !reader.aac();
                    return;
                case "pivotTables":
                    sheet.RowHeaders.s = !reader.aac();
                    return;
                case "selectUnlockedCells":
                    sheet.RowHeaders.t = !reader.aac();
                    return;
                case "allowResizeRows":
                    sheet.RowHeaders.ad = !reader.aac();
                    return;
                case "allowResizeColumns":
                    sheet.RowHeaders.ae = !reader.aac();
                    return;
                case "allowDragInsertColumns":
                    sheet.RowHeaders.v = !reader.aac();
                    return;
                case "allowDragInsertRows":
                    sheet.RowHeaders.u = !reader.aac();
                    return;
                case "allowOutlineRows":
                    sheet.RowHeaders.w = !reader.aac();
                    return;
                case "allowOutlineColumns":
                    sheet.RowHeaders.x = !reader.aac();
                    return;
            }
        }
    }
}
