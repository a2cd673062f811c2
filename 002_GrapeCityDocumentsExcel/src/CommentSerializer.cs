/*
 * Converts legacy cell comments between worksheet shapes and a JSON object form, in both
 * directions. Writing walks the sheet's comment shapes in order, numbers them from 1 as zIndex,
 * and mostly emits only values that differ from fixed defaults (160 by 100 size, 9pt Arial, 1pt
 * border). Reading has two phases: ReadComments parses each JSON object into a CommentRecord, and
 * ApplyComments later creates comments on the named worksheets and copies each record onto its new
 * shape. Sizes carry a 14-point offset and positions a 7-unit shift, which writing adds or
 * subtracts and applying removes again.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class CommentSerializer
  {
    /// <summary>
    /// Generated comment shape names are this word, a space and a counter, e.g. "Comment 0".
    /// </summary>
    private static readonly string CommentName = "Comment";
    private static readonly string TextKey = "text";
    private static readonly string LocationKey = "location";
    private static readonly string DisplayModeKey = "displayMode";
    private static readonly string CommentStateKey = "commentState";
    private static readonly string WidthKey = "width";
    private static readonly string HeightKey = "height";
    private static readonly string FontFamilyKey = "fontFamily";
    private static readonly string FontStyleKey = "fontStyle";
    private static readonly string FontSizeKey = "fontSize";
    private static readonly string FontWeightKey = "fontWeight";
    private static readonly string TextDecorationKey = "textDecoration";
    private static readonly string ForeColorKey = "foreColor";
    private static readonly string BackColorKey = "backColor";
    private static readonly string OpacityKey = "opacity";
    private static readonly string LockedKey = "locked";
    private static readonly string LockTextKey = "lockText";
    private static readonly string DynamicMoveKey = "dynamicMove";
    private static readonly string DynamicSizeKey = "dynamicSize";
    private static readonly string HorizontalAlignKey = "horizontalAlign";
    private static readonly string AutoSizeKey = "autoSize";
    private static readonly string BorderWidthKey = "borderWidth";
    private static readonly string BorderStyleKey = "borderStyle";
    private static readonly string BorderColorKey = "borderColor";
    private static readonly string PaddingKey = "padding";
    private static readonly string ZIndexKey = "zIndex";
    private static readonly string ShowShadowKey = "showShadow";
    private static readonly string IndicatorSizeKey = "indicatorSize";
    private static readonly string IndicatorColorKey = "indicatorColor";
    private static readonly string IgnoreDefaultLocationKey = "ignoreDefaultLocation";
    private static readonly string RowIndexKey = "rowIndex";
    private static readonly string ColIndexKey = "colIndex";
    /// <summary>
    /// Written width and height are the shape size in points plus this value, and applying
    /// subtracts it again; a shape 146 points wide is written as 160, which equals the default and
    /// so is left out.
    /// </summary>
    private static readonly int SizeOffset = 14;
    /// <summary>
    /// Writing leaves fontFamily out when the font is Arial, and applying sets Arial when
    /// fontFamily is absent.
    /// </summary>
    private static readonly string DefaultFontName = "Arial";
    private static readonly string BoldWeight = "bold";
    private static readonly string NormalWeight = "normal";
    private static readonly string ItalicStyle = "italic";
    private static readonly string SolidBorder = "solid";
    private static readonly string DottedBorder = "dotted";
    private static readonly string DashedBorder = "dashed";
    private static readonly string DoubleBorder = "double";

    /// <summary>
    /// Collects the comment-type shapes first and then writes them in sheet order; shapes of other
    /// types are skipped and take no number.
    /// </summary>
    internal static void WriteComments(Worksheet2 sheet, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights)
    {
      List<DrawingShape> shapeList = new List<DrawingShape>();
      foreach (DrawingShape shape in sheet.Shapes)
      {
        if (shape.Type == ShapeType.Comment)
          shapeList.Add(shape);
      }
      // The counter starts at 1 and becomes each comment's zIndex, so the third comment written
      // gets zIndex 3.
      int num = 1;
      foreach (DrawingShape shape in shapeList)
      {
        CommentSerializer.WriteComment(shape, writer, columnWidths, rowHeights, num);
        ++num;
      }
    }

    internal static void WriteComment(DrawingShape shape, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights, int zIndex)
    {
      // WriteComments passes only shapes whose type is Comment; this method uses the result of the
      // cast without a null check.
      LegacyCommentShape commentShape = (object) shape as LegacyCommentShape;
      // x and y are the summed column widths and row heights before the shape, less 7;
      // ApplyComments adds the 7 back. E.g. a sum of 64 is written as x = 57.
      double num1 = commentShape.SumColumnWidthsToLeft(columnWidths) - 7.0;
      double num2 = commentShape.SumRowHeightsToTop(rowHeights) - 7.0;
      writer.WriteStartObject();
      writer.WriteProperty(CommentSerializer.TextKey, shape.TextFrame.TextRange.Text);
      CommentSerializer.WriteLocation(num1, num2, writer);
      // displayMode is only ever written as 1, for a visible comment; a hidden comment leaves the
      // key out.
      if (shape.Visible)
        writer.WriteProperty(CommentSerializer.DisplayModeKey, 1);
      // commentState comes from ShapeOptions.Priority and is written only when that value is set.
      if (commentShape.Comment.ShapeOptions.Priority.HasValue)
        writer.WriteProperty(CommentSerializer.CommentStateKey, commentShape.Comment.ShapeOptions.Priority.Value);
      // Width in points plus the 14 offset is compared with 160, the same default that
      // ReadComments seeds, so a default-width comment writes no width; height works the same way
      // against 100.
      if (FormulaDecoder.PixelsToPoints(commentShape.Width) + (double) CommentSerializer.SizeOffset != 160.0)
        writer.WriteProperty(CommentSerializer.WidthKey, FormulaDecoder.PixelsToPoints(commentShape.Width) + (double) CommentSerializer.SizeOffset);
      if (FormulaDecoder.PixelsToPoints(commentShape.Height) + (double) CommentSerializer.SizeOffset != 100.0)
        writer.WriteProperty(CommentSerializer.HeightKey, FormulaDecoder.PixelsToPoints(commentShape.Height) + (double) CommentSerializer.SizeOffset);
      IFontFormat font = commentShape.TextFrame.TextRange.Font;
      // The font keys are written only where they differ from Arial, upright, 9pt and normal
      // weight; the applying code resets italic and bold to false when their keys are absent.
      if (font.Name != CommentSerializer.DefaultFontName)
        writer.WriteProperty(CommentSerializer.FontFamilyKey, font.Name);
      if (font.Italic)
        writer.WriteProperty(CommentSerializer.FontStyleKey, CommentSerializer.ItalicStyle);
      // The size is written as text with a pt suffix, e.g. 11 becomes "11pt";
      // ReadCommentProperties strips the unit again with ParseNumberWithUnit.
      if ((double) font.Size != 9.0)
        writer.WriteProperty(CommentSerializer.FontSizeKey, font.Size.ToString() + "pt");
      if (font.Bold)
        writer.WriteProperty(CommentSerializer.FontWeightKey, CommentSerializer.BoldWeight);
      // textDecoration codes are 1 underline, 2 strikethrough and 3 both; the combined case is
      // tested first so it is not reduced to 1. Only a single underline counts, so another
      // underline type with strikethrough writes 2 and without it writes nothing.
      if (font.Underline == TextUnderlineType.Single && font.Strikethrough)
        writer.WriteProperty(CommentSerializer.TextDecorationKey, 3);
      else if (font.Underline == TextUnderlineType.Single)
        writer.WriteProperty(CommentSerializer.TextDecorationKey, 1);
      else if (font.Strikethrough)
        writer.WriteProperty(CommentSerializer.TextDecorationKey, 2);
      // Each colour is written as a hex string built from its RGB and TintAndShade, and only when
      // its colour type is not None.
      if (font.Color.ColorType != SolidColorType.None)
        writer.WriteProperty(CommentSerializer.ForeColorKey, StyleConverter3.ToHexString((ColorValue) font.Color.RGB, font.Color.TintAndShade));
      if (commentShape.Fill.Color.ColorType != SolidColorType.None)
        writer.WriteProperty(CommentSerializer.BackColorKey, StyleConverter3.ToHexString((ColorValue) commentShape.Fill.Color.RGB, commentShape.Fill.Color.TintAndShade));
      // Opacity is 1 minus the fill transparency and is written only for nonzero transparency;
      // e.g. transparency 0.25 gives opacity 0.75, and applying reverses the subtraction.
      if ((double) commentShape.Fill.Transparency != 0)
        writer.WriteProperty(CommentSerializer.OpacityKey, 1.0 - (double) commentShape.Fill.Transparency);
      // locked is written only when it is false, so whenever the key appears its value is false.
      if (!commentShape.Locked)
        writer.WriteProperty(CommentSerializer.LockedKey, commentShape.Locked);
      StyleConverter3.WritePlacement(commentShape, writer);
      if (FormulaDecoder.PixelsToPoints(commentShape.Line.Weight) != 1.0)
        writer.WriteProperty(CommentSerializer.BorderWidthKey, FormulaDecoder.PixelsToPoints(commentShape.Line.Weight));
      // WriteLineStyle writes a borderStyle on every path, so unlike most keys it is present on
      // every comment.
      CommentSerializer.WriteLineStyle(commentShape, writer);
      if (commentShape.Line.Color.ColorType != SolidColorType.None)
        writer.WriteProperty(CommentSerializer.BorderColorKey, StyleConverter3.ToHexString((ColorValue) commentShape.Line.Color.RGB, commentShape.Line.Color.TintAndShade));
      // Padding is written only when a text frame exists and its adapter's f is false; the four
      // margins are converted from pixels to points and nested under padding.
      if (commentShape.TextFrame != null && !((object) commentShape.TextFrame as TextFrameAdapter).f)
      {
        ITextFrame textFrame = commentShape.TextFrame;
        writer.WritePropertyName(CommentSerializer.PaddingKey);
        writer.WriteStartObject();
        writer.WriteProperty("left", FormulaDecoder.PixelsToPoints(textFrame.MarginLeft));
        writer.WriteProperty("top", FormulaDecoder.PixelsToPoints(textFrame.MarginTop));
        writer.WriteProperty("right", FormulaDecoder.PixelsToPoints(textFrame.MarginRight));
        writer.WriteProperty("bottom", FormulaDecoder.PixelsToPoints(textFrame.MarginBottom));
        writer.WriteEndObject();
        writer.WriteEmptyProperty();
      }
      // zIndex is always written and comes from the comment's position in the sheet, not from the
      // shape itself.
      writer.WriteProperty(CommentSerializer.ZIndexKey, zIndex);
      // showShadow, indicatorSize, indicatorColor and ignoreDefaultLocation are taken from
      // ShapeOptions' IsEnabled, Opacity, Label and IsLocked; ApplyComments writes the last three
      // back to the same members.
      bool? showShadow = commentShape.Comment.ShapeOptions.IsEnabled;
      if (showShadow.HasValue)
        writer.WriteProperty(CommentSerializer.ShowShadowKey, showShadow.Value);
      // rowIndex and colIndex are always written; ApplyComments skips any record that lacks either
      // one or has a negative one.
      writer.WriteProperty(CommentSerializer.RowIndexKey, commentShape.Comment.Location.Row);
      writer.WriteProperty(CommentSerializer.ColIndexKey, commentShape.Comment.Location.Column);
      double? indicatorSize = commentShape.Comment.ShapeOptions.Opacity;
      if (indicatorSize.HasValue)
        writer.WriteProperty(CommentSerializer.IndicatorSizeKey, indicatorSize.Value);
      if (!string.IsNullOrEmpty(commentShape.Comment.ShapeOptions.Label))
        writer.WriteProperty(CommentSerializer.IndicatorColorKey, commentShape.Comment.ShapeOptions.Label);
      bool? ignoreDefaultLocation = commentShape.Comment.ShapeOptions.IsLocked;
      if (ignoreDefaultLocation.HasValue)
        writer.WriteProperty(CommentSerializer.IgnoreDefaultLocationKey, ignoreDefaultLocation.Value);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes location as a nested object with x and y; ApplyComments reads both back through
    /// Convert.ToInt32, so fractional positions return as whole numbers.
    /// </summary>
    private static void WriteLocation(double x, double y, JsonWriter2 writer)
    {
      writer.WritePropertyName(CommentSerializer.LocationKey);
      writer.WriteStartObject();
      writer.WriteProperty("x", x);
      writer.WriteProperty("y", y);
      writer.WriteEndObject();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Maps the dash style onto three names: both dot styles become dotted, the six dash variants
    /// become dashed, and Solid and any other value become solid. ApplyBorderStyle maps dotted to
    /// SquareDot and dashed to Dash, so a RoundDot or LongDashDot border reads back as the plain
    /// style of its group.
    /// </summary>
    private static void WriteBorderStyle(LineDashStyle dashType, JsonWriter2 writer)
    {
      switch (dashType)
      {
        case LineDashStyle.Solid:
          writer.WriteProperty(CommentSerializer.BorderStyleKey, CommentSerializer.SolidBorder);
          break;
        case LineDashStyle.SquareDot:
        case LineDashStyle.RoundDot:
          writer.WriteProperty(CommentSerializer.BorderStyleKey, CommentSerializer.DottedBorder);
          break;
        case LineDashStyle.Dash:
        case LineDashStyle.DashDot:
        case LineDashStyle.DashDotDot:
        case LineDashStyle.LongDash:
        case LineDashStyle.LongDashDot:
        case LineDashStyle.LongDashDotDot:
          writer.WriteProperty(CommentSerializer.BorderStyleKey, CommentSerializer.DashedBorder);
          break;
        default:
          writer.WriteProperty(CommentSerializer.BorderStyleKey, CommentSerializer.SolidBorder);
          break;
      }
    }

    /// <summary>
    /// A ThinThin compound line is written as double and takes precedence over the dash style.
    /// </summary>
    private static void WriteLineStyle(LegacyCommentShape shape, JsonWriter2 writer)
    {
      ILineFormat line = shape.Line;
      if (line.Style == LineStyle.ThinThin)
        writer.WriteProperty(CommentSerializer.BorderStyleKey, CommentSerializer.DoubleBorder);
      else
        CommentSerializer.WriteBorderStyle(line.DashStyle, writer);
    }

    /// <summary>
    /// Reads an array of comment objects from the current reader position and returns one record
    /// per object; nothing is attached to cells here, as ApplyComments does that later from the
    /// returned list.
    /// </summary>
    internal static IList<CommentRecord> ReadComments(Worksheet2 sheet, JsonTokenReader reader)
    {
      IList<CommentRecord> records = (IList<CommentRecord>) new List<CommentRecord>();
      // The loop ends at an EndArray whose nz matches the value captured here, or when abq returns
      // false; an EndArray met at another nz does not end it.
      int depth = reader.nz;
      // This new empty collection is assigned to the sheet's comments before any record is read,
      // so the sheet holds it even when the array is empty.
      CommentCollection comments = new CommentCollection();
      ((CommentSheet) sheet.CellComments).Comments = comments;
      while (reader.abq() && (reader.nw != JsonTokenKind.EndArray || depth != reader.nz))
      {
        if (reader.nw == JsonTokenKind.StartObject)
        {
          CommentRecord record = new CommentRecord();
          record.Sheet = sheet;
          // The seeded 100 and 160 match the defaults the writer leaves out, so an omitted width
          // or height reads back as the default size; ApplyComments reads both x and y from
          // Location.
          record.Height = new double?(100.0);
          record.Width = new double?(160.0);
          record.Location = new Dictionary<string, object>();
          record.Location.Add("x", (object) 10);
          record.Location.Add("y", (object) -18);
          CommentSerializer.ReadCommentProperties(reader, record);
          records.Add(record);
        }
      }
      return records;
    }

    /// <summary>
    /// Reads properties until an EndObject whose nz matches the value at entry, assigning each
    /// known key's value to its field. For each known key abq is called once to move from the name
    /// to its value; unknown names fall to default and the loop moves on past their value tokens.
    /// </summary>
    internal static void ReadCommentProperties(JsonTokenReader reader, CommentRecord record)
    {
      int depth = reader.nz;
      while (reader.abq() && (reader.nw != JsonTokenKind.EndObject || depth != reader.nz))
      {
        if (reader.nw == JsonTokenKind.PropertyName)
        {
          // Key strings are matched case-sensitively and duplicate keys overwrite earlier values,
          // except padding and location, which replace their dictionaries' contents.
          switch (reader.nx as string)
          {
            case "text":
              reader.abq();
              record.Text = reader.nx as string;
              continue;
            case "location":
              // The seeded default x and y are removed so that only keys present in the JSON
              // object remain.
              record.Location.Clear();
              reader.abq();
              StyleConverter3.ReadPropertiesInto(record.Location, reader);
              continue;
            case "displayMode":
              reader.abq();
              record.DisplayMode = new int?(Convert.ToInt32(reader.nx));
              continue;
            case "commentState":
              reader.abq();
              record.CommentState = new int?(Convert.ToInt32(reader.nx));
              continue;
            case "width":
              reader.abq();
              // Width and height pass through Convert.ToInt32 before being stored as double; a
              // double value such as 160.6 is rounded to 161.
              record.Width = new double?((double) Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "height":
              reader.abq();
              record.Height = new double?((double) Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "fontFamily":
              reader.abq();
              record.FontFamily = reader.nx as string;
              continue;
            case "fontStyle":
              reader.abq();
              record.FontStyle = reader.nx as string;
              continue;
            case "fontSize":
              reader.abq();
              string fontSize = reader.nx as string;
              // The as-cast turns any non-string value into null before ParseNumberWithUnit runs;
              // the writer always emits a string such as "11pt".
              record.FontSize = new double?(FormulaDecoder.ParseNumberWithUnit(fontSize));
              continue;
            case "fontWeight":
              reader.abq();
              record.FontWeight = reader.nx as string;
              continue;
            case "textDecoration":
              reader.abq();
              record.TextDecoration = new int?(Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "foreColor":
              reader.abq();
              record.ForeColor = new ColorValue?(ColorValue.Parse(reader.nx as string));
              continue;
            case "backColor":
              reader.abq();
              string backColor = reader.nx as string;
              // Two named system colours map to fixed RGB values, compared case-insensitively. Any
              // other string goes to ColorValue.h.
              if ("infoBackground [80]".Equals(backColor, StringComparison.OrdinalIgnoreCase))
              {
                record.BackColor = new ColorValue?(ColorValue.Parse("#FFFFE1"));
                continue;
              }
              if ("window [65]".Equals(backColor, StringComparison.OrdinalIgnoreCase))
              {
                record.BackColor = new ColorValue?(ColorValue.Parse("#FFFFFF"));
                continue;
              }
              record.BackColor = new ColorValue?(ColorValue.Parse(backColor));
              continue;
            case "opacity":
              reader.abq();
              record.Opacity = new double?(Convert.ToDouble(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "locked":
              reader.abq();
              record.Locked = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "lockText":
              reader.abq();
              record.LockText = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "dynamicMove":
              reader.abq();
              record.DynamicMove = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "dynamicSize":
              reader.abq();
              record.DynamicSize = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "horizontalAlign":
              reader.abq();
              record.HorizontalAlign = new int?(Convert.ToInt32(reader.nx));
              continue;
            case "autoSize":
              reader.abq();
              record.AutoSize = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "borderWidth":
              reader.abq();
              // borderWidth is stored as an integer, so a written 1.5 comes back as a whole
              // number.
              record.BorderWidth = new int?(Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "borderStyle":
              reader.abq();
              record.BorderStyle = reader.nx as string;
              continue;
            case "borderColor":
              reader.abq();
              record.BorderColor = new ColorValue?(ColorValue.Parse(reader.nx as string));
              continue;
            case "padding":
              reader.abq();
              // Each padding key gets a fresh dictionary; ApplyComments uses only its left, top,
              // right and bottom entries.
              record.Padding = new Dictionary<string, object>();
              StyleConverter3.ReadPropertiesInto(record.Padding, reader);
              continue;
            case "zIndex":
              reader.abq();
              record.ZIndex = new int?(Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "showShadow":
              reader.abq();
              record.ShowShadow = new bool?(Convert.ToBoolean(reader.nx));
              continue;
            case "rowIndex":
              reader.abq();
              record.RowIndex = new int?(Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "colIndex":
              reader.abq();
              record.ColIndex = new int?(Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "indicatorSize":
              reader.abq();
              record.IndicatorSize = new double?(Convert.ToDouble(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            case "indicatorColor":
              reader.abq();
              record.IndicatorColor = reader.nx as string;
              continue;
            case "ignoreDefaultLocation":
              reader.abq();
              record.IgnoreDefaultLocation = new bool?(Convert.ToBoolean(reader.nx, (IFormatProvider) FormatContext.e));
              continue;
            default:
              continue;
          }
        }
      }
    }

    /// <summary>
    /// Creates a comment on the named worksheet for each usable record and copies the record onto
    /// the new shape. It first gathers, per worksheet index, the names of all shapes that are not
    /// comments, so generated names cannot match them. One counter runs across all records and
    /// sheets: it skips names already taken and rises after each created comment, so names stay
    /// distinct across the workbook.
    /// </summary>
    internal static void ApplyComments(SpreadsheetDocument workbook, List<CommentRecord> records, Dictionary<string, AnchorCollection<double>> columnWidths, Dictionary<string, AnchorCollection<double>> rowHeights)
    {
      Dictionary<int, System.Collections.Generic.HashSet<string>> dictionary = new Dictionary<int, System.Collections.Generic.HashSet<string>>();
      foreach (Worksheet2 worksheet in workbook.Worksheets2)
      {
        System.Collections.Generic.HashSet<string> hashSet = new System.Collections.Generic.HashSet<string>();
        foreach (DrawingShape shape in worksheet.Shapes)
        {
          // Comment shapes are left out of the set, so only other shapes' names block a generated
          // name.
          if (shape.Type != ShapeType.Comment && !hashSet.Contains(shape.Name))
            hashSet.Add(shape.Name);
        }
        dictionary.Add(worksheet.Index, hashSet);
      }
      int num = 0;
      foreach (CommentRecord record in records)
      {
        // A record is applied only when row, column, width and height all have values and both
        // indices are at least 0; other records are skipped without error. Records from
        // ReadComments always have width and height from its defaults.
        if (record.RowIndex.HasValue && record.ColIndex.HasValue && record.Width.HasValue && record.Height.HasValue && record.RowIndex.Value >= 0 && record.ColIndex.Value >= 0)
        {
          CellRange range = new CellRange(record.RowIndex.Value, record.ColIndex.Value, 1, 1);
          // x and y regain the 7 that WriteComment subtracted, and width and height lose the 14
          // offset; e.g. written values x 57 and width 160 become 64 and 146.
          int num1 = Convert.ToInt32(record.Location["x"], (IFormatProvider) FormatContext.e) + 7;
          int num2 = Convert.ToInt32(record.Location["y"], (IFormatProvider) FormatContext.e) + 7;
          double num3 = record.Width.Value - (double) CommentSerializer.SizeOffset;
          double num4 = record.Height.Value - (double) CommentSerializer.SizeOffset;
          Worksheet2 worksheet = workbook.Worksheets2[record.Sheet.Name];
          ISheet columnSpans = worksheet.Columns;
          // The sheet's width and height tables are copied, and SetValues sets the entries given
          // by ao to 0 in the copy only, so the dictionary entries stay unchanged for later
          // records.
          AnchorCollection<double> colWidthInfo = columnWidths[record.Sheet.Name].Copy();
          colWidthInfo.SetValues(columnSpans.ao, 0.0);
          ISheet rowSpans = worksheet.Rows;
          AnchorCollection<double> rowHeightInfo = rowHeights[record.Sheet.Name].Copy();
          rowHeightInfo.SetValues(rowSpans.ao, 0.0);
          // The name set is looked up by the index of the sheet held in Tag2, while the comment
          // itself is added to the worksheet found by name.
          IWorksheet ownerSheet = (IWorksheet) record.Sheet.Tag2;
          System.Collections.Generic.HashSet<string> hashSet = dictionary[ownerSheet.Index];
          // E.g. with the counter at 0 and another shape named "Comment 0", the loop moves to
          // "Comment 1"; the first free name is used.
          string key = CommentSerializer.CommentName + " " + num.ToString();
          while (hashSet.Contains(key))
          {
            ++num;
            key = CommentSerializer.CommentName + " " + num.ToString();
          }
          // If Add yields no LegacyCommentShape the record is skipped and the counter does not
          // advance.
          LegacyCommentShape commentShape = (object) worksheet.CellComments.Add(range, record.Text, key) as LegacyCommentShape;
          if (commentShape != null)
          {
            ++num;
            // The counter rises only after a successful Add; ar then gets the restored x, y, width
            // and height with the adjusted tables before any styling is set.
            commentShape.ar((double) num1, (double) num2, num3, num4, rowHeightInfo, colWidthInfo);
            IFontFormat font = commentShape.TextFrame.TextRange.Font;
            // The font name falls back to Arial, and italic and bold become false unless the
            // record holds exactly "italic" or "bold", so absent keys reset these values.
            font.Name = record.FontFamily ?? CommentSerializer.DefaultFontName;
            if (record.FontSize.HasValue)
              font.Size = record.FontSize.Value;
            font.Italic = record.FontStyle == CommentSerializer.ItalicStyle;
            font.Bold = record.FontWeight == CommentSerializer.BoldWeight;
            // textDecoration only sets flags: 3 sets underline and strikethrough, 1 underline, 2
            // strikethrough; other values change nothing, and no flag is ever cleared.
            if (record.TextDecoration.HasValue)
            {
              if (record.TextDecoration.Value == 3)
              {
                font.Underline = TextUnderlineType.Single;
                font.Strikethrough = true;
              }
              else if (record.TextDecoration.Value == 1)
                font.Underline = TextUnderlineType.Single;
              else if (record.TextDecoration.Value == 2)
                font.Strikethrough = true;
            }
            if (record.ForeColor.HasValue)
              font.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.ForeColor.Value.npa);
            if (record.BackColor.HasValue)
              commentShape.Fill.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.BackColor.Value.npa);
            if (record.DisplayMode.HasValue)
            {
              // Both InitiallyVisible and Visible follow displayMode, and any value other than 1 hides the
              // comment.
              commentShape.InitiallyVisible = record.DisplayMode.Value == 1;
              commentShape.Visible = record.DisplayMode.Value == 1;
            }
            if (record.Locked.HasValue)
              commentShape.Locked = record.Locked.Value;
            if (record.Padding != null)
            {
              foreach (KeyValuePair<string, object> keyValuePair in record.Padding)
              {
                // Every padding value is converted from points to pixels with invariant culture
                // before its key is matched, so "1.5" parses the same in any locale; keys other
                // than the four sides are then ignored.
                float margin = (float) FormulaDecoder.PointsToPixels(Convert.ToDouble(keyValuePair.Value, (IFormatProvider) System.Globalization.CultureInfo.InvariantCulture), -1);
                switch (keyValuePair.Key)
                {
                  case "left":
                    commentShape.TextFrame.MarginLeft = margin;
                    break;
                  case "top":
                    commentShape.TextFrame.MarginTop = margin;
                    break;
                  case "right":
                    commentShape.TextFrame.MarginRight = margin;
                    break;
                  case "bottom":
                    commentShape.TextFrame.MarginBottom = margin;
                    break;
                }
              }
            }
            // A missing dynamicMove or dynamicSize counts as true, and GetPlacement combines the
            // two into the placement option.
            bool dynamicMove = record.DynamicMove.HasValue ? record.DynamicMove.Value : true;
            bool dynamicSize = record.DynamicSize.HasValue ? record.DynamicSize.Value : true;
            commentShape.PlacementOption = StyleConverter3.GetPlacement(dynamicMove, dynamicSize);
            if (record.BorderWidth.HasValue)
              commentShape.Line.Weight = FormulaDecoder.PointsToPixels(record.BorderWidth.Value, -1);
            // ApplyBorderStyle returns early for a null style, so an absent borderStyle leaves the
            // line unchanged.
            CommentSerializer.ApplyBorderStyle(commentShape.Line, record.BorderStyle);
            if (record.BorderColor.HasValue)
              commentShape.Line.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.BorderColor.Value.npa);
            // Transparency is 1 minus opacity, e.g. opacity 0.75 gives transparency 0.25.
            if (record.Opacity.HasValue)
              commentShape.Fill.Transparency = 1.0 - record.Opacity.Value;
            if (record.IndicatorSize.HasValue)
              commentShape.Comment.ShapeOptions.Opacity = record.IndicatorSize;
            if (record.IndicatorColor != null)
              commentShape.Comment.ShapeOptions.Label = record.IndicatorColor;
            if (record.IgnoreDefaultLocation.HasValue)
              commentShape.Comment.ShapeOptions.IsLocked = record.IgnoreDefaultLocation;
          }
        }
      }
    }

    /// <summary>
    /// Applies a record to an existing comment with the same conversions as ApplyComments, but
    /// covers only text, geometry, font, colours, visibility, lock, placement and border; padding
    /// and indicator settings are not applied, and displayMode sets only Visible. Width, Height and
    /// both location keys are read without checks, so the record must hold them.
    /// </summary>
    internal static void ApplyCommentProperties(IComment comment, CommentRecord record, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights)
    {
      int num1 = Convert.ToInt32(record.Location["x"], (IFormatProvider) FormatContext.e) + 7;
      int num2 = Convert.ToInt32(record.Location["y"], (IFormatProvider) FormatContext.e) + 7;
      double width = record.Width.Value - (double) CommentSerializer.SizeOffset;
      double height = record.Height.Value - (double) CommentSerializer.SizeOffset;
      // The given tables are passed to ar as they are, with no copy or zeroing as in
      // ApplyComments.
      comment.Text = record.Text;
      ((ShapeFormat) (object) comment.Shape).a.ar((double) num1, (double) num2, width, height, rowHeights, columnWidths);
      IFontFormat font = comment.Shape.TextFrame.TextRange.Font;
      font.Name = record.FontFamily ?? CommentSerializer.DefaultFontName;
      if (record.FontSize.HasValue)
        font.Size = record.FontSize.Value;
      font.Italic = record.FontStyle == CommentSerializer.ItalicStyle;
      font.Bold = record.FontWeight == CommentSerializer.BoldWeight;
      if (record.TextDecoration.HasValue)
      {
        if (record.TextDecoration.Value == 3)
        {
          font.Underline = TextUnderlineType.Single;
          font.Strikethrough = true;
        }
        else if (record.TextDecoration.Value == 1)
          font.Underline = TextUnderlineType.Single;
        else if (record.TextDecoration.Value == 2)
          font.Strikethrough = true;
      }
      if (record.ForeColor.HasValue)
        font.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.ForeColor.Value.npa);
      if (record.BackColor.HasValue)
        comment.Shape.Fill.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.BackColor.Value.npa);
      if (record.DisplayMode.HasValue)
        comment.Visible = record.DisplayMode.Value == 1;
      if (record.Locked.HasValue)
        comment.Shape.Locked = record.Locked.Value;
      bool dynamicMove = record.DynamicMove.HasValue ? record.DynamicMove.Value : true;
      bool dynamicSize = record.DynamicSize.HasValue ? record.DynamicSize.Value : true;
      comment.Shape.Placement = StyleConverter3.GetPlacement(dynamicMove, dynamicSize);
      if (record.BorderWidth.HasValue)
        comment.Shape.Line.Weight = FormulaDecoder.PointsToPixels(record.BorderWidth.Value, -1);
      CommentSerializer.ApplyBorderStyle(comment.Shape.Line, record.BorderStyle);
      if (record.BorderColor.HasValue)
        comment.Shape.Line.Color.RGB = (System.Drawing.Color) ColorValue.FromArgb(record.BorderColor.Value.npa);
      // Opacity is applied last, so a record without it returns here after all other settings are
      // in place.
      if (!record.Opacity.HasValue)
        return;
      comment.Shape.Fill.Transparency = 1.0 - record.Opacity.Value;
    }

    /// <summary>
    /// Sets only the dash style for solid, dotted and dashed, and only the compound style for
    /// double; null and unknown strings change nothing. Matching is case-sensitive, so "Solid" is
    /// ignored.
    /// </summary>
    private static void ApplyBorderStyle(ILineFormat line, string style)
    {
      if (style == null)
        return;
      if (style == CommentSerializer.SolidBorder)
        line.DashStyle = LineDashStyle.Solid;
      else if (style == CommentSerializer.DottedBorder)
        line.DashStyle = LineDashStyle.SquareDot;
      else if (style == CommentSerializer.DashedBorder)
      {
        line.DashStyle = LineDashStyle.Dash;
      }
      else
      {
        if (!(style == CommentSerializer.DoubleBorder))
          return;
        line.Style = LineStyle.ThinThin;
      }
    }
  }
}
