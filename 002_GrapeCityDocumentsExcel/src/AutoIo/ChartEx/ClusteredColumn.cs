/*
 * Holds chart-model types as plain property bags, plus two static helpers that reduce a label or a
 * cell to a single value. DataLabel and AxisLabel prefer text over a number, while NumericCell
 * yields a double with 0 as the fallback. Series link a caption to a list of styles, and each
 * style carries a fill and per-point styles. The setters store the lists and objects they are
 * handed as references, without checking them.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.ChartEx
{
  internal class DataLabel
  {
    public double? NumericValue { get; set; }
    public string TextValue { get; set; }

    /// <summary>
    /// Text wins over the number, so a label with TextValue "" and NumericValue 5 yields "" and not
    /// "5". The number is formatted with double.ToString(), which uses the current culture, so 1.5
    /// may come out as "1,5". A null label or one with both values null yields null.
    /// </summary>
    public static string GetDisplayText(DataLabel label)
    {
      if (label == null)
        return null;

      if (label.TextValue != null)
        return label.TextValue;

      if (label.NumericValue != null)
        return label.NumericValue.ToString();

      return null;
    }
  }

  internal class NumericCell
  {
    public double? NumberValue { get; set; }
    public string TextValue { get; set; }

    /// <summary>
    /// NumberValue takes priority, so a cell with NumberValue 2 and TextValue "9" returns 2.
    /// Otherwise the text is parsed with the current culture. A null cell, null text and unparsable
    /// text like "abc" all return 0, so a result of 0 cannot tell an empty cell from a real zero.
    /// </summary>
    internal static double ParseNumber(NumericCell cell)
    {
      if (cell == null)
        return 0;

      var v = cell.NumberValue;
      if (v != null)
        return v.Value;

      if (cell.TextValue != null && double.TryParse(cell.TextValue, out var f))
        return f;

      return 0;
    }
  }

  internal class AxisLabel
  {
    public double? NumericValue { get; set; }
    public string TextValue { get; set; }

    /// <summary>
    /// Same precedence as DataLabel.GetDisplayText: text first, then the culture-formatted number,
    /// else null.
    /// </summary>
    public static string GetDisplayText(AxisLabel label)
    {
      if (label == null)
        return null;

      if (label.TextValue != null)
        return label.TextValue;

      if (label.NumericValue != null)
        return label.NumericValue.ToString();

      return null;
    }
  }

  internal class ChartText
  {
    public string Text { get; set; }
  }

  internal class TextRuns
  {
    public IReadOnlyList<ChartText> Runs { get; set; }
  }

  internal class ChartMetadata
  {
    public string Name { get; set; }
    public string Description { get; set; }
  }

  internal class SeriesInfo
  {
    public string Label { get; set; }
    public string Tooltip { get; set; }
  }

  internal class ChartCaption
  {
    public string Title { get; set; }
    public string Subtitle { get; set; }
  }

  internal class SeriesColor
  {
    public ElementModel Color { get; set; }
  }

  internal class DataPointStyle
  {
    public ElementModel Fill { get; set; }
    public string Label { get; set; }
  }

  internal class SeriesStyle
  {
    public ElementModel Fill { get; set; }
    public IReadOnlyList<DataPointStyle> Points { get; set; }
  }

  internal class ChartSeries
  {
    public string Name { get; set; }
    public ChartCaption Caption { get; set; }
    public IReadOnlyList<SeriesStyle> Styles { get; set; }
  }

  internal class StyleCollection
  {
    public IReadOnlyList<SeriesStyle> Styles { get; set; }
  }
}
