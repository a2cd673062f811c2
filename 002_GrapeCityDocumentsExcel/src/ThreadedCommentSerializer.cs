/*
 * Writes threaded comments in the same JSON object form the legacy comment writer uses, one object
 * per threaded comment shape. The text flattens the thread and its replies into a single block,
 * and location, border style, size, colours, cell position and a zIndex counted from 1 follow.
 * Positions use the same 7-unit shift and sizes the same 14-point offset as legacy comments, and
 * no reading code appears here.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
  internal partial class ThreadedCommentSerializer
  {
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
    private static readonly string RowIndexKey = "rowIndex";
    private static readonly string ColIndexKey = "colIndex";
    private static readonly int SizeOffset = 14;
    private static readonly string DefaultFontName = "Arial";
    private static readonly string BoldWeight = "bold";
    private static readonly string NormalWeight = "normal";
    private static readonly string ItalicStyle = "italic";
    private static readonly string SolidBorder = "solid";
    private static readonly string DottedBorder = "dotted";
    private static readonly string DashedBorder = "dashed";
    private static readonly string DoubleBorder = "double";

    /// <summary>
    /// Collects threaded-comment shapes first and numbers them from 1 in sheet order; the number is
    /// written as zIndex.
    /// </summary>
    internal static void WriteThreadedComments(Worksheet2 sheet, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights)
    {
      List<DrawingShape> shapeList = new List<DrawingShape>();
      foreach (DrawingShape shape in sheet.Shapes)
      {
        if (shape.Type == ShapeType.CommentThreaded)
          shapeList.Add(shape);
      }
      int num = 1;
      foreach (DrawingShape shape in shapeList)
      {
        ThreadedCommentSerializer.WriteThreadedComment(shape, writer, columnWidths, rowHeights, num);
        ++num;
      }
    }

    internal static void WriteThreadedComment(DrawingShape shape, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights, int zIndex)
    {
      // Unlike the legacy writer, only text, location, border style, size, fill and border
      // colours, cell position and zIndex are written; font, opacity, padding and display mode are
      // not.
      ThreadedCommentShape commentShape = (object) shape as ThreadedCommentShape;
      // Position is the summed widths and heights before the shape, less 7, e.g. 64 becomes 57.
      double num1 = commentShape.SumColumnWidthsToLeft(columnWidths) - 7.0;
      double num2 = commentShape.SumRowHeightsToTop(rowHeights) - 7.0;
      writer.WriteStartObject();
      ThreadedCommentSerializer.WriteThreadedCommentText(shape, writer);
      ThreadedCommentSerializer.WriteLocation(num1, num2, writer);
      ThreadedCommentSerializer.WriteLineStyle(commentShape.Line, writer);
      // Size is left out when it matches the 160 by 100 default after adding the 14-point offset.
      if (FormulaDecoder.PixelsToPoints(commentShape.Width) + (double) ThreadedCommentSerializer.SizeOffset != 160.0)
        writer.WriteProperty(ThreadedCommentSerializer.WidthKey, FormulaDecoder.PixelsToPoints(commentShape.Width) + (double) ThreadedCommentSerializer.SizeOffset);
      if (FormulaDecoder.PixelsToPoints(commentShape.Height) + (double) ThreadedCommentSerializer.SizeOffset != 100.0)
        writer.WriteProperty(ThreadedCommentSerializer.HeightKey, FormulaDecoder.PixelsToPoints(commentShape.Height) + (double) ThreadedCommentSerializer.SizeOffset);
      if (commentShape.Fill.Color.ColorType != SolidColorType.None)
        writer.WriteProperty(ThreadedCommentSerializer.BackColorKey, StyleConverter3.ToHexString((ColorValue) commentShape.Fill.Color.RGB, commentShape.Fill.Color.TintAndShade));
      if (commentShape.Line.Color.ColorType != SolidColorType.None)
        writer.WriteProperty(ThreadedCommentSerializer.BorderColorKey, StyleConverter3.ToHexString((ColorValue) commentShape.Line.Color.RGB, commentShape.Line.Color.TintAndShade));
      // Cell position comes from the thread's range and is always written, along with zIndex.
      writer.WriteProperty(ThreadedCommentSerializer.RowIndexKey, commentShape.CommentThread.Range.Row);
      writer.WriteProperty(ThreadedCommentSerializer.ColIndexKey, commentShape.CommentThread.Range.Column);
      writer.WriteProperty(ThreadedCommentSerializer.ZIndexKey, zIndex);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Builds one text block: a fixed notice, then "Comment:" on its own line with the thread's
    /// text indented five spaces, then for each reply a "Reply:" line with the reply indented four
    /// spaces. Lines are joined with CRLF, so a thread "Hi" with one reply "Ok" ends with Comment:,
    /// five spaces and Hi, then Reply:, four spaces and Ok.
    /// </summary>
    internal static void WriteThreadedCommentText(DrawingShape shape, JsonWriter2 writer)
    {
      CommentThread threadedComment = (CommentThread) ((ThreadedCommentShape) shape).CommentThread;
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("[Threaded comment]\r\n\r\nYour version of Excel allows you to read this threaded comment; however, any edits to it will get removed if the file is opened in a newer version of Excel. Learn more: ");
      stringBuilder.Append("Comment:\r\n");
      // The thread's own text goes on the same line as its indent, with no line break after it.
      stringBuilder.Append("     ").Append(threadedComment.Text);
      // Replies are appended in their order in the thread.
      foreach (CommentThread reply in threadedComment.Replies)
      {
        stringBuilder.Append("\r\nReply:\r\n");
        stringBuilder.Append("    ").Append(reply.Text);
      }
      writer.WriteProperty(ThreadedCommentSerializer.TextKey, stringBuilder.ToString());
    }

    /// <summary>
    /// x and y are written as computed and may be fractional.
    /// </summary>
    private static void WriteLocation(double x, double y, JsonWriter2 writer)
    {
      writer.WritePropertyName(ThreadedCommentSerializer.LocationKey);
      writer.WriteStartObject();
      writer.WriteProperty("x", x);
      writer.WriteProperty("y", y);
      writer.WriteEndObject();
      writer.WriteEmptyProperty();
    }
  }
}
