/*
 * Converts a worksheet's print settings to and from one JSON object. Writing starts at
 * SerializePageSetup or WritePrintInfo and runs through WritePageSetup, which emits flat
 * properties and hands margins, paper size and the header/footer block to helpers; GetSection
 * splits stored header/footer strings back into left, center and right parts. Reading starts at
 * ParsePageSetup or ReadPageSetup, which first replaces the sheet's print objects with fresh ones
 * and resets the margins, then walks the property tokens and hands nested objects to ReadMargins,
 * ReadPaperSize and ReadHeaderFooter. Those nested readers work on the objects and the drawing
 * layer that ReadPageSetup has just installed. Header and footer images travel as base64 data
 * strings and are kept as shapes keyed by codes such as LH or CFEVEN.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Every member is static and the class holds no state of its own. The constants at the end are
    /// the JSON property names that the write and read paths must agree on.
    /// </summary>
    internal class PageSetupSerializer
    {
        #region Serialization

        /// <summary>
        /// Produces standalone JSON text by writing the settings object into a JsonStringBuilder
        /// and returning its text. ParsePageSetup accepts this text back.
        /// </summary>
        internal static string SerializePageSetup(Worksheet2 sheet)
        {
            JsonStringBuilder writer = new JsonStringBuilder();
            WritePageSetup(sheet, writer);
            return writer.ToString();
        }

        /// <summary>
        /// Writes the settings object as the value of a printInfo property inside an object the
        /// caller has already opened. The caller owns that outer object's start and end.
        /// </summary>
        internal static void WritePrintInfo(Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName(PrintInfoKey);
            WritePageSetup(sheet, writer);
        }

        /// <summary>
        /// Properties go out in a fixed order: titles, sheet-area flags, paper options, the
        /// header/footer block, margins, then the rest of the paper options with paperSize last.
        /// Many values are written only when they differ from a default. The reader therefore has
        /// to put those defaults in place before parsing, and ReadPageSetup does so.
        /// </summary>
        private static void WritePageSetup(Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            IPageSetup2 pageSetup = sheet.PrintSetup;

            //Titles
            string printTitleCols = sheet.Formulas.et;
            // The repeated-columns setting is held as range text. It is parsed and written as
            // first and last column indexes. For example, a range at column 2 spanning 3 columns
            // gives repeatColumnStart 2 and repeatColumnEnd 2 + 3 - 1 = 4. ReadPageSetup turns the
            // pair back into a full-height column range.
            if (!string.IsNullOrEmpty(printTitleCols))
            {
                //convert to the format of settings
                var range = CellRange5.Parse(printTitleCols);
                writer.WriteProperty(RepeatColumnStartKey, range.Column);
                writer.WriteProperty(RepeatColumnEndKey, range.Column + range.ColumnCount - 1);
            }

            string printTitleRows = sheet.Formulas.eu;
            // Same conversion for repeated rows. A range at row 5 with RowCount 2 gives
            // repeatRowStart 5 and repeatRowEnd 6.
            if (!string.IsNullOrEmpty(printTitleRows))
            {
                //convert to the format of settings
                var range = CellRange5.Parse(printTitleRows);
                writer.WriteProperty(RepeatRowStartKey, range.Row);
                writer.WriteProperty(RepeatRowEndKey, range.Row + range.RowCount - 1);
            }

            // The sheet-area flags are written only when the Orientation object exists. After
            // ReadPageSetup it always does, because that method assigns a new GridPrintOptions.
            if (pageSetup.Orientation != null)
            {
                writer.WriteProperty(ShowGridLineKey, pageSetup.Orientation.nnu);
                // Packs the two flags e and f into one number: e alone gives 1, f alone gives 2,
                // both give 3 and neither gives 0. The CenteringKey case in ReadPageSetup reverses
                // this mapping. On reading, a value of 0 leaves both flags as the fresh object has
                // them.
                int centering = 0;
                if (pageSetup.Orientation.e && !pageSetup.Orientation.f)
                {
                    centering = 1;
                }
                else if (!pageSetup.Orientation.e && pageSetup.Orientation.f)
                {
                    centering = 2;
                }
                else if (pageSetup.Orientation.e && pageSetup.Orientation.f)
                {
                    centering = 3;
                }
                writer.WriteProperty(CenteringKey, centering);
                
                // Both values go out as stored. The reader converts them with Convert.ToInt32 and
                // assigns them to h and g only after its loop ends.
                writer.WriteProperty(ShowColumnHeaderKey, pageSetup.Orientation.h);
                writer.WriteProperty(ShowRowHeaderKey, pageSetup.Orientation.g);
            }

            // Several paper options are written only when they are not in their usual state.
            // bestFitRows and bestFitColumns appear only when true, and useMax appears only when
            // false. A missing key therefore leaves the fresh SheetPageSetup value in place on
            // reading.
            if (pageSetup.PaperSize != null)
            {
                if (pageSetup.PaperSize.v)
                {
                    writer.WriteProperty(BestFitRowsKey, true);
                }

                if (pageSetup.PaperSize.u)
                {
                    writer.WriteProperty(BestFitColumnsKey, true);
                }
                if (!pageSetup.PaperSize.UseMax)
                {
                    writer.WriteProperty(UseMaxKey, false);
                }
                
                // The number is written only while UseFirstPageNumber is set. The reader sets
                // UseFirstPageNumber to true whenever the key is present, so the key's presence
                // alone carries that flag.
                if (pageSetup.PaperSize.UseFirstPageNumber)
                {
                    writer.WriteProperty(FirstPageNumberKey, pageSetup.PaperSize.FirstPageNumber);
                }

                // showBorder and qualityFactor are always written in this block. The qualityFactor
                // key is a literal rather than a constant, so it must stay identical to the
                // literal case label in ReadPageSetup.
                writer.WriteProperty(ShowBorderKey, pageSetup.PaperSize.ShowBorder);
                
                writer.WriteProperty("qualityFactor", pageSetup.PaperSize.QualityFactor);
            }

            // The header/footer block is written only when Margins exists. ReadPageSetup sets
            // Margins to null when it finds no header or footer text and neither page flag, so
            // such a sheet writes no block at all.
            if (pageSetup.Margins != null)
            {
                WriteHeaderFooter(pageSetup, writer);
            }

            //differ odd and even pages
            if (pageSetup.Margins != null)
            {
                // differentOddAndEvenPages and differentFirstPage are written only when true.
                // WriteHeaderFooter also checks DifferentOddEven to decide whether to emit the odd
                // block.
                if (pageSetup.Margins.DifferentOddEven)
                {
                    writer.WriteProperty(DifferentOddAndEvenPagesKey, pageSetup.Margins.DifferentOddEven);
                }
            }

            //differ first page
            if (pageSetup.Margins != null && pageSetup.Margins.DifferentFirst)
            {
                writer.WriteProperty(DifferentFirstPageKey, pageSetup.Margins.DifferentFirst);
            }
            
            //margins
            if (pageSetup.Scaling.c != 0.75 ||
                pageSetup.Scaling.d != 0.75 ||
                pageSetup.Scaling.nnv != 0.7 ||
                pageSetup.Scaling.b != 0.7 ||
                pageSetup.Scaling.e != 0.3 ||
                pageSetup.Scaling.f != 0.3)
            {
                // The margin object is written only when at least one of the six values differs
                // from 0.75, 0.75, 0.7, 0.7, 0.3, 0.3. These are the exact values ReadPageSetup
                // assigns before parsing, so a missing margin key restores them. The comparison is
                // exact, so even 0.7500001 causes the whole object to be written.
                WriteMargins(pageSetup, writer);
            }

            if (pageSetup.PaperSize != null)
            {
                // Orientation is written as the enum value plus one, and only when the enum value
                // is nonzero. For example, enum value 1 is written as 2. The OrientationKey case
                // subtracts one again.
                if ((int)pageSetup.PaperSize.Orientation != 0)
                {
                    writer.WriteProperty(OrientationKey, (int)pageSetup.PaperSize.Orientation + 1);
                }
                // pageRange is omitted when null. pageOrder is always written as its integer enum
                // value.
                if (pageSetup.PaperSize.PageRange != null)
                {
                    writer.WriteProperty(PageRangeKey, pageSetup.PaperSize.PageRange);
                }
                writer.WriteProperty(PageOrderKey, (int)pageSetup.PaperSize.PageOrder);
                if (pageSetup.PaperSize.BlackAndWhite)
                {
                    writer.WriteProperty(BlackAndWhiteKey, pageSetup.PaperSize.BlackAndWhite);
                }
                // Scale is written divided by 100 only when it is not 100. The division is in
                // double, so 150 becomes 1.5 rather than 1. The ZoomFactorKey case multiplies by
                // 100 again and truncates to int.
                if (pageSetup.PaperSize.Scale != 100)
                {
                    writer.WriteProperty(ZoomFactorKey, pageSetup.PaperSize.Scale / HundredthsPerInch);
                }
                // The fit counts are written only while sheet.Protection.Calc.Recalculate is true,
                // and each only when nonzero. ReadPageSetup clears that flag before parsing and
                // sets it only when it reads a positive fit count, so the flag and the counts
                // travel together.
                if (sheet.Protection.Calc.Recalculate) //if scaling to fit is in effect
                {
                    if (pageSetup.PaperSize.FitToPagesTall != 0)
                    {
                        writer.WriteProperty(FitPagesTallKey, pageSetup.PaperSize.FitToPagesTall);
                    }
                    if (pageSetup.PaperSize.FitToPagesWide != 0)
                    {
                        writer.WriteProperty(FitPagesWideKey, pageSetup.PaperSize.FitToPagesWide);
                    }
                }
                
                // The paperSize object is nested last in the paper group, and it is written only
                // when PaperSize exists.
                WritePaperSize(pageSetup, writer);
            }

            // Every object this class writes is closed with WriteEndObject followed by
            // WriteEmptyProperty. The helpers below keep the same pairing.
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        #endregion
        #region Deserialization

        /// <summary>
        /// Reads JSON text produced by SerializePageSetup. It wraps the text in a StringReader for
        /// the token reader and applies the result to the sheet.
        /// </summary>
        internal static void ParsePageSetup(Worksheet2 sheet, string json)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            ReadPageSetup(sheet, reader);
        }

        /// <summary>
        /// Resets the sheet's print settings and then rebuilds them from the tokens of one JSON
        /// object. The flat values are kept in locals and applied after the loop: print area,
        /// titles, header visibility and the flat header/footer strings and images. Nested objects
        /// are applied at once by their own readers.
        /// </summary>
        internal static void ReadPageSetup(Worksheet2 sheet, JsonTokenReader reader)
        {
            // This value marks the object being read. The loop below ends at the EndObject token
            // whose reader.nz equals it, so an EndObject from a nested object at another value
            // does not stop the loop.
            int level = reader.nz;

            GridPrintOptions sheetAreaSettings = new GridPrintOptions();
            SheetPageSetup sheetOptionSettings = new SheetPageSetup();
            // The writer omits zero fit counts. Starting both counts at 0 means a missing key
            // reads back as 0.
            sheetOptionSettings.FitToPagesTall = 0;
            sheetOptionSettings.FitToPagesWide = 0;
            HeaderFooterOptions varForPageFootSettings = new HeaderFooterOptions();
            ControlModel drawingSettings = new ControlModel();

            // Cleared first so that only a positive fitPagesTall or fitPagesWide turns it back on.
            // This matches the condition the writer uses to emit those counts.
            sheet.Protection.Calc.Recalculate = false;

            // The four print objects are replaced, not merged, so earlier print settings in them
            // are discarded. ReadMargins, ReadPaperSize and the header/footer readers later reach
            // these same objects through sheet.PrintSetup.
            sheet.PrintSetup.Orientation = sheetAreaSettings;
            sheet.PrintSetup.PaperSize = sheetOptionSettings;
            sheet.PrintSetup.Margins = varForPageFootSettings;
            sheet.PrintSetup.Footer = drawingSettings;
            // These margin defaults are the same six values the writer compares against. A JSON
            // object without a margin key therefore yields exactly these values.
            sheet.PrintSetup.Scaling.c = 0.75;
            sheet.PrintSetup.Scaling.d = 0.75;
            sheet.PrintSetup.Scaling.nnv = 0.7;
            sheet.PrintSetup.Scaling.b = 0.7;
            sheet.PrintSetup.Scaling.e = 0.3;
            sheet.PrintSetup.Scaling.f = 0.3;

            // Creates the one GraphicVmlDrawing layer that header and footer image shapes are
            // added to. The header/footer readers fetch it through sheet.PrintSetup.Footer.b.e[0],
            // so it must exist before any pageHeaderFooter block is parsed.
            drawingSettings.b.e.Add(new DrawingLayer() { g = DrawingKind.GraphicVmlDrawing });
            DrawingLayer shape = drawingSettings.b.e[0];

            // -1 means "not given". The print area and title ranges are built after the loop only
            // when the start index is not -1 and the resulting count is positive.
            int firstColumn = -1;
            int lastColumn = -1;
            int firstRow = -1;
            int lastRow = -1;
            int firstColumnOfRepeat = -1;
            int lastColumnOfRepeat = -1;
            int firstRowOfRepeat = -1;
            int lastRowOfRepeat = -1;

            // Header visibility defaults to 0 when its key is missing. The value is assigned after
            // the loop in either case.
            int toShowColumnHeader = 0;
            int toShowRowHeader = 0;
            // The flat header and footer pieces default to empty strings, so concatenating them
            // after the loop adds nothing for missing keys.
            string leftForHeader = "";
            string centerForHeader = "";
            string rightForHeader = "";
            string leftForFooter = "";
            string centerForFooter = "";
            string rightForFooter = "";
            // Holds images from the flat image keys under codes LH, CH, RH, LF, CF and RF. They
            // become shapes only after the loop, and only when the flat header/footer strings are
            // used.
            Dictionary<string, StreamPart> images = new Dictionary<string, StreamPart>();

            while (reader.abq())
            {
                // Ends the loop at the closing token of this object. The check uses the level
                // captured on entry, so nested objects do not end it early.
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    // Unknown property names fall to the default case and are ignored. Known keys
                    // read their value either through reader.abq() followed by reader.nx, or
                    // directly from reader.abs(), abv() or abr().
                    switch (reader.nx as string)
                    {
                        case BestFitRowsKey:
                            reader.abq();
                            // Convert.ToBoolean accepts a boolean token value. It throws
                            // FormatException or InvalidCastException for values it cannot
                            // convert.
                            sheetOptionSettings.v = Convert.ToBoolean(reader.nx);
                            break;
                        case BestFitColumnsKey:
                            reader.abq();
                            sheetOptionSettings.u = Convert.ToBoolean(reader.nx);
                            break;
                        case ColumnStartKey:
                            reader.abq();
                            // Convert.ToInt32 rounds a fractional number to the nearest integer,
                            // with ties going to the even one, so 2.5 becomes 2. These four values
                            // define the print area built after the loop.
                            firstColumn = Convert.ToInt32(reader.nx);
                            break;
                        case ColumnEndKey:
                            reader.abq();
                            lastColumn = Convert.ToInt32(reader.nx);
                            break;
                        case RowStartKey:
                            reader.abq();
                            firstRow = Convert.ToInt32(reader.nx);
                            break;
                        case RowEndKey:
                            reader.abq();
                            lastRow = Convert.ToInt32(reader.nx);
                            break;
                        case RepeatColumnStartKey:
                            reader.abq();
                            // The repeat range ends are inclusive, matching how the writer
                            // produced them: start = Column and end = Column + ColumnCount - 1.
                            firstColumnOfRepeat = Convert.ToInt32(reader.nx);
                            break;
                        case RepeatColumnEndKey:
                            reader.abq();
                            lastColumnOfRepeat = Convert.ToInt32(reader.nx);
                            break;
                        case RepeatRowStartKey:
                            reader.abq();
                            firstRowOfRepeat = Convert.ToInt32(reader.nx);
                            break;
                        case RepeatRowEndKey:
                            reader.abq();
                            lastRowOfRepeat = Convert.ToInt32(reader.nx);
                            break;
                        case ShowGridLineKey:
                            reader.abq();
                            sheetAreaSettings.nnu = Convert.ToBoolean(reader.nx);
                            break;
                        case ShowColumnHeaderKey:
                            reader.abq();
                            // Kept as integers and copied into h and g after the loop. A missing
                            // key leaves 0.
                            toShowColumnHeader = Convert.ToInt32(reader.nx);
                            break;
                        case ShowRowHeaderKey:
                            reader.abq();
                            toShowRowHeader = Convert.ToInt32(reader.nx);
                            break;
                        case ShowBorderKey:
                            // showBorder and qualityFactor are read with abv() and abr() instead
                            // of the abq/nx pair used by most keys.
                            sheetOptionSettings.ShowBorder = reader.abv().Value;
                            break;
                        case "qualityFactor":
                            sheetOptionSettings.QualityFactor = reader.abr().Value;
                            break;
                        case UseMaxKey:
                            reader.abq();
                            sheetOptionSettings.UseMax = Convert.ToBoolean(reader.nx);
                            break;
                        case CenteringKey:
                            reader.abq();
                            var center = Convert.ToInt32(reader.nx);
                            // Reverses the writer's packing. 1 sets only e, 2 sets only f and 3
                            // sets both. Any other value, including 0, leaves both flags as the
                            // fresh GridPrintOptions has them.
                            if (center == 1)
                            {
                                sheetAreaSettings.e = true;
                                sheetAreaSettings.f = false;
                            }
                            else if (center == 2)
                            {
                                sheetAreaSettings.e = false;
                                sheetAreaSettings.f = true;
                            }
                            else if (center == 3)
                            {
                                sheetAreaSettings.e = true;
                                sheetAreaSettings.f = true;
                            }
                            break;
                        case FirstPageNumberKey:
                            reader.abq();
                            // The value is read as a 64-bit integer. Values above Int32.MaxValue
                            // are treated as unsigned 32-bit and wrapped to negative. For example,
                            // 4294967295 becomes 4294967295 - 4294967295 - 1 = -1. The key's
                            // presence also sets UseFirstPageNumber.
                            var pageNumber = Convert.ToInt64(reader.nx);
                            if (pageNumber <= Int32.MaxValue)
                                sheetOptionSettings.FirstPageNumber = (int)pageNumber;
                            else
                                sheetOptionSettings.FirstPageNumber = (int)(pageNumber - uint.MaxValue - 1);
                            sheetOptionSettings.UseFirstPageNumber = true;
                            break;
                        case HeaderLeftKey:
                            leftForHeader = reader.abs();
                            // A non-empty piece gets the &L section code in front, so "Title"
                            // becomes "&LTitle". Joined with the center and right pieces after the
                            // loop, it forms one coded string that GetSection can split again. An
                            // empty piece stays empty and adds no code.
                            if (leftForHeader != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(leftForHeader.Length + 2);
                                sb.Append("&L");
                                sb.Append(leftForHeader);
                                leftForHeader = sb.ToString();
                            }
                            break;
                        case HeaderCenterKey:
                            centerForHeader = reader.abs();
                            // Same as headerLeft but with the &C code, so "Page" becomes "&CPage".
                            if (centerForHeader != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(centerForHeader.Length + 2);
                                sb.Append("&C");
                                sb.Append(centerForHeader);
                                centerForHeader = sb.ToString();
                            }
                            break;
                        case HeaderRightKey:
                            rightForHeader = reader.abs();
                            // Same as headerLeft but with the &R code.
                            if (rightForHeader != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(rightForHeader.Length + 2);
                                sb.Append("&R");
                                sb.Append(rightForHeader);
                                rightForHeader = sb.ToString();
                            }
                            break;
                        case FooterLeftKey:
                            leftForFooter = reader.abs();
                            // Footer pieces are coded the same way as header pieces and joined
                            // into OddFooter after the loop. For example, "A" becomes "&LA".
                            if (leftForFooter != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(leftForFooter.Length + 2);
                                sb.Append("&L");
                                sb.Append(leftForFooter);
                                leftForFooter = sb.ToString();
                            }
                            break;
                        case FooterCenterKey:
                            centerForFooter = reader.abs();
                            // Same as footerLeft but with the &C code.
                            if (centerForFooter != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(centerForFooter.Length + 2);
                                sb.Append("&C");
                                sb.Append(centerForFooter);
                                centerForFooter = sb.ToString();
                            }
                            break;
                        case FooterRightKey:
                            rightForFooter = reader.abs();
                            // Same as footerLeft but with the &R code.
                            if (rightForFooter != string.Empty)
                            {
                                StringBuilder sb = new StringBuilder(rightForFooter.Length + 2);
                                sb.Append("&R");
                                sb.Append(rightForFooter);
                                rightForFooter = sb.ToString();
                            }
                            break;
                        case PageHeaderFooterKey:
                            reader.abq();
                            // The nested block writes straight into sheet.PrintSetup.Margins and
                            // the drawing layer. Its odd-page text takes precedence over the flat
                            // header/footer keys, because the flat strings are used only while
                            // OddHeader and OddFooter are still empty after the loop.
                            ReadHeaderFooter(sheet, reader);
                            break;
                        case HeaderLeftImageKey:
                            string LHpicture = reader.abs();
                            // The value is expected to look like
                            // "data:image/png;base64,<payload>". The payload after the last comma
                            // is decoded from base64, and the whole string is passed to
                            // GetImageFormat. A value with no comma or no "base64" is skipped.
                            // Malformed base64 throws FormatException, and a second
                            // headerLeftImage key throws ArgumentException from Dictionary.Add.
                            if (LHpicture != string.Empty)
                            {
                                var index = LHpicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && LHpicture.Contains("base64"))
                                {
                                    var streamForLH = new MemoryStream(Convert.FromBase64String(LHpicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(LHpicture);
                                    images.Add("LH", new StreamPart { Stream = streamForLH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case HeaderCenterImageKey:
                            string CHpicture = reader.abs();
                            // Same handling as headerLeftImage, stored under CH.
                            if (CHpicture != string.Empty)
                            {
                                var index = CHpicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && CHpicture.Contains("base64"))
                                {
                                    var streamForCH = new MemoryStream(Convert.FromBase64String(CHpicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(CHpicture);
                                    images.Add("CH", new StreamPart { Stream = streamForCH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case HeaderRightImageKey:
                            string RHpictrue = reader.abs();
                            // Same handling as headerLeftImage, stored under RH.
                            if (RHpictrue != string.Empty)
                            {
                                var index = RHpictrue.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && RHpictrue.Contains("base64"))
                                {
                                    var streamForRH = new MemoryStream(Convert.FromBase64String(RHpictrue.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(RHpictrue);
                                    images.Add("RH", new StreamPart { Stream = streamForRH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case FooterLeftImageKey:
                            string LFpicture = reader.abs();
                            // Same handling as headerLeftImage, stored under LF.
                            if (LFpicture != string.Empty)
                            {
                                var index = LFpicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && LFpicture.Contains("base64"))
                                {
                                    var streamForLF = new MemoryStream(Convert.FromBase64String(LFpicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(LFpicture);
                                    images.Add("LF", new StreamPart { Stream = streamForLF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case FooterCenterImageKey:
                            string CFpicture = reader.abs();
                            // Same handling as headerLeftImage, stored under CF.
                            if (CFpicture != string.Empty)
                            {
                                var index = CFpicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && CFpicture.Contains("base64"))
                                {
                                    var streamForCF = new MemoryStream(Convert.FromBase64String(CFpicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(CFpicture);
                                    images.Add("CF", new StreamPart { Stream = streamForCF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case FooterRightImageKey:
                            string RFpicture = reader.abs();
                            // Same handling as headerLeftImage, stored under RF.
                            if (RFpicture != string.Empty)
                            {
                                var index = RFpicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && RFpicture.Contains("base64"))
                                {
                                    var streamForRF = new MemoryStream(Convert.FromBase64String(RFpicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(RFpicture);
                                    images.Add("RF", new StreamPart { Stream = streamForRF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            break;
                        case DifferentFirstPageKey:
                            // Both page flags go into the fresh header/footer options. After the
                            // loop, either flag being set keeps that object from being dropped
                            // even when there is no text.
                            var differentFirstPage = reader.abv().Value;
                            varForPageFootSettings.DifferentFirst = differentFirstPage;
                            break;
                        case DifferentOddAndEvenPagesKey:
                            var oddAndEvenPages = reader.abv().Value;
                            varForPageFootSettings.DifferentOddEven = oddAndEvenPages;
                            break;
                        case MarginKey:
                            reader.abq();
                            // ReadMargins changes sheet.PrintSetup.Scaling directly, overwriting
                            // the defaults set above only for the keys it finds.
                            ReadMargins(sheet, reader);
                            break;
                        case OrientationKey:
                            reader.abq();
                            // Reverses the writer's plus-one encoding. 2 becomes enum value 1 and
                            // 1 becomes 0.
                            var orientation = Convert.ToInt32(reader.nx) - 1;
                            sheetOptionSettings.Orientation = (PageOrientation2)orientation;
                            break;
                        case PageRangeKey:
                            sheetOptionSettings.PageRange = reader.abs();
                            break;
                        case PageOrderKey:
                            reader.abq();
                            var order = Convert.ToInt32(reader.nx);
                            // The integer is cast straight to PageOrder without a range check,
                            // mirroring how the writer emitted it.
                            sheetOptionSettings.PageOrder = (PageOrder)order;
                            break;
                        case BlackAndWhiteKey:
                            reader.abq();
                            sheetOptionSettings.BlackAndWhite = Convert.ToBoolean(reader.nx);
                            break;
                        case ZoomFactorKey:
                            reader.abq();
                            // The number is parsed with the invariant culture, multiplied by 100
                            // and truncated. 1.5 becomes 150 and 0.755 becomes 75.
                            double zoom = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture) * HundredthsPerInch;
                            sheetOptionSettings.Scale = (int)zoom;
                            break;
                        case FitPagesTallKey:
                            reader.abq();
                            int fitTall = Convert.ToInt32(reader.nx);
                            // Zero or negative counts are ignored. They keep the 0 set above and
                            // do not turn Recalculate on, so the writer will not emit them again.
                            if (fitTall > 0)
                            {
                                sheetOptionSettings.FitToPagesTall = fitTall;
                                sheet.Protection.Calc.Recalculate = true;
                            }

                            break;
                        case FitPagesWideKey:
                            reader.abq();
                            int fitWide = Convert.ToInt32(reader.nx);
                            // Same rule as fitPagesTall.
                            if (fitWide > 0)
                            {
                                sheetOptionSettings.FitToPagesWide = fitWide;
                                sheet.Protection.Calc.Recalculate = true;
                            }

                            break;
                        case PaperSizeKey:
                            reader.abq();
                            // ReadPaperSize edits the same SheetPageSetup assigned above, which it
                            // reaches through sheet.PrintSetup.PaperSize.
                            ReadPaperSize(sheet, reader);
                            break;
                        default:
                            break;
                    }
                }
            }

            //print area
            int toPrintRows = lastRow - firstRow + 1;
            // Counts come from inclusive ends. Rows 0 to 9 give 10 and columns 0 to 4 give 5. A
            // missing end stays -1, so a start of 3 gives -1 - 3 + 1 = -3, and that range is
            // skipped by the positive-count checks.
            int toPrintCols = lastColumn - firstColumn + 1;
            int toRepeatRows = lastRowOfRepeat - firstRowOfRepeat + 1;
            int toRepeatCols = lastColumnOfRepeat - firstColumnOfRepeat + 1;

            // The print area is added under _xlnm.Print_Area only when both ranges are valid and
            // sheet.Formulas.es is null or empty. Its text is "=" followed by
            // CellRange5.Format(true) of the range.
            if (firstRow != -1 && toPrintRows > 0 &&
                firstColumn != -1 && toPrintCols > 0 &&
                string.IsNullOrEmpty(sheet.Formulas.es))
                sheet.Formulas.ek.Add("_xlnm.Print_Area", $"={new CellRange5(firstRow, firstColumn, toPrintRows, toPrintCols).Format(true)}", false);

            // Holds the row part of the titles so that a column part found afterwards can be
            // joined to it.
            string printTitle = null;
            //print title rows
            if (firstRowOfRepeat != -1 && toRepeatRows > 0)
            {
                // Title rows span every column: the range starts at column 0 and has int.MaxValue
                // columns. For example, rows 0 to 1 give a 2-row range.
                printTitle = new CellRange5(firstRowOfRepeat, 0, toRepeatRows, int.MaxValue).Format(true);
                sheet.Formulas.ek.Add("_xlnm.Print_Titles", $"={printTitle}", false);
            }

            //print title cols
            if (firstColumnOfRepeat != -1 && toRepeatCols > 0)
            {
                // Title columns span every row in the same way. When title rows were already
                // added, the entry goes through ek.ma with both ranges joined by a comma, as in
                // "=<rows>,<cols>".
                var temp = new CellRange5(0, firstColumnOfRepeat, int.MaxValue, toRepeatCols).Format(true);
                if (printTitle == null)
                    sheet.Formulas.ek.Add("_xlnm.Print_Titles", $"={temp}", false);
                else
                    sheet.Formulas.ek.ma("_xlnm.Print_Titles", $"={printTitle},{temp}", false, true, false);
            }

            //headers and footers
            sheetAreaSettings.g = toShowRowHeader;
            // Header visibility is applied after the loop, so it is set even when the keys are
            // missing (to 0).
            sheetAreaSettings.h = toShowColumnHeader;

            // The flat strings are used only when the nested block left both odd strings empty.
            // For example, headerLeft "A" and headerCenter "B" give OddHeader "&LA&CB".
            if (string.IsNullOrEmpty(varForPageFootSettings.OddHeader) && string.IsNullOrEmpty(varForPageFootSettings.OddFooter))
            {
                varForPageFootSettings.OddHeader = leftForHeader + centerForHeader + rightForHeader;
                varForPageFootSettings.OddFooter = leftForFooter + centerForFooter + rightForFooter;
                // With no header or footer text of any kind and no page flags, the whole
                // header/footer object is dropped. The write side checks for null and then emits no
                // pageHeaderFooter block. Images collected from flat keys are still attached below.
                if (varForPageFootSettings.OddHeader == string.Empty && varForPageFootSettings.OddFooter == string.Empty &&
                    string.IsNullOrEmpty(varForPageFootSettings.EvenHeader) && string.IsNullOrEmpty(varForPageFootSettings.EvenFooter) &&
                    string.IsNullOrEmpty(varForPageFootSettings.FirstHeader) && string.IsNullOrEmpty(varForPageFootSettings.FirstFooter) &&
                    !varForPageFootSettings.DifferentFirst && !varForPageFootSettings.DifferentOddEven)
                    sheet.PrintSetup.Margins = null;

                // Each flat image becomes a CommentShape in the drawing layer. The shape is named
                // with its code, gets its bytes from CommentShape.ReadPictureBytes and its format
                // from the stored relationship, and has kind GraphicVmlDrawing. The write side
                // finds images by matching these names.
                foreach (var item in images)
                {
                    CommentShape shape2 = new CommentShape();
                    shape2.aa = item.Key;
                    shape2.al = CommentShape.ReadPictureBytes(item.Value.Stream);
                    shape2.av.k.d = item.Value.Relationship;
                    shape2.ao.n.c = 0;
                    shape2.ao.o.c = 0;
                    shape2.ac = DrawingKind.GraphicVmlDrawing;
                    shape.i.Add(shape2);
                }
            }
        }

        /// <summary>
        /// Returns the text of one section from a coded header/footer string, or an empty string.
        /// The section runs from after the last occurrence of the code up to the next &amp;L,
        /// &amp;C or &amp;R. For "&amp;LA&amp;CB", &amp;L gives "A" and &amp;C gives "B".
        /// </summary>
        private static string GetSection(string type, string value)
        {
            int start = 0;
            int end = 0;
            
            // LastIndexOf means that when a code appears twice, the later section wins. For
            // "&LA&LB" the &L section is "B".
            int i = value.LastIndexOf(type, StringComparison.Ordinal);
            if (i != -1)
            {
                start = i + type.Length;
                end = value.Length;
                for (int j = start; j < value.Length; j++)
                {
                    if (IsSectionCode(value, j))
                    {
                        end = j;
                        break;
                    }
                }
                // An empty section, such as &L in "&L&CB", does not return here. It falls through,
                // and for &L or &R it ends as an empty string.
                if (end > start) 
                    return value.Substring(start, end - start);
            }

            //default:left
            if (type == "&C")
            {
                // For &C only, text before the first code counts as the center section. "Title&RX"
                // gives "Title" for &C, while &L and &R of a code-free string give an empty
                // string.
                int end2 = value.Length;
                for (int j = 0; j < value.Length; j++)
                {
                    if (IsSectionCode(value, j))
                    {
                        end2 = j;
                        break;
                    }
                }
                if (end2 > 0)
                    return value.Substring(0, end2);
            }

            return string.Empty;
        }

        //A formatting code sets text editor state to the specified mode.
        //A format string can contain multiple formatting codes.
        //Strings following the format codes are set to the appropriate alignment or font,
        //until the next code appears.
        private static bool IsSectionCode(string value, int i)
        {
            // A code is '&' followed by an upper-case L, C or R. "&l" does not match. An '&' in
            // the last position is never a code, because the length check stops the look-ahead
            // past the end.
            if (i < value.Length - 1 && value[i] == '&')
                if (value[i + 1] == 'L' || value[i + 1] == 'C' || value[i + 1] == 'R')
                    return true;
            return false;
        }

        /// <summary>
        /// Emits the shape's image as a data string built from shape.av.k.c and shape.av.k.d. The
        /// read side accepts it through its comma and "base64" check. A null shape writes nothing.
        /// </summary>
        private static void WriteImage(string type, CommentShape shape, JsonWriter2 writer)
        {
            if (shape != null)
            {
                writer.WriteProperty(type, ImageDataUris.ToDataUri(shape.av.k.c, shape.av.k.d));
            }
        }

        /// <summary>
        /// Each of the six values is multiplied by 100, so a top margin of 0.75 is written as 75.
        /// ReadMargins divides by 100 through ToInches.
        /// </summary>
        private static void WriteMargins(IPageSetup2 pageSetup, JsonWriter2 writer)
        {
            writer.WritePropertyName(MarginKey);
            writer.WriteStartObject();
            writer.WriteProperty(MarginTopKey, pageSetup.Scaling.c * HundredthsPerInch);
            writer.WriteProperty(MarginBottomKey, pageSetup.Scaling.d * HundredthsPerInch);
            writer.WriteProperty(MarginLeftKey, pageSetup.Scaling.nnv * HundredthsPerInch);
            writer.WriteProperty(MarginRightKey, pageSetup.Scaling.b * HundredthsPerInch);
            writer.WriteProperty(MarginHeaderKey, pageSetup.Scaling.e * HundredthsPerInch);
            writer.WriteProperty(MarginFooterKey, pageSetup.Scaling.f * HundredthsPerInch);
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes width, height and kind. Custom sizes carry their own dimensions, and standard
        /// sizes use dimensions from GetPaperSize.
        /// </summary>
        private static void WritePaperSize(IPageSetup2 pageSetup, JsonWriter2 writer)
        {
            writer.WritePropertyName(PaperSizeKey);
            writer.WriteStartObject();
            //user
            if (pageSetup.PaperSize.nnw == PaperSize.User)
            {
                // For a user-defined size the stored dimensions are multiplied by 100, so 8.5 is
                // written as 850, and kind is written as 0. ReadPaperSize maps kind 0 back to
                // PaperSize.User and divides the dimensions by 100.
                writer.WriteProperty(WidthKey, pageSetup.PaperSize.PaperWidth * HundredthsPerInch);
                writer.WriteProperty(HeightKey, pageSetup.PaperSize.PaperHeight * HundredthsPerInch);
                writer.WriteProperty(KindKey, 0);
            }
            else
            {
                //from upper version, paper size with value greater than 118 is invalid in this version so set it with A4
                if ((int)pageSetup.PaperSize.nnw > 118)
                    pageSetup.PaperSize.nnw = PaperSize.A4;

                // Kinds above 118 are first replaced by A4. This assignment changes the sheet's
                // own setting, not only the output. The width and height returned by GetPaperSize
                // are written as returned, without the factor of 100 used for user sizes.
                var Prop = pageSetup.GetPaperSize(pageSetup.PaperSize.nnw, true);
                writer.WriteProperty(WidthKey, Prop.Width);
                writer.WriteProperty(HeightKey, Prop.Height);
                // The numeric kind lets ReadPaperSize rebuild the enum directly.
                writer.WriteProperty(KindKey, (int)pageSetup.PaperSize.nnw);
            }

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// A null margin value leaves the defaults from ReadPageSetup. Inside the object each key
        /// overwrites one field of the sheet's Scaling object, and missing keys keep their
        /// defaults.
        /// </summary>
        private static void ReadMargins(Worksheet2 sheet, JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.Null)
                return;

            Gradient2 ppr = sheet.PrintSetup.Scaling;
            int level = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case MarginTopKey:
                            reader.abq();
                            // ToInches divides by 100, so 75 becomes 0.75. This reverses
                            // WriteMargins.
                            ppr.c = ToInches(reader.nx);
                            break;
                        case MarginBottomKey:
                            reader.abq();
                            ppr.d = ToInches(reader.nx);
                            break;
                        case MarginLeftKey:
                            reader.abq();
                            ppr.nnv = ToInches(reader.nx);
                            break;
                        case MarginRightKey:
                            reader.abq();
                            ppr.b = ToInches(reader.nx);
                            break;
                        case MarginHeaderKey:
                            reader.abq();
                            ppr.e = ToInches(reader.nx);
                            break;
                        case MarginFooterKey:
                            reader.abq();
                            ppr.f = ToInches(reader.nx);
                            break;
                    }
                }
            }
        }

        //internal double to inches
        private static double ToInches(object x)
        {
            if (x == null)
                return 0;
            else
            {
                if ((x is string) && string.IsNullOrEmpty(x as string))
                    return 0;

                var result = Convert.ToDouble(x, CultureInfo.InvariantCulture) / HundredthsPerInch;
                return result;
            }
        }

        /// <summary>
        /// Updates the sheet's existing SheetPageSetup in place. Width and height are divided by
        /// 100 without a culture argument, so string values are parsed with the current culture.
        /// kind is checked as described below.
        /// </summary>
        private static void ReadPaperSize(Worksheet2 sheet, JsonTokenReader reader)
        {
            SheetPageSetup props = sheet.PrintSetup.PaperSize;
            int level = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case WidthKey:
                            reader.abq();
                            props.PaperWidth = Convert.ToDouble(reader.nx) / HundredthsPerInch;
                            break;
                        case HeightKey:
                            reader.abq();
                            props.PaperHeight = Convert.ToDouble(reader.nx) / HundredthsPerInch;
                            break;
                        case KindKey:
                            reader.abq();
                            // A null kind leaves the current paper size unchanged.
                            if (reader.nx == null)
                                break;
                            int type = Convert.ToInt32(reader.nx);
                            // Kinds above 118 become A4, matching the write side's replacement.
                            // Kind 0 becomes PaperSize.User, and any other value is cast directly,
                            // so 9 becomes (PaperSize)9.
                            if (type > 118)
                            {
                                props.nnw = PaperSize.A4;
                                break;
                            }
                            if (type == 0)
                                props.nnw = PaperSize.User;
                            else
                                props.nnw = (PaperSize)type;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the normal block from the odd-page strings, then an odd copy of it when
        /// DifferentOddEven is set, then the even and first-page blocks. Each inner block is
        /// written only when it has text. The outer object is always emitted, even if it ends up
        /// empty.
        /// </summary>
        private static void WriteHeaderFooter(IPageSetup2 pageSetup, JsonWriter2 writer)
        {
            writer.WritePropertyName(PageHeaderFooterKey);
            writer.WriteStartObject();

            WriteNormalHeaderFooter(pageSetup, writer, NormalKey);

            // The odd block repeats the normal block's content. ReadNormalHeaderFooter discards
            // the odd block once the normal one has already filled the odd-page strings.
            if (pageSetup.Margins.DifferentOddEven)
            {
                WriteNormalHeaderFooter(pageSetup, writer, OddKey);
            }

            WriteEvenHeaderFooter(pageSetup, writer);

            WriteFirstHeaderFooter(pageSetup, writer);

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        //header and footer for all/odd pages
        private static void WriteNormalHeaderFooter(IPageSetup2 pageSetup, JsonWriter2 writer, string name)
        {
            // The named block is written only when OddHeader or OddFooter has text. Each section
            // property appears only when non-empty, so "&LA&CB" writes left "A" and center "B" and
            // no right.
            if (pageSetup.Margins != null)
                if (!string.IsNullOrEmpty(pageSetup.Margins.OddHeader) || !string.IsNullOrEmpty(pageSetup.Margins.OddFooter))
                {
                    writer.WritePropertyName(name);
                    writer.WriteStartObject();

                    if (!string.IsNullOrEmpty(pageSetup.Margins.OddHeader))
                    {
                        writer.WritePropertyName(HeaderKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.OddHeader);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.OddHeader);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.OddHeader);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        // Images are appended to the header object after its text. A null type
                        // gives the plain codes LH, CH and RH.
                        WriteHeaderImages(pageSetup, writer);

                        writer.WriteEndObject(); 
                        writer.WriteEmptyProperty();
                    }

                    if (!string.IsNullOrEmpty(pageSetup.Margins.OddFooter))
                    {
                        writer.WritePropertyName(FooterKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.OddFooter);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.OddFooter);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.OddFooter);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        // Footer images use the plain codes LF, CF and RF.
                        WriteFooterImages(pageSetup, writer);

                        writer.WriteEndObject();
                        writer.WriteEmptyProperty();
                    }

                    writer.WriteEndObject(); 
                    writer.WriteEmptyProperty();
                }
        }

        //header and footer for even pages
        private static void WriteEvenHeaderFooter(IPageSetup2 pageSetup, JsonWriter2 writer)
        {
            // Same layout as the normal block, using the even strings. Images are matched with the
            // EVEN suffix.
            if (pageSetup.Margins != null)
                if (!string.IsNullOrEmpty(pageSetup.Margins.EvenHeader) || !string.IsNullOrEmpty(pageSetup.Margins.EvenFooter))
                {
                    writer.WritePropertyName(EvenKey);
                    writer.WriteStartObject();

                    if (!string.IsNullOrEmpty(pageSetup.Margins.EvenHeader))
                    {
                        writer.WritePropertyName(HeaderKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.EvenHeader);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.EvenHeader);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.EvenHeader);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        // "LH" + "EVEN" gives the name LHEVEN, which ReadHeader produces when
                        // called with type "EVEN".
                        WriteHeaderImages(pageSetup, writer, "EVEN");

                        writer.WriteEndObject();
                        writer.WriteEmptyProperty();
                    }

                    if (!string.IsNullOrEmpty(pageSetup.Margins.EvenFooter))
                    {
                        writer.WritePropertyName(FooterKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.EvenFooter);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.EvenFooter);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.EvenFooter);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        WriteFooterImages(pageSetup, writer, "EVEN");

                        writer.WriteEndObject();
                        writer.WriteEmptyProperty();
                    }

                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }

        }

        //header and footer for first pages
        private static void WriteFirstHeaderFooter(IPageSetup2 pageSetup,  JsonWriter2 writer)
        {
            // Same layout for the first-page strings. Images are matched with the FIRST suffix,
            // for example RFFIRST.
            if (pageSetup.Margins != null)
            {
                if (!string.IsNullOrEmpty(pageSetup.Margins.FirstHeader) || !string.IsNullOrEmpty(pageSetup.Margins.FirstFooter))
                {
                    writer.WritePropertyName(FirstKey);
                    writer.WriteStartObject();

                    if (!string.IsNullOrEmpty(pageSetup.Margins.FirstHeader))
                    {
                        writer.WritePropertyName(HeaderKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.FirstHeader);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.FirstHeader);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.FirstHeader);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        WriteHeaderImages(pageSetup, writer, "FIRST");

                        writer.WriteEndObject(); 
                        writer.WriteEmptyProperty();
                    }

                    if (!string.IsNullOrEmpty(pageSetup.Margins.FirstFooter))
                    {
                        writer.WritePropertyName(FooterKey);
                        writer.WriteStartObject();

                        string left = GetSection("&L", pageSetup.Margins.FirstFooter);
                        if (left != string.Empty)
                        {
                            writer.WriteProperty(LeftKey, left);
                        }

                        string center = GetSection("&C", pageSetup.Margins.FirstFooter);
                        if (center != string.Empty)
                        {
                            writer.WriteProperty(CenterKey, center);
                        }

                        string right = GetSection("&R", pageSetup.Margins.FirstFooter);
                        if (right != string.Empty)
                        {
                            writer.WriteProperty(RightKey, right);
                        }

                        WriteFooterImages(pageSetup, writer, "FIRST");

                        writer.WriteEndObject();
                        writer.WriteEmptyProperty();
                    }

                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
            }
        }

        /// <summary>
        /// Looks through every shape in every GraphicVmlDrawing layer and writes the image of each
        /// shape whose name is the header code plus type. Joining null gives the bare code, so LH
        /// matches when type is null. The image properties land in the header object the caller has
        /// already opened.
        /// </summary>
        private static void WriteHeaderImages(IPageSetup2 pageSetup, JsonWriter2 writer, string type = null)
        {
            if (pageSetup.Footer != null)
            {
                foreach (CommentShape shape in pageSetup.Footer.b.Items.Where(layer => layer.Kind == DrawingKind.GraphicVmlDrawing).SelectMany(layer => layer.Shapes))
                {
                    if (shape.aa.Equals("LH" + type))
                        WriteImage(LeftImageKey, shape, writer);
                    if (shape.aa.Equals("CH" + type))
                        WriteImage(CenterImageKey, shape, writer);
                    if (shape.aa.Equals("RH" + type))
                        WriteImage(RightImageKey, shape, writer);
                }
            }
        }

        /// <summary>
        /// Same as WriteHeaderImages for the footer codes LF, CF and RF.
        /// </summary>
        private static void WriteFooterImages(IPageSetup2 pageSetup, JsonWriter2 writer, string type = null)
        {
            if (pageSetup.Footer != null)
            {
                foreach (CommentShape shape in pageSetup.Footer.b.Items.Where(layer => layer.Kind == DrawingKind.GraphicVmlDrawing).SelectMany(layer => layer.Shapes))
                {
                    if (shape.aa.Equals("LF" + type))
                        WriteImage(LeftImageKey, shape, writer);
                    if (shape.aa.Equals("CF" + type))
                        WriteImage(CenterImageKey, shape, writer);
                    if (shape.aa.Equals("RF" + type))
                        WriteImage(RightImageKey, shape, writer);
                }
            }
        }

        //deserialization for page header/footer
        private static void ReadHeaderFooter(Worksheet2 sheet, JsonTokenReader reader)
        {
            // Sends each known sub-block to its reader in the order it appears. Unknown names are
            // ignored.
            int level = reader.nz;

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case NormalKey:
                            reader.abq();
                            ReadNormalHeaderFooter(sheet, reader, NormalKey);
                            break;
                        case OddKey:
                            reader.abq();
                            ReadNormalHeaderFooter(sheet, reader, OddKey);
                            break;
                        case EvenKey:
                            reader.abq();
                            ReadEvenHeaderFooter(sheet, reader);
                            break;
                        case FirstKey:
                            reader.abq();
                            ReadFirstHeaderFooter(sheet, reader);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        //for all/odd pages
        private static void ReadNormalHeaderFooter(Worksheet2 sheet, JsonTokenReader reader, string type)
        {
            // Relies on ReadPageSetup having installed Margins and the drawing layer at index 0.
            // Images found here are collected locally and become shapes only if the strings are
            // applied below.
            HeaderFooterOptions props = sheet.PrintSetup.Margins;
            DrawingLayer shape = sheet.PrintSetup.Footer.b.e[0];
            Dictionary<string, StreamPart> images = new Dictionary<string, StreamPart>();

            string header = string.Empty;
            string footer = string.Empty;
            int level = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case HeaderKey:
                            reader.abq();
                            // An empty suffix gives the plain codes LH through RF, the same names
                            // the writer matches with a null type.
                            header = ReadHeader(sheet, reader, string.Empty, ref images);
                            break;
                        case FooterKey:
                            reader.abq();
                            footer = ReadFooter(sheet, reader, string.Empty, ref images);
                            break;
                        default:
                            break;
                    }
                }
            }

            //remove all drawings from a page
            if (type.Equals(OddKey) && (!string.IsNullOrEmpty(props.OddFooter) || ! string.IsNullOrEmpty(props.OddHeader)))
            {
                // An odd block is dropped entirely, images included, once the odd strings are
                // already set. The writer emits odd only as a copy of normal, and normal comes
                // first.
                return;
            }
            else if (type.Equals(NormalKey) && ((!string.IsNullOrEmpty(header) || !string.IsNullOrEmpty(footer)))
                    && (shape != null))
            {
                // A normal block with text first removes plain-coded image shapes already in the
                // layer, so that they are not duplicated. Shapes with EVEN or FIRST suffixes do
                // not match and stay. The walk goes backwards so that RemoveAt does not shift
                // indexes still to be visited.
                for (int i = shape.i.Count - 1; i > 0; i--)
                {
                    var tempShape = shape.i[i];
                    if (tempShape.aa.Equals("LH") || tempShape.aa.Equals("CH") || tempShape.aa.Equals("RH") ||
                        tempShape.aa.Equals("LF") || tempShape.aa.Equals("CF") || tempShape.aa.Equals("RF"))
                    {
                        shape.i.RemoveAt(i);
                    }
                }
            }
            else if (string.IsNullOrEmpty(header) && string.IsNullOrEmpty(footer))
            {
                // With no header and no footer text, the existing strings and images are left
                // unchanged.
                return;
            }

            // Either value can be null, because ReadHeader and ReadFooter return null when no
            // section had text.
            props.OddHeader = header;
            props.OddFooter = footer;
            //find back the image to this format string 
            foreach (var image in images)
            {
                // Each collected image becomes a named GraphicVmlDrawing shape, built the same way
                // as the flat-key images in ReadPageSetup. Nothing is added when the layer is
                // null.
                CommentShape shape2 = new CommentShape();
                shape2.aa = image.Key;
                shape2.al = CommentShape.ReadPictureBytes(image.Value.Stream);
                shape2.av.k.d = image.Value.Relationship;
                shape2.ao.n.c = 0;
                shape2.ao.o.c = 0;
                shape2.ac = DrawingKind.GraphicVmlDrawing;
                if (shape != null) 
                    shape.i.Add(shape2);
            }
        }

        //for even pages
        private static void ReadEvenHeaderFooter(Worksheet2 sheet, JsonTokenReader reader)
        {
            // Same collection as ReadNormalHeaderFooter with the EVEN suffix, but without the skip
            // or removal rules. The even strings are always overwritten, even with null.
            HeaderFooterOptions props = sheet.PrintSetup.Margins;
            DrawingLayer shape = sheet.PrintSetup.Footer.b.e[0];
            Dictionary<string, StreamPart> images = new Dictionary<string, StreamPart>();

            string header = string.Empty;
            string footer = string.Empty;
            int level = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case HeaderKey:
                            reader.abq();
                            header = ReadHeader(sheet, reader, "EVEN", ref images);
                            break;
                        case FooterKey:
                            reader.abq();
                            footer = ReadFooter(sheet, reader, "EVEN", ref images);
                            break;
                        default:
                            break;
                    }
                }
            }

            // An even block with no text still resets both even strings to null.
            props.EvenHeader = header;
            props.EvenFooter = footer;
            //find back the image to this format string 
            foreach (var image in images)
            {
                CommentShape shape2 = new CommentShape();
                shape2.aa = image.Key;
                shape2.al = CommentShape.ReadPictureBytes(image.Value.Stream);
                shape2.av.k.d = image.Value.Relationship;
                shape2.ao.n.c = 0;
                shape2.ao.o.c = 0;
                shape2.ac = DrawingKind.GraphicVmlDrawing;
                if (shape != null)
                    shape.i.Add(shape2);
            }

        }

        //for first pages
        private static void ReadFirstHeaderFooter(Worksheet2 sheet, JsonTokenReader reader)
        {
            // Same as ReadEvenHeaderFooter with the FIRST suffix and the first-page strings.
            HeaderFooterOptions props = sheet.PrintSetup.Margins;
            DrawingLayer shape = sheet.PrintSetup.Footer.b.e[0];
            Dictionary<string, StreamPart> images = new Dictionary<string, StreamPart>();

            string header = string.Empty;
            string footer = string.Empty;
            int level = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case HeaderKey:
                            reader.abq();
                            header = ReadHeader(sheet, reader, "FIRST", ref images);
                            break;
                        case FooterKey:
                            reader.abq();
                            footer = ReadFooter(sheet, reader, "FIRST", ref images);
                            break;
                        default:
                            break;
                    }
                }
            }

            props.FirstHeader = header;
            props.FirstFooter = footer;
            //find back the image to this format string 
            foreach (var image in images)
            {
                CommentShape shape2 = new CommentShape();
                shape2.aa = image.Key;
                shape2.al = CommentShape.ReadPictureBytes(image.Value.Stream);
                shape2.av.k.d = image.Value.Relationship;
                shape2.ao.n.c = 0;
                shape2.ao.o.c = 0;
                shape2.ac = DrawingKind.GraphicVmlDrawing;
                if (shape != null) 
                    shape.i.Add(shape2);
            }

        }

        //parse the json to format string for header
        private static string ReadHeader(Worksheet2 sheet, JsonTokenReader reader, string type, ref Dictionary<string, StreamPart> images)
        {
            // Builds a coded header string from left, center and right in the order they appear,
            // so right before left gives "&RX&LY". GetSection still splits this by code. Image
            // keys add to the shared dictionary under the code plus type. The continue statements
            // move on to the next token.
            int level = reader.nz;
            var sb = new StringBuilder();

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case LeftKey:
                            var leftForHeader = reader.abs();
                            if (leftForHeader != string.Empty)
                            {
                                // For example, left "A" then center "B" builds "&LA&CB".
                                sb.Append("&L").Append(leftForHeader);
                            }
                            continue;
                        case CenterKey:
                            var centerForHeader = reader.abs();
                            if (centerForHeader != string.Empty)
                            {
                                sb.Append("&C").Append(centerForHeader);
                            }
                            continue;
                        case RightKey:
                            var rightForHeader = reader.abs();
                            if (rightForHeader != string.Empty)
                            {
                                sb.Append("&R").Append(rightForHeader);
                            }
                            continue;
                        case LeftImageKey:
                            var leftPicture = reader.abs();
                            if (leftPicture != string.Empty)
                            {
                                // Same data-string check as the flat image keys. The name is "LH"
                                // + type, for example LHFIRST, and a repeated key throws from
                                // Dictionary.Add.
                                var index = leftPicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && leftPicture.Contains("base64"))
                                {
                                    var streamForLH = new MemoryStream(Convert.FromBase64String(leftPicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(leftPicture);
                                    images.Add("LH" + type, new StreamPart { Stream = streamForLH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        case CenterImageKey:
                            var centerPicture = reader.abs();
                            if (centerPicture != string.Empty)
                            {
                                var index = centerPicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && centerPicture.Contains("base64"))
                                {
                                    var streamForCH = new MemoryStream(Convert.FromBase64String(centerPicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(centerPicture);
                                    images.Add("CH" + type, new StreamPart { Stream = streamForCH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        case RightImageKey:
                            var rightPictrue = reader.abs();
                            if (rightPictrue != string.Empty)
                            {
                                var index = rightPictrue.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && rightPictrue.Contains("base64"))
                                {
                                    var streamForRH = new MemoryStream(Convert.FromBase64String(rightPictrue.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(rightPictrue);
                                    images.Add("RH" + type, new StreamPart { Stream = streamForRH, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        default:
                            continue;
                    }
                }
            }

            // Returns null rather than an empty string when nothing was appended. Callers test the
            // result with string.IsNullOrEmpty.
            if (sb.Length > 0)
                return sb.ToString();

            return null;
        }

        //parse the json to format string for footer
        private static string ReadFooter(Worksheet2 sheet, JsonTokenReader reader, string type, ref Dictionary<string, StreamPart> images)
        {
            // Mirror of ReadHeader for footers. Image names use the LF, CF and RF codes plus type.
            int level = reader.nz;
            var sb = new StringBuilder();

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && level == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case LeftKey:
                            var leftForFooter = reader.abs();
                            if (leftForFooter != string.Empty)
                            {
                                sb.Append("&L").Append(leftForFooter);
                            }
                            continue;
                        case CenterKey:
                            var centerForFooter = reader.abs();
                            if (centerForFooter != string.Empty)
                            {
                                sb.Append("&C").Append(centerForFooter);
                            }
                            continue;
                        case RightKey:
                            var rightForFooter = reader.abs();
                            if (rightForFooter != string.Empty)
                            {
                                sb.Append("&R").Append(rightForFooter);
                            }
                            continue;
                        case LeftImageKey:
                            var leftPicture = reader.abs();
                            if (leftPicture != string.Empty)
                            {
                                var index = leftPicture.LastIndexOf(",", StringComparison.Ordinal);
                                // The name is "LF" + type, so a footer in an even block gives
                                // LFEVEN.
                                if (index != -1 && leftPicture.Contains("base64"))
                                {
                                    var streamForLF = new MemoryStream(Convert.FromBase64String(leftPicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(leftPicture);
                                    images.Add("LF" + type, new StreamPart { Stream = streamForLF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        case CenterImageKey:
                            var centerPicture = reader.abs();
                            if (centerPicture != string.Empty)
                            {
                                var index = centerPicture.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && centerPicture.Contains("base64"))
                                {
                                    var streamForCF = new MemoryStream(Convert.FromBase64String(centerPicture.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(centerPicture);
                                    images.Add("CF" + type, new StreamPart { Stream = streamForCF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        case RightImageKey:
                            var rightPictrue = reader.abs();
                            if (rightPictrue != string.Empty)
                            {
                                var index = rightPictrue.LastIndexOf(",", StringComparison.Ordinal);
                                if (index != -1 && rightPictrue.Contains("base64"))
                                {
                                    var streamForRF = new MemoryStream(Convert.FromBase64String(rightPictrue.Substring(index + 1)));
                                    var format = StyleConverter3.GetImageFormat(rightPictrue);
                                    images.Add("RF" + type, new StreamPart { Stream = streamForRF, Relationship = format });
                                }
                                else
                                {
                                    //invalid image
                                    continue;
                                }
                            }
                            continue;
                        default:
                            continue;
                    }
                }
            }
            
            if (sb.Length > 0)
                return sb.ToString();
            
            return null;
        }

        #endregion

        /// <summary>
        /// Some texts repeat: "header", "footer", "left" and "right" are used both as margin keys
        /// and as header/footer keys. They are matched in different switch statements, in
        /// ReadMargins and in ReadHeader or ReadFooter, so the enclosing object decides their
        /// meaning. Putting two of them in one switch would not compile, because the case labels
        /// would be duplicates.
        /// </summary>
        private const string
            PrintInfoKey = "printInfo",

            BestFitRowsKey = "bestFitRows",
            BestFitColumnsKey = "bestFitColumns",
            ColumnStartKey = "columnStart",
            ColumnEndKey = "columnEnd",
            RowStartKey = "rowStart",
            RowEndKey = "rowEnd",
            RepeatColumnStartKey = "repeatColumnStart",
            RepeatColumnEndKey = "repeatColumnEnd",
            RepeatRowStartKey = "repeatRowStart",
            RepeatRowEndKey = "repeatRowEnd",
            ShowBorderKey = "showBorder",
            ShowGridLineKey = "showGridLine",
            ShowColumnHeaderKey = "showColumnHeader",
            ShowRowHeaderKey = "showRowHeader",
            UseMaxKey = "useMax",
            CenteringKey = "centering",
            FirstPageNumberKey = "firstPageNumber",
            HeaderLeftKey = "headerLeft",
            HeaderCenterKey = "headerCenter",
            HeaderRightKey = "headerRight",
            FooterLeftKey = "footerLeft",
            FooterCenterKey = "footerCenter",
            FooterRightKey = "footerRight",
            HeaderLeftImageKey = "headerLeftImage",
            HeaderCenterImageKey = "headerCenterImage",
            HeaderRightImageKey = "headerRightImage",
            FooterLeftImageKey = "footerLeftImage",
            FooterCenterImageKey = "footerCenterImage",
            FooterRightImageKey = "footerRightImage",
            MarginKey = "margin",
            MarginTopKey = "top",
            MarginBottomKey = "bottom",
            MarginLeftKey = "left",
            MarginRightKey = "right",
            MarginHeaderKey = "header",
            MarginFooterKey = "footer",
            OrientationKey = "orientation",
            PageRangeKey = "pageRange",
            PageOrderKey = "pageOrder",
            BlackAndWhiteKey = "blackAndWhite",
            ZoomFactorKey = "zoomFactor",
            FitPagesTallKey = "fitPagesTall",
            FitPagesWideKey = "fitPagesWide",
            PaperSizeKey = "paperSize",
            WidthKey = "width",
            HeightKey = "height",
            KindKey = "kind",
            NormalKey = "normal",
            FirstKey = "first",
            OddKey = "odd",
            EvenKey = "even",
            HeaderKey = "header",
            FooterKey = "footer",
            LeftKey = "left",
            RightKey = "right",
            CenterKey = "center",
            LeftImageKey = "leftImage",
            RightImageKey = "rightImage",
            CenterImageKey = "centerImage",
            PageHeaderFooterKey = "pageHeaderFooter",
            DifferentFirstPageKey = "differentFirstPage",
            DifferentOddAndEvenPagesKey = "differentOddAndEvenPages";
        /// <summary>
        /// Scale factor used for margins, user paper dimensions and zoom. Stored values are
        /// multiplied by it on write and divided by it on read: 0.75 inch is written as 75, and a
        /// Scale of 150 is written as 1.5.
        /// </summary>
        private const double HundredthsPerInch = 100d;
    }


}
