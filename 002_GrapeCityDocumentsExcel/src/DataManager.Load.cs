/*
 * Loads a spreadsheet package from a stream into a SpreadsheetDocument, reading its parts in a
 * fixed order that the import option flags switch on or off. Rich values are resolved only after
 * rich data, metadata and the feature property bag are read, because they index into the tables
 * those loaders fill. Two collections created in WriteWorkbook are filled while worksheets load
 * and are read later by the external link and picture loaders. After worksheets load, cell formats
 * whose t flag is set become checkbox styles on the ranges that use them, and those formats are
 * then re-registered with u set to -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal static class WorkbookPartWriter
    {
        /// <summary>
        /// Resolved from AppContext.d.q on each access; because of the as cast it is null when that
        /// object does not implement IPackageOpener.
        /// </summary>
        public static IPackageOpener PackageOpener => AppContext.d.q as IPackageOpener;

        /// <summary>
        /// 構造体をストリームから取得します。
        /// </summary>
        /// <param name="book">ブック構造体</param>
        /// <param name="inputStream">入力ストリーム</param>
        /// <param name="format">Openフォーマット</param>
        /// <param name="useProgressMonitor">進行状態監視を使用するか</param>
        internal static void WriteWorkbook(SpreadsheetDocument book, Stream inputStream, ImportOptions format, bool useProgressMonitor)
        {
            // The package stays open for the whole load and is disposed on every exit, including
            // the license early return.
            using (IPackage zipArchive = PackageOpener.OpenPackage(inputStream, FileAccessMode.Read, true))
            {
                // When the license check count is exhausted nothing is read, and the book is left
                // as the caller passed it.
                if (LicenseManager.Instance.IsCheckCountExhausted)
                {
                    return;
                }

                // SharedPartsLoader.a runs before any other part is read and is the only loader
                // that also receives the raw stream.
                SharedPartsLoader.a(zipArchive, inputStream, book);

                // Theme and font parts are read only when styles are imported; ApplyCheckBoxStyles
                // later reads the same Events.sr style table.
                if (format.IncludesStyle)
                {
                    // theme
                    ThemeXmlReader.LoadTheme(zipArchive, book.Events.WorkbookTheme);

                    FontReader.a(zipArchive, book.Events.sr, book.Culture);
                }

                RichDataLoader.LoadRichData(zipArchive, book);

                MetadataXmlReader.ReadMetadataPart(zipArchive, book);

                FeaturePropertyBagLoader.LoadFeaturePropertyBag(zipArchive, book);

                // Must follow the three loaders above, since it indexes into Renderer.d and the
                // Protection.u tables they fill.
                ResolveRichValues(book);

                if (format.IncludesData)
                {
                    SharedStringsReader.LoadSharedStrings(zipArchive, book.FormulaContext, book.Defaults, book.Layout);
                }

                if (format.IsNoFlag)
                {
                    // Package-model parts, and later custom XML, connections, images,
                    // SharedPartsLoader.b and document properties, are read only when IsNoFlag is
                    // set.
                    PackageModelReader.ReadPackage(zipArchive, book, useProgressMonitor);
                }

                PersonListReader.ReadPersons(zipArchive, book);

                // Filled by LoadWorkbook and consumed by LoadExternalLinks, so the external link
                // step depends on worksheets having loaded first.
                var vbaAttachedSheetIds = new List<string>();

                // Filled by LoadWorkbook and handed to LoadImages further down.
                var workbookResourceKeys = new Dictionary<object, string>();

                // worksheet
                WorkbookLoader.LoadWorkbook(zipArchive, book, format, vbaAttachedSheetIds, workbookResourceKeys);

                // Runs after LoadWorkbook because it needs each sheet's loaded style maps and bool
                // cells.
                ApplyCheckBoxStyles(book);

                // With XlsxOpenOptions.DoNotAutoFitAfterOpened off (Merge), every sheet fits its rows and columns to their contents.
                foreach (var t in book.Worksheets2)
                {
                    t.AutoFitRowsOnLayout = t.AutoFitColumnsOnLayout = !format.Merge;
                }

                if (format.IsNoFlag)
                {
                    CustomXmlPartLoader.LoadCustomXmlParts(zipArchive, book);

                    ConnectionsPartLoader.LoadConnections(zipArchive, book);

                    PictureLoader.LoadImages(zipArchive, book, workbookResourceKeys);

                    SharedPartsLoader.b(zipArchive, book);
                }

                if (format.IncludesFormulas)
                {
                    ExternalLinkLoader.LoadExternalLinks(zipArchive, book, vbaAttachedSheetIds);

                    foreach (var t in book.Worksheets2)
                    {
                        // Table column formulas are parsed after external links load, and only
                        // when formulas are imported.
                        t.Tables.ParseColumnFormulas();
                    }
                }

                if (format.IsNoFlag)
                {
                    DocumentPropertiesLoader.LoadDocumentProperties(zipArchive, book);
                }

                // Loader state is cleared unless KeepSource is requested or CellMap.ee is set.
                if (!format.KeepSource && !book.CellMap.ee)
                {
                    book.ClearState();
                }
            }
        }

        /// <summary>
        /// Resolves every entry of Renderer.f and stores the results in Renderer.g in the same
        /// order, so g[i] belongs to f[i], nulls included; each result is also passed to
        /// Protection.da.AddValue with 1. Nothing happens when f is empty or the jhk table is
        /// missing.
        /// </summary>
        private static void ResolveRichValues(SpreadsheetDocument book)
        {
            if (book.Renderer == null || book.Renderer.f == null || book.Renderer.f.Count == 0)
            {
                return;
            }

            if (book.Protection == null || book.Protection.u == null || book.Protection.u.jhk == null)
            {
                return;
            }

            List<object> results = new List<object>();

            foreach (var v in book.Renderer.f)
            {
                var result = ResolveRichValue(book, v);
                results.Add(result);
                book.Protection.da.AddValue(result, 1);
            }

            book.Renderer.g = results;
        }

        /// <summary>
        /// Follows a chain of indexes: FirstIndex is one-based into Renderer.d (FirstIndex 1 reads
        /// d[0]), LastIndex picks the entry, the entry's Value picks a jhk record, and that
        /// record's Row picks the structure whose jhs type decides the result.
        /// </summary>
        private static object ResolveRichValue(SpreadsheetDocument book, RangeBounds cell)
        {
            var rec = book.Renderer.d[cell.FirstIndex - 1] as RichValueMetadata2;
            // A record of any other type yields null.
            if (rec == null)
            {
                return null;
            }
            var v = rec.Entries[cell.LastIndex];
            var rel = book.Protection.u.jhk[v.Value];
            var structure = book.Protection.u.jhl[rel.Row];

            if (structure.jhs == "_error")
            {
                return CreateError(rel, structure);
            }

            if (structure.jhs == "_webimage")
            {
                return CreateWebImage(rel, structure);
            }

            if (structure.jhs == "_localImage")
            {
                return CreateLocalImage(rel, structure);
            }

            // Structure types other than the three handled yield null.
            return null;
        }

        /// <summary>
        /// Key names in structure.jht and values in rel.Values are matched by position, so the
        /// value for key i is rel.Values[i]. Unlisted keys are ignored and absent ones leave the
        /// field at its default; a non-numeric value for an integer key makes Convert.ToInt32
        /// throw.
        /// </summary>
        private static object CreateLocalImage(RowRecord rel, RichValueStructure structure)
        {
            var localImage = new KeyedValue();
            for (int i = 0; i < structure.jht.Count; i++)
            {
                switch (structure.jht[i].a)
                {
                    case "_rvRel:LocalImageIdentifier":
                        localImage.Id = Convert.ToInt32(rel.Values[i]);
                        break;
                    case "CalcOrigin":
                        localImage.Rank = Convert.ToInt32(rel.Values[i]);
                        break;
                    case "Text":
                        localImage.Name = rel.Values[i];
                        break;
                }
            }
            return localImage;
        }

        /// <summary>
        /// Uses the same positional key and value pairing as CreateLocalImage; ComputedImage is
        /// read as a boolean through FontMetrics.IsTrueString.
        /// </summary>
        private static object CreateWebImage(RowRecord rel, RichValueStructure structure)
        {
            var webImage = new ItemProperties();

            for (int i = 0; i < structure.jht.Count; i++)
            {
                switch (structure.jht[i].a)
                {
                    case "WebImageIdentifier":
                        webImage.Index = Convert.ToInt32(rel.Values[i]);
                        break;
                    case "CalcOrigin":
                        webImage.Version = Convert.ToInt32(rel.Values[i]);
                        break;
                    case "ComputedImage":
                        webImage.IsActive = FontMetrics.IsTrueString(rel.Values[i]);
                        break;
                    case "ImageSizing":
                        webImage.Priority = Convert.ToInt32(rel.Values[i]);
                        break;
                    case "Text":
                        webImage.Label = rel.Values[i];
                        break;
                }
            }
            return webImage;
        }

        /// <summary>
        /// Finds the first errorType key and maps its string value to a CalcError, for example "13"
        /// gives CalcError.Calc; a missing key or an unlisted code gives null.
        /// </summary>
        private static object CreateError(RowRecord rel, RichValueStructure structure)
        {
            int errorTypeIndex = -1;
            for (int i = 0; i < structure.jht.Count; i++)
            {
                if (structure.jht[i].a == "errorType")
                {
                    errorTypeIndex = i;
                    break;
                }
            }

            if (errorTypeIndex == -1)
            {
                return null;
            }

            if (rel.Values[errorTypeIndex] == "8")
            {
                return CalcError.Spill;
            }

            if (rel.Values[errorTypeIndex] == "13")
            {
                return CalcError.Calc;
            }

            if (rel.Values[errorTypeIndex] == "15")
            {
                return CalcError.Busy;
            }

            if (rel.Values[errorTypeIndex] == "10")
            {
                return CalcError.Blocked;
            }

            if (rel.Values[errorTypeIndex] == "9")
            {
                return CalcError.Connect;
            }
            return null;
        }

        /// <summary>
        /// Indexes of formats with t set are gathered first; when there are none the workbook is
        /// left unchanged.
        /// </summary>
        private static void ApplyCheckBoxStyles(SpreadsheetDocument book)
        {
            var definedNames = book.Events.sr;
            var items = definedNames.Styles;
            if (items == null)
            {
                return;
            }

            var indices = new HashSet<int>();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].t)
                {
                    indices.Add(i);
                }
            }

            if (indices.Count == 0)
            {
                return;
            }

            // The two templates differ only in IsThreeState and are shared by the ranges of every
            // sheet.
            var controlOnFalse = CreateCheckBox2013ControlProperties(false);
            var controlOnTrue = CreateCheckBox2013ControlProperties(true);

            foreach (var sheet in book.Worksheets2)
            {
                // Cell-level pass: entries of amr whose Key is a flagged format index add their
                // ranges to CellTypes.e; it is skipped when amr is null or its l flag is set.
                var dns = sheet.Charts.amr();
                if (dns != null && !dns.l)
                {
                    foreach (var item in dns.ay())
                    {
                        if (indices.Contains(item.Key))
                        {
                            AddCheckBox(sheet, item.Value.ac(), sheet.CellTypes.e, controlOnFalse, controlOnTrue);
                        }
                    }
                }

                // Runs whose ivb is a flagged index are merged into one CalcOperand, and only a
                // non-empty result (j false) is passed on to CellTypes.f.
                var dnsb = sheet.Charts.amt();
                if (dnsb != null && dnsb.RunCount > 0)
                {
                    var pr = new CalcOperand();
                    foreach (var item in dnsb)
                    {
                        if (indices.Contains(item.ivb))
                        {
                            pr.o(new CellRange5(item.iuz, 0, item.d, 1));
                        }
                    }

                    if (!pr.j)
                    {
                        AddCheckBox(sheet, pr.ac(), sheet.CellTypes.f, controlOnFalse, controlOnTrue);
                    }
                }

                var dnsr = sheet.Charts.ams();
                if (dnsr != null && dnsr.RunCount > 0)
                {
                    var pr = new CalcOperand();
                    foreach (var item in dnsr)
                    {
                        if (indices.Contains(item.ivb))
                        {
                            // Mirrors the pass above with iuz and d in swapped argument positions,
                            // and writes to CellTypes.g.
                            pr.o(new CellRange5(0, item.iuz, 1, item.d));
                        }
                    }

                    if (!pr.j)
                    {
                        AddCheckBox(sheet, pr.ac(), sheet.CellTypes.g, controlOnFalse, controlOnTrue);
                    }
                }
            }
            // Each flagged format's lookup entry is released before u changes and registered again
            // after, so the lookup is rebuilt from the updated format instead of keeping the old
            // entry.
            var uwb = (StyleSheet)definedNames;
            foreach (var index in indices)
            {
                uwb.ReleaseCellFormatLookup(index);
                items[index].u = -1;
                uwb.RegisterCellFormatLookup(index);
            }
        }

        /// <summary>
        /// Builds a checkbox style template; the argument sets only IsThreeState, and every other
        /// field is fixed.
        /// </summary>
        private static AutoIo.Styles.CellStyle CreateCheckBox2013ControlProperties(bool v)
        {
            var result = new AutoIo.Styles.CellStyle()
            {
                bh = "5",
                BoxSize = new BoxSizeInfo()
                {
                    d = "auto"
                },
                Mode = "modern",
                HitTestMode = "checkbox",
                TextEditable = false,
                ThreeStateChecked = false,
                IsThreeState = v
            };
            return result;
        }

        /// <summary>
        /// Splits the target ranges in two: SplitToList(sheet, list) gives the part that receives
        /// controlOnFalse, and the rest of list, found by subtraction, receives controlOnTrue. A
        /// null or empty address list adds nothing.
        /// </summary>
        private static void AddCheckBox(Worksheet2 sheet, IEnumerable<CellRange5> addresses, CellGrid2<AutoIo.Styles.CellStyle> props, AutoIo.Styles.CellStyle controlOnFalse, AutoIo.Styles.CellStyle controlOnTrue)
        {
            var list = addresses?.ToList();
            if (list == null || list.Count == 0)
            {
                return;
            }

            var offAddresses = SplitToList(sheet, list).ToList();
            if (offAddresses.Count > 0)
            {
                props.Add(offAddresses, controlOnFalse);
            }

            var onAddresses = SplitToList(list, offAddresses).ToList();
            if (onAddresses.Count > 0)
            {
                props.Add(onAddresses, controlOnTrue);
            }
        }

        /// <summary>
        /// Starts from the set returned by ChartObjects.s().av(), adds every range FindValueRanges
        /// reports for the addresses with true, then applies p with the requested addresses before
        /// returning the ranges.
        /// </summary>
        private static IEnumerable<CellRange5> SplitToList(Worksheet2 sheet, IEnumerable<CellRange5> addresses)
        {
            var sr = sheet.ChartObjects.s().av();
            foreach (var range in sheet.BoolCells.e.FindValueRanges(addresses, true))
            {
                sr.o(range);
            }
            sr.p(CreateSet(addresses));
            return sr.ac();
        }

        /// <summary>
        /// Set difference: each target range is subtracted from the union of the addresses, so
        /// A1:A5 minus A2:A3 leaves A1 and A4:A5.
        /// </summary>
        private static IEnumerable<CellRange5> SplitToList(IEnumerable<CellRange5> addresses, IEnumerable<CellRange5> target)
        {
            var sr = CreateSet(addresses);
            foreach (var range in target)
            {
                sr.SubtractRange(range);
            }
            return sr.ac();
        }

        /// <summary>
        /// Merges the ranges one by one into a fresh CalcOperand through o.
        /// </summary>
        private static CalcOperand CreateSet(IEnumerable<CellRange5> addresses)
        {
            var sr = new CalcOperand();
            foreach (var range in addresses)
            {
                sr.o(range);
            }
            return sr;
        }
    }
}
