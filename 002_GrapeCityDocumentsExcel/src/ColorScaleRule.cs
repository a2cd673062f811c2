/*
 * Computes a solid background fill for each cell under a two- or three-color scale conditional
 * format. Evaluate turns a cell value into a number and passes it to CreateFill. On first use,
 * CreateFill resolves each threshold through GetThresholdValue, sorts the results, pairs them with
 * the colors in list order, and caches them until Context is set or ResetThresholds runs. A value
 * lying between two thresholds is blended by GetPercent and InterpolateColor. Min, Max and Percent
 * thresholds rely on minValue and maxValue, which are loaded lazily from the range's numeric
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class ColorScaleRule : ConditionalFormat2
    {
      /// <summary>
      /// True once CreateFill has resolved and cached min, mid, max and their colors; while it
      /// stays true, later cells reuse those numbers instead of recomputing them.
      /// </summary>
      public bool thresholdsReady = false;

      private ColorScaleType scaleType;

      /// <summary>
      /// Sorted threshold numbers cached by CreateFill; mid is used only by the three-color path.
      /// </summary>
      private double min;

      private double mid;

      private double max;

      private ThemeColor2 minColor;

      private ThemeColor2 midColor;

      private ThemeColor2 maxColor;

      /// <summary>
      /// Write-only; Evaluate, GetThresholdValue and InterpolateColor all dereference sheet, so it
      /// must be set here or through CanApply before a cell is evaluated.
      /// </summary>
      public Worksheet3 Sheet
      {
        set { sheet = value; }
      }

      public override CellRangeList Context
      {
        set
        {
          ijy = value;
          if (ijy != null)
            q = ijy.ToGrid();
          else
            q = null;
          // A new range invalidates the cached statistics and thresholds, so the next CreateFill
          // recomputes them against the new cells.
          ResetThresholds();
        }
      }

      public ColorScaleType ScaleType
      {
        get
        {
          return scaleType;
        }
        set
        {
          scaleType = value;
        }
      }

      /// <summary>
      /// Custom adds no criteria or colors, so CanApply returns false until both lists hold at
      /// least two entries.
      /// </summary>
      public ColorScaleRule() : this(ColorScaleType.Custom)
      {
      }
      
      public List<ThresholdValue> criteria = new List<ThresholdValue>();

      public List<ThemeColor2> colors = new List<ThemeColor2>();
      
      public ColorScaleRule(ColorScaleType colorScaleType)
      {
        ScaleType = colorScaleType;
        switch (colorScaleType)
        {
          // Two stops: lowest value maps to the Yellow default and highest to the Green default.
          case ColorScaleType.MinMaxGreenColorScale:
          {
            var mincv = new ThresholdValue();
            mincv.Kind = CfvoType.Min;
            criteria.Add(mincv);
            var maxcv = new ThresholdValue();
            maxcv.Kind = CfvoType.Max;
            criteria.Add(maxcv);
            var mincc = new ThemeColor2();
            mincc.Kind = ColorKind.RGB;
            mincc.Value = ThemeColor2.ParseHex(ColorScaleDefaults.Yellow);
            mincc.Normalize();
            colors.Add(mincc);
            var maxcc = new ThemeColor2();
            maxcc.Kind = ColorKind.RGB;
            maxcc.Value = ThemeColor2.ParseHex(ColorScaleDefaults.Green);
            maxcc.Normalize();
            colors.Add(maxcc);
            break;
          }
          case ColorScaleType.ThreeColorScale:
          {
            var mincv = new ThresholdValue();
            mincv.Kind = CfvoType.Min;
            criteria.Add(mincv);
            var midcv = new ThresholdValue();
            midcv.Kind = CfvoType.Percentile;
            // The middle stop is the 50th percentile, which GetThresholdValue interpolates from
            // the sorted cell values.
            midcv.Value = "50";
            criteria.Add(midcv);
            var maxcv = new ThresholdValue();
            maxcv.Kind = CfvoType.Max;
            criteria.Add(maxcv);
            var mincc = new ThemeColor2();
            mincc.Kind = ColorKind.RGB;
            mincc.Value =  ThemeColor2.ParseHex(ColorScaleDefaults.Red);
            mincc.Normalize();
            colors.Add(mincc);
            var midcc = new ThemeColor2();
            midcc.Kind = ColorKind.RGB;
            midcc.Value = ThemeColor2.ParseHex(ColorScaleDefaults.Yellow);
            midcc.Normalize();
            colors.Add(midcc);
            var maxcc = new ThemeColor2();
            maxcc.Kind = ColorKind.RGB;
            maxcc.Value = ThemeColor2.ParseHex(ColorScaleDefaults.Green);
            maxcc.Normalize();
            colors.Add(maxcc);
            break;
          }
        }
      }

      private Worksheet3 sheet;

      public override bool CanApply(Worksheet3 wb, int row, int column, object value)
      {
        if (value != null && !hasError)
        {
          var v = CellValueConverter.b(value, wb.Workbook.Culture);
          if (v.HasValue && criteria.Count >= 2 && colors.Count >= 2)
          {
            // Stores the sheet as a side effect, so a later Evaluate can reach the workbook
            // culture and the cell data.
            sheet = wb;
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Set when CreateFill throws; while it is set, CanApply returns false and Evaluate returns
      /// an empty format.
      /// </summary>
      private bool hasError;

      /// <summary>
      /// Lazily loaded by LoadMinMax and read by the Min, Max and Percent thresholds; null means
      /// not loaded yet.
      /// </summary>
      private double? minValue;

      private double? maxValue;

      public override void ResetThresholds()
      {
        ClearMinMax();
        thresholdsReady = false;
      }

      public override ConditionalFormat2 Copy()
      {
        // Threshold entries are cloned so the copy can resolve its own automatic values without
        // changing this rule.
        var copy = (ColorScaleRule)base.Copy();
        copy.criteria = new List<ThresholdValue>();
        foreach (var threshold in criteria)
        {
          copy.criteria.Add(threshold.Clone());
        }
        // A fresh list, so adding or removing colors on the copy leaves this rule's list
        // unchanged.
        copy.colors = new List<ThemeColor2>();
        foreach (var color in colors)
        {
          copy.colors.Add(color);
        }
        return copy;
      }

      public override IEnumerable<object> EnumerateValues(IWorksheet3 col)
      {
        foreach (var t in criteria)
        {
          var value = t;
          // An unset or automatic threshold is resolved to a number and written back into the
          // criterion, so later reads see that number.
          if (value.Value == null || value.IsAutomatic)
          {
            if (!HasMinMax())
            {
              var data = col.GetNumericValues(Context);
              maxValue = ListStatistics.d(data);
              minValue = ListStatistics.b(data);
            }
            value.Value = GetThresholdValue(Context.FirstRow, Context.FirstColumn, value);
          }

          if (value.IsFormula)
          {
            object formulValue = null;
            try
            {
              // Substring(1) drops the leading character of the stored text, which UpdateCriteria
              // writes as "=".
              formulValue = ((IFormulaService)col.Formulas).Evaluate(value.Value.ToString().Substring(1), Context.FirstRow, Context.FirstColumn, null, false, FormulaKind.General, true, false);
            }
            catch (InvalidFormulaException e)
            {
              // Rethrows with the range's top-left cell in the message, so the error names the
              // rule's location.
              throw new InvalidFormulaException($"The condition's formula in {new CellRange5(Context.FirstRow, Context.FirstColumn, 1, 1)} is invalid! [{e.Message}]");
            }

            yield return formulValue;
          }
          else
          {
            yield return value.Value.ToString();
          }
        }
      }

      /// <summary>
      /// Values are matched to criteria by position, so there must be no more values than criteria;
      /// only formula thresholds are rewritten.
      /// </summary>
      public override void UpdateCriteria(IEnumerable<object> values, IFormulaService formulas)
      {
        int index = 0;
        foreach (var value in values)
        {
          var threshold = criteria[index];
          if (threshold.IsFormula)
          {
            threshold.Value = "=" + formulas.ToText(value, Context.FirstRow, Context.FirstColumn, null, OutputFormat.General, true, false, false);
          }
          index++;
        }
      }

      public override ConditionalFormat Evaluate(int rowIdx, int colIdx, object v, FormatContext context)
      {
        var dps = new ConditionalFormat();
        if (v != null && !hasError)
        {
          double? value = CellValueConverter.b(v, sheet.Workbook.Culture);
          if (value != null)
          {
            int step1count = criteria.Count;
            int step2count = colors.Count;
            if (step1count >= 2 && step2count >= 2)
            {
              double val = value.Value;
              // The stop count is the smaller list's size; for example, three criteria with two
              // colors uses the two-color path.
              var cflr = CreateFill(rowIdx, colIdx, val, Math.Min(step1count, step2count));
              if (cflr != null) dps.Format.ndd = cflr;
            }
          }
        }

        dps.UpdateFlags();
        return dps;
      }

      private SortFormat CreateFill(int rowIdx, int colIdx, double value, int colorNumber)
      {
        var dps = new PatternFill();
        dps.ncj = PatternType2.Solid;
        try
        {
          double percent = 0;
          var thresholdValues = new List<double>();
          if (colorNumber == 2)
          {
            if (!thresholdsReady)
            {
              // Both the threshold row and column come from the first evaluated cell; the cached
              // result then serves every later cell.
              thresholdValues.Add(GetThresholdValue(rowIdx, colIdx, criteria[0]));   
              thresholdValues.Add(GetThresholdValue(rowIdx, colIdx, criteria[1]));   
              // Sorting lets criteria be listed in any order; colors are still taken in list
              // order, so colors[0] always goes with the smallest threshold.
              thresholdValues.Sort();
              min = thresholdValues[0];
              max = thresholdValues[1];
              minColor = colors[0];
              maxColor = colors[1];
              thresholdsReady = true;
              x = false;
            }

            // A value matched against an end stop by ComparisonHelper.c takes that stop's color
            // outright, without interpolation.
            if (ComparisonHelper.c(value, max))
            {
              dps.ncl = maxColor;
            }
            else if (ComparisonHelper.c(value, min))
            {
              dps.ncl = minColor;
            }
            else
            {
              percent = GetPercent(value, min, max);
              dps.ncl = InterpolateColor(percent, minColor, maxColor);
            }
          }
          else if (colorNumber >= 3)
          {
            if (!thresholdsReady)
            {
              thresholdValues.Add(GetThresholdValue(rowIdx, colIdx, criteria[0]));
              thresholdValues.Add(GetThresholdValue(rowIdx, colIdx, criteria[1]));   
              thresholdValues.Add(GetThresholdValue(rowIdx, colIdx, criteria[2]));
              thresholdValues.Sort();
              min = thresholdValues[0];
              mid = thresholdValues[1];
              max = thresholdValues[2];
              minColor = colors[0];
              midColor = colors[1];
              maxColor = colors[2];
              thresholdsReady = true;
              x = false;
            }
            if (ComparisonHelper.c(value, max))
            {
              dps.ncl = maxColor;
            }
            else if (ComparisonHelper.c(value, min))
            {
              dps.ncl = minColor;
            }
            else if (ComparisonHelper.c(value, mid))
            {
              dps.ncl = midColor;
            }
            else if (ComparisonHelper.b(value, mid))
            {
              percent = GetPercent(value, min, mid);
              dps.ncl = InterpolateColor(percent, minColor, midColor);
            }
            else
            {
              percent = GetPercent(value, mid, max);
              dps.ncl = InterpolateColor(percent, midColor, maxColor);
            }
          }
        }
        catch (Exception)
        {
          // Any failure, for example a percentile over a range with no numeric values, disables
          // the rule and drops the cached statistics.
          hasError = true;
          ClearMinMax();
          return null;
        }
        // Marks both the background and the pattern type as set, so the solid fill takes effect.
        dps.nci |= FillParts.Background |
                   FillParts.PatterType;
        return dps;
      }

      private double GetThresholdValue(int rowIdx, int colIdx, ThresholdValue value)
      {
        double result = 0;
        double? dv;
        switch (value.Kind)
        {
          case CfvoType.Min:
          {
            // minValue and maxValue are loaded together, so checking both at once avoids reading a
            // half-filled cache.
            if (!HasMinMax())
              LoadMinMax();
            result = minValue.Value;
            break;
          }
          case CfvoType.Max:
          {
            if (!HasMinMax())
              LoadMinMax();
            result = maxValue.Value;
            break;
          }
          // Num and Formula are both evaluated by ValidationValue relative to the range's first
          // cell; a null result leaves the threshold at 0.
          case CfvoType.Num:
          case CfvoType.Formula:
          {
            var score = new ValidationValue(value.Value, Context.FirstRow, Context.FirstColumn, sheet.Workbook.Culture, ValidationType.Custom);
            dv = score.GetNumericValue(sheet as ICalcHost, rowIdx, colIdx);
            if (dv.HasValue)
              result = dv.Value;
            break;
          }
          case CfvoType.Percent:
          {
            var score = new ValidationValue(value.Value, Context.FirstRow, Context.FirstColumn, sheet.Workbook.Culture, ValidationType.Custom);
            dv = score.GetNumericValue(sheet as ICalcHost, rowIdx, colIdx);
            if (dv.HasValue)
            {
              if (!HasMinMax())
                LoadMinMax();
              // The percent is taken along the span between minValue and maxValue; for example,
              // minValue 10, maxValue 30 and 25% gives 10 + 20 × 0.25 = 15.
              result = minValue.Value + (maxValue.Value - minValue.Value) * dv.Value * 0.01;
            }
            break;
          }
          case CfvoType.Percentile:
          {
            var score = new ValidationValue(value.Value, Context.FirstRow, Context.FirstColumn, sheet.Workbook.Culture, ValidationType.Custom);
            dv = score.GetNumericValue(sheet as ICalcHost, rowIdx, colIdx);
            if (dv.HasValue)
            {
              var validValues = sheet.GetNumericValues(Context).ToArray();
              int count = validValues.Length;
              System.Array.Sort(validValues, new NaNFirstDoubleComparer());
              // Linear-interpolated percentile position; for example, with 5 values and 50%, d = 4
              // × 0.5 = 2 and de = 0, giving validValues[2].
              double d = (count - 1) * (dv.Value * 0.01);
              double de = d % 1;
              if (de == 0)
              {
                result = validValues[(int)d];
              }
              else
              {
                // For example, with 4 values and 50%, d = 1.5, so the result is validValues[1] +
                // 0.5 × (validValues[2] − validValues[1]).
                result = validValues[(int)d] + de * (validValues[(int)d + 1] - validValues[(int)d]);
              }
            }
            break;
          }
        }

        return result;
      }

      /// <summary>
      /// Clamps to the range 0 to 1; for example, value 15 between 10 and 30 gives 5 / 20 = 0.25.
      /// </summary>
      private double GetPercent(double value, double min, double max)
      {
        if (value <= min)
        {
          return 0;
        }

        if (value >= max)
        {
          return 1;
        }

        return (value - min) / (max - min);
      }

      private ThemeColor2 InterpolateColor(double percent, ThemeColor2 color1, ThemeColor2 color2)
      {
        var c = new ThemeColor2();
        c.Kind = ColorKind.RGB;
        // A percent outside 0 to 1 leaves Value at its default while still marking every component
        // as set.
        if (0 <= percent && percent <= 1)
        {
          var cc1 = ((IWorksheetOperations)sheet.Charts).GetFontDescriptor(color1);
          var a1 = cc1.ff;
          var r1 = cc1.fc;
          var g1 = cc1.fd;
          var b1 = cc1.fe;

          var cc2 = ((IWorksheetOperations)sheet.Charts).GetFontDescriptor(color2);
          var a2 = cc2.ff;
          var r2 = cc2.fc;
          var g2 = cc2.fd;
          var b2 = cc2.fe;
          
          // Each of the four components is blended linearly and kept unchanged when both ends are
          // equal; for example, 0 and 200 at 0.25 gives 50.
          var af = a1 == a2 ? a1 : a1 * (1 - percent) + a2 * percent;
          var rf = r1 == r2 ? r1 : r1 * (1 - percent) + r2 * percent;
          var gf = g1 == g2 ? g1 : g1 * (1 - percent) + g2 * percent;
          var bf = b1 == b2 ? b1 : b1 * (1 - percent) + b2 * percent;
          // Each blended component is truncated to a byte and packed high to low into one 32-bit
          // value.
          var consolidated = ((byte)af << 24) | ((byte)rf << 16) | ((byte)gf << 8) | (byte)bf;
          c.Value = (int)(consolidated & 0xFFFFFFFFL);
        }

        c.Flags = ColorComponents.All;
        return c;
      }

      private void LoadMinMax()
      {
        // Reads through sheet, so sheet must already be set, whereas EnumerateValues fills the
        // same cache from the worksheet it is passed.
        var data = sheet.GetNumericValues(Context);    
        maxValue = ListStatistics.d(data);
        minValue = ListStatistics.b(data);
      }

      private bool HasMinMax()
      {
        return minValue.HasValue && maxValue.HasValue;
      }

      private void ClearMinMax()
      {
        minValue = null;
        maxValue = null;
      }
    }
}
