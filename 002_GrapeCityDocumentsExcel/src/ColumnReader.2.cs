/*
 * Reads one column-range record into fields and then, in Apply, writes them onto the sheet's
 * column collections and, when styles are loaded, onto the column styles. Reset puts the fields
 * back to their defaults. ReadAttribute fills them one attribute at a time. Apply uses the
 * collected min and max to cover the whole span in one call per collection. One instance serves
 * every record, so values from an earlier record stay in the fields unless Reset runs between
 * records.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ColumnReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;
        private readonly SheetViewState styles;

        private int minColumn;

        private int maxColumn;

        private double width;

        private bool isHidden;

        private bool bestFit;

        private bool customWidth;

        private int styleIndex;

        private int styleId;

        private int outlineLevel;

        private bool collapsed;

        public ColumnReader(Worksheet2 sheet, SheetViewState styles)
        {
            this.sheet = sheet;
            b = "col";
            c = 4;
            this.styles = styles;
        }

        public override void Reset()
        {
            minColumn = 0;
            maxColumn = 0;
            width = 0.0;
            isHidden = false;
            bestFit = false;
            customWidth = false;
            // -1 means no style was read. Apply applies only values of 0 or above, so 0 counts as
            // a real index.
            styleIndex = -1;
            styleId = -1;
            outlineLevel = 0;
            collapsed = false;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aah() as string)
            {
                case "min":
                    {
                        // One is subtracted from min and from max. With min 1 and max 3 the fields
                        // become 0 and 2, and Apply then covers 3 columns starting at index 0.
                        int j = reader.aad() - 1;
                        minColumn = j;
                        break;
                    }
                case "max":
                    {
                        int j = reader.aad() - 1;
                        maxColumn = j;
                        break;
                    }
                case "width":
                    {
                        double num = reader.aae();
                        width = num;
                        break;
                    }
                case "bestFit":
                    bestFit = reader.aac();
                    break;
                case "hidden":
                    isHidden = reader.aac();
                    break;
                case "e":
                    styleIndex = reader.aad();
                    break;
                case "t":
                    styleId = reader.aad();
                    break;
                case "customWidth":
                    customWidth = reader.aac();
                    break;
                case "outlineLevel":
                    // The outline level is kept only when the load options include styles.
                    // Otherwise it stays 0 and Apply writes no outline level.
                    if (!base.a.bs.IncludeStyles)
                    {
                        break;
                    }
                    {
                        int num3 = reader.aad();
                        outlineLevel = num3;
                        break;
                    }
                case "collapsed":
                    collapsed = reader.aac();
                    break;
            }
        }

        public override void Apply()
        {
            // The count includes both ends. minColumn 4 and maxColumn 6 give 3.
            int num = maxColumn - minColumn + 1;
            // A width of 0 is never stored as a width. The branch below marks such columns hidden
            // instead.
            if (width != 0.0)
            {
                AnchorCollection<double> widths = sheet.Columns.HeightOverrides;
                // SetValue gets false when the collection is empty or when the last run's iva is
                // below minColumn, meaning the record lies past every stored run. Otherwise the
                // overload without that flag is used.
                if (widths.RunCount == 0 || widths[widths.RunCount - 1].iva < minColumn)
                {
                    widths.SetValue(minColumn, num, width, false);
                }
                else
                {
                    widths.SetValue(minColumn, num, width);
                }
            }
            // Reset sets width to 0, so a record with no width attribute is also added to
            // HiddenRanges, just like an explicit hidden flag or width 0.
            if (isHidden || width == 0.0)
            {
                CellRefSet hiddenColumns = sheet.Columns.HiddenRanges;
                // This is the same split as for widths. Past the last span it calls f with true,
                // otherwise it calls p.
                if (hiddenColumns.SpanCount == 0 || hiddenColumns[hiddenColumns.SpanCount - 1].iuy < minColumn)
                {
                    hiddenColumns.f(minColumn, num, true);
                }
                else
                {
                    hiddenColumns.p(minColumn, num);
                }
            }
            if (outlineLevel > 0)
            {
                AnchorCollection<int> outlineLevels = sheet.Columns.at;
                if (outlineLevels.RunCount == 0 || outlineLevels[outlineLevels.RunCount - 1].iva < minColumn)
                {
                    outlineLevels.SetValue(minColumn, num, outlineLevel, true);
                }
                else
                {
                    outlineLevels.SetValue(minColumn, num, outlineLevel);
                }
            }
            if (bestFit)
            {
                sheet.Columns.WrapRanges.p(minColumn, num);
            }
            // Every index from min to max inclusive goes into au. ColumnsReader.Apply later trims
            // this set against the outline-level runs.
            if (collapsed)
            {
                for (int i = minColumn; i <= maxColumn; i++)
                {
                    sheet.Columns.au.Add(i);
                }
            }
            // Both style indexes are skipped when styles are excluded.
            if (!base.a.bs.IncludeStyles)
            {
                return;
            }
            // If a record has both values, both calls run and the one for styleId comes second.
            if (styleIndex >= 0)
            {
                styles.SetColumnStyle(minColumn, styleIndex, num);
            }
            if (styleId >= 0)
            {
                // The id is passed bitwise-complemented, so id 5 becomes -6. That keeps it apart
                // from the non-negative styleIndex values passed above.
                styleId = ~styleId;
                styles.SetColumnStyle(minColumn, styleId, num);
            }
        }
    }
}
