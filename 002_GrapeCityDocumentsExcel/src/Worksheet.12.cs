/*
 * Evaluates formulas, computes placement offsets and fitted sizes for pictures, converts pictures
 * between base64 form and entries in the book's image store, and works out how many rows and
 * columns a sheet should report by taking the largest of many extents. GetUsedRangeSize gets those
 * extents from the private Get*Extent helpers, each of which returns a (rows, columns) tuple that
 * it folds in with Math.Max. CopyStateTo copies caches, table settings, view flags and
 * user-defined values onto another Worksheet. The comment helpers look up legacy and threaded
 * comment shapes in filterHost by range so they can be read, copied or deleted. Image store reads
 * and writes both lock on rn.a.
 */
namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.Core.Table;
    using GrapeCity.Documents.Excel.Drawing;
    using GrapeCity.Documents.Excel.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
    {
        private static readonly Microsoft.Extensions.Logging.ILogger logger = LoggerFactory.a<Worksheet>();

        private static readonly double defaultRowHeight = 20.0;

        private static readonly double defaultPadding = 5.0;

        private static readonly string generalFormat = "General";

        private static readonly string defaultFormat = "General";

        public object Calculate(object formula, int row, int column, bool compileFlag = false, bool resultFlag = false)
        {
            // The cast throws InvalidCastException if Pivots.dn is not a FormulaFactory. The
            // formula, position and compile flag go to il, and resultFlag goes to f on the object
            // il returns.
            FormulaFactory factory = (FormulaFactory)Pivots.dn;
            return factory.il(formula, row, column, compileFlag).f(resultFlag);
        }

        public IEnumerable<double> GetNumbers(IEnumerable<CellRange> ranges)
        {
            // Hands the whole enumeration to Pivots.ji unchanged and does no filtering of its own.
            return Pivots.ji(ranges);
        }

        /// <summary>
        /// Returns (top, left), so Item1 is the vertical offset. A null alignment, or a horizontal
        /// value other than Left or Right, centres the content with no padding. A vertical value
        /// other than Top or Center aligns it to the bottom. Example with content width 40, area
        /// width 100 and padding 5: Left gives 5, Right gives 55 and centred gives 30. Content
        /// larger than the area gives negative offsets.
        /// </summary>
        public static Tuple<double, double> GetAlignedOffsets(double contentWidth, double contentHeight, double areaWidth, double areaHeight, AlignmentFormat alignment, double padding)
        {
            double top = 0.0;
            double left = 0.0;
            if (alignment != null && alignment.nol == HorizontalAlignment.Left)
            {
                left = 0.0 + padding;
            }
            else if (alignment != null && alignment.nol == HorizontalAlignment.Right)
            {
                left = areaWidth - contentWidth - padding;
            }
            else
            {
                left = (areaWidth - contentWidth) * 0.5;
            }

            if (alignment != null && alignment.nom == VerticalAlignment.Top)
            {
                top = 0.0 + padding;
            }
            else if (alignment != null && alignment.nom == VerticalAlignment.Center)
            {
                // Centring uses no padding on either axis, unlike the edge alignments.
                top = (areaHeight - contentHeight) * 0.5;
            }
            else
            {
                top = areaHeight - contentHeight - padding;
            }

            return new Tuple<double, double>(top, left);
        }

        /// <summary>
        /// Scales both sides by the smaller ratio, so the aspect ratio is kept and the result can
        /// grow as well as shrink. Example: 200x100 into 100x100 gives scale 0.5 and 100x50, and
        /// 50x25 into 100x100 gives scale 2 and also 100x50.
        /// </summary>
        public static (double width, double height) FitToBounds(double width, double height, double maxWidth, double maxHeight)
        {
            var scale = Math.Min(maxWidth / width, maxHeight / height);
            var scaledWidth = width * scale;
            var scaledHeight = height * scale;
            // Floating-point rounding can leave a product slightly above the bound, so the scaled
            // size is fitted again until both sides are within bounds.
            if (scaledWidth > maxWidth || scaledHeight > maxHeight)
            {
                return FitToBounds(scaledWidth, scaledHeight, maxWidth, maxHeight);
            }

            return (width: scaledWidth, height: scaledHeight);
        }

        public WebImageValue ImportPicture(SparklineImage image)
        {
            // Everything up to and including the last comma is dropped, which removes a data-URL
            // prefix. With no comma, LastIndexOf returns -1 and Substring(0) keeps the whole
            // string. Convert.FromBase64String throws FormatException on text that is not valid
            // base64.
            var commaIndex = image.ImageBase64Data.LastIndexOf(",", System.StringComparison.Ordinal);
            var bytes = System.Convert.FromBase64String(image.ImageBase64Data.Substring(commaIndex + 1));
            // The same lock guards the read in ExportPicture, so writes to and reads from the
            // book's store are serialized.
            lock (rn.a)
            {
                // The bytes and the source URL are stored together, and the id returned by g is
                // what ExportPicture later passes to b to get them back.
                var imageId = this.Book.kn.dc.g(new jd { g = bytes, e = image.Url }, 1);
                return new WebImageValue
                {
                    i = imageId,
                    l = image.DrawType,
                    o = image.AltText,
                    m = image.Height,
                    n = image.Width
                };
            }
        }

        /// <summary>
        /// Only the alt text and the given id are carried over; DrawType is set to -1 and no size,
        /// source or clip values are filled in.
        /// </summary>
        public SparklineImage CreateAnchor(LocalImageValue image, string imageId)
        {
            return new SparklineImage
            {
                AltText = image.f,
                ImageId = imageId,
                DrawType = -1
            };
        }

        public SparklineImage ExportPicture(WebImageValue image, string imageId, bool includeUrl)
        {
            jd data = null;
            lock (rn.a)
            {
                // The cast to jd throws if the stored entry has another type. Only the lookup is
                // inside the lock; the fields are read after it is released.
                data = (jd)this.Book.kn.dc.b(image.i);
            }

            var result = new SparklineImage
            {
                Src = data.e,
                DrawType = image.l,
                Height = image.m,
                Width = image.n,
                AltText = image.o,
                ClipY = image.p.h,
                ClipX = image.p.g,
                ClipHeight = image.p.i,
                ClipWidth = image.p.j,
                VAlign = image.p.k,
                HAlign = image.p.l,
                ImageId = imageId
            };
            // The stored URL is copied to Url only on request.
            if (includeUrl)
            {
                result.Url = data.e;
            }

            // When no source URL was stored, Url is filled from the stored bytes through
            // ImageDataEncoder.c whatever includeUrl says, so a picture without a URL still has
            // data to export.
            if (data.e == null)
            {
                result.Url = ImageDataEncoder.c(data.g);
            }

            return result;
        }

        /// <summary>
        /// Returns (rows, columns). It starts from the used range for data, merges and pivot tables
        /// and only ever raises the two counts with Math.Max, except for the fixed-size override at
        /// the end. Objects, formats and tables count only when ignoreObjects is false, and the
        /// extent from GetSparklineExtent counts only when ignoreValidations is also false.
        /// Selection ranges count only when useFixedSize is false.
        /// </summary>
        public Tuple<int, int> GetUsedRangeSize(bool ignoreObjects, bool extendedScan, bool useFixedSize, bool ignoreValidations)
        {
            CellRange usedRange = this.GetUsedRange(UsedRangeType.Data | UsedRangeType.Merge | UsedRangeType.PivotTable, default(CellRange?), ExportMode.Json, false);
            int rows = usedRange.r;
            int columns = usedRange.q;
            if (!ignoreObjects)
            {
                var shapeExtent = this.GetShapeExtent();
                var chartExtent = this.GetChartExtent();
                var cellExtent = this.GetCellExtent();
                var pivotExtent = this.GetPivotExtent();
                var formatExtent = this.CellFormats.b();
                // The scanner is built from the tables, ColumnSpans.@as and extendedScan, and its
                // j and k are taken as row and column minimums.
                var scanner = new bzw(this.Tables, this.ColumnSpans.@as, extendedScan);
                rows = Math.Max(rows, scanner.j);
                rows = Math.Max(rows, shapeExtent.Item1);
                rows = Math.Max(rows, chartExtent.Item1);
                rows = Math.Max(rows, cellExtent.Item1);
                rows = Math.Max(rows, pivotExtent.Item1);
                rows = Math.Max(rows, formatExtent.Item1);
                columns = Math.Max(columns, scanner.k);
                columns = Math.Max(columns, shapeExtent.Item2);
                columns = Math.Max(columns, chartExtent.Item2);
                columns = Math.Max(columns, cellExtent.Item2);
                columns = Math.Max(columns, pivotExtent.Item2);
                columns = Math.Max(columns, formatExtent.Item2);
                if (!ignoreValidations)
                {
                    var validationExtent = this.GetSparklineExtent();
                    rows = Math.Max(rows, validationExtent.Item1);
                    columns = Math.Max(columns, validationExtent.Item2);
                }

                // Each table's b adds g + i to the rows and h + j to the columns. Example: g = 3
                // and i = 10 make rows at least 13.
                foreach (TableItem table in (System.Collections.Generic.IEnumerable<TableItem>)Drawings.Tables)
                {
                    rows = Math.Max(table.b.g + table.b.i, rows);
                    columns = Math.Max(table.b.h + table.b.j, columns);
                }
            }

            var activeCell = this.Selection.b;
            // One is added to the active cell's a and b before they are used as minimum counts.
            rows = Math.Max(rows, activeCell.a + 1);
            columns = Math.Max(columns, activeCell.b + 1);
            var (valueRows, valueColumns) = this.CellValues.b();
            rows = Math.Max(rows, valueRows);
            columns = Math.Max(columns, valueColumns);
            var (formulaRows, formulaColumns) = this.CellFormulas.b();
            rows = Math.Max(rows, formulaRows);
            columns = Math.Max(columns, formulaColumns);
            // ColumnSpans feeds the row count and RowSpans feeds the column count, each as y + 1.
            rows = Math.Max(rows, this.ColumnSpans.y + 1);
            columns = Math.Max(columns, this.RowSpans.y + 1);
            var rowRanges = this.ColumnSpans.ao;
            if (rowRanges != null && rowRanges.g > 0)
            {
                // Only the last entry of ao is read, and its Start is used without adding one; the
                // ay list below adds one.
                rows = Math.Max(rowRanges[(int)rowRanges.g - 1].Start, rows);
            }

            var columnRanges = this.RowSpans.ao;
            if (columnRanges != null && columnRanges.g > 0)
            {
                columns = Math.Max(columnRanges[(int)columnRanges.g - 1].Start, columns);
            }

            var extraRowRanges = this.ColumnSpans.ay;
            if (extraRowRanges != null && extraRowRanges.g > 0)
            {
                rows = Math.Max(extraRowRanges[(int)extraRowRanges.g - 1].Start + 1, rows);
            }

            // When ActiveIndex is set it is only a lower bound here. Without it, a count of 0 or 1
            // becomes 200; for example, a sheet whose only content is at the first cell reports
            // 200 rows.
            if (ActiveIndex.HasValue)
            {
                rows = Math.Max(rows, ActiveIndex.Value);
            }
            else if (rows == 0 || rows == 1)
            {
                rows = 200;
            }

            if (ExplicitColumnCount.HasValue)
            {
                columns = Math.Max(columns, ExplicitColumnCount.Value);
            }
            else if (columns == 0 || columns == 1)
            {
                // In the same way, a column count of 0 or 1 becomes 20 unless ExplicitColumnCount
                // is set.
                columns = 20;
            }

            var list = Selection.d;
            if (list != null && !useFixedSize)
            {
                foreach (CellRange range in list)
                {
                    // A range with neither k nor l set, and with i and j below the limits 1048576
                    // and 16384, extends both counts. Example: g = 5 and i = 3 make rows at least
                    // 8.
                    if (!range.k && !range.l && range.i != 1048576 && range.j != 16384)
                    {
                        columns = Math.Max(columns, range.h + range.j);
                        rows = Math.Max(rows, range.g + range.i);
                    }
                    else
                    {
                        // A range with k set, or with j equal to 16384, extends only the row
                        // count, as long as l is clear and i is not 1048576. A range meeting both
                        // full-size conditions extends neither count.
                        if ((range.k || range.j == 16384) && !range.l && range.i != 1048576)
                        {
                            rows = Math.Max(rows, range.g + range.i);
                        }

                        if ((range.l || range.i == 1048576) && !range.k && range.j != 16384)
                        {
                            columns = Math.Max(columns, range.h + range.j);
                        }
                    }
                }
            }

            // Fixed size replaces the computed counts with the explicit values when they are set,
            // and can lower them as well as raise them.
            if (useFixedSize)
            {
                rows = ActiveIndex ?? rows;
                columns = ExplicitColumnCount ?? columns;
            }

            return new Tuple<int, int>(rows, columns);
        }

        public void ApplySelections(IEnumerable<CellRange> ranges)
        {
            // Passes the ranges straight to Hyperlinks.agj.
            Hyperlinks.agj(ranges);
        }

        /// <summary>
        /// Does nothing for null or empty ranges, a null style, or a sheet without entries in
        /// Hyperlinks.Tables. The ranges are first merged into one CellRange3 so that each pivot is
        /// tested once against all of them.
        /// </summary>
        public void ApplyFormatToTables(IEnumerable<CellRange> ranges, CellStyle style)
        {
            if (ranges == null || !ranges.Any() || style == null)
            {
                return;
            }

            if (!this.Hyperlinks.Tables.Any())
            {
                return;
            }

            var targetRanges = new CellRange3();
            foreach (var range in ranges)
            {
                targetRanges.o(range);
            }

            foreach (PivotTableModel pivot in this.Hyperlinks.Tables)
            {
                // A pivot whose SelectedRegions is null is refreshed first, so that aa() can be
                // called on it in the next step.
                if (pivot.SelectedRegions == null)
                {
                    pivot.RequestRefresh();
                }

                // The regions from aa() are passed the target ranges through p, and formatting is
                // applied only when j is false afterwards.
                var regions = pivot.SelectedRegions.aa();
                regions.p(targetRanges);
                if (!regions.j)
                {
                    foreach (FormattedRange block in regions)
                    {
                        // Both loops have exclusive upper bounds. The outer index comes from a
                        // block's Start..End and the inner one from each span in its Formatting,
                        // and each pair gets the style through SetCellFormat.
                        for (int column = block.Start; column < block.End; column++)
                        {
                            foreach (IndexRange span in block.Formatting)
                            {
                                for (int row = span.Start; row < span.End; row++)
                                {
                                    pivot.SetCellFormat(row, column, style);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null shape collection, or no shapes left after filtering, gives (0, 0). The bottom and
        /// right edges in offset units become indices through GetRowAtOffset and GetColumnAtOffset,
        /// and adding one turns those indices into counts.
        /// </summary>
        private Tuple<int, int> GetShapeExtent()
        {
            var shapes = this.Shapes;
            if (shapes == null)
            {
                return new Tuple<int, int>(0, 0);
            }
            // Only groupable shapes count. A legacy comment shape counts only when its ik_ is
            // true; any other groupable shape always counts.
            var list = shapes.Where((DrawingShape shape) => (shape.IsGroupable)
                ? !(shape is LegacyCommentShape comment) ? true : comment.ik_
                : false).ToList();
            if (list.Count == 0)
            {
                return new Tuple<int, int>(0, 0);
            }

            var bottom = list.Max((DrawingShape shape) => shape.Height + shape.Top);
            var right = list.Max((DrawingShape shape) => shape.Left + shape.Width);
            var rowCount = (int)this.GetRowAtOffset(bottom, RenderTarget.Screen) + 1;
            var columnCount = (int)this.GetColumnAtOffset(right, RenderTarget.Screen) + 1;
            return new Tuple<int, int>(rowCount, columnCount);
        }

        /// <summary>
        /// Despite the name, reads the r and q of every sparkline's range in the groups of a
        /// LinkedNameStore. Any other kind of store gives (0, 0).
        /// </summary>
        private Tuple<int, int> GetChartExtent()
        {
            var store = this.CommentStoreItems;
            var rows = 0;
            var columns = 0;
            if (store is LinkedNameStore linkedNames)
            {
                foreach (SparklineGroup group in linkedNames.rk)
                {
                    foreach (Sparkline2 sparkline in group.Sparklines)
                    {
                        rows = Math.Max(rows, sparkline.Range.r);
                        columns = Math.Max(columns, sparkline.Range.q);
                    }
                }
            }

            return new Tuple<int, int>(rows, columns);
        }

        /// <summary>
        /// Reads the ranges of the conditional-format rules in Cache2.bv.
        /// </summary>
        private Tuple<int, int> GetCellExtent()
        {
            var cache = this.Cache2;
            var rows = 0;
            var columns = 0;
            foreach (ConditionalFormatRule rule in cache.bv)
            {
                foreach (CellRange range in rule.bu)
                {
                    // Ranges with k or l set, or with r at or above 1048576 or q at or above
                    // 16384, are skipped, so formats spanning a whole sheet dimension do not
                    // stretch the used size to the sheet limits.
                    if (!range.k && !range.l && range.r < 1048576 && range.q < 16384)
                    {
                        rows = Math.Max(rows, range.r);
                        columns = Math.Max(columns, range.q);
                    }
                }
            }

            return new Tuple<int, int>(rows, columns);
        }

        /// <summary>
        /// Reads the ranges of the DataValidation3 items in Charts.Formulas and applies the same
        /// limit filter as GetCellExtent. A null Formulas list gives (0, 0).
        /// </summary>
        public Tuple<int, int> GetSparklineExtent()
        {
            var rows = 0;
            var columns = 0;
            var validation = this.Charts;
            if (validation.Formulas != null)
            {
                foreach (DataValidation3 item in validation.Formulas)
                {
                    foreach (CellRange range in item.k)
                    {
                        if (!range.k && !range.l && range.r < 1048576 && range.q < 16384)
                        {
                            rows = Math.Max(rows, range.r);
                            columns = Math.Max(columns, range.q);
                        }
                    }
                }
            }

            return new Tuple<int, int>(rows, columns);
        }

        /// <summary>
        /// Reads r and q from result.bl.f.n, where result is Formulas2 cast with as to
        /// ImportResult.
        /// </summary>
        private Tuple<int, int> GetPivotExtent()
        {
            ImportResult result = this.Formulas2 as ImportResult;
            var rows = result.bl.f.n.r;
            var columns = result.bl.f.n.q;
            return new Tuple<int, int>(rows, columns);
        }

        /// <summary>
        /// Returns null rather than (0, 0) for a null shape. Otherwise ao.n, ao.p, ao.o and ao.q
        /// give left, width, top and height, which are changed to counts the same way as in
        /// GetShapeExtent.
        /// </summary>
        private Tuple<int, int> GetShapeBoundsExtent(VmlShape shape)
        {
            if (shape == null)
            {
                return null;
            }

            var left = shape.ao.n.c;
            var width = shape.ao.p.c;
            var top = shape.ao.o.c;
            var height = shape.ao.q.c;
            var rowCount = (int)this.GetRowAtOffset(top + height, RenderTarget.Screen) + 1;
            var columnCount = (int)this.GetColumnAtOffset(left + width, RenderTarget.Screen) + 1;
            return new Tuple<int, int>(rowCount, columnCount);
        }

        /// <summary>
        /// Acts only when ActiveIndex is set and a selection exists. If the last range's p is
        /// beyond rowCount - 1, the whole list becomes one 1x1 range at row rowCount - 1 that keeps
        /// the last range's o. Example: rowCount 10 and p 15 give a single range at row 9.
        /// </summary>
        private void ClampSelectionRows(int rowCount)
        {
            if (!ActiveIndex.HasValue)
            {
                return;
            }

            var list = Selection.d;
            if (list == null || list.Count == 0)
            {
                return;
            }

            var last = list[list.Count - 1];
            if (last.p > rowCount - 1)
            {
                list.Clear();
                list.Add(new CellRange(rowCount - 1, last.o, 1, 1));
            }
        }

        /// <summary>
        /// The column counterpart of ClampSelectionRows: it acts only when ExplicitColumnCount is
        /// set, and it keeps p while placing the range at column columnCount - 1.
        /// </summary>
        private void ClampSelectionColumns(int columnCount)
        {
            if (!ExplicitColumnCount.HasValue)
            {
                return;
            }

            var list = Selection.d;
            if (list == null || list.Count == 0)
            {
                return;
            }

            var last = list[list.Count - 1];
            if (last.o > columnCount - 1)
            {
                list.Clear();
                list.Add(new CellRange(last.p, columnCount - 1, 1, 1));
            }
        }

        /// <summary>
        /// Gathers into one CellRange3 the name ranges, the ranges of tables whose ao is set, whole
        /// columns for header entries, and the intervals from Layout.kh(true).
        /// </summary>
        public CellRange3 GetRecalcRanges()
        {
            var result = new CellRange3();
            var nameRanges = this.ColumnNames.e.c.av();
            if (nameRanges != null && nameRanges.i > 0)
            {
                result.n(nameRanges);
            }

            foreach (TableItem table in Drawings.Tables)
            {
                if (table.ao != null)
                {
                    var range = table.d;
                    result.o(range);
                }
            }

            var headers = HeaderCells.g;
            // Each column i in a block's half-open Start..End range whose entry at (0, i) has a
            // non-null h adds a range of 1048576 rows starting at row 0 of that column.
            foreach (ValuedRange<int> block in headers.c)
            {
                var start = block.Start;
                var end = block.End;
                for (int i = start; i < end; i++)
                {
                    var entry = headers.c(0, i);
                    if (entry != null && entry.h != null)
                    {
                        result.o(new CellRange(0, i, 1048576, 1));
                    }
                }
            }

            var intervals = this.Layout.kh(true);
            result.v(intervals.av());
            return result;
        }

        /// <summary>
        /// Cache objects are copied through c with the pool of the target's book, so the copies are
        /// bound to that book.
        /// </summary>
        public void CopyStateTo(Worksheet target)
        {
            target.fitToPage = this.fitToPage;
            if (this.objectCells != null)
            {
                target.objectCells = this.objectCells.c(target.Book.ab);
            }

            if (this.valueCacheAlt != null)
            {
                target.valueCacheAlt = this.valueCacheAlt.c(target.Book.ac);
            }

            if (this.commentCells != null)
            {
                target.commentCells = this.commentCells.c(target.Book.ae);
            }

            if (this.styleCache != null)
            {
                target.styleCache = this.styleCache.c(target.Book.ad);
            }

            if (this.tables != null)
            {
                // Source and target tables are matched by position, so the target must hold at
                // least as many tables and columns as the source, in the same order. Only the an,
                // ao, ot and a settings and each column's formula text are copied.
                var sourceTables = this.tables.Tables;
                var index = 0;
                var count = sourceTables.Count;
                while (index < count)
                {
                    TableItem source = sourceTables[index];
                    TableItem copy = target.Drawings.Tables[index];
                    copy.an = source.an;
                    copy.ao = source.ao;
                    copy.ot = source.ot;
                    copy.a = source.a;
                    for (int i = 0; i < source.o.Count; i++)
                    {
                        TableColumn column = source.o[i];
                        copy.o[i].FormulaText = column.ColumnFormula;
                    }

                    index++;
                }
            }

            if (this.commentCache != null)
            {
                target.commentCache = this.commentCache.c(target.Book.au);
            }

            if (this.stringCache != null)
            {
                target.stringCache = this.stringCache.c(target.Book.at);
            }

            target.dc_ = this.dc_;
            target.cv_ = this.cv_;
            target.ct_ = this.ct_;
            target.SheetView.u = this.SheetView.u;
            target.SheetView.r = this.SheetView.r;
            target.SheetView.t = this.SheetView.t;
            target.SheetView.q = this.SheetView.q;
            target.SheetView.s = this.SheetView.s;
            target.SheetView.k = this.SheetView.k;
            target.SheetView.w = this.SheetView.w;
            target.SheetView.v = this.SheetView.v;
            target.outlineColumn = this.outlineColumn;
            target.da_ = this.da_;
            target.cs_ = this.cs_;
            target.cu_ = this.cu_;
            target.de_ = this.de_;
            target.df_ = this.df_;
            target.dg_ = this.dg_;
            target.dh_ = this.dh_;
            target.ShowColumnOutline = this.ShowColumnOutline;
            target.ShowRowOutline = this.ShowRowOutline;
            // The dictionary itself is new, so later key changes on one sheet do not affect the
            // other, but the object values are shared references.
            target.di_ = new Dictionary<string, object>(this.di_);
            if (this.hyperlinkCache != null)
            {
                target.hyperlinkCache = this.hyperlinkCache.c(target.Book.ah);
            }

            if (this.filterHost != null && target.filterHost != null)
            {
                // Only the first min(source, target) shapes get the source's ExtensionData, paired
                // by index.
                var shapeCount = Math.Min(this.filterHost.e, target.filterHost.e);
                for (int j = 0; j < shapeCount; j++)
                {
                    target.filterHost[j].ExtensionData = this.filterHost[j].ExtensionData;
                }
            }

            // For each column, only entries of kind UserDefined are copied, row by row over the
            // half-open range [c, e); null values are skipped.
            for (int column = 0; column < Pivots.ai.Count; column++)
            {
                var columnData = Pivots.ai[column];
                if (columnData == null)
                {
                    continue;
                }

                for (int l = 0; l < columnData.y; l++)
                {
                    var entry = columnData.x[l];
                    if (entry.itb != hq.UserDefined)
                    {
                        continue;
                    }

                    for (var row = entry.c; row < entry.e; row++)
                    {
                        var value = Pivots.iv(row, column, true);
                        if (value != null)
                        {
                            target.Pivots.dr(row, column, value);
                        }
                    }
                }
            }

            // Items are appended to the target's list rather than replacing it, so copying twice
            // adds them twice.
            if (this.Pivots.ar_ != null)
            {
                foreach (var item in this.Pivots.ar_.fi)
                {
                    target.Pivots.ar_.fi.Add(item);
                }
            }

            // Only g and h are copied, and only when the source's zo exists; the target's zo is
            // used as it is.
            if (this.CellStoreAccess.zo != null)
            {
                target.CellStoreAccess.zo.g = this.CellStoreAccess.zo.g;
                target.CellStoreAccess.zo.h = this.CellStoreAccess.zo.h;
            }
        }

        /// <summary>
        /// Counts how many times in a row each coordinate has gone up; any decrease resets the
        /// count to zero and an equal value leaves it unchanged. Starting at -1 makes the first
        /// rise give 0. Example: Track(0, 0) gives x 0 and y 0, Track(1, 5) gives 1 and 1, and
        /// Track(0, 6) gives x 0 and y 2.
        /// </summary>
        private sealed class ChangeCounter
        {
            public int xIncreases = -1;

            public int yIncreases = -1;

            public int lastX = -1;

            public int lastY = -1;

            public void Track(int x, int y)
            {
                if (x > lastX)
                {
                    xIncreases++;
                }
                else if (x < lastX)
                {
                    xIncreases = 0;
                }

                if (y > lastY)
                {
                    this.yIncreases++;
                }
                else if (y < lastY)
                {
                    this.yIncreases = 0;
                }

                lastY = y;
                lastX = x;
            }
        }

        /// <summary>
        /// Holds a row, a column and their spans in mutable properties, with no checks on the
        /// values.
        /// </summary>
        private class RangeBounds
        {
            private int row;

            private int column;

            private int rowSpan;

            private int columnSpan;

            public int Row
            {
                get => row;
                set => row = value;
            }

            public int Column
            {
                get => column;
                set => column = value;
            }

            public int RowSpan
            {
                get => rowSpan;
                set => rowSpan = value;
            }

            public int ColumnSpan
            {
                get => columnSpan;
                set => columnSpan = value;
            }
        }

        /// <summary>
        /// Formats a titled cell reference for messages. Index2 is stored zero-based and shown
        /// one-based.
        /// </summary>
        private class FormulaReferenceIssue
        {
            private int index;

            private int column;

            private string title;

            public int Index2
            {
                get => index;
                set => index = value;
            }

            public int Column
            {
                get => column;
                set => column = value;
            }

            public string Title
            {
                get => title;
                set => title = value;
            }

            public FormulaReferenceIssue(int index, int column, string title)
            {
                Index2 = index;
                this.Column = column;
                Title = title;
            }

            public override string ToString()
            {
                // Example: Index2 4 is shown as row 5 after the column text from
                // CellReferenceHelper.e, both with a $ prefix, after the title in quotes and
                // ResourceStrings.WordAt2.
                return "'" + Title + "' " + ResourceStrings.WordAt2 + " $" + CellReferenceHelper.e(this.Column) + "$" + (Index2 + 1);
            }
        }

        private class ValueResolver : CellResolver
        {
            private readonly IntervalSet<int> values;

            public ValueResolver(IntervalSet<int> values)
            {
                this.values = values;
            }

            /// <summary>
            /// Looks up the position in the interval set with c and casts the result to
            /// CellReference; a non-null value of another type throws InvalidCastException.
            /// </summary>
            public override CellReference Resolve(int row, int column)
            {
                return (CellReference)this.values.c(row, column);
            }
        }

        /// <summary>
        /// A non-array value is stored through Pivots.dr and only that single cell is refreshed. An
        /// array goes to SetObject with false, which handles placement and refresh itself.
        /// </summary>
        public void SetCellFormat(int row, int column, object value)
        {
            if (!(value is Array))
            {
                Pivots.dr(row, column, value);
                RefreshRange(row, column, 1, 1);
            }
            else
            {
                SetObject(row, column, value, false);
            }
        }

        /// <summary>
        /// FindImages returns a new list, so shapes can be deleted while it is enumerated without
        /// changing the collection that is being read.
        /// </summary>
        public void ClearHyperlinks(CellRange range)
        {
            if (filterHost != null)
            {
                foreach (var shape in FindImages(range))
                {
                    shape.Delete(true);
                }
            }
        }

        /// <summary>
        /// Returns the first legacy comment shape matched in the range, or null when there is no
        /// shape collection or no match.
        /// </summary>
        public object GetFormulaValue(CellRange range)
        {
            if (filterHost == null)
            {
                return null;
            }

            var list = FindImages(range);
            if (!list.Any())
            {
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Copies the template legacy comment shape to the range at source.n.g and source.n.h,
        /// links the copy to the comment through ig_, and then adds it with Shapes.ax. Both casts
        /// throw if the arguments have other types.
        /// </summary>
        public void ReplaceText(object comment, object template, CellRange range, bool copyOption)
        {
            var source = (IComment2)comment;
            var shape = (LegacyCommentShape)((LegacyCommentShape)template).CopyTo(range, source.n.g, source.n.h, this, -1, copyOption);
            shape.ig_ = source;
            Shapes.ax(shape);
        }

        private void DeleteChartsInRange(CellRange range)
        {
            if (filterHost == null)
            {
                return;
            }

            foreach (var shape in FindCharts(range))
            {
                shape.Delete(true);
            }
        }

        /// <summary>
        /// Threaded-comment counterpart of GetFormulaValue: returns the first matching
        /// ThreadedCommentShape or null.
        /// </summary>
        public object GetRangeValue(CellRange range)
        {
            if (filterHost == null)
            {
                return null;
            }

            var list = FindCharts(range);
            if (!list.Any())
            {
                return null;
            }

            return list[0];
        }

        /// <summary>
        /// Threaded counterpart of ReplaceText: it uses source.br for the position and links the
        /// copy through il_.
        /// </summary>
        public void ReplaceValue(object comment, object template, CellRange range, bool copyOption)
        {
            var source = (evc)comment;
            var shape = (ThreadedCommentShape)((ThreadedCommentShape)template).CopyTo(range, source.br.g, source.br.h, this, -1, copyOption);
            shape.il_ = source;
            Shapes.ax(shape);
        }

        private List<DrawingShape> FindCharts(CellRange range)
        {
            // The type pattern skips every shape that is not a ThreadedCommentShape before il_ is
            // read. A shape is kept when range.c returns true for its comment's br.
            return filterHost.Where((DrawingShape shape) => shape is ThreadedCommentShape threaded && range.c(threaded.il_.br)).ToList();
        }

        private List<DrawingShape> FindImages(CellRange range)
        {
            // The same filter as FindCharts, for LegacyCommentShape and its comment's n.
            return filterHost.Where((DrawingShape shape) => shape is LegacyCommentShape legacy && range.c(legacy.ig_.n)).ToList();
        }

        /// <summary>
        /// The comment records are removed from Validations first, and then the threaded shapes in
        /// the range are deleted.
        /// </summary>
        public void ClearValidation(CellRange range)
        {
            Validations.RemoveRangeComments(range);
            DeleteChartsInRange(range);
        }

        public void AddShape(evc comment)
        {
            // Casting through object lets this compile however evc relates to ThreadedComment; a
            // value that is not a ThreadedComment throws InvalidCastException at runtime.
            Validations.AddCommentThread((ThreadedComment)(object)comment);
        }

        public void ResetView()
        {
            // Calls bx on both span collections.
            RowSpans.bx();
            ColumnSpans.bx();
        }

        public void SetSelectedRanges(List<CellRange> ranges, int styleIndex, bool flag)
        {
            // The style is looked up by index in BookData.sy through apy and passed with the flag
            // to SetRangeFormat for all ranges.
            var style = BookData.sy.apy(styleIndex);
            SetRangeFormat(ranges, style, flag);
        }

        public jd GetPageSetupAt(int index)
        {
            // The as cast gives null when the entry at that index is not a jd, instead of
            // throwing.
            var data = Pivots.ae.dd.b(index) as jd;
            return data;
        }

        private bool IsViewMode(SelectionItem selection)
        {
            // True only when the selection's oac equals SheetView.ad.d.
            return selection.oac == SheetView.ad.d;
        }

        private bool IsRangeHidden(CellRange range)
        {
            return Layout.fa.ai(range);
        }

        /// <summary>
        /// Returns true at the first item in any list of Pivots.dr.Values whose b accepts the
        /// range's h and g, in that order. An empty dictionary gives false.
        /// </summary>
        private bool IsRangeOverlapped(CellRange range)
        {
            foreach (var ranges in Pivots.dr.Values)
            {
                foreach (var item in ranges)
                {
                    if (item.b(range.h, range.g))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
