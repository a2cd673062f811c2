/*
 * Turns a sheet's layered style indexes into flat formats, then writes them onto a sheet.
 * ApplyStyles first resolves the sheet's default format, then processes column, row and cell
 * regions. Each distinct result goes into Context.Host.Converters, and the writer records which
 * index covers which columns, rows or cell ranges. Column and row results are also merged into a
 * sheet-local store (_tableStyleAssemble with _tableStyleIndices), so each cell region keeps only
 * what differs from the format beneath it. WriteStyles later reads the recorded indexes back
 * through CurrentStyles and applies cell types, data formats and style records to the writer's
 * owning sheet. SetDefStyleId must run before the other passes, because they read the
 * ResolvedStyle and table-style fields it creates.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 写Styles
    /// </summary>
    internal class SheetStyleWriter
    {
        /// <summary>
        /// Filled on first read of CurrentStyles from Context.Host.Converters. The Write*Xfs passes
        /// add their formats to that same collection, so the indexes in the range fields resolve
        /// here.
        /// </summary>
        private StyleCollection _styleAssemble;
        private StyleContext _workbookContext;
        /// <summary>
        /// When set, its numberFormat and data members replace the target sheet's CellTypes.d and
        /// CellStyles.d at the start of WriteStyles.
        /// </summary>
        public StyleReference ColorOverrides;
        /// <summary>
        /// The sheet's default format, made by SetDefStyleId. Column and cell formats are filtered
        /// against it, and a region whose format matches it is not recorded.
        /// </summary>
        public CellFormat ResolvedStyle;
        /// <summary>
        /// Cell ranges paired with indexes into CurrentStyles. WriteCellValues assigns it on every
        /// run, even when no range was produced.
        /// </summary>
        public RangeMap<int> CellStyleRanges;
        /// <summary>
        /// Runs of rows paired with CurrentStyles indexes. WriteRowXfs leaves it unchanged when it
        /// produced no run, so WriteStyles then skips rows.
        /// </summary>
        public AnchorCollection<int> RowStyleRanges;
        /// <summary>
        /// Runs of columns paired with CurrentStyles indexes. It is set only when WriteColXfs
        /// recorded at least one run.
        /// </summary>
        public AnchorCollection<int> ColumnStyleRanges;
        /// <summary>
        /// Gives every cell of the grid an index into _tableStyleAssemble. It starts from the
        /// resolved default and is rewritten by ApplyToArea as column and row formats are merged
        /// in.
        /// </summary>
        private RangeMap<int> _tableStyleIndices;
        /// <summary>
        /// Sheet-local format store, created anew by each SetDefStyleId call. WriteStyles never
        /// reads it, so its indexes serve only the comparisons in WriteCellValues.
        /// </summary>
        private StyleCollection _tableStyleAssemble;
        public StyleContext Context => _workbookContext;

        public StyleCollection CurrentStyles
        {
            get
            {
                // The lookup runs only while the field is null; later reads return the cached
                // collection.
                if (_styleAssemble == null)
                {
                    _styleAssemble = Context.Host.Converters;
                }
                return _styleAssemble;
            }
        }

        /// <summary>
        /// -1 means no style. WriteStyles touches the sheet's DataProvider only when this holds
        /// another value.
        /// </summary>
        public int PendingIndex = -1;

        /// <summary>
        /// The sheet's hidden row and column style (a JSON sheet's reportLossless.hiddenRowColStyle):
        /// the same index as PendingIndex, which WriteStyles lays on the sheet.
        /// </summary>
        public int HiddenRowColumnStyleIndex
        {
            get { return PendingIndex; }
            set { PendingIndex = value; }
        }

        /// <summary>
        /// The sheet's default, row header and column header style indexes as the sheet part gave
        /// them (-1 when it gave none); the loader hands them over with the hidden row and column
        /// style once the part is read.
        /// </summary>
        public int DefaultStyleIndex { get; set; } = -1;

        public int RowHeaderStyleIndex { get; set; } = -1;

        public int ColumnHeaderStyleIndex { get; set; } = -1;

        /// <summary>
        /// The writer keeps the whole context, so Host and Workbook are read through Context on
        /// every use.
        /// </summary>
        public SheetStyleWriter(StyleContext workbook)
        {
            _workbookContext = workbook;
        }

        #region Filter
        /// <summary>
        /// Strips from source, in place, every top-level property equal to the one it is compared
        /// with, leaving only what source adds or changes. XfIdProperty is never removed here.
        /// Inside a table area NumberFormat and Alignment are also kept, and Font, Fill and Border
        /// are compared with defaultStyle instead of target. defaultStyle is read only when
        /// inTableArea is true. Example: outside a table, source {Font F, Fill X, XfId 3} against
        /// target {Font F} loses Font and keeps Fill and XfId, a count of 2.
        /// </summary>
        private void Filter(bool inTableArea, PropertyBag source, PropertyBag target, PropertyBag defaultStyle)
        {
            var l_delKeys = new List<PropertyKey>();
            foreach (var item in source.Properties)
            {
                if (item.Key == CellFormat.XfIdProperty)
                {
                    continue;
                }
                if ((inTableArea) &&
                    (item.Key == CellFormat.NumberFormatProperty || item.Key == CellFormat.AlignmentProperty)
                    )
                {
                    continue;
                }
                PropertyBag l_cList = target;
                if (inTableArea)
                {
                    if ((item.Key == CellFormat.FontProperty) || (item.Key == CellFormat.FillProperty) || (item.Key == CellFormat.BorderProperty))
                    {
                        l_cList = defaultStyle;
                    }
                }
                object l_v;
                // A key missing from the compared bag leaves l_v null, so the property is dropped
                // only when its own value is null too.
                l_cList.Properties.TryGetValue(item.Key, out l_v);
                var l_isEqual = false;
                // For the fill key, two BorderInfo values also count as equal when both have a
                // equal to FillPatternKind.None and b and c null, even if object.Equals would say
                // otherwise.
                if (item.Key == CellFormat.FillProperty)
                {
                    var l_sv = item.Value as BorderInfo;
                    if (l_sv != null)
                    {
                        var l_tv = l_v as BorderInfo;
                        if (l_tv != null && l_sv.a == FillPatternKind.None && l_tv.a == FillPatternKind.None && l_sv.b == null && l_sv.c == null && l_tv.b == null && l_tv.c == null)
                        {
                            l_isEqual = true;
                        }
                    }
                }
                if (l_isEqual || object.Equals(item.Value, l_v))
                {
                    l_delKeys.Add(item.Key);
                }
                else
                {
                    // Unequal nested bags of the same runtime type are filtered property by
                    // property, unless the source bag is ReplaceOnMerge, in which case it is kept
                    // whole. A nested bag left with no properties is then removed from its parent.
                    var l_sourceSubL = item.Value as PropertyBag;
                    if (l_sourceSubL != null)
                    {
                        var l_targetSubL = l_v as PropertyBag;
                        if (l_targetSubL != null && (item.Value.GetType() == l_v.GetType()) && !l_sourceSubL.ReplaceOnMerge)//非重新定义的块
                        {
                            // The recursion compares only against the nested target bag, so the
                            // defaultStyle substitution never reaches nested levels.
                            Filter(inTableArea, l_sourceSubL, l_targetSubL);
                            if (l_sourceSubL.Properties.Count == 0)
                            {
                                l_delKeys.Add(item.Key);
                            }
                        }
                    }
                }
            }
            // Removal waits until after the loop because changing source.Properties while enumerating it
            // would throw. source.InvalidateCache() is called after each removal.
            foreach (var item in l_delKeys)
            {
                source.Properties.Remove(item);
                source.InvalidateCache();
            }
        }


        /// <summary>
        /// Nested counterpart of the four-argument Filter. Equal properties are removed by
        /// comparing against target only, and XfId and table-area keys get no exceptions apart from
        /// the format-code rule below. Recursion also stops when the target bag is ReplaceOnMerge.
        /// </summary>
        private void Filter(bool inTableArea, PropertyBag source, PropertyBag target)
        {
            var l_delKeys = new List<PropertyKey>();
            foreach (var item in source.Properties)
            {
                // A number format's code is kept outside table areas, and kept anywhere when its
                // string value contains ':'; only otherwise is it compared and maybe dropped.
                if (item.Key == NumberFormatStyle.FormatCodeProperty)
                {
                    if ((item.Value is string l_s && l_s.Contains(':')) || !inTableArea)
                    {
                        continue;
                    }
                }
                object l_v = null;
                target.Properties.TryGetValue(item.Key, out l_v);
                if (object.Equals(item.Value, l_v))
                {
                    l_delKeys.Add(item.Key);
                }
                else
                {
                    var l_sourceSubL = item.Value as PropertyBag;
                    if (l_sourceSubL != null)
                    {
                        var l_targetSubL = l_v as PropertyBag;
                        if (l_targetSubL != null && (item.Value.GetType() == l_v.GetType()) && !l_sourceSubL.ReplaceOnMerge && !l_targetSubL.ReplaceOnMerge)//非重新定义的块
                        {
                            Filter(inTableArea, l_sourceSubL, l_targetSubL);
                            if (l_sourceSubL.Properties.Count == 0)
                            {
                                l_delKeys.Add(item.Key);
                            }
                        }
                    }
                }
            }
            // Removal is deferred past the enumeration for the same reason as in the other
            // overload.
            foreach (var item in l_delKeys)
            {
                source.Properties.Remove(item);
                source.InvalidateCache();
            }
        }
        #endregion

        /// <summary>
        /// The order matters. SetDefStyleId creates ResolvedStyle and the table-style fields the
        /// other passes read. Columns are merged into _tableStyleIndices before rows, so row
        /// formats land on top of column formats. WriteCellValues runs last, so it can compare each
        /// cell region with the merged column and row format beneath it.
        /// </summary>
        public void ApplyStyles(WorkbookExportContext stylePara, SheetModel workSheet)
        {
            SetDefStyleId(stylePara, workSheet);//页面默认单元格样式
            WriteColXfs(stylePara, workSheet);
            WriteRowXfs(stylePara, workSheet);
            WriteCellValues(stylePara, workSheet);
        }

        #region 页面默认单元格样式
        /// <summary>
        /// Resolves the layout entry at index 0, together with the workbook's CellTypes.d and
        /// CellStyles.d, into ResolvedStyle. It then starts a new sheet-local store holding only
        /// that format and passes its index for the whole 1048576 by 16384 grid to
        /// _tableStyleIndices. Calling it again discards any merges made by earlier passes.
        /// </summary>
        private void SetDefStyleId(WorkbookExportContext stylePara, SheetModel worksheet)
        {
            var l_workbookStyle = worksheet.Layout;
            CellFormat4 l_contextStyle = l_workbookStyle.apf(0);
            l_contextStyle.Normalize();

            ResolvedStyle = Context.Host.ToFormatSpec(stylePara, l_contextStyle, Context.Workbook.CellTypes.d, Context.Workbook.CellStyles.d, false);

            _tableStyleAssemble = new StyleCollection();
            var l_index = _tableStyleAssemble.AddFormat(ResolvedStyle);

            _tableStyleIndices = new RangeMap<int>();
            _tableStyleIndices.ac(new CellRange5(0, 0, 1048576, 16384), l_index);
        }
        /// <summary>
        /// Gives the passed format an empty AlignmentInfo when it has none, then normalizes it. The
        /// object is changed in place.
        /// </summary>
        private void lInitStyle(CellFormat4 styleContext)
        {
            if (styleContext.Alignment == null)
            {
                styleContext.Alignment = new AlignmentInfo();
            }
            styleContext.Normalize();
        }

        #endregion

        #region 单个列单元格样式
        /// <summary>
        /// Builds one key per column from three layers: layout index, CellTypes index and
        /// CellStyles index. Each layer is a one-row map where -1 means unset, and RangeMapOverlay
        /// groups columns whose triple matches.
        /// </summary>
        private void WriteColXfs(WorkbookExportContext stylePara, SheetModel worksheet)
        {
            // Three layers are added below. The loop reads Values[0], Values[1] and Values[2] of
            // each region key as the layout index, the CellTypes.g index and the CellStyles.g
            // index, in the order they are added.
            var l_rangeStyle = new RangeMapOverlay<int>();
            #region 得到独立于Row及Col的单元格的样式id
            var l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1, 16384), -1);
            // Each block's iuz, d and ivb go into the column start, column count and value
            // positions of the first layer.
            AnchorCollection<int> l_contextColStyle = worksheet.GetIndexRanges();
            if (l_contextColStyle != null)
            {
                foreach (RangeEntry<int> block in l_contextColStyle)
                {
                    l_convertMap.ac(new CellRange5(0, block.iuz, 1, block.d), block.ivb);
                }
            }
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1, 16384), -1);
            if (Context.Workbook.CellTypes.g.Model != null)
            {
                RangeMap<int> l_contextXfsConvertMap = Context.Workbook.CellTypes.g.Model.au();
                l_contextXfsConvertMap.ah(new CellRange5(0, 0, 1, 16384));//Col上仅一个可签出值
                l_convertMap.z(l_contextXfsConvertMap);
            }
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1, 16384), -1);
            if (Context.Workbook.CellStyles.g.Model != null)
            {
                RangeMap<int> l_contextDxfsConvertMap = Context.Workbook.CellStyles.g.Model.au();
                l_contextDxfsConvertMap.ah(new CellRange5(0, 0, 1, 16384));//Col上仅一个可签出值
                l_convertMap.z(l_contextDxfsConvertMap);
            }
            l_rangeStyle.Add(l_convertMap);
            #endregion
            AnchorCollection<int> l_colStyle = new AnchorCollection<int>(-1, false);
            // Each region is a set of columns sharing the same three indexes. A negative index
            // leaves that input null for ToFormatSpec.
            foreach (var item in l_rangeStyle.GetRegions())
            {
                CellFormat4 l_contextStyle = null;
                if (item.Key.Values[0] >= 0)
                {
                    l_contextStyle = worksheet.Layout.apf(item.Key.Values[0]);
                    lInitStyle(l_contextStyle);
                }

                CellStyle l_xfs = null;
                if (item.Key.Values[1] >= 0)
                {
                    l_xfs = Context.Workbook.CellTypes.g.GetValue(item.Key.Values[1]);
                }

                CellStyleOptions l_dxf = null;
                if (item.Key.Values[2] >= 0)
                {
                    l_dxf = Context.Workbook.CellStyles.g.GetValue(item.Key.Values[2]);
                }

                var l_cellStyle = Context.Host.ToFormatSpec(stylePara, l_contextStyle, l_xfs, l_dxf, false);

                if (l_cellStyle != null)
                {
                    // The full copy is taken before Filter changes l_cellStyle in place.
                    // ApplyToArea merges this unfiltered format, and the layout branch refilters a
                    // fresh clone of it.
                    var l_cellStyle2 = l_cellStyle.CloneProperties() as CellFormat;
                    // inTableArea is false, so only ResolvedStyle as target matters: properties
                    // equal to the default are removed.
                    Filter(false, l_cellStyle, ResolvedStyle, ResolvedStyle);
                    if (l_cellStyle.Properties.Count == 0)//与默认单元格样式相同
                    {
                        continue;
                    }
                    else if (l_cellStyle.Properties.Count == 1 && l_cellStyle.HasValue(CellFormat.XfIdProperty))//只含域样式索引
                    {
                        continue;
                    }
                    // With a layout style, the stored format is rebuilt from the full copy. It is
                    // compared with ResolvedStyle combined through MergeMissing with the format
                    // reached via Context.Host.Workbook.kh.sr.apg for l_contextStyle.Indent, not
                    // with ResolvedStyle alone.
                    if (l_contextStyle != null)
                    {
                        l_cellStyle = l_cellStyle2.CloneProperties() as CellFormat;
                        var invariantSourceCellStyle = ResolvedStyle.CloneProperties() as CellFormat;
                        CellFormatState l_pre = Context.Host.Workbook.kh.sr.apg(l_contextStyle.Indent);//获取父style
                        var invariantStyle = Context.Host.ToFormatSpec(stylePara, l_pre.Format, null, null, false);//得到父样式

                        invariantSourceCellStyle.MergeMissing(invariantStyle, true);//去除与父样式上冲突的样式

                        Filter(false, l_cellStyle, invariantSourceCellStyle, ResolvedStyle);//去除此单元格样式相对于父样式及去除结果的冲突部分
                    }
                    CalcOperand l_asArea = new CalcOperand();
                    // The id indexes Context.Host.Converters, the collection CurrentStyles
                    // returns, so WriteStyles can read it back with GetFormat.
                    var l_encodeId = Context.Host.Converters.AddFormat(l_cellStyle);

                    // Each area sets the id on its columns and adds a full-height strip of those
                    // columns to l_asArea: row 0 with a count of 1048576.
                    foreach (var area in item.Value.ac())
                    {
                        l_colStyle.SetValue(area.Column, area.ColumnCount, l_encodeId);
                        l_asArea.o(new CellRange5(0, area.Column, 1048576, area.ColumnCount));
                    }

                    // Columns whose format matched the default were skipped by continue above, so
                    // they never reach ApplyToArea and keep the default in _tableStyleIndices.
                    ApplyToArea(l_asArea, l_cellStyle2);//剩下的区域中设置签入的样式
                }
            }

            if (l_colStyle.RunCount > 0)
            {
                ColumnStyleRanges = l_colStyle;
            }
        }

        #endregion

        #region 单个行单元格样式
        /// <summary>
        /// Row counterpart of WriteColXfs, using the CellTypes.f and CellStyles.f layers and
        /// 1048576 rows in a single column. Unlike the column pass, results are not first filtered
        /// against ResolvedStyle. Every region that has a format is stored and merged, even one
        /// equal to the default.
        /// </summary>
        private void WriteRowXfs(WorkbookExportContext stylePara, SheetModel worksheet)
        {
            var l_rangeStyle = new RangeMapOverlay<int>();
            #region 得到独立于Row及Col的单元格的样式id
            var l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 1), -1);
            AnchorCollection<int> l_contextRowStyle = worksheet.GetIndexRangeList();
            if (l_contextRowStyle != null)
            {
                foreach (RangeEntry<int> block in l_contextRowStyle)
                {
                    l_convertMap.ac(new CellRange5(block.iuz, 0, block.d, 1), block.ivb);
                }
            }
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 1), -1);
            if (Context.Workbook.CellTypes.f.Model != null)
            {
                RangeMap<int> l_contextXfsConvertMap = Context.Workbook.CellTypes.f.Model.au();
                l_contextXfsConvertMap.ah(new CellRange5(0, 0, 1048576, 1));//仅一个可签出的值
                l_convertMap.z(l_contextXfsConvertMap);
            }
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 1), -1);
            if (Context.Workbook.CellStyles.f.Model != null)
            {
                RangeMap<int> l_contextDxfsConvertMap = Context.Workbook.CellStyles.f.Model.au();
                l_contextDxfsConvertMap.ah(new CellRange5(0, 0, 1048576, 1));//仅一个可签出的值
                l_convertMap.z(l_contextDxfsConvertMap);
            }
            l_rangeStyle.Add(l_convertMap);
            #endregion

            AnchorCollection<int> l_rowStyle = new AnchorCollection<int>(-1, false);
            foreach (var item in l_rangeStyle.GetRegions())
            {
                CellFormat4 l_contextStyle = null;
                if (item.Key.Values[0] >= 0)
                {
                    l_contextStyle = worksheet.Layout.apf(item.Key.Values[0]);
                    lInitStyle(l_contextStyle);
                }

                CellStyle l_xfs = null;
                if (item.Key.Values[1] >= 0)
                {
                    l_xfs = Context.Workbook.CellTypes.f.GetValue(item.Key.Values[1]);
                }

                CellStyleOptions l_dxf = null;
                if (item.Key.Values[2] >= 0)
                {
                    l_dxf = Context.Workbook.CellStyles.f.GetValue(item.Key.Values[2]);
                }

                var l_cellStyle = Context.Host.ToFormatSpec(stylePara, l_contextStyle, l_xfs, l_dxf, false);

                if (l_cellStyle != null)
                {
                    // Without a layout style, l_cellStyle2 is the same object that is stored and
                    // merged, not a copy. With one, the stored format is a filtered clone compared
                    // with the parent format alone.
                    var l_cellStyle2 = l_cellStyle;

                    if (l_contextStyle != null)
                    {
                        l_cellStyle = l_cellStyle2.CloneProperties() as CellFormat;
                        CellFormatState l_pre = Context.Host.Workbook.kh.sr.apg(l_contextStyle.Indent);//获取父style
                        var invariantStyle = Context.Host.ToFormatSpec(stylePara, l_pre.Format, null, null, false);//得到父样式

                        // inTableArea is false, so the ResolvedStyle argument is not consulted.
                        Filter(false, l_cellStyle, invariantStyle, ResolvedStyle);//去除此单元格样式相对于父样式的冲突部分
                    }
                    CalcOperand l_asArea = new CalcOperand();
                    var l_encodeId = Context.Host.Converters.AddFormat(l_cellStyle);
                    foreach (var area in item.Value.ac())
                    {
                        l_rowStyle.SetValue(area.Row, area.RowCount, l_encodeId);
                        l_asArea.o(new CellRange5(area.Row, 0, area.RowCount, 16384));//仅记录行，具体列由第二部计算
                    }

                    // Columns were merged first, so this merge lands on whatever column format
                    // _tableStyleIndices already holds for the same cells.
                    ApplyToArea(l_asArea, l_cellStyle2);//剩下的区域中设置签入的样式
                }
            }

            if (l_rowStyle.RunCount > 0)
            {
                RowStyleRanges = l_rowStyle;
            }
        }

        #endregion

        #region 单个单元格样式
        /// <summary>
        /// Resolves per-cell styles from the worksheet's indexes and the workbook's CellTypes.e and
        /// CellStyles.e layers. For each region it stores only what differs from the merged column
        /// and row format recorded in _tableStyleIndices. Pieces inside l_styleInfo, built from the
        /// tables' cells and the Conditions ranges, are filtered as table areas and lose their
        /// XfId.
        /// </summary>
        private void WriteCellValues(WorkbookExportContext stylePara, SheetModel worksheet)
        {
            var l_styleInfo = (worksheet.Owner.Tables as TableContainer).GetCells();
            l_styleInfo.n((worksheet.Owner.Conditions as PivotSheet).GetAllRanges());
            var l_rangeStyle = new RangeMapOverlay<int>();
            var l_colWideArray = worksheet.GetRowIndices();
            RangeMap<int> l_convertMap;
            RangeMap<int> l_rowConvert;
            if (l_colWideArray != null)
            {
                l_colWideArray.ah(new CellRange5(0, 0, 1048576, 16384));

                // The extent given to the second ah call comes from the worksheet's current range
                // with l_styleInfo, or from l_styleInfo alone when there is no current range.
                CalcOperand l_stateArea = worksheet.GetCurrentRange();
                if (l_stateArea != null)
                {
                    l_stateArea.n(l_styleInfo.aa());
                }
                else
                {
                    l_stateArea = l_styleInfo.aa();
                }
                l_colWideArray.ah(new CellRange5(0, 0, l_stateArea.k.EndRow, l_stateArea.k.EndColumn));
            }
            l_convertMap = new RangeMap<int>(0, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 16384), -1);
            if (l_colWideArray != null)
            {
                l_convertMap.z(l_colWideArray);
            }
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 16384), -1);
            l_convertMap.z(Context.Workbook.CellTypes.e.Model.au());
            l_rangeStyle.Add(l_convertMap);
            l_convertMap = new RangeMap<int>(-1, false);
            l_convertMap.ac(new CellRange5(0, 0, 1048576, 16384), -1);
            l_convertMap.z(Context.Workbook.CellStyles.e.Model.au());
            l_rangeStyle.Add(l_convertMap);
            l_rowConvert = new RangeMap<int>(-1, true);
            foreach (var item in l_rangeStyle.GetRegions())
            {
                CellFormat4 l_contextStyle = null;
                if (item.Key.Values[0] >= 0)
                {
                    l_contextStyle = worksheet.Layout.apf(item.Key.Values[0]);
                    lInitStyle(l_contextStyle);
                }

                CellStyle l_xfs = null;
                if (item.Key.Values[1] >= 0)
                {
                    l_xfs = Context.Workbook.CellTypes.e.GetValue(item.Key.Values[1]);
                }

                CellStyleOptions l_dxf = null;
                if (item.Key.Values[2] >= 0)
                {
                    l_dxf = Context.Workbook.CellStyles.e.GetValue(item.Key.Values[2]);
                }

                // The final argument is true only in this cell-level pass; the default, column and
                // row passes pass false.
                var l_cellStyle = Context.Host.ToFormatSpec(stylePara, l_contextStyle, l_xfs, l_dxf, true);
                if (l_cellStyle != null)
                {
                    // Below, item2.Key is used as an index into _tableStyleAssemble and
                    // item2.Value as the cells passed on. A style region lying over several merged
                    // column or row formats is therefore handled piece by piece.
                    var l_moveRowStyle = _tableStyleIndices.au();
                    l_moveRowStyle.ag(item.Value);

                    // Each tuple holds a sub-style index, the cells, and the flag later passed to
                    // Filter as inTableArea.
                    var l_convert = new List<ValueTuple<int, CalcOperand, bool>>();
                    foreach (var item2 in l_moveRowStyle.ay())
                    {
                        // When l_styleInfo.s holds, the piece yields up to two entries: the p
                        // result flagged true, and the v result flagged false unless its j is set.
                        // Otherwise the piece is kept whole and flagged false.
                        if (item2.Value.s(l_styleInfo))
                        {
                            var l_resultArea = item2.Value.aa();
                            var l_contextArea = l_styleInfo.aa();
                            l_resultArea.p(l_contextArea);
                            l_convert.Add(new ValueTuple<int, CalcOperand, bool>(item2.Key, l_resultArea, true));
                            l_resultArea = item2.Value.aa();
                            l_contextArea = l_styleInfo.aa();
                            l_resultArea.v(l_contextArea);
                            if (!l_resultArea.j)
                            {
                                l_convert.Add(new ValueTuple<int, CalcOperand, bool>(item2.Key, l_resultArea, false));
                            }
                        }
                        else
                        {
                            l_convert.Add(new ValueTuple<int, CalcOperand, bool>(item2.Key, item2.Value, false));
                        }
                    }

                    foreach (var item2 in l_convert)
                    {
                        var l_rowStyle = l_cellStyle.CloneProperties() as CellFormat;
                        var l_subStyle = _tableStyleAssemble.GetFormat(item2.Item1, null);

                        // ResolvedStyle is the defaultStyle here. Inside a table area, Font, Fill
                        // and Border are kept only when they differ from the sheet default, not
                        // from the column or row format.
                        Filter(item2.Item3, l_rowStyle, l_subStyle, ResolvedStyle);

                        if (l_rowStyle.Properties.Count == 0)//与默认单元格样式相同
                        {
                            continue;
                        }
                        else if (l_rowStyle.Properties.Count == 1 && l_rowStyle.HasValue(CellFormat.XfIdProperty))//只含域样式索引
                        {
                            continue;
                        }

                        // Inside a table area, XfId is removed only after the checks above showed
                        // the piece carries other properties.
                        if (item2.Item3 == true)
                        {
                            l_rowStyle.RemoveValue(CellFormat.XfIdProperty);
                        }
                        else
                        {
                            // Outside a table area with a layout style, the filtered result is
                            // discarded. It is rebuilt from a fresh clone compared with the
                            // sub-style combined through MergeMissing with the parent format.
                            if (l_contextStyle != null)
                            {
                                l_rowStyle = l_cellStyle.CloneProperties() as CellFormat;
                                l_subStyle = _tableStyleAssemble.GetFormat(item2.Item1, null);
                                CellFormatState l_pre = Context.Host.Workbook.kh.sr.apg(l_contextStyle.Indent);//获取父style
                                // Before conversion, the parent format gets an empty AlignmentInfo
                                // if it has none.
                                if (l_pre.Format.Alignment == null)
                                {
                                    l_pre.Format.Alignment = new AlignmentInfo();
                                }
                                var invariantStyle = Context.Host.ToFormatSpec(stylePara, l_pre.Format, null, null, false);//得到父样式
                                l_subStyle.MergeMissing(invariantStyle, true);
                                Filter(false, l_rowStyle, l_subStyle, ResolvedStyle);//去除此单元格样式相对于父样式及去除结果的冲突部分
                            }
                        }
                        var l_encodeId = Context.Host.Converters.AddFormat(l_rowStyle);
                        // Each piece gets the id of its own result, so two pieces of one region
                        // can end with different ids.
                        l_rowConvert.ad(item2.Item2, l_encodeId);
                    }
                }
            }
            CellStyleRanges = l_rowConvert;
        }

        #endregion

        /// <summary>
        /// For each entry of _tableStyleIndices within area, merges cellStyle into that
        /// _tableStyleAssemble format with MergeMissing. The result is stored as a new entry, and
        /// its index is handed with that entry's cells to _tableStyleIndices.ad. Only WriteColXfs
        /// and WriteRowXfs call it.
        /// </summary>
        private void ApplyToArea(CalcOperand area, CellFormat cellStyle)//应用部分区域的样式
        {
            RangeMap<int> l_changedIndices;

            l_changedIndices = _tableStyleIndices.au();
            l_changedIndices.ag(area);

            foreach (var item1 in l_changedIndices.ay())
            {
                var item = item1;
                var styleNode = _tableStyleAssemble.GetFormat(item.Key, null);
                styleNode.MergeMissing(cellStyle, true);
                var l_cellStyleIndexInSheet = _tableStyleAssemble.AddFormat(styleNode);
                _tableStyleIndices.ad(item.Value, l_cellStyleIndexInSheet);
            }
        }

        /// <summary>
        /// Applies the recorded results to the writer's owning sheet, cast to Worksheet2. The order
        /// is: overrides, column runs, row runs, each table's own style formats, cell ranges, the
        /// default area, then the hidden row and column style. For every recorded index the format
        /// is read from CurrentStyles by sheet name. Its CellType, ToStyleUpdate result and
        /// ToStyleRecord result are each applied only when non-null, and an index with no format
        /// skips its run entirely.
        /// </summary>
        public void WriteStyles(IWorksheetOperations writer, LoadOptions workBookWriter)
        {
            if (ColorOverrides != null && ColorOverrides.numberFormat != null)
            {
                (writer.Owner as Worksheet2).CellTypes.d = ColorOverrides.numberFormat;
            }

            if (ColorOverrides != null && ColorOverrides.data != null)
            {
                (writer.Owner as Worksheet2).CellStyles.d = ColorOverrides.data;
            }

            // Column runs go to the g members, row runs to f and cell ranges to e, matching the
            // layers the Write*Xfs passes read.
            if (ColumnStyleRanges != null)
            {
                foreach (var item in ColumnStyleRanges)
                {
                    var l_cellStyle = CurrentStyles.GetFormat(item.ivb, Context.Workbook.Name);
                    if (l_cellStyle != null)//全空的样式可能从未被记录
                    {
                        if (l_cellStyle.CellType != null)
                        {
                            CalcOperand l_rangeStyle = new CalcOperand();
                            l_rangeStyle.o(new CellRange5(0, item.iuz, 1, item.d));
                            (writer.Owner as Worksheet2).CellTypes.g.Add(l_rangeStyle, l_cellStyle.CellType);
                        }
                        var dataFormatIndex = StyleConverter.ToStyleUpdate(l_cellStyle);
                        if (dataFormatIndex != null)
                        {
                            var l_rangeDataFormat = new CalcOperand();
                            l_rangeDataFormat.o(new CellRange5(0, item.iuz, 1, item.d));
                            (writer.Owner as Worksheet2).CellStyles.g.Add(l_rangeDataFormat, dataFormatIndex);
                        }
                        var l_pStyle = StyleConverter.ToStyleRecord(l_cellStyle, workBookWriter);
                        if (l_pStyle != null)
                        {
                            // The style record covers columns iuz onward over every row; row runs
                            // below mirror this with int.MaxValue columns.
                            CellRange5 l_area = new CellRange5(0, item.iuz, int.MaxValue, item.d);
                            writer.ApplyStyle(new CellRange5[] { l_area }, l_pStyle, true);
                        }
                    }
                }
            }
            if (RowStyleRanges != null)
            {
                foreach (var item in RowStyleRanges)
                {
                    var l_cellStyle = CurrentStyles.GetFormat(item.ivb, Context.Workbook.Name);
                    if (l_cellStyle != null)//全空的样式可能从未被记录
                    {
                        if (l_cellStyle.CellType != null)
                        {
                            CalcOperand l_rangeStyle = new CalcOperand();
                            l_rangeStyle.o(new CellRange5(item.iuz, 0, item.d, 1));
                            (writer.Owner as Worksheet2).CellTypes.f.Add(l_rangeStyle, l_cellStyle.CellType);
                        }
                        var dataFormatIndex = StyleConverter.ToStyleUpdate(l_cellStyle);
                        if (dataFormatIndex != null)
                        {
                            var l_rangeDataFormat = new CalcOperand();
                            l_rangeDataFormat.o(new CellRange5(item.iuz, 0, item.d, 1));
                            (writer.Owner as Worksheet2).CellStyles.f.Add(l_rangeDataFormat, dataFormatIndex);
                        }
                        var l_pStyle = StyleConverter.ToStyleRecord(l_cellStyle, workBookWriter);
                        if (l_pStyle != null)
                        {
                            CellRange5 l_area = new CellRange5(item.iuz, 0, item.d, int.MaxValue);
                            writer.ApplyStyle(new CellRange5[] { l_area }, l_pStyle, true);
                        }
                    }
                }
            }
            // Table formats are applied after column and row styles and before the cell ranges
            // below, so ApplyStyle receives them in that order.
            foreach (TableDefinition table in (writer.Owner as Worksheet2).Tables.Tables)
            {
                var l_tableStyle = new CellFormatList<CellFormat4>();
                table.ApplyStyleFormats(l_tableStyle, table.Range);
                foreach (var item in l_tableStyle.GetValueRegions())
                {
                    writer.ApplyStyle(item.Value, item.Key, true, false);
                }
            }

            if (CellStyleRanges != null)
            {
                // Entry 0 of Host.Workbook.kh.sr supplies the font, fill and border given to
                // table-area cells. Each part is normalized before being copied or added.
                CellFormat4 l_wb_def_style = Context.Host.Workbook.kh.sr.apf(0);
                if (l_wb_def_style.Font != null) { l_wb_def_style.Font.Normalize(); }
                if (l_wb_def_style.Fill != null) { l_wb_def_style.Fill.Normalize(); }
                if (l_wb_def_style.Border != null) { l_wb_def_style.Border.Normalize(); }
                CalcOperand l_def_area = null;
                CalcOperand l_styleInfo = Context.Workbook.Tables.GetCells();
                l_styleInfo.n(Context.Workbook.Conditions.GetAllRanges());
                // l_def_area is a copy of the table area passed through v with
                // CellStyleRanges.av(). It is kept only when its j is false, and later receives
                // only the default font, fill and border.
                if (l_styleInfo != null && l_styleInfo.j == false)
                {
                    CalcOperand l_tableStyleWidth = CellStyleRanges.av();
                    l_def_area = l_styleInfo.aa();
                    l_def_area.v(l_tableStyleWidth);
                    if (l_def_area.j)
                    {
                        l_def_area = null;
                    }
                }
                var l_customList = new List<ValueTuple<int, bool, CalcOperand>>();
                // Same split as in WriteCellValues: the piece inside the table area is flagged
                // true and the rest false.
                foreach (var item2 in CellStyleRanges.ay())
                {
                    if (l_styleInfo != null && l_styleInfo.s(item2.Value))
                    {
                        var l_resultArea = item2.Value.aa();
                        l_resultArea.p(l_styleInfo.aa());
                        l_customList.Add(new ValueTuple<int, bool, CalcOperand>(item2.Key, true, l_resultArea));

                        l_resultArea = item2.Value.aa();
                        l_resultArea.v(l_styleInfo.aa());
                        if (!l_resultArea.j)
                        {
                            l_customList.Add(new ValueTuple<int, bool, CalcOperand>(item2.Key, false, l_resultArea));
                        }
                    }
                    else
                    {
                        l_customList.Add(new ValueTuple<int, bool, CalcOperand>(item2.Key, false, item2.Value));
                    }
                }

                foreach (var item in l_customList)
                {
                    var l_cellStyle = CurrentStyles.GetFormat(item.Item1, Context.Workbook.Name);
                    if (l_cellStyle != null)//全空的样式可能从未被记录
                    {
                        if (l_cellStyle.CellType != null)
                        {
                            (writer.Owner as Worksheet2).CellTypes.e.Add(item.Item3, l_cellStyle.CellType);
                        }
                        var dataFormatIndex = StyleConverter.ToStyleUpdate(l_cellStyle);
                        if (dataFormatIndex != null)
                        {
                            (writer.Owner as Worksheet2).CellStyles.e.Add(item.Item3, dataFormatIndex);
                        }
                        var l_pStyle = StyleConverter.ToStyleRecord(l_cellStyle, workBookWriter);
                        // A format with no style record is skipped outside a table area. Inside
                        // one, an empty CellFormat4 is made so the default font, fill and border
                        // are still written.
                        if (l_pStyle == null)
                        {
                            if (item.Item2 == false)
                            {
                                continue;
                            }

                            l_pStyle = new CellFormat4();
                        }
                        // Each default part is added with Add(..., false) when the record already
                        // has that part, or cloned when it has none. appliedFlags then gains Font,
                        // Fill and Border.
                        if (item.Item2 == true)
                        {
                            if (l_wb_def_style.Font != null)
                            {
                                if (l_pStyle.Font == null)
                                {
                                    l_pStyle.Font = l_wb_def_style.Font.Clone();
                                }
                                else
                                {
                                    l_pStyle.Font.Add(l_wb_def_style.Font, false);
                                }
                            }
                            if (l_wb_def_style.Fill != null)
                            {
                                if (l_pStyle.Fill == null)
                                {
                                    l_pStyle.Fill = l_wb_def_style.Fill.Clone();
                                }
                                else
                                {
                                    l_pStyle.Fill.Add(l_wb_def_style.Fill, false);
                                }
                            }
                            if (l_wb_def_style.Border != null)
                            {
                                if (l_pStyle.Border == null)
                                {
                                    l_pStyle.Border = l_wb_def_style.Border.b();
                                }
                                else
                                {
                                    l_pStyle.Border.Add(l_wb_def_style.Border, false);
                                }
                            }
                            l_pStyle.appliedFlags |= StyleParts.Font | StyleParts.Fill | StyleParts.Border;
                        }
                        writer.ApplyStyle(item.Item3, l_pStyle, true, false);
                    }
                }
                if (l_def_area != null)
                {
                    var l_defaultStyle = new CellFormat4();
                    if (l_wb_def_style.Font != null)
                    {
                        l_defaultStyle.Font = l_wb_def_style.Font.Clone();
                    }
                    if (l_wb_def_style.Fill != null)
                    {
                        l_defaultStyle.Fill = l_wb_def_style.Fill.Clone();
                    }
                    if (l_wb_def_style.Border != null)
                    {
                        l_defaultStyle.Border = l_wb_def_style.Border.b();
                    }
                    l_defaultStyle.appliedFlags |= StyleParts.Font | StyleParts.Fill | StyleParts.Border;
                    writer.ApplyStyle(l_def_area, l_defaultStyle, true, false);
                }
            }
            // The format's data format goes to the sheet's DataProvider.Extension and its style
            // record to DataProvider.Format.
            if (PendingIndex != -1)
            {
                var l_dpStyle = CurrentStyles.GetFormat(PendingIndex, Context.Workbook.Name);
                if (l_dpStyle != null)
                {
                    var dataFormatIndex = StyleConverter.ToStyleUpdate(l_dpStyle);
                    if (dataFormatIndex != null)
                    {
                        (writer.Owner as Worksheet2).DataProvider.Extension = dataFormatIndex;
                    }
                    var cellFormatIndex = StyleConverter.ToStyleRecord(l_dpStyle, workBookWriter);
                    if (cellFormatIndex != null)
                    {
                        (writer.Owner as Worksheet2).DataProvider.Format = cellFormatIndex;
                    }
                }
            }
        }
    }
}
