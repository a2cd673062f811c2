/*
 * Reads sheet protection attributes into RowHeaders. The password, hash, salt and algorithm
 * strings are copied as read, the spin count is taken only from an integer token, and each
 * permission key sets one flag. Except for sheet, every permission flag gets the negation of the
 * value read. Keys not listed leave RowHeaders unchanged.
 */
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
            // These are set before any attribute is read, so both stay true unless objects or
            // scenarios is read as true.
            this.sheet.RowHeaders.AllowFormatColumns = true;
            this.sheet.RowHeaders.AllowFormatRows = true;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "password":
                    sheet.RowHeaders.PasswordVerifier = reader.aaf();
                    // Either a password or a hashValue turns ProtectWindows on. algorithmName and
                    // saltValue alone do not.
                    sheet.RowHeaders.ProtectWindows = true;
                    return;
                case "algorithmName":
                    sheet.RowHeaders.HashAlgorithm = reader.aaf();
                    return;
                case "hashValue":
                    sheet.RowHeaders.PasswordHash = reader.aaf();
                    sheet.RowHeaders.ProtectWindows = true;
                    return;
                case "saltValue":
                    sheet.RowHeaders.PasswordSalt = reader.aaf();
                    return;
                case "spinCount":
                    // This moves to the value token. If the token is not an Integer, the switch is
                    // left without setting SpinCount.
                    reader.aab();
                    if (reader.aaj() != JsonToken2.Integer)
                    {
                        break;
                    }
                    sheet.RowHeaders.SpinCount = Convert.ToInt32(reader.aah(), CultureInfo.InvariantCulture);
                    return;
                case "sheet":
                    // sheet is the one permission stored as read rather than negated.
                    sheet.RowHeaders.AllowFormatCells = reader.aac();
                    sheet.RowHeaders.AllowFormatCells = sheet.RowHeaders.AllowFormatCells;
                    return;
                case "objects":
                    // Every flag from here on is the negation of the boolean read. A true objects
                    // sets AllowFormatColumns to false.
                    sheet.RowHeaders.AllowFormatColumns = !reader.aac();
                    return;
                case "scenarios":
                    sheet.RowHeaders.AllowFormatRows = !reader.aac();
                    return;
                case "formatCells":
                    sheet.RowHeaders.AllowInsertColumns = !reader.aac();
                    return;
                case "formatColumns":
                    sheet.RowHeaders.AllowInsertRows = !reader.aac();
                    return;
                case "formatRows":
                    sheet.RowHeaders.AllowInsertHyperlinks = !reader.aac();
                    return;
                case "insertColumns":
                    sheet.RowHeaders.AllowDeleteColumns = !reader.aac();
                    return;
                case "insertRows":
                    sheet.RowHeaders.AllowDeleteRows = !reader.aac();
                    return;
                case "insertHyperlinks":
                    sheet.RowHeaders.AllowSort = !reader.aac();
                    return;
                case "deleteColumns":
                    sheet.RowHeaders.AllowFilter = !reader.aac();
                    return;
                case "deleteRows":
                    sheet.RowHeaders.AllowPivot = !reader.aac();
                    return;
                case "selectLockedCells":
                    sheet.RowHeaders.AllowEditRanges = !reader.aac();
                    return;
                case "sort":
                    sheet.RowHeaders.AllowSelectLocked = !reader.aac();
                    return;
                case "autoFilter":
                    sheet.RowHeaders.AllowSelectUnlocked = !reader.aac();
                    return;
                case "pivotTables":
                    sheet.RowHeaders.AllowObjects = !reader.aac();
                    return;
                case "selectUnlockedCells":
                    sheet.RowHeaders.AllowScenarios = !reader.aac();
                    return;
                case "allowResizeRows":
                    sheet.RowHeaders.ProtectRecalc = !reader.aac();
                    return;
                case "allowResizeColumns":
                    sheet.RowHeaders.ProtectSheet = !reader.aac();
                    return;
                case "allowDragInsertColumns":
                    sheet.RowHeaders.AllowAutoFilter = !reader.aac();
                    return;
                case "allowDragInsertRows":
                    sheet.RowHeaders.AllowPivotTables = !reader.aac();
                    return;
                case "allowOutlineRows":
                    sheet.RowHeaders.AllowInsertCells = !reader.aac();
                    return;
                case "allowOutlineColumns":
                    sheet.RowHeaders.ProtectStructure = !reader.aac();
                    return;
            }
        }
    }
}
