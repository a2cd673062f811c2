/*
 * Turns a worksheet's print area into an HTML string, and also builds the frameset page and the
 * sheet tab strip that link such pages together. ExportSheetToHtml sets the shared fields
 * (options, print context, selectors), and PrepareLayout works out the exported range, grid
 * offsets, laid-out cell views, comment numbers and shapes. BuildTable then walks the columns and
 * rows, and AddCells and FillCell turn each cell into a td or th. CSS rules collect in one
 * StyleSheet as cells are styled, and images become data URIs, files or ImageStore entries. The
 * nested HtmlNode classes form a small tree that writes itself out through WriteTo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.ViewModel;
using Microsoft.Extensions.Logging;
namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// All per-export state lives in instance fields that ExportSheetToHtml overwrites on each call.
  /// One instance therefore handles one export at a time, and its helpers only work after that
  /// method has set the fields up.
  /// </summary>
  internal class HtmlSheetExporter
  {
    private const string ClassSelectorPrefix = ".";
    private const string BodyCellSelector = "tbody td";
    private const string HeadCellSelector = "thead th";
    private const string BodyHeaderSelector = "tbody th";
    private const string ColumnHeaderSelector = "thead th";
    private const string CommentTextColor = "#000000";
    private const string NoDataText = "No Data";
    /// <summary>
    /// The same characters that SanitizeFileName turns into spaces; that method spells the set out
    /// inline.
    /// </summary>
    private const string InvalidFileNameChars = "/\n\r\t\0\f`?*\\<>|\":";
    /// <summary>
    /// Redirect script for the sheet page. When the window is not the frame named frSheet, it
    /// navigates to the href of the element whose id is Main-File. ExportSheetToHtml writes the
    /// same text inline.
    /// </summary>
    private const string SheetFrameScript = "if (window.name!=\"frSheet\")\r\n window.location.replace(document.all.item(\"Main-File\").href);";
    /// <summary>
    /// Same redirect for the tab strip page, keyed on the frame name frTabs that RenderFrameset
    /// gives the tab frame.
    /// </summary>
    private const string TabFrameScript = "if (window.name!=\"frTabs\")\r\n window.location.replace(document.all.item(\"Main-File\").href);";
    /// <summary>
    /// Shared by all instances; only LogImageFailure writes to it.
    /// </summary>
    private static readonly ILogger Logger = AppLogger.CreateLogger<HtmlSheetExporter>();
    private Worksheet2 sheet;
    private PrintContext printContext;
    /// <summary>
    /// Grid of the print context. Its n.m and m.m results for columns and rows are the values that
    /// firstColumn, endRow and the merged-range checks compare.
    /// </summary>
    private PrintGrid printGrid;
    private HtmlExportOptions options;
    /// <summary>
    /// Sheet range that is actually exported. PrepareLayout sets it, and BuildColumns, BuildBody
    /// and BuildColumnHeader use it as their loop bounds.
    /// </summary>
    private SheetRange printRange;
    private string outputFolder;
    private ImageStore imageStore;
    /// <summary>
    /// Range view built in PrepareLayout. Its LineFormats supply both the CSS class rules and each
    /// cell's style index, and BorderCell is built from it.
    /// </summary>
    private SheetData sheetData;
    /// <summary>
    /// Both are set in ReadOptions. showHeadings adds the row-number column and the column-letter
    /// row. showGridlines decides whether GridLine borders are written and is passed to the page
    /// settings used for layout.
    /// </summary>
    private bool showHeadings;
    private bool showGridlines;
    private BorderCell borderCell;
    /// <summary>
    /// Laid-out cell views indexed as [column offset, row offset], both relative to firstColumn and
    /// firstRow. Entries can be null, and FillCell checks for that before reading text or format.
    /// </summary>
    private CellView[,] cells;
    /// <summary>
    /// Overflow markers from the layout pass. They are shifted by -firstRow and -firstColumn so
    /// that FillCell can query them with the same offsets it uses for cells.
    /// </summary>
    private CalcOperand overflowStart;
    private CalcOperand overflowEnd;
    /// <summary>
    /// Maps each commented anchor cell to its 1-based footnote number. It is filled only when
    /// options.Minify is set and stays empty otherwise.
    /// </summary>
    private RangeMap<int> commentIndexes;
    private ImageShapeLayer shapeLayer;
    /// <summary>
    /// Widths and heights in points, keyed by sheet column and row index. Only positive sizes are
    /// stored; a column or row whose value is not positive is treated as hidden and skipped.
    /// </summary>
    private AnchorCollection<int> columnWidths;
    private AnchorCollection<int> rowHeights;
    /// <summary>
    /// Book character width measured for the Pdf target. Indent levels are multiplied by its point
    /// value to get padding.
    /// </summary>
    private double charWidth;
    /// <summary>
    /// Grid positions of the first exported column and row, and of the position just past the
    /// export range. Merged ranges are clipped against these four values.
    /// </summary>
    private int firstColumn;
    private int firstRow;
    private int endColumn;
    private int endRow;
    /// <summary>
    /// Selectors for head cells, body header cells and body cells. InitSelectors scopes them to the
    /// table id when options.ImageFolder is set.
    /// </summary>
    private string bodyCellSelector;
    private string headCellSelector;
    private string bodyHeaderSelector;
    /// <summary>
    /// All CSS rules gathered during one export; it is recreated at the start of each export. It is
    /// written into the page in Internal mode and returned by RenderStyleSheet.
    /// </summary>
    private StyleSheet styleSheet;
    /// <summary>
    /// Taken from options.ShowSummary. It is passed to the print context, the range view, the
    /// layout pass, the merged-range lookup and the shape layer.
    /// </summary>
    private bool showSummary;

    /// <summary>
    /// Wraps the caller's named shapes in an ImageStore and runs the normal export with it.
    /// </summary>
    internal string ExportSheetWithImages(Worksheet2 worksheet, string folder, Dictionary<string, Drawing.Shape2> images, HtmlExportOptions exportOptions)
    {
      return ExportSheetToHtml(worksheet, folder, new ImageStore(images), exportOptions);
    }

    /// <summary>
    /// Builds the whole page in order: state setup, layout, style rules, the table, optional
    /// comment footnotes and head links. It then writes the tree into a string, and returns null
    /// for the empty-area case checked below.
    /// </summary>
    internal string ExportSheetToHtml(Worksheet2 worksheet, string folder, ImageStore store, HtmlExportOptions exportOptions)
    {
      styleSheet = new StyleSheet();
      sheet = worksheet;
      printContext = new PrintManager().b(sheet.bp as IWorksheet);
      printGrid = printContext.Grid;
      outputFolder = folder;
      // A missing store is replaced by an empty one, so shape and image output always has a
      // destination when no output folder is given.
      imageStore = store ?? new ImageStore();
      // Without options the defaults are used and showSummary is left alone, so it keeps any value
      // from an earlier call on this instance.
      if (exportOptions != null)
      {
        options = exportOptions;
        showSummary = exportOptions.ShowSummary;
        printContext.f = showSummary;
      }
      else
      {
        options = new HtmlExportOptions();
      }
      // Order matters here. PrepareLayout, AddHeadingStyles and the rules below all read
      // showGridlines, showHeadings and the selectors that these two calls set.
      ReadOptions();
      InitSelectors();
      PrintManager printManager = new PrintManager();
      // Returns null early when options.Stylesheet is empty and the print bounds report s. Minify
      // keeps the export going only when at least one of the two comment used ranges does not
      // report s.
      if (string.IsNullOrEmpty(options.Stylesheet))
      {
        if (printContext.GetPrintBounds().s)
        {
          if (!options.Minify || worksheet.CellComments.UsedRange.s && worksheet.Sparklines.UsedRange.s)
          {
            return null;
          }
        }
      }

      // Everything after this reads the fields that PrepareLayout sets: the range, grid offsets,
      // cell views, borders, comment numbers and shapes.
      PrepareLayout(worksheet, printManager);
      StringBuilder stringBuilder = new StringBuilder();
      using (TextWriter writer = new StringWriter(stringBuilder))
      {
        var html = new HtmlElement("html");
        var head = new HtmlElement("head");
        var body = new HtmlElement("body");
        var css = styleSheet;
        // Heading borders and colours are added first. AddRule then merges the shared head keys
        // into the same selectors, and any key defined by both takes the later value.
        AddHeadingStyles(sheet, css);
        // When no heading rule exists yet, AddRule stores this dictionary itself under both
        // selectors. The two rules then share one instance, so a later merge into one also shows
        // in the other.
        var headStyles = new Dictionary<string, string> {
        {
          "font-weight",
          "400"
        },
        {
          "text-align",
          "center"
        },
        {
          "vertical-align",
          "bottom"
        }
      };
        css.AddRule(headCellSelector, headStyles);
        css.AddRule(bodyHeaderSelector, headStyles);
        // Body cells clip their content. FillCell sets overflow to visible inline for cells the
        // layout marks as overflowing and for cells that hold shapes.
        var cellStyles = new Dictionary<string, string> {
        {
          "overflow",
          "hidden"
        },
        {
          "white-space",
          "inherit!important"
        }
      };
        css.AddRule(bodyCellSelector, cellStyles);
        var imageStyles = new Dictionary<string, string> {
        {
          "max-width",
          "inherit!important"
        }
      };
        css.AddRule("img", imageStyles);
        // Adds one class rule per line format. FillValueCell later picks a cell's class by that
        // same list position.
        if (sheetData != null)
        {
          AddFormatStyles(options.CssExportMode != CssExportType.Internal ? styleSheet : css, sheetData.LineFormats);
        }

        // BuildTable also fills columnWidths and rowHeights, which the image helpers read for
        // their sizes.
        var table = BuildTable(css);
        // When the sheet name differs from LocalizedMessages.WordAtText, table borders collapse.
        // For a book with macros, a red Arial notice is also placed in the body ahead of the
        // table.
        if (!string.Equals(worksheet.Name, LocalizedMessages.WordAtText))
        {
          ((HtmlNode) table).Styles["border-collapse"] = "collapse";
          if (worksheet.Book.HasMacros)
          {
            var watermark = new HtmlElement();
            watermark.Styles["color"] = "#FF0000";
            watermark.Styles["font-size"] = "10pt";
            watermark.Styles["font-family"] = "Arial";
            watermark.Text = XmlEntities.Escape(avj.a(LocalizedMessages.WatermarkNoLicenseExceedSaveNumberText));
            body.Children.Add(watermark);
          }
        }
        ((HtmlNode) table).Styles["table-layout"] = "fixed";
        ((HtmlNode) table).Styles["white-space"] = "nowrap";
        // Zero spacing and padding, together with the fixed layout set above, let the col widths
        // from BuildColumns decide the column sizes.
        table.Attributes["cellspacing"] = "0";
        table.Attributes["cellpadding"] = "0";
        if (!string.IsNullOrEmpty(options.ImageFolder))
        {
          // This id is the value InitSelectors prefixes with '#', so the generated rules apply
          // only to this table.
          table.Attributes["id"] = options.ImageFolder;
        }
        // EmbedImages stretches the table to full width; the style overrides the point total that
        // BuildColumns wrote as the width attribute.
        if (options.EmbedImages)
        {
          ((HtmlNode) table).Styles["width"] = "100%";
        }
        body.Children.Add(table);
        // Footnote list for comments, built in the merged comment order. Entry n links to
        // #_cells_anchor_n, the anchor that AddCommentAnchor put in the cell. It is also named
        // _cells_com_n, which is the target that cell anchor links back to.
        if (!commentIndexes.l)
        {
          var commentList = new HtmlElement();
          var rule = new HtmlElement("hr");
          rule.Attributes["align"] = "left";
          rule.Attributes["size"] = "1";
          rule.Attributes["width"] = "33%";
          commentList.Children.Add(rule);
          int number = 0;
          List<string> order = MergeCommentOrder(sheet.Comments2, sheet.Sparklines);
          // Separate cursors into the legacy list and the thread list. Each 'Comment' or
          // 'CommentThreaded' marker in order advances exactly one of them.
          int legacyIndex = 0;
          int threadIndex = 0;
          IList<CommentThread> threads = sheet.Sparklines.bn;
          for (int i = 0; i < order.Count; i++)
          {
            var entry = new HtmlElement();
            number++;
            var anchor = new HtmlElement("a");
            anchor.Attributes["href"] = string.Format(CultureInfo.InvariantCulture, "#_cells_anchor_{0}", number);
            anchor.Attributes["name"] = string.Format(CultureInfo.InvariantCulture, "_cells_com_{0}", number);
            anchor.Text = string.Format(CultureInfo.InvariantCulture, "[{0}]", number);
            entry.Children.Add(anchor);
            var textHolder = new HtmlElement();
            var font = new HtmlElement("font");
            font.Styles["font-weight"] = "700";
            font.Styles["color"] = "#000000";
            font.Styles["font-size"] = "9pt";
            font.Styles["font-family"] = "Tahoma";
            var commentText = new StringBuilder();
            if (order[i].Equals("Comment"))
            {
              // Legacy comment text is built from its runs, each escaped, with CRLF turned into
              // line breaks.
              foreach (FontRun run in sheet.Comments2.bl.g[legacyIndex].l)
              {
                commentText.Append(XmlEntities.Escape(run.Text).Replace("\r\n", "<br />"));
              }
              legacyIndex++;
            }
            else
            {
              // A threaded comment shows the thread text and then each reply, each under a label
              // and followed by CRLF. Here CRLF stays escaped text and does not become a br
              // element.
              commentText.Append(XmlEntities.Escape("Comment:\r\n"));
              commentText.Append(XmlEntities.Escape(threads[threadIndex].Text + "\r\n"));
              foreach (var reply in threads[threadIndex].Replies)
              {
                commentText.Append(XmlEntities.Escape("Reply:\r\n"));
                commentText.Append(XmlEntities.Escape(reply.Text + "\r\n"));
              }
              threadIndex++;
            }
            font.Text = commentText.ToString();
            textHolder.Children.Add(font);
            entry.Children.Add(textHolder);
            commentList.Children.Add(entry);
          }
          body.Children.Add(commentList);
        }
        // Internal mode puts the style element at the end of the body, after the table and the
        // footnotes.
        if (options.CssExportMode == CssExportType.Internal)
        {
          body.Children.Add(css);
        }

        // ExternalCss links a file named stylesheet.css that sits beside the page.
        if (options.ExternalCss)
        {
          var link = new HtmlElement("link");
          link.Attributes["rel"] = "Stylesheet";
          link.Attributes["href"] = "stylesheet.css";
          head.Children.Add(link);
        }

        // Such pages get a Main-File link to ../{SheetName}.html and a script. The script loads
        // that page when this one is not shown in the frSheet frame that RenderFrameset creates.
        if (!options.IncludeFormulas || options.Responsive || options.ExternalCss)
        {
          var mainLink = new HtmlElement("link");
          mainLink.Attributes["id"] = "Main-File";
          mainLink.Attributes["rel"] = "Main-File";
          mainLink.Attributes["href"] = string.Format(CultureInfo.InvariantCulture, "../{0}.html", options.SheetName);
          head.Children.Add(mainLink);
          var script = new HtmlElement("script");
          script.Attributes["language"] = "JavaScript";
          script.Text = "if (window.name!=\"frSheet\")\r\n window.location.replace(document.all.item(\"Main-File\").href);";
          head.Children.Add(script);
        }
        var meta = new HtmlElement("meta");
        meta.Attributes["charset"] = "UTF-8";
        head.Children.Add(meta);
        html.Children.Add(head);
        html.Children.Add(body);
        // Writes out the whole tree; each node writes its own open tag, content and close tag
        // through WriteTo.
        html.WriteTo(writer);
      }

      return stringBuilder.ToString();
    }

    /// <summary>
    /// Merges legacy comments and comment threads into one list of markers, 'Comment' or
    /// 'CommentThreaded', ordered by anchor row and then column. This assumes each input list is
    /// already in that order. For example, legacy anchors (2,1) and (5,0) with a thread at (2,3)
    /// give Comment, CommentThreaded, Comment. Callers replay the markers with their own two
    /// cursors, so the lists they index must hold the same counts as the ones passed here.
    /// </summary>
    private List<string> MergeCommentOrder(LegacyCommentsSheet legacy, CommentsSheet threaded)
    {
      IList<LegacyComment> comments = legacy.bl.g;
      IList<CommentThread> threads = threaded.bn;
      int commentIndex = 0;
      int threadIndex = 0;
      List<string> order = new List<string>();
      while (commentIndex < comments.Count || threadIndex < threads.Count)
      {
        // Once one list is used up, the rest of the other list is appended in its own order.
        if (commentIndex >= comments.Count)
        {
          order.Add("CommentThreaded");
          threadIndex++;
          continue;
        }
        if (threadIndex >= threads.Count)
        {
          order.Add("Comment");
          commentIndex++;
          continue;
        }
        // The legacy comment goes first only when it is strictly earlier; a tie on the same cell
        // falls through to the thread.
        if (comments[commentIndex].o.Row < threads[threadIndex].Anchor.Row || (comments[commentIndex].o.Row == threads[threadIndex].Anchor.Row && comments[commentIndex].o.Column < threads[threadIndex].Anchor.Column))
        {
          order.Add("Comment");
          commentIndex++;
          continue;
        }
        order.Add("CommentThreaded");
        threadIndex++;
      }
      return order;
    }

    /// <summary>
    /// Fixes the exported range and computes everything that cell rendering needs: grid offsets,
    /// the range view, laid-out cell views, overflow markers, comment numbers, borders and
    /// printable shapes. It must run before BuildTable.
    /// </summary>
    private void PrepareLayout(Worksheet2 worksheet, PrintManager printManager)
    {
      CellRange5 range = printContext.GetPrintBounds();
      // Minify widens the print bounds so that cells holding legacy or threaded comments are
      // exported too.
      if (options.Minify)
      {
        range.ExpandTo(worksheet.CellComments.UsedRange);
        range.ExpandTo(worksheet.Sparklines.UsedRange);
      }
      CellRange5 exportRange = range;
      bool hasCustomRange = false;
      // When both ClassPrefix and Stylesheet are set, Stylesheet is read as a space-separated
      // range list and its first range replaces the print bounds. An empty list leaves the bounds
      // in place.
      if (!string.IsNullOrEmpty(options.ClassPrefix) && !string.IsNullOrEmpty(options.Stylesheet))
      {
        CellRangeList ranges = CellRangeList.Parse(options.Stylesheet, ListSeparator.Space);
        if (ranges.Count > 0)
        {
          exportRange = ranges[0];
          hasCustomRange = true;
        }
      }
      // Otherwise the range is stretched to start at row 0 and column 0. Bounds at row 3 with 5
      // rows become row 0 with 8 rows, so everything above and to the left of the print area is
      // exported too.
      if (!hasCustomRange)
      {
        CellRange5 source = exportRange;
        exportRange.Row = 0;
        exportRange.Column = 0;
        exportRange.RowCount = source.RowCount + source.Row;
        exportRange.ColumnCount = source.ColumnCount + source.Column;
      }
      printRange = new SheetRange(sheet, exportRange.Row, exportRange.Column, exportRange.RowCount, exportRange.ColumnCount);
      // The end positions are taken at Column + ColumnCount and Row + RowCount, one step past the
      // last exported column and row.
      firstColumn = printGrid.n.m(printRange.Column);
      firstRow = printGrid.m.m(printRange.Row);
      endColumn = printGrid.n.m(printRange.Column + printRange.ColumnCount);
      endRow = printGrid.m.m(printRange.Row + printRange.RowCount);

      // BlackAndWhite and Draft fall back to false when the print setup has no zj value.
      var header = sheet.PrintSetup.zj;
      sheetData = sheet.BuildRangeView(new CellRange5(printRange.Row, printRange.Column, printRange.RowCount, printRange.ColumnCount), showSummary, options.IncludeImages, header != null && header.BlackAndWhite, header != null && header.Draft, false);

      charWidth = sheet.Book.MeasureWidth(RenderTarget.Pdf);
      CellLayoutPass layout = new CellLayoutPass(showSummary);
      PageSettings pageSettings = printManager.aa(sheet.bp as WorksheetImpl, PageType.OddPage);
      // Layout uses the same gridline setting that GetBorder later checks.
      pageSettings.PrintGridlines = showGridlines;
      // LayoutCells takes inclusive last indices, which is why one is subtracted.
      layout.LayoutCells(printContext, printRange.Row, printRange.Column, printRange.Row + printRange.RowCount - 1, printRange.Column + printRange.ColumnCount - 1, pageSettings, false, true, null, false);
      cells = layout.CellViews;
      // The overflow markers are moved into offsets relative to the first grid position, the same
      // base that FillCell uses for cells and borders.
      overflowStart = layout.OverflowCells.b.av().aa();
      overflowStart.w(0 - firstRow, 0 - firstColumn);
      overflowEnd = layout.OverflowEnds.b.av().aa();
      overflowEnd.w(0 - firstRow, 0 - firstColumn);
      commentIndexes = new RangeMap<int>();
      // Numbers are i + 1 over the merged order: the first marker gets 1, the second 2, and so on.
      // Each number is stored at its comment's anchor.
      if (options.Minify)
      {
        IList<LegacyComment> comments = sheet.Comments2.bl.g;
        IList<CommentThread> threads = sheet.Sparklines.bn;
        List<string> order = MergeCommentOrder(sheet.CellComments, sheet.Sparklines);
        int commentIndex = 0;
        int threadIndex = 0;
        for (int i = 0; i < order.Count; i++)
        {
          if (order[i].Equals("Comment"))
          {
            commentIndexes.ac(comments[commentIndex].o, i + 1);
            commentIndex++;
            continue;
          }
          commentIndexes.ac(threads[threadIndex].Anchor, i + 1);
          threadIndex++;
        }
      }
      
      borderCell = new BorderCell(sheetData);
      // Area covered by the exported range. In custom-range mode only shapes whose placement box
      // lies fully inside it are kept.
      RectD area = printContext.i.l(new CellRange5(printRange.Row, printRange.Column, printRange.RowCount, printRange.ColumnCount));
      List<Drawing.Shape2> shapes = new List<Drawing.Shape2>();
      foreach (Drawing.Shape2 shape in worksheet.Shapes)
      {
        // Hidden shapes, non-printing shapes and comment shapes are never exported.
        if (shape.IsPrintable && shape.Visible && !(shape is Drawing.CommentShape2))
        {
          if (string.IsNullOrEmpty(options.ClassPrefix) || string.IsNullOrEmpty(options.Stylesheet) || area.ContainsRect(shape.PlacementBox))
          {
            shapes.Add(shape);
          }
        }
      }
      // The shape layer answers, per cell, which shapes belong there and their offsets.
      // FillValueCell and AddShapes rely on it.
      shapeLayer = new ImageShapeLayer(sheet, shapes, printGrid, showSummary);
    }

    /// <summary>
    /// Returns only the rules gathered by the last ExportSheetToHtml call, as plain text without a
    /// style tag. Before any export styleSheet is still null, so the export has to come first.
    /// </summary>
    internal string RenderStyleSheet(Worksheet2 worksheet)
    {
      StringBuilder stringBuilder = new StringBuilder();
      using (TextWriter writer = new StringWriter(stringBuilder))
      {
        styleSheet.WriteContent(writer);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// When ImageFolder is set, the selectors are scoped to the table id so the rules reach only
    /// that table. For example, ImageFolder 't1' gives '#t1 tbody td'.
    /// </summary>
    private void InitSelectors()
    {
      if (!string.IsNullOrEmpty(options.ImageFolder))
      {
        headCellSelector = string.Format(CultureInfo.InvariantCulture, "#{0} thead th", options.ImageFolder);
        bodyHeaderSelector = string.Format(CultureInfo.InvariantCulture, "#{0} tbody th", options.ImageFolder);
        bodyCellSelector = string.Format(CultureInfo.InvariantCulture, "#{0} tbody td", options.ImageFolder);
      }
      else
      {
        headCellSelector = "thead th";
        bodyHeaderSelector = "tbody th";
        bodyCellSelector = "tbody td";
      }
    }

    private void ReadOptions()
    {
      showGridlines = options.IncludeImages;
      showHeadings = options.IncludeComments;
    }

    /// <summary>
    /// Builds the outer page of a multi-sheet export. The frameset's first frame, frSheet, shows
    /// sheetN.htm from the files folder, and an optional second frame, frTabs, shows tabstrip.htm.
    /// Apart from setting showSummary, it needs no state from an earlier export.
    /// </summary>
    internal string RenderFrameset(SpreadsheetDocument document, string folder, HtmlExportOptions exportOptions, bool withTabs)
    {
      StringBuilder builder = new StringBuilder();
      showSummary = exportOptions.ShowSummary;
      // An empty folder defaults to '{SheetName}_files'. Otherwise, unless Compact is set, only
      // the last path segment is kept: 'out/Book_files' becomes 'Book_files', so frame sources
      // stay relative.
      if (string.IsNullOrEmpty(folder))
      {
        folder = exportOptions.SheetName + "_files";
      }
      else if (!exportOptions.Compact)
      {
        folder = System.IO.Path.GetFileName(folder);
      }
      using (TextWriter writer = new StringWriter(builder))
      {
        var html = new HtmlElement("html");
        var head = new HtmlElement("head");
        var title = new HtmlElement("title");
        // ImagePath, when set, becomes the escaped page title.
        if (!string.IsNullOrEmpty(exportOptions.ImagePath))
        {
          title.Text = XmlEntities.Escape(exportOptions.ImagePath);
          head.Children.Add(title);
        }
        html.Children.Add(head);
        // IncludeStyles adds an empty HTML comment to the head.
        if (exportOptions.IncludeStyles)
        {
          var comment = new HtmlCommentElement();
          head.Children.Add(comment);
        }
        var meta = new HtmlElement("meta");
        meta.Attributes["charset"] = "UTF-8";
        head.Children.Add(meta);
        var frameset = new HtmlElement("frameset");
        // The sheet frame takes the remaining height and the tab frame takes 5%.
        frameset.Attributes["rows"] = "*, 5%";
        frameset.Attributes["frameborder"] = "no";
        var sheetFrame = new HtmlElement("frame");
        // N is the index of the sheet named by ClassPrefix when that sheet exists, and of the
        // active sheet otherwise. The path is joined with Path.Combine, so it uses the platform's
        // separator.
        if (!string.IsNullOrEmpty(exportOptions.ClassPrefix) && document.Worksheets2[exportOptions.ClassPrefix] != null)
        {
          sheetFrame.Attributes["src"] = System.IO.Path.Combine(folder, "sheet" + document.Worksheets2[exportOptions.ClassPrefix].Index.ToString() + ".htm");
        }
        else
        {
          sheetFrame.Attributes["src"] = System.IO.Path.Combine(folder, "sheet" + document.ActiveWorksheet2.Index.ToString() + ".htm");
        }
        sheetFrame.Attributes["name"] = "frSheet";
        frameset.Children.Add(sheetFrame);
        if (withTabs)
        {
          var tabFrame = new HtmlElement("frame");
          tabFrame.Attributes["src"] = System.IO.Path.Combine(folder, "tabstrip.htm");
          tabFrame.Attributes["name"] = "frTabs";
          frameset.Children.Add(tabFrame);
        }
        // Fallback text for browsers that do not render frames.
        var noFrames = new HtmlElement("noframes");
        var body = new HtmlElement("body");
        var paragraph = new HtmlElement("p");
        paragraph.Text = "This page uses frames, but your browser doesn't support them.";
        body.Children.Add(paragraph);
        noFrames.Children.Add(body);
        frameset.Children.Add(noFrames);
        html.Children.Add(frameset);
        html.WriteTo(writer);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Builds the tab strip page: one table row with a cell per sheet, each cell linking to
    /// sheetN.htm in the frSheet frame. It reads options.SheetName, so it must follow an
    /// ExportSheetToHtml call on this instance.
    /// </summary>
    internal string RenderTabStrip(List<IWorksheet> sheets)
    {
      StringBuilder builder = new StringBuilder();
      using (TextWriter writer = new StringWriter(builder))
      {
        var html = new HtmlElement("html");
        var head = new HtmlElement("head");
        var link = new HtmlElement("link");
        link.Attributes["id"] = "Main-File";
        link.Attributes["rel"] = "Main-File";
        link.Attributes["href"] = string.Format(CultureInfo.InvariantCulture, "../{0}.html", options.SheetName);
        head.Children.Add(link);
        // Loads the main page when this page is not inside the frTabs frame.
        var script = new HtmlElement("script");
        script.Attributes["language"] = "JavaScript";
        script.Text = "if (window.name!=\"frTabs\")\r\n window.location.replace(document.all.item(\"Main-File\").href);";
        head.Children.Add(script);
        var body = new HtmlElement("body");
        body.Attributes["topmargin"] = "0";
        body.Attributes["bgcolor"] = "#808080";
        var table = new HtmlTable();
        ((HtmlNode) table).Styles["white-space"] = "nowrap";
        var row = new HtmlTableRow();
        table.BodySection.Rows.Add(row);
        body.Children.Add(table);
        foreach (var worksheet in sheets)
        {
          var cell = new HtmlElement("td");
          var bold = new HtmlElement("b");
          cell.Attributes["bgcolor"] = "#FFFFFF";
          cell.Styles["color"] = "#000000";
          cell.Styles["font-size"] = "9pt";
          cell.Children.Add(bold);
          var anchor = new HtmlElement("a");
          anchor.Attributes["href"] = "sheet" + worksheet.Index.ToString() + ".htm";
          anchor.Attributes["target"] = "frSheet";
          anchor.Styles["text-decoration"] = "none";
          bold.Children.Add(anchor);
          var font = new HtmlFontElement();
          font.Attributes["face"] = "Arial";
          font.Attributes["color"] = "#000000";
          // Sheet names are escaped and padded with a non-breaking space on each side.
          font.Text = "&nbsp;" + XmlEntities.Escape(worksheet.Name) + "&nbsp;";
          anchor.Children.Add(font);
          row.Cells.Add(cell);
        }
        html.Children.Add(head);
        html.Children.Add(body);
        html.WriteTo(writer);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Adds grey border and text colour rules for the header cells of both sections, only when
    /// headings are shown. The font family comes from the font of sheet format 0; any null along
    /// that chain leaves font-family out.
    /// </summary>
    private void AddHeadingStyles(Worksheet2 worksheet, StyleSheet css)
    {
      if (!showHeadings)
      {
        return;
      }

      Dictionary<string, string> headStyles = new Dictionary<string, string>();
      headStyles["border-left"] = "0.5pt solid #CCCCCC";
      headStyles["border-top"] = "0.5pt solid #CCCCCC";
      headStyles["border-right"] = "0.5pt solid #ABABAB";
      headStyles["border-bottom"] = "0.5pt solid #ABABAB";
      headStyles["color"] = "#444444";
      string fontName = worksheet?.Book?.GetSheetFormat(0)?.Font?.ncu;
      if (fontName != null)
      {
        headStyles["font-family"] = fontName;
      }
      css.AddRule(headCellSelector, headStyles);

      Dictionary<string, string> rowStyles = new Dictionary<string, string>();
      rowStyles["border-left"] = "0.5pt solid #CCCCCC";
      rowStyles["border-top"] = "0.5pt solid #ABABAB";
      rowStyles["border-right"] = "0.5pt solid #ABABAB";
      rowStyles["border-bottom"] = "0.5pt solid #ABABAB";
      rowStyles["color"] = "#444444";
      if (fontName != null)
      {
        rowStyles["font-family"] = fontName;
      }
      css.AddRule(bodyHeaderSelector, rowStyles);
    }

    /// <summary>
    /// BuildColumns must run first, because it fills columnWidths: AddCells reads it to skip hidden
    /// columns and the image helpers read it for sizes. Here result.Styles is HtmlTable's thead
    /// section, not the inline style map.
    /// </summary>
    private HtmlTable BuildTable(StyleSheet css)
    {
      var result = new HtmlTable();
      this.BuildColumns(result);
      if (showHeadings)
      {
        BuildColumnHeader(result.Styles, css);
      }

      BuildBody(result.BodySection, css);
      return result;
    }

    /// <summary>
    /// Makes two passes over the exported rows. The first stores each positive height and remembers
    /// the last such row, so bottom borders are drawn on the last visible row; with rows 0..4 and
    /// row 4 hidden, that is row 3. The second pass emits one tr per visible row, starting with a
    /// row header cell when headings are shown.
    /// </summary>
    private void BuildBody(HtmlTableSection section, StyleSheet css)
    {
      rowHeights = new AnchorCollection<int>();
      int lastAvailableRow = -1;
      for (int i = printRange.Row; i < printRange.Row + printRange.RowCount; i++)
      {
        // The height is truncated to int. Rows at zero or below count as hidden and get no tr.
        int height = (int)sheet.GetAverage(RenderTarget.Screen, i, false);
        if (height > 0)
        {
          rowHeights.SetValue(i, 1, height);
          lastAvailableRow = i;
        }
      }
      for (int j = printRange.Row; j < printRange.Row + printRange.RowCount; j++)
      {
        int height = rowHeights.GetValue(j);
        if (height > 0)
        {
          HtmlTableRow row = new HtmlTableRow();
          // HtmlTableRow.Text sets the row's height style in pixels.
          row.Text = height;
          if (showHeadings)
          {
            // A columnCount of 0 makes AddCells emit only the single row-number th.
            AddCells(row, ReferenceTarget.Row, j, 0, 0, lastAvailableRow, css);
          }
          AddCells(row, ReferenceTarget.Cell, j, printRange.Column, printRange.ColumnCount, lastAvailableRow, css);
          section.Rows.Add(row);
        }
      }
    }

    /// <summary>
    /// Builds the column-letter row. Its height is the measured height of 'A' in the default font,
    /// grown by at least 10% and by at least 2, so 15 becomes max(16.5, 17) = 17 before conversion
    /// to points. The corner cell holds a small right-aligned triangle drawn as inline SVG of that
    /// size.
    /// </summary>
    private void BuildColumnHeader(HtmlTableSection section, StyleSheet css)
    {
      HtmlTableRow row = new HtmlTableRow();
      FontInfo2 font = sheet.Book.GetSheetFormat(0).Font;
      double size = ((TextMeasurerBase)sheet.Book.Tag).MeasureTextWithOptions("A", font, null, true, 0d).Height;
      size = Math.Max(size * 1.1, size + 2.0);
      row.Text = (int)FontMetrics.PixelsToPoints(size);
      HtmlElement corner = new HtmlElement("th");
      row.Cells.Add(corner);
      int cornerSize = (int)FontMetrics.PixelsToPoints(size);
      corner.Styles.Add("text-align", "right");
      corner.Text = string.Concat(new string[]
      {
        "<svg width=\"",
        cornerSize.ToString(),
        "\" height=\"",
        cornerSize.ToString(),
        "\" xmlns=\"http://www.w3.org/2000/svg\">\r\n  <polygon points=\"",
        (cornerSize - 2).ToString(),
        ",",
        (cornerSize - 2).ToString(),
        " ",
        (cornerSize - 2).ToString(),
        ",1 1,",
        (cornerSize - 2).ToString(),
        "\" fill=\"#DFDFDF\"/>\r\n</svg>\r\n"
      });
      // A lastRow of -1 keeps every header cell from counting as the last row.
      AddCells(row, ReferenceTarget.Column, 0, printRange.Column, printRange.ColumnCount, -1, css);
      section.Rows.Add(row);
    }

    /// <summary>
    /// Appends the cells for one table row. With columnCount 0 it adds only a row header. Otherwise
    /// it walks the exported columns, skips hidden ones, works out merge spans clipped to the
    /// export range, and hands each cell to FillCell with offsets relative to the first grid
    /// position.
    /// </summary>
    private void AddCells(HtmlTableRow row, ReferenceTarget target, int rowIndex, int startColumn, int columnCount, int lastRow, StyleSheet css)
    {
      if (columnCount == 0)
      {
        var header = new HtmlElement("th");
        // CopyStyles does nothing outside Inline mode, so in the other modes header cells rely on
        // the stylesheet rules.
        if (header.TagName == "th" && styleSheet.Text.ContainsKey("thead th"))
        {
          CopyStyles(styleSheet.Text["thead th"], header.Styles);
        }
        // For a Row target FillCell uses only rowIndex, shown as rowIndex + 1; the zero offsets
        // read no cell data.
        FillCell(header, target, rowIndex, 0, rowIndex, 0, css, false, false, CellRange5.Empty);
        row.Cells.Add(header);
      }
      for (int column = startColumn; column < startColumn + columnCount; column++)
      {
        bool isLastRow = false;
        // Only body cells on the last visible row draw a bottom border.
        if (target == ReferenceTarget.Cell && rowIndex == lastRow)
        {
          isLastRow = true;
        }
        bool isLastColumn = false;
        if (column == startColumn + columnCount - 1)
        {
          isLastColumn = true;
        }
        // Columns without a positive width are hidden: BuildColumns gives them no col and this
        // loop gives them no cell.
        if (columnWidths.GetValue(column) <= 0)
        {
          continue;
        }
        var cell = target == ReferenceTarget.Cell ? new HtmlElement("td") : new HtmlElement("th");
        // When CellAttributes maps Address to an attribute name, that attribute carries the name
        // returned by CellInfo.CellIndexToName(rowIndex, column).
        if (target == ReferenceTarget.Cell && options != null && options.CellAttributes != null && options.CellAttributes.ContainsKey(CellAttribute.Address))
        {
          cell.Attributes[options.CellAttributes[CellAttribute.Address]] = CellInfo.CellIndexToName(rowIndex, column);
        }
        if (cell.TagName == "th" && styleSheet.Text.ContainsKey("tbody th"))
        {
          CopyStyles(styleSheet.Text["tbody th"], cell.Styles);
        }
        if (cell.TagName == "td" && styleSheet.Text.ContainsKey("tbody td"))
        {
          CopyStyles(styleSheet.Text["tbody td"], cell.Styles);
        }
        CellRange5 span = CellRange5.Empty;
        int gridRow = printGrid.m.m(rowIndex);
        int gridColumn = printGrid.n.m(column);
        if (target == ReferenceTarget.Cell)
        {
          // The first merged range that contains the cell wins. Header cells never take part in
          // merges.
          List<CellRange5> spans = sheet.ChartObjects.GetMergedRanges(showSummary);
          if (spans != null)
          {
            foreach (CellRange5 item in spans)
            {
              if (item.ContainsCell(gridColumn, gridRow))
              {
                span = item;
                break;
              }
            }
          }
        }
        if (!span.Equals(CellRange5.Empty))
        {
          // A merge that reaches the end of the export counts as the last row or column, so its
          // bottom or right border is read at the merge's far edge.
          if (span.EndRow >= endRow)
          {
            isLastRow = true;
          }
          if (span.EndColumn >= endColumn)
          {
            isLastColumn = true;
          }
          // The top-left cell of a merge carries the spans, and a merge that ends past the export
          // is cut at the end. A merge starting at grid column 3 with EndColumn 6, when endColumn
          // is 5, gives colspan 5 - 3 = 2.
          if (span.StartRow == gridRow && span.StartColumn == gridColumn)
          {
            if (span.ColumnCount > 1)
            {
              int colSpan = (span.EndColumn <= endColumn) ? span.ColumnCount : (endColumn - gridColumn);
              cell.Attributes["colspan"] = Convert.ToString(colSpan);
            }
            if (span.RowCount > 1)
            {
              int rowSpan = (span.EndRow <= endRow) ? span.RowCount : (endRow - gridRow);
              cell.Attributes["rowspan"] = Convert.ToString(rowSpan);
            }
          }
          else
          {
            // The other cells of a merge are covered by the top-left cell and are skipped. A merge
            // that starts before the export is the exception. Its cell on the first exported row
            // at the merge's start column, or on the first exported column at its start row, or at
            // the very first cell, is emitted instead.
            if ((firstRow != gridRow || firstColumn != gridColumn && gridColumn != span.StartColumn) && (firstColumn != gridColumn || firstRow != gridRow && gridRow != span.StartRow))
            {
              continue;
            }
            // The column span of a cut merge drops the columns before firstColumn: StartColumn 1,
            // ColumnCount 5 and firstColumn 3 give colspan 3.
            if (span.ColumnCount > 1)
            {
              int colSpan = span.ColumnCount;
              if (firstColumn > span.StartColumn)
              {
                colSpan -= firstColumn - span.StartColumn;
              }
              if (span.EndColumn > endColumn)
              {
                colSpan -= span.EndColumn - endColumn;
              }
              cell.Attributes["colspan"] = Convert.ToString(colSpan);
            }
            // The row span drops the rows above firstRow in the same way. StartRow 2, RowCount 4
            // and firstRow 4 give rowspan 2 when the merge ends inside the export.
            if (span.RowCount > 1)
            {
              int rowSpan = (span.EndRow <= endRow) ? span.RowCount : (endRow - gridRow);
              if (firstRow > span.StartRow)
              {
                rowSpan -= firstRow - span.StartRow;
              }
              if (span.EndRow > endRow)
              {
                rowSpan -= span.EndRow - endRow;
              }
              cell.Attributes["rowspan"] = Convert.ToString(rowSpan);
            }
          }
        }
        // The offsets are grid positions minus the first grid position. They index cells, border
        // lines and overflow markers alike.
        FillCell(cell, target, rowIndex, column, gridRow - firstRow, gridColumn - firstColumn, css, isLastRow, isLastColumn, span);
        row.Cells.Add(cell);
      }
    }

    /// <summary>
    /// Fills one th or td. Header cells get a column label or a 1-based row number as escaped text.
    /// Body cells take text, format and view from the laid-out cells, receive alignment, borders
    /// and overflow, and are then passed to FillValueCell. AddTag runs last for every kind of cell.
    /// </summary>
    private void FillCell(HtmlElement cell, ReferenceTarget target, int row, int column, int rowOffset, int columnOffset, StyleSheet css, bool isLastRow, bool isLastColumn, CellRange5 span)
    {
      var container = new HtmlElement();
      cell.Children.Add(container);
      string text = null;
      CellFormat4 format = null;
      CellView view = null;
      if (target == ReferenceTarget.Column)
      {
        text = CellReferenceHelper.e(column);
      }
      else if (target == ReferenceTarget.Row)
      {
        // Row headers show row + 1, so sheet row 0 is labelled 1.
        text = Convert.ToString(row + 1);
      }
      else if (cells[columnOffset, rowOffset] != null)
      {
        text = cells[columnOffset, rowOffset].Text;
        format = cells[columnOffset, rowOffset].Format;
        view = cells[columnOffset, rowOffset];
        // Handles a number whose laid-out text contains '#' and whose format code is not General,
        // compared ignoring case. The value is formatted again with that format code, and the new
        // text is used only when its measured width in points is below the column width.
        if (((ValueCell)cells[columnOffset, rowOffset]).Value is double && !string.IsNullOrEmpty(text) && text.Contains("#"))
        {
          if (!string.IsNullOrEmpty(format.FormatCode) && string.Compare(format.FormatCode, "General", true) != 0)
          {
            string formatted = sheet.Book.GetNames(format.FormatCode).aki(((ValueCell)cells[columnOffset, rowOffset]).Value);
            if (FontMetrics.PixelsToPoints(((TextMeasurerBase)sheet.Book.Tag).MeasureTextWithOptions(formatted, format.Font, null, false, 0d).Width) < this.GetColumnsWidth(column, 1))
            {
              text = formatted;
            }
          }
        }
        else
        {
          object value = ((ValueCell)cells[columnOffset, rowOffset]).Value;
          string arrayText;
          // The sheet turns array values into text. The laid-out text stays when that call fails
          // or yields null.
          if (value != null && value.GetType().IsArray && sheet.TryGetCellText(null, value, out arrayText) && arrayText != null)
          {
            text = arrayText;
          }
        }
      }
      if (format != null)
      {
        // When the format has no AlignmentInfo, one is created on the format object itself, so
        // later steps can read Alignment without a null check.
        if (format.Alignment == null)
        {
          format.Alignment = new AlignmentInfo();
        }
        HorizontalAlignment alignment = format.Alignment.nau;
        // General alignment is resolved from the view, except for rich text. A resolved Center,
        // Right, Justify or Distributed is written inline, while Left needs no style.
        if (alignment == HorizontalAlignment.General)
        {
          if (cells[columnOffset, rowOffset] != null && !string.IsNullOrEmpty(text) && !(((ValueCell)view).Value is List<RichTextRun>))
          {
            alignment = view.GetHorizontalAlignment(view, format.FormatCode, ((ValueCell)view).Value);
          }
          if (alignment != format.Alignment.nau && alignment != HorizontalAlignment.Left)
          {
            switch (alignment)
            {
              case HorizontalAlignment.Center:
                cell.Styles["text-align"] = "center";
                break;
              case HorizontalAlignment.Right:
                cell.Styles["text-align"] = "right";
                break;
              case HorizontalAlignment.Justify:
              case HorizontalAlignment.Distributed:
                cell.Styles["text-align"] = "justify";
                break;
            }
          }
        }
        // The resolved alignment is written back into the format. Later checks in FillValueCell,
        // PlaceContent and ApplyRightAlignment then see Right or Center instead of General.
        format.Alignment.nau = alignment;
        // Each cell draws its own left and top borders. LeftLines is indexed (row, column) and
        // TopLines is indexed (column, row).
        BorderLine leftBorder = borderCell.LeftLines.b(rowOffset, columnOffset);
        if (leftBorder != null)
        {
          cell.Styles["border-left"] = GetBorder(sheet, leftBorder);
        }
        BorderLine topBorder = borderCell.TopLines.b(columnOffset, rowOffset);
        if (topBorder != null)
        {
          cell.Styles["border-top"] = GetBorder(sheet, topBorder);
        }
        // The bottom border is the top line of the next row, so row offset 7 reads row 8. For a
        // merge it is read at the merge's end row instead.
        if (isLastRow)
        {
          var bottomBorder = borderCell.TopLines.b(columnOffset, rowOffset + 1);
          if (!span.Equals(CellRange5.Empty))
          {
            bottomBorder = borderCell.TopLines.b(columnOffset, span.EndRow - firstRow);
          }
          if (bottomBorder != null)
          {
            cell.Styles["border-bottom"] = GetBorder(sheet, bottomBorder);
          }
        }
        // The right border works the same way, using the next column's left line or the merge's
        // end column.
        if (isLastColumn)
        {
          var rightBorder = borderCell.LeftLines.b(rowOffset, columnOffset + 1);
          if (!span.Equals(CellRange5.Empty))
          {
            rightBorder = borderCell.LeftLines.b(rowOffset, span.EndColumn - firstColumn);
          }
          if (rightBorder != null)
          {
            cell.Styles["border-right"] = GetBorder(sheet, rightBorder);
          }
        }
      }
      if (target == ReferenceTarget.Cell)
      {
        // Cells the layout marks as the start or end of overflowing text let it show past their
        // edges, overriding the hidden overflow rule.
        if (overflowStart.t(rowOffset, columnOffset) || overflowEnd.t(rowOffset, columnOffset))
        {
          cell.Styles["overflow"] = "visible";
        }
        FillValueCell(cell, row, column, css, container, text, format, view);
      }
      else
      {
        // Header text is only escaped.
        container.Text = XmlEntities.Escape(text);
      }
      if (css != null && cell.Styles.Count > 0)
      {
        cell.FormatInlineStyles = true;
      }
      AddTag(cell, target, row, column);
    }

    /// <summary>
    /// Puts the escaped string form of a tag value into a Tag attribute. The value comes from
    /// sheet.RowOptions for a body cell, a row header or a column header, and nothing is added when
    /// it is null.
    /// </summary>
    private void AddTag(HtmlElement cell, ReferenceTarget target, int row, int column)
    {
      object value = null;
      if (target == ReferenceTarget.Cell)
      {
        value = sheet.RowOptions.a(row, column, false);
      }
      else if (target == ReferenceTarget.Row)
      {
        value = sheet.RowOptions.f.GetCellValue(row, 0);
      }
      else if (target == ReferenceTarget.Column)
      {
        value = sheet.RowOptions.g.GetCellValue(0, column);
      }
      if (value != null)
      {
        string tagText = value.ToString();
        cell.Attributes["Tag"] = XmlEntities.Escape(tagText);
      }
    }

    /// <summary>
    /// Styles and fills one body cell. It picks the cell's format class and layers graphic children
    /// into the container. It then builds the text node, which can be a link, rotated, rich,
    /// scripted, wrapped or floated right, adds any comment anchor and places the node. hasGraphics
    /// and padding record what the graphics need.
    /// </summary>
    private void FillValueCell(HtmlElement cell, int row, int column, StyleSheet css, HtmlElement container, string text, CellFormat4 format, CellView view)
    {
      // Spans are read back from the attributes AddCells set; a cell without them counts as 1.
      int colSpan = (!cell.Attributes.ContainsKey("colspan")) ? 1 : Convert.ToInt32(cell.Attributes["colspan"]);
      int rowSpan = (!cell.Attributes.ContainsKey("rowspan")) ? 1 : Convert.ToInt32(cell.Attributes["rowspan"]);
      bool isDefault = false;
      // The style index names the class that AddFormatStyles created: Footer 'x', sheet 2 and
      // index 5 give 'xSheet2style5'. Inline mode copies that rule's properties onto the cell.
      // Otherwise the class is set unless isDefault is true.
      int styleIndex = sheetData.LineFormats.Positions.b(row, column, out isDefault);
      string className = string.Format(CultureInfo.InvariantCulture, "{0}Sheet{1}style{2}", options.Footer, sheet.Index, styleIndex);
      string key = "." + className;
      if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey(key))
      {
        CopyStyles(styleSheet.Text[key], cell.Styles);
      }
      else if (!isDefault)
      {
        cell.Attributes["class"] = className;
      }
      // An empty cell stops here, carrying only its class or inline style.
      if (view == null)
      {
        return;
      }
      bool hasGraphics = false;
      int padding = 0;
      if (view.Buttons != null)
      {
        hasGraphics = true;
        this.AddRangeImage(row, column, container, view, colSpan, rowSpan);
      }
      // Outline controls add padding: the indent level times the character width in points, plus
      // 19 per control. Indent 2 with 7-point characters, a check box and an expand indicator
      // gives 14 + 19 + 19 = 52.
      if (view.OutlineControls != null)
      {
        hasGraphics = true;
        if (format.Alignment != null && format.Alignment.naw > 0)
        {
          cell.Styles["padding-left"] = HtmlNode.ToPixels(0);
          padding += format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth);
        }
        if (view.OutlineControls.HasCheckBox)
        {
          padding += 19;
        }
        if (view.OutlineControls.HasExpandIndicator)
        {
          padding += 19;
        }
        if (view.OutlineControls.HasLevelImage)
        {
          padding += 19;
        }
        AddFooterImage(row, column, container, view, colSpan, rowSpan);
      }
      if (view is CellBlockView)
      {
        hasGraphics = true;
        this.AddCellsImage(row, column, container, view, colSpan, rowSpan);
      }
      ImageCell imageCell = view as ImageCell;
      if (imageCell != null)
      {
        hasGraphics = true;
        this.AddImageCell(row, column, container, imageCell, colSpan, rowSpan);
      }
      if (view is ChartCell)
      {
        hasGraphics = true;
        this.AddTableImage(row, column, container, view, colSpan, rowSpan);
      }
      if (view is SheetPageContent)
      {
        hasGraphics = true;
        this.AddCellRangeImage(row, column, container, view, colSpan, rowSpan);
      }
      if (view.DataBar != null)
      {
        hasGraphics = true;
        this.AddPageImage(row, column, container, view, colSpan, rowSpan);
      }
      // An icon is drawn when the view has an icon set other than IconNoIcons and ApplyRotation
      // will not rotate the text. That means g is 0 or outside (0, 180], and g is not 255. The
      // icon adds 16 to the padding.
      if (view.Icon.HasValue && view.Icon.Value.a != IconSetType2.IconNoIcons && (format.Alignment.g == 0.0 || (!(format.Alignment.g > 0.0) || !(format.Alignment.g <= 180.0)) && format.Alignment.g != 255.0))
      {
        hasGraphics = true;
        padding += 16;
        AddIcon(row, column, container, format, view, colSpan, rowSpan);
      }
      if (view.Sparkline != null)
      {
        hasGraphics = true;
        AddPreviewImage(row, column, container, view, colSpan, rowSpan);
      }

      // Shapes belonging to this cell need visible overflow so they can extend past the cell.
      if (shapeLayer.HasShapes(row, column))
      {
        cell.Styles["overflow"] = "visible";
        AddShapes(row, column, container, colSpan, rowSpan);
      }
      // A container holding graphics becomes the positioning box, sized to the cell's columns and
      // rows, so its absolutely placed children line up with the cell.
      if (container.Children.Count > 0)
      {
        container.Styles["position"] = "relative";
        container.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
        container.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      }

      // Text is escaped first and the br and nbsp markup is inserted afterwards, so that markup
      // stays markup. Both CRLF and bare LF become line breaks.
      if (!string.IsNullOrEmpty(text))
      {
        text = XmlEntities.Escape(text);
        text = text.Replace("\r\n", "<br/>");
        text = text.Replace("\n", "<br/>");
        text = PreserveSpaces(text);
      }

      HtmlNode content = null;
      // A cell with a hyperlink gets an anchor as its content node; other cells get a div.
      if (!string.IsNullOrEmpty(view.HyperlinkAddress))
      {
        content = CreateHyperlink(row, column, css, format, view);
      }
      else
      {
        content = new HtmlElement();
      }
      ApplyRotation(column, format, view, colSpan, content);
      // With options.ShowGridlines set and no overflow style on the cell, text wider than its
      // columns in points is also given as a title attribute.
      if (options.ShowGridlines && !cell.Styles.ContainsKey("overflow"))
      {
        SizeD textSize = ((TextMeasurerBase)sheet.Book.Tag).MeasureTextWithOptions(view.Text, format.Font, ((ValueCell)view).Value, false, 0d);
        if (this.GetColumnsWidth(column, colSpan) < FontMetrics.PixelsToPoints(textSize.Width))
        {
          cell.Attributes["title"] = text;
        }
      }
      // Graphic-only views get no text. Rich text is rendered per run, fonts with a script
      // position wrap the text in sub or sup, and format codes containing ';' render the view's
      // rich-text nodes. Everything else uses the prepared text.
      if (!(view is CellBlockView) && !(view is SheetPageContent) && !(view is ChartCell) && !(view is ImageCell))
      {
        if (((ValueCell)view).Value is List<RichTextRun>)
        {
          if (!string.IsNullOrEmpty(view.Text))
          {
            AddRichText(cell, row, column, css, format, view, className, content);
          }
        }
        else if (format != null && format.Font != null && format.Font.l != ScriptPosition.Baseline)
        {
          AddScriptText(text, format, content);
        }
        else if (format != null && format.FormatCode != null && format.FormatCode.Contains(";"))
        {
          // view.a() returns a RichTextNode tree, which AddRichTextRuns flattens into font
          // elements.
          RichTextNode node = view.a();
          AddRichTextRuns(content, node);
        }
        else
        {
          content.Text = text;
        }
      }
      if (!string.IsNullOrEmpty(text) && text.IndexOf("<br />", StringComparison.Ordinal) > -1)
      {
        var table = new HtmlTable();
        var tableRow = new HtmlTableRow();
        var tableCell = new HtmlElement("td");
        table.BodySection.Rows.Add(tableRow);
        tableRow.Cells.Add(tableCell);
        tableCell.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
        if (format.Alignment != null && format.Alignment.nav != VerticalAlignment.Center)
        {
          if (format.Alignment.nav == VerticalAlignment.Bottom)
          {
            tableCell.Styles["vertical-align"] = "bottom";
          }
          else
          {
            tableCell.Styles["vertical-align"] = "top";
          }
        }
        table.BodySection.Rows[0].Cells[0].Children.Add(content);
        if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey(key))
        {
          CopyStyles(styleSheet.Text[key], content.Styles);
        }
        else
        {
          content.Attributes["class"] = className;
        }
        content.Styles["padding-left"] = "0";
        content.Styles["padding-right"] = "0";
        content = new HtmlElement
        {
          Children = {table}
        };
      }
      // Content that spans several columns or rows is clipped.
      if (colSpan > 1 || rowSpan > 1)
      {
        content.Styles["overflow"] = "hidden";
      }
      ApplyRightAlignment(cell, format, content);
      bool found = false;
      // A positive number from commentIndexes adds a '[n]' anchor. HtmlElement writes it after the
      // content's own text.
      if (!commentIndexes.l && commentIndexes.b(row, column, out found) > 0)
      {
        int commentNumber = commentIndexes.b(row, column, out found);
        AddCommentAnchor(content, commentNumber);
      }
      // When the container holds graphics, indented text that is not centered or right-aligned
      // takes its indent as padding instead of cell padding. PlaceContent then positions the text
      // over the graphics. Without graphics the content is simply appended.
      if (container.Children.Count > 0)
      {
        if (format.Alignment != null && format.Alignment.naw > 0 && format.Alignment.nau != HorizontalAlignment.Center
          && format.Alignment.nau != HorizontalAlignment.Right)
        {
          cell.Styles["padding-left"] = HtmlNode.ToPixels(0);
          padding += format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth);
        }
        PlaceContent(cell, row, column, container, text, format, view, colSpan, rowSpan, hasGraphics, padding, content);
      }
      else
      {
        container.Children.Add(content);
      }
      // If no padding-left has been set yet, an indented icon or data bar cell shifts its content
      // left by the indent and zeroes the cell's left padding.
      if (!cell.Styles.ContainsKey("padding-left"))
      {
        if (view.Icon.HasValue && view.Icon.Value.a != IconSetType2.IconNoIcons && format.Alignment.naw > 0)
        {
          content.Styles["left"] = HtmlNode.ToPixels(-1 * format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth));
          cell.Styles["padding-left"] = "0px";
        }
        if (view.DataBar != null && format.Alignment.naw > 0)
        {
          content.Styles["left"] = HtmlNode.ToPixels(-1 * format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth));
          cell.Styles["padding-left"] = "0px";
        }
      }
    }

    /// <summary>
    /// Walks the rich-text node tree depth first. For every run that has text, it appends a font
    /// element with the escaped text directly to target, in tree order.
    /// </summary>
    private void AddRichTextRuns(HtmlNode target, RichTextNode node)
    {
      if (node.f != null)
      {
        for (int i = 0; i < node.f.Count; i++)
        {
          RichTextNode child = node.f[i];
          ViewModel.RichTextRun run = child as ViewModel.RichTextRun;
          if (run != null && !string.IsNullOrEmpty(run.Text))
          {
            var font = new HtmlFontElement();
            font.Text = XmlEntities.Escape(run.Text);
            ((HtmlElement) target).Children.Add(font);
          }
          this.AddRichTextRuns(target, child);
        }
      }
    }

    /// <summary>
    /// Positions the text absolutely over graphics, scaling the view's horizontal positions to the
    /// exported column width. TextStart 20 in a view 100 wide over 80 points of columns gives left
    /// 16. The width is the column width, minus view.j scaled the same way, minus 2. Nothing is
    /// placed when the text is empty, or when the view is IconOnly and has graphics.
    /// </summary>
    private void PlaceContent(HtmlElement cell, int row, int column, HtmlElement container, string text, CellFormat4 format, CellView view, int colSpan, int rowSpan, bool hasGraphics, int padding, HtmlNode content)
    {
      if (!(view.IconOnly & hasGraphics) && !string.IsNullOrEmpty(text))
      {
        content.Styles["position"] = "absolute";
        content.Styles["left"] = HtmlNode.ToPixels((int)(((ValueCell)view).TextStart / ((ViewModelItem)view).Width * this.GetColumnsWidth(column, colSpan)));
        content.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan) - (int)(view.j / ((ViewModelItem)view).Width * this.GetColumnsWidth(column, colSpan))
        - 2);
        // Center uses a line height equal to the rows' height, Bottom pins the text to the bottom,
        // and anything else gets the full height.
        VerticalAlignment verticalAlignment = format.Alignment.nav;
        if (verticalAlignment == VerticalAlignment.Center)
        {
          content.Styles["line-height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
        }
        else if (verticalAlignment == VerticalAlignment.Bottom)
        {
          content.Styles["bottom"] = "0";
        }
        else
        {
          content.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
        }
        // Accumulated padding applies only to left-aligned text that has no inline text-align.
        if (padding > 0)
        {
          bool applyPadding = true;
          if (cell.Styles.ContainsKey("text-align"))
          {
            applyPadding = false;
          }
          if (applyPadding && format.Alignment != null && (format.Alignment.nau == HorizontalAlignment.Center
            || format.Alignment.nau == HorizontalAlignment.Right))
          {
            applyPadding = false;
          }
          if (applyPadding)
          {
            content.Styles["padding-left"] = HtmlNode.ToPixels(padding);
          }
        }
        container.Children.Add(content);
      }
    }

    /// <summary>
    /// Writes '[n]', linking to the footnote _cells_com_n, and names the anchor _cells_anchor_n,
    /// the target that the footnote links back to.
    /// </summary>
    private static void AddCommentAnchor(HtmlNode target, int number)
    {
      var anchor = new HtmlElement("a");
      anchor.Attributes["href"] = string.Format(CultureInfo.InvariantCulture, "#_cells_com_{0}", number);
      anchor.Attributes["name"] = string.Format(CultureInfo.InvariantCulture, "_cells_anchor_{0}", number);
      anchor.Text = string.Format(CultureInfo.InvariantCulture, "[{0}]", number);
      ((HtmlElement) target).Children.Add(anchor);
    }

    /// <summary>
    /// Right-aligned content floats right. An indent moves from cell padding to the content's right
    /// padding, and the font's decoration is set on the content.
    /// </summary>
    private void ApplyRightAlignment(HtmlElement cell, CellFormat4 format, HtmlNode content)
    {
      if (format.Alignment != null && format.Alignment.nau == HorizontalAlignment.Right)
      {
        content.Styles["float"] = "right";
        if (format.Alignment.naw > 0)
        {
          cell.Styles["padding-right"] = HtmlNode.ToPixels(0);
          content.Styles["padding-right"] = HtmlNode.ToPixels(format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth));
        }
        if (format.Font != null)
        {
          string decoration = GetTextDecoration(format.Font);
          if (!string.IsNullOrEmpty(decoration))
          {
            content.Styles["text-decoration"] = decoration;
          }
        }
      }
    }

    /// <summary>
    /// The caller excludes Baseline, so any position other than Subscript is drawn as superscript.
    /// </summary>
    private static void AddScriptText(string text, CellFormat4 format, HtmlNode content)
    {
      HtmlElement element;
      if (format.Font.l == ScriptPosition.Subscript)
      {
        element = new HtmlElement("sub");
        element.Text = XmlEntities.Escape(text);
        ((HtmlElement) content).Children.Add(element);
      }
      else
      {
        element = new HtmlElement("sup");
        element.Text = XmlEntities.Escape(text);
        ((HtmlElement) content).Children.Add(element);
      }
    }

    /// <summary>
    /// Renders a rich-text value as one font element per run that has text. If the cell's class
    /// rule has a text-decoration, the cell's own is set to none so that decorations come from the
    /// runs. Each run uses its own font when nar has a non-default ncr, and the cell font
    /// otherwise.
    /// </summary>
    private void AddRichText(HtmlElement cell, int row, int column, StyleSheet css, CellFormat4 format, CellView view, string className, HtmlNode content)
    {
      Dictionary<string, string> props = null;
      if (css.Text.TryGetValue("." + className, out props) && props.ContainsKey("text-decoration"))
      {
        cell.Styles["text-decoration"] = "none";
      }
      if (format.Alignment != null && format.Alignment.nau == HorizontalAlignment.Right)
      {
        content.Styles["float"] = "right";
      }
      // num counts every run, including empty ones, so the class numbers can have gaps.
      int num = 0;
      foreach (RichTextRun run in (((ValueCell)view).Value as List<RichTextRun>))
      {
        num++;
        HtmlFontElement font = new HtmlFontElement();
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        if (run.nar != null && run.nar.ncr != default)
        {
          this.AddFontStyles(run.nar, dictionary);
        }
        else
        {
          this.AddFontStyles(format.Font, dictionary);
        }
        if (!string.IsNullOrEmpty(run.naq))
        {
          string text = XmlEntities.Escape(run.naq);
          text = text.Replace("\r\n", "<br/>");
          text = text.Replace("\n", "<br/>");
          if (run.nar != null && run.nar.l != ScriptPosition.Baseline)
          {
            if (run.nar.l == ScriptPosition.Subscript)
            {
              HtmlElement sub = new HtmlElement("sub");
              sub.Text = text;
              font.Children.Add(sub);
            }
            else
            {
              HtmlElement sup = new HtmlElement("sup");
              sup.Text = text;
              font.Children.Add(sup);
            }
          }
          else
          {
            font.Text = text;
          }
          // Per-run class name: an empty Footer, sheet 0, row 2, column 3 and the second run give
          // '.Sheet0r2c3font2'. Inline mode copies the properties instead of adding a rule.
          string key = string.Format(CultureInfo.InvariantCulture, ".{0}Sheet{1}r{2}c{3}font{4}",
              options.Footer, sheet.Index, row, column, num);
          if (options.CssExportMode == CssExportType.Inline)
          {
            CopyStyles(dictionary, font.Styles);
          }
          else
          {
            css.AddRule(key, dictionary);
            font.Attributes["class"] = key.Substring(1);
          }
          ((HtmlElement) content).Children.Add(font);
        }
      }
    }

    /// <summary>
    /// Copies properties only in Inline mode; in other modes target is left untouched. Double
    /// quotes become single quotes so values fit inside a double-quoted style attribute, and
    /// existing keys are overwritten.
    /// </summary>
    private void CopyStyles(Dictionary<string, string> source, Dictionary<string, string> target)
    {
      if (options.CssExportMode == CssExportType.Inline && source != null && target != null)
      {
        foreach (KeyValuePair<string, string> keyValuePair in source)
        {
          string text = keyValuePair.Value;
          if (text != null)
          {
            text = text.Replace("\"", "'");
          }
          if (target.ContainsKey(keyValuePair.Key))
          {
            target[keyValuePair.Key] = text;
          }
          else
          {
            target.Add(keyValuePair.Key, text);
          }
        }
      }
    }

    /// <summary>
    /// Rotates content for angles in (0, 180]. Up to 90 the text turns by -g, and above that by g -
    /// 90, so 45 gives -45deg and 135 gives 45deg. A bottom margin of |sin(angle)| times an offset
    /// makes room: for -45, with 60 points of columns and a 12-point text height, the offset is 24
    /// and the margin is 16.
    /// </summary>
    private void ApplyRotation(int column, CellFormat4 format, CellView view, int colSpan, HtmlNode content)
    {
      if (format.Alignment.g == 0.0 || format.Alignment.g <= 0.0 || format.Alignment.g > 180.0)
      {
        return;
      }
      SizeD size = ((TextMeasurerBase)sheet.Book.Tag).MeasureTextWithOptions(view.Text, format.Font, ((ValueCell)view).Value, false, 0d);
      int angle = (format.Alignment.g <= 90.0) ? -(int)format.Alignment.g : (int)format.Alignment.g - 90;
      content.Styles["transform"] = "rotate(" + angle.ToString(CultureInfo.InvariantCulture) + "deg)";
      int offset = (int)(this.GetColumnsWidth(column, colSpan) - FontMetrics.PixelsToPoints(size.Height)) / 2;
      if (angle > 0)
      {
        offset = (int)FontMetrics.PixelsToPoints(size.Width - size.Height / 2.0) - this.GetColumnsWidth(column, colSpan) / 2;
      }
      content.Styles["margin-bottom"] = HtmlNode.ToPixels((int)Math.Abs(Math.Sin(FontMetrics.DegreesToRadians(angle))
        * offset));
    }

    /// <summary>
    /// Makes the anchor for a hyperlink cell, using the configured target. A font with a
    /// non-default ncr gets a class rule named by row and column, or inline properties in Inline
    /// mode.
    /// </summary>
    private HtmlNode CreateHyperlink(int row, int column, StyleSheet css, CellFormat4 format, CellView view)
    {
      HtmlNode hyperlink = new HtmlElement("a")
      {
        Attributes =
        {
          ["target"] = this.GetTarget(options.LinkTarget)
        }
      };
      // Addresses with a script scheme get no href; all others are escaped.
      if (!IsScriptUri(view.HyperlinkAddress))
      {
        hyperlink.Attributes["href"] = XmlEntities.Escape(view.HyperlinkAddress);
      }
      if (format.Font != null && format.Font.ncr != default)
      {
        string text = string.Format(CultureInfo.InvariantCulture, ".{0}Sheet{1}r{2}c{3}font",
            options.Footer, sheet.Index, row, column);
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        this.AddFontStyles(format.Font, dictionary);
        if (options.CssExportMode == CssExportType.Inline)
        {
          this.CopyStyles(dictionary, hyperlink.Styles);
        }
        else
        {
          css.AddRule(text, dictionary);
          hyperlink.Attributes["class"] = text.Substring(1);
        }
      }
      return hyperlink;
    }

    /// <summary>
    /// Takes the scheme from the characters before the first ':', dropping whitespace and control
    /// characters and lower-casing the rest. ' Java Script:x' yields 'javascript' and returns true.
    /// Empty input, or input without ':', returns false.
    /// </summary>
    private static bool IsScriptUri(string uri)
    {
      if (string.IsNullOrEmpty(uri) || uri.IndexOf(':') < 0)
      {
        return false;
      }
      var scheme = new StringBuilder();
      foreach (char c in uri)
      {
        if (c == ':')
        {
          break;
        }
        if (!char.IsWhiteSpace(c) && !char.IsControl(c))
        {
          scheme.Append(char.ToLowerInvariant(c));
        }
      }
      string name = scheme.ToString();
      return name == "javascript" || name == "vbscript";
    }

    /// <summary>
    /// Adds an absolutely placed image for each shape of positive size that belongs to the cell.
    /// The margins are the row and column extents scaled by the shape layer's offset for that
    /// shape, and z-index follows ix_. IncludeFormulas embeds the rendering as a data URI.
    /// Otherwise it goes to a file in outputFolder, or to imageStore under '{SheetName}_files/'.
    /// </summary>
    private void AddShapes(int row, int column, HtmlElement container, int colSpan, int rowSpan)
    {
      foreach (Drawing.Shape2 shape in this.shapeLayer.GetShapes(row, column))
      {
        RectD bounds = shape.PlacementBox;
        if (!(bounds.Height <= 0.0) && !(bounds.Width <= 0.0))
        {
          var holder = new HtmlElement();
          holder.Styles["position"] = "absolute";
          PointD scale = this.shapeLayer.GetOffset(shape.ix_);
          int top = (int)Math.Round(FontMetrics.PixelsToPoints(this.sheet.GetRowSum(row, rowSpan, false)) * scale.Y);
          int left = (int)Math.Round(FontMetrics.PixelsToPoints(this.sheet.GetColumnWidthInUnits(RenderTarget.Pdf, column, colSpan, false)) * scale.X);
          holder.Styles["margin-left"] = HtmlNode.ToPixels(left);
          holder.Styles["margin-top"] = HtmlNode.ToPixels(top);
          holder.Styles["z-index"] = shape.ix_.ToString();
          container.Children.Add(holder);
          var image = new HtmlElement("img");
          if (options.CssExportMode == CssExportType.Inline && this.styleSheet.Text.ContainsKey("img"))
          {
            CopyStyles(this.styleSheet.Text["img"], image.Styles);
          }
          holder.Children.Add(image);
          image.Attributes["width"] = FontMetrics.PixelsToPoints(bounds.Width).ToString(CultureInfo.InvariantCulture);
          image.Attributes["height"] = FontMetrics.PixelsToPoints(bounds.Height).ToString(CultureInfo.InvariantCulture);
          if (options.IncludeFormulas)
          {
            using (var memoryStream = new MemoryStream())
            {
              Workbook.PdfExporter.SaveDrawingAsPdf(memoryStream, shape);
              string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
              image.Attributes["src"] = text;
              // continue inside using still disposes the stream before the next shape.
              continue;
            }
          }
          // The file name joins Header, the shape name, the sheet index and ix_, and is then
          // sanitized. An empty Header, shape 'Pic1', sheet 0 and ix_ 3 give 'Pic103.png'.
          string file = new StringBuilder().Append(options.Header).Append(shape.Name).Append(this.sheet.Index).Append(shape.ix_).Append(".png").ToString();
          file = this.SanitizeFileName(file);
          if (!string.IsNullOrEmpty(this.outputFolder))
          {
            using (var fileStream = new FileStream(Path.Combine(this.outputFolder, file), FileMode.Create))
            {
              Workbook.PdfExporter.SaveDrawingAsPdf(fileStream, shape);
              image.Attributes["src"] = Uri.EscapeDataString(file);
            }
            continue;
          }
          if (this.imageStore != null)
          {
            string group = this.options.SheetName + "_files/" + file;
            this.imageStore.AddPicture(group, shape);
            image.Attributes["src"] = Uri.EscapeDataString(file);
          }
        }
      }
    }

    /// <summary>
    /// Adds a holder sized to the cell's columns and rows. The view is rendered into memory and
    /// embedded as a data URI, at the view's size in points.
    /// </summary>
    private void AddPreviewImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      HtmlElement holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveSheetPreviewAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Same holder and data URI pattern, rendered by SaveSheetFooterAsPdf. In Inline mode the img
    /// rule is copied onto the image.
    /// </summary>
    private void AddFooterImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      HtmlElement holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && this.styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(this.styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveSheetFooterAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Draws the conditional-format icon into an absolutely placed holder. Center places it (rows
    /// height - 16) / 2 from the top, Bottom pins it down, and other alignments leave it at the
    /// top. The size scales with the font: size 11 gives 12, then 15 after the 1.25 factor. Sizes
    /// below 10 count as 10, so size 8 gives 13.
    /// </summary>
    private void AddIcon(int row, int column, HtmlElement container, CellFormat4 format, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      if (!view.IconOnly)
      {
        holder.Styles["text-align"] = "left";
      }
      container.Children.Add(holder);
      switch (format.Alignment.nav)
      {
        case VerticalAlignment.Center:
          holder.Styles["top"] = HtmlNode.ToPixels((this.GetRowsHeight(row, rowSpan) - 16) / 2);
          break;
        case VerticalAlignment.Bottom:
          holder.Styles["bottom"] = "0";
          break;
      }
      double scale = Math.Max(10.0, format.Font.r) / 11.0;
      double width = 12.0 * scale;
      double height = width;
      width = (int)(width * 1.25);
      height = (int)(height * 1.25);
      var bounds = new RectD(width / 6.0, height / 6.0, width, height);
      ClippedGroupShape icon = IconFactory.DrawIcon(view.Icon.Value.a, view.Icon.Value.b, bounds);
      MemoryStream memoryStream = new MemoryStream();
      // The exporter's output is read as UTF-8 text and inserted unescaped through HtmlRawNode.
      Workbook.PdfExporter.SaveLayoutAsPdf(memoryStream, width, height, icon);
      HtmlRawNode item = new HtmlRawNode
      {
        Text = Encoding.UTF8.GetString(memoryStream.ToArray())
      };
      var wrapper = new HtmlElement();
      wrapper.Children.Add(item);
      holder.Children.Add(wrapper);
      // The wrapper height is four thirds of the icon height, written without a unit, so 15 gives
      // '20'.
      wrapper.Styles["height"] = (height / 3.0 * 4.0).ToString(CultureInfo.InvariantCulture);
      memoryStream.Close();
    }

    /// <summary>
    /// Same pattern as AddFooterImage, rendered by SaveSheetPageAsPdf for data bar cells.
    /// </summary>
    private void AddPageImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && this.styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(this.styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveSheetPageAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Same pattern, rendered by SaveCellsAsPdf for CellBlockView cells.
    /// </summary>
    private void AddCellsImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && this.styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(this.styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveCellsAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Images drawn by the page are rendered whole; all others use their original bytes.
    /// </summary>
    private void AddImageCell(int row, int column, HtmlElement container, ImageCell view, int colSpan, int rowSpan)
    {
      HtmlElement holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      if (view.DrawnByPage)
      {
        this.AddRenderedImage(holder, view);
        return;
      }
      this.AddOriginalImage(row, column, holder, view);
    }

    /// <summary>
    /// Renders the image cell through SaveSparklineAsPdf and embeds the result as a data URI at the
    /// view's size.
    /// </summary>
    private void AddRenderedImage(HtmlElement holder, ImageCell view)
    {
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      using (MemoryStream memoryStream = new MemoryStream())
      {
        Workbook.PdfExporter.SaveSparklineAsPdf(memoryStream, view);
        string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
        image.Attributes["src"] = text;
      }
    }

    /// <summary>
    /// Exports a cell image from its stored bytes. A KeyedValue looks them up by Id in
    /// Protection.dc, and an ItemProperties by Index in Protection.db, under the WebRequestHandlers
    /// lock. Missing data, an unknown format or no usable source logs a warning and shows the image
    /// name as text instead. Otherwise the image is fitted into the cell and placed according to
    /// the cell alignment.
    /// </summary>
    private void AddOriginalImage(int row, int column, HtmlElement holder, ImageCell view)
    {
      byte[] data = null;
      string imageId = null;
      string sourceKind = "unknown";
      KeyedValue localImage = ((ValueCell)view).Value as KeyedValue;
      if (localImage != null)
      {
        imageId = localImage.Name;
        sourceKind = "local";
        ContentEntry entry = (ContentEntry)(view.PrintContext.Sheet.ParentWorkbook.Model as SpreadsheetDocument).Protection.dc.GetValue(localImage.Id);
        if (entry != null)
        {
          data = entry.Payload;
        }
      }
      else
      {
        ItemProperties webImage = ((ValueCell)view).Value as ItemProperties;
        if (webImage != null)
        {
          imageId = webImage.Label;
          sourceKind = "web";
          lock (WebRequestHandlers.SyncRoot)
          {
            ContentEntry entry = (ContentEntry)(view.PrintContext.Sheet.ParentWorkbook.Model as SpreadsheetDocument).Protection.db.GetValue(webImage.Index);
            if (entry != null)
            {
              data = entry.Payload;
            }
          }
        }
      }
      if (data == null || data.Length == 0)
      {
        this.LogImageFailure(row, column, sourceKind, "imageData is missing.");
        AddImageFallback(holder, imageId);
        return;
      }
      var format = DetectFormat(data);
      if (format == null)
      {
        this.LogImageFailure(row, column, sourceKind, "image format is unsupported for original export.");
        AddImageFallback(holder, imageId);
        return;
      }

      // IncludeFormulas embeds the bytes as a data URI. Otherwise they are saved as a file or
      // store entry with the 'origimg' prefix.
      var source = options.IncludeFormulas ? ToDataUri(data, format) : this.SaveImageFile(row, column, sourceKind, "origimg", format.Extension, data);
      if (string.IsNullOrEmpty(source))
      {
        this.LogImageFailure(row, column, sourceKind, "original image src is unavailable.");
        AddImageFallback(holder, imageId);
        return;
      }

      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && this.styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(this.styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      // The size is computed first, because the offset is computed from the fitted size.
      var size = GetImageSize(view, data);
      var offset = GetImageOffset(view, size[0], size[1]);
      image.Attributes["width"] = size[0].ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = size[1].ToString(CultureInfo.InvariantCulture);
      image.Styles["position"] = "absolute";
      image.Styles["left"] = HtmlNode.ToPixels(offset[0]);
      image.Styles["top"] = HtmlNode.ToPixels(offset[1]);
      image.Attributes["src"] = source;
    }

    /// <summary>
    /// A null format falls back to png; AddOriginalImage only calls this with a detected format.
    /// </summary>
    private static string ToDataUri(byte[] data, ImageFormatInfo format)
    {
      if (format == null)
      {
        return ImageDataUris.ToDataUri(data, ImageFormat2.png);
      }
      return ImageDataUris.ToDataUri(data, format.Format);
    }

    /// <summary>
    /// Asks ImageDataUris for the format first. If that finds nothing, it reads the first 256 bytes
    /// as UTF-8 and looks for an SVG start tag, either directly or after an XML declaration. jpeg
    /// and jpg both map to jpg, and unknown or empty results return null.
    /// </summary>
    private static ImageFormatInfo DetectFormat(byte[] data)
    {
      string text = ImageDataUris.DetectImageFormat(data);
      if (string.IsNullOrEmpty(text) && data != null && data.Length != 0)
      {
        int length = Math.Min(data.Length, 256);
        string head = Encoding.UTF8.GetString(data, 0, length).Trim().ToLowerInvariant();
        if (head.StartsWith("<svg", StringComparison.Ordinal)
          || (head.StartsWith("<?xml", StringComparison.Ordinal) && head.IndexOf("<svg", StringComparison.Ordinal) >= 0))
        {
          text = "svg";
        }
      }
      if (string.IsNullOrEmpty(text))
      {
        return null;
      }
      switch (text.ToLowerInvariant())
      {
        case "jpeg":
        case "jpg":
          return new ImageFormatInfo("jpg", ImageFormat2.jpg);
        case "png":
          return new ImageFormatInfo("png", ImageFormat2.png);
        case "gif":
          return new ImageFormatInfo("gif", ImageFormat2.gif);
        case "svg":
          return new ImageFormatInfo("svg", ImageFormat2.svg);
        case "bmp":
          return new ImageFormatInfo("bmp", ImageFormat2.bmp);
        default:
          return null;
      }
    }

    /// <summary>
    /// Names the file from prefix, source kind, sheet, row and column, as in
    /// 'origimg_local_0_4_2.png'. The same cell always gets the same name, and FileMode.Create
    /// overwrites the file. IO and access errors are logged and return null; other exceptions
    /// propagate. Without a folder the bytes go to imageStore, and with neither the result is null.
    /// </summary>
    private string SaveImageFile(int row, int column, string sourceKind, string prefix, string extension, byte[] data)
    {
      string text = string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3}_{4}.{5}",
        prefix, sourceKind, sheet.Index, row, column, extension);
      text = this.SanitizeFileName(text);
      if (!string.IsNullOrEmpty(this.outputFolder))
      {
        string path = Path.Combine(this.outputFolder, text);
        try
        {
          using (var fileStream = new FileStream(path, FileMode.Create))
          {
            fileStream.Write(data, 0, data.Length);
          }
          return this.GetImageSource(text);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
          this.LogImageFailure(row, column, sourceKind, "write image file failed: " + ex.GetType().Name);
          return null;
        }
      }
      if (this.imageStore != null)
      {
        string group = this.options.SheetName + "_files/" + text;
        this.imageStore.AddBlob(group, data);
        return this.GetImageSource(text);
      }
      this.LogImageFailure(row, column, sourceKind, "attachments collector is unavailable.");
      return null;
    }

    /// <summary>
    /// Header, or nothing, followed by the escaped file name: Header 'img/' and 'a b.png' give
    /// 'img/a%20b.png'.
    /// </summary>
    private string GetImageSource(string fileName)
    {
      return (string.IsNullOrEmpty(options.Header) ? string.Empty : options.Header) + Uri.EscapeDataString(fileName);
    }

    private void LogImageFailure(int row, int column, string sourceKind, string reason)
    {
      // Logs a structured warning in which sheet, row, column, source and reason become named
      // fields.
      Logger.LogWarning(
        "Failed to export cell image at sheet{SheetIndex} r{RowIndex} c{ColumnIndex} source={Source}: {Reason}",
        sheet.Index,
        row,
        column,
        sourceKind,
        reason);
    }

    /// <summary>
    /// Shows the escaped image name, or an empty div when there is none.
    /// </summary>
    private static void AddImageFallback(HtmlElement holder, string imageId)
    {
      var element = new HtmlElement();
      element.Text = XmlEntities.Escape(string.IsNullOrEmpty(imageId) ? string.Empty : imageId);
      holder.Children.Add(element);
    }

    /// <summary>
    /// Starts from the cell size in points, at least 1 each way. When the pixel size cannot be
    /// read, the image fills the cell. Otherwise FitSizeToBounds scales it, and the result is
    /// rounded and clamped between 1 and the cell size.
    /// </summary>
    private static int[] GetImageSize(CellView view, byte[] data)
    {
      int width = Math.Max(1, (int)FontMetrics.PixelsToPoints(((ViewModelItem)view).Width));
      int height = Math.Max(1, (int)FontMetrics.PixelsToPoints(((ViewModelItem)view).Height));
      int[] sourcePixelSize = GetPixelSize(data);
      if (sourcePixelSize.Length < 2 || sourcePixelSize[0] <= 0 || sourcePixelSize[1] <= 0)
      {
        return new int[]
        {
          width,
          height
        };
      }
      var result = Worksheet2.FitSizeToBounds(sourcePixelSize[0], sourcePixelSize[1], width, height);
      int fitWidth = Math.Min(width, Math.Max(1, (int)Math.Round(result.Item1)));
      int fitHeight = Math.Min(height, Math.Max(1, (int)Math.Round(result.Item2)));
      return new int[]
      {
        fitWidth,
        fitHeight
      };
    }

    /// <summary>
    /// The offsets are floored and clamped at 0. The result holds Item2 first and Item1 second, and
    /// the caller uses them as left and top.
    /// </summary>
    private static int[] GetImageOffset(CellView view, int imageWidth, int imageHeight)
    {
      int width = Math.Max(1, (int)FontMetrics.PixelsToPoints(((ViewModelItem)view).Width));
      int height = Math.Max(1, (int)FontMetrics.PixelsToPoints(((ViewModelItem)view).Height));
      AlignmentInfo alignment = GetImageAlignment(view);
      Tuple<double, double> tuple = Worksheet2.ComputeAlignedOffsets(imageWidth, imageHeight, width, height, alignment, 0.0);
      int first = Math.Max(0, (int)Math.Floor(tuple.Item1));
      int second = Math.Max(0, (int)Math.Floor(tuple.Item2));
      return new int[]
      {
        second,
        first
      };
    }

    /// <summary>
    /// Starts from the result of b() on the view's alignment, or from a new AlignmentInfo when
    /// there is none. General horizontal alignment becomes Left.
    /// </summary>
    private static AlignmentInfo GetImageAlignment(CellView view)
    {
      AlignmentInfo source = view.Format?.Alignment;
      AlignmentInfo alignment = (source == null) ? new AlignmentInfo() : source.b();
      if (alignment.nau == HorizontalAlignment.General)
      {
        alignment.nau = HorizontalAlignment.Left;
      }
      return alignment;
    }

    /// <summary>
    /// Returns the width and height in pixels. Null, empty or unreadable data gives an empty array,
    /// so the caller falls back to filling the cell; any decoding exception is swallowed.
    /// </summary>
    private static int[] GetPixelSize(byte[] data)
    {
      if (data == null || data.Length == 0)
      {
        return Array.Empty<int>();
      }
      try
      {
        using (MemoryStream memoryStream = new MemoryStream(data))
        {
          using (GrapeCity.Documents.Drawing.Image image = GrapeCity.Documents.Drawing.Image.FromStream(memoryStream, false, 0))
          {
            if (image == null)
            {
              return Array.Empty<int>();
            }
            return new int[]
            {
              image.Width,
              image.Height
            };
          }
        }
      }
      catch (Exception)
      {
        return Array.Empty<int>();
      }
    }

    /// <summary>
    /// Same holder and data URI pattern, rendered by SaveTableAsPdf for ChartCell views.
    /// </summary>
    private void AddTableImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveTableAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Same pattern, rendered by SaveRangeAsPdf for views with buttons.
    /// </summary>
    private void AddRangeImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveRangeAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Same pattern, rendered by SaveCellRangeAsPdf for SheetPageContent views.
    /// </summary>
    private void AddCellRangeImage(int row, int column, HtmlElement container, CellView view, int colSpan, int rowSpan)
    {
      var holder = new HtmlElement();
      holder.Styles["position"] = "absolute";
      holder.Styles["width"] = HtmlNode.ToPixels(this.GetColumnsWidth(column, colSpan));
      holder.Styles["height"] = HtmlNode.ToPixels(this.GetRowsHeight(row, rowSpan));
      container.Children.Add(holder);
      var image = new HtmlElement("img");
      if (options.CssExportMode == CssExportType.Inline && styleSheet.Text.ContainsKey("img"))
      {
        CopyStyles(styleSheet.Text["img"], image.Styles);
      }
      holder.Children.Add(image);
      image.Attributes["width"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Width).ToString(CultureInfo.InvariantCulture);
      image.Attributes["height"] = FontMetrics.PixelsToPoints(((ViewModelItem)view).Height).ToString(CultureInfo.InvariantCulture);
      MemoryStream memoryStream = new MemoryStream();
      Workbook.PdfExporter.SaveCellRangeAsPdf(memoryStream, view);
      string text = ImageDataUris.ToDataUri(memoryStream.ToArray(), ImageFormat2.png);
      image.Attributes["src"] = text;
      memoryStream.Close();
    }

    /// <summary>
    /// Replaces each character of the listed set with a space, so 'a/b:c.png' becomes 'a b c.png'.
    /// </summary>
    private string SanitizeFileName(string fileName)
    {
      foreach (char c in fileName.ToCharArray())
      {
        if ("/\n\r\t\0\f`?*\\<>|\":".IndexOf(c) > -1)
        {
          fileName = fileName.Replace(c, ' ');
        }
      }
      return fileName;
    }

    /// <summary>
    /// Unknown targets fall back to _blank.
    /// </summary>
    private string GetTarget(HyperLinkTargetType target)
    {
      switch (target)
      {
        case HyperLinkTargetType.Blank:
          return "_blank";
        case HyperLinkTargetType.Self:
          return "_self";
        case HyperLinkTargetType.Parent:
          return "_parent";
        case HyperLinkTargetType.Top:
          return "_top";
        default:
          return "_blank";
      }
    }

    /// <summary>
    /// Turns leading and trailing spaces into &amp;nbsp; so the browser keeps them. The scan moves
    /// the left edge past spaces first, then moves the right edge inward. '  ab ' ends with start 2
    /// and end 3 and gives '&amp;nbsp;&amp;nbsp;ab&amp;nbsp;'.
    /// </summary>
    private static string PreserveSpaces(string text)
    {
      char[] array = text.ToCharArray();
      int start = 0;
      int end = array.Length - 1;
      while (start < end)
      {
        if (array[start] == ' ')
        {
          start++;
        }
        else
        {
          if (array[end] != ' ')
          {
            break;
          }
          end--;
        }
      }
      if (start > 0)
      {
        string[] leading = new string[start];
        for (int i = 0; i < start; i++)
        {
          leading[i] = "&nbsp;";
        }
        text = text.TrimStart();
        text = text.Insert(0, string.Join("", leading));
      }
      if (end < array.Length - 1)
      {
        string[] trailing = new string[array.Length - 1 - end];
        for (int j = 0; j < array.Length - 1 - end; j++)
        {
          trailing[j] = "&nbsp;";
        }
        text = text.TrimEnd();
        text += string.Join("", trailing);
      }
      return text;
    }

    /// <summary>
    /// Sums the stored widths over count columns, where hidden columns add nothing; widths 40,
    /// hidden and 60 give 100.
    /// </summary>
    private int GetColumnsWidth(int column, int count)
    {
      int width = 0;
      for (int i = column; i < column + count; i++)
      {
        width += this.columnWidths.GetValue(i);
      }
      return width;
    }

    /// <summary>
    /// Sums the stored row heights the same way.
    /// </summary>
    private int GetRowsHeight(int row, int count)
    {
      int height = 0;
      for (int i = row; i < row + count; i++)
      {
        height += this.rowHeights.GetValue(i);
      }
      return height;
    }

    /// <summary>
    /// Creates one class rule per line format. num counts every format, including those with no
    /// applied parts, so the class index equals the list position that Positions returns. An empty
    /// Footer, sheet 1 and position 3 give '.Sheet1style3'. Trim() is called on each format in
    /// place.
    /// </summary>
    private void AddFormatStyles(StyleSheet css, CellFormatList<CellFormat4> formats)
    {
      int num = -1;
      foreach (CellFormat4 format in formats.Values)
      {
        num++;
        format.Trim();
        if (format.appliedFlags == StyleParts.None)
        {
          continue;
        }
        Dictionary<string, string> props = new Dictionary<string, string>();
        if (format.Alignment != null)
        {
          switch (format.Alignment.nau)
          {
            case HorizontalAlignment.Left:
              props["text-align"] = "left";
              break;
            case HorizontalAlignment.Center:
              props["text-align"] = "center";
              break;
            case HorizontalAlignment.Right:
              props["text-align"] = "right";
              break;
            case HorizontalAlignment.Justify:
            case HorizontalAlignment.Distributed:
              props["text-align"] = "justify";
              break;
          }
          switch (format.Alignment.nav)
          {
            case VerticalAlignment.Top:
              props["vertical-align"] = "top";
              break;
            case VerticalAlignment.Center:
              props["vertical-align"] = "middle";
              break;
            case VerticalAlignment.Bottom:
              props["vertical-align"] = "bottom";
              break;
          }
          // The indent becomes padding on the aligned side: right padding for Right and left
          // padding otherwise, equal to the indent level times the character width in points.
          if (format.Alignment.naw > 0)
          {
            if (format.Alignment.nau == HorizontalAlignment.Right)
            {
              props["padding-right"] = HtmlNode.ToPixels(format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth));
            }
            else
            {
              props["padding-left"] = HtmlNode.ToPixels(format.Alignment.naw * (int)FontMetrics.PixelsToPoints(charWidth));
            }
          }
          // nax turns on wrapping, overriding the table's nowrap and the body cells' inherited
          // white-space.
          if (format.Alignment.nax)
          {
            props["white-space"] = "normal!important";
            props["word-wrap"] = "break-word";
          }
        }
        // Fill is used only when the Fill part is flagged. Pattern fills give a background colour
        // and gradient fills a background-image.
        if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill)
        {
          if (format.Fill is PatternFill)
          {
            string text = this.GetBackgroundColor(sheet.Book, format.Fill);
            if (!string.IsNullOrEmpty(text))
            {
              props["background"] = text;
            }
          }
          else if (format.Fill is GradientFill3)
          {
            string text2 = this.GetGradient(sheet.Book, format.Fill);
            if (!string.IsNullOrEmpty(text2))
            {
              props["background-image"] = text2;
            }
          }
        }
        if (format.Font != null)
        {
          this.AddFontStyles(format.Font, props);
        }
        string key = string.Format(CultureInfo.InvariantCulture, ".{0}Sheet{1}style{2}",
            options.Footer, sheet.Index, num);
        css.AddRule(key, props);
      }
    }

    /// <summary>
    /// Converts a font into CSS properties. The family gets a second name from StyleConverter3 when
    /// that returns one, and the size is written in points when positive, so 10.5 gives '10.5pt'.
    /// font-style and text-decoration are always written, as normal and none when unset. The colour
    /// comes from the book's resolved style for ncs.
    /// </summary>
    private void AddFontStyles(FontInfo2 font, Dictionary<string, string> styles)
    {
      if (!string.IsNullOrEmpty(font.ncu))
      {
        string text = StyleConverter3.FontFamilyName(font.ncv);
        if (text != null)
        {
          styles["font-family"] = string.Format(CultureInfo.InvariantCulture, "\"{0}\", \"{1}\"",
              font.ncu, text);
        }
        else
        {
          styles["font-family"] = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", font.ncu);
        }
      }
      if (font.r > 0.0)
      {
        styles["font-size"] = string.Format(CultureInfo.InvariantCulture, "{0}pt", font.r);
      }
      if (font.h)
      {
        styles["font-weight"] = "700";
      }
      if (font.i)
      {
        styles["font-style"] = "italic";
      }
      else
      {
        styles["font-style"] = "normal";
      }
      string decoration = this.GetTextDecoration(font);
      if (!string.IsNullOrEmpty(decoration))
      {
        styles["text-decoration"] = decoration;
      }
      else
      {
        styles["text-decoration"] = "none";
      }
      string color = this.FormatColor(sheet.Book.GetResolvedStyle(font.ncs));
      if (!string.IsNullOrEmpty(color))
      {
        styles["color"] = color;
      }
    }

    /// <summary>
    /// Builds the text-decoration value. Single underlines give 'underline', double underlines
    /// 'underline double', and strike-through adds 'line-through'. A double underline with
    /// strike-through would give three words, so 'double' is dropped and the result is 'underline
    /// line-through'. Returns null when nothing applies.
    /// </summary>
    private string GetTextDecoration(FontInfo2 font)
    {
      List<string> list = new List<string>();
      if (font.j != UnderlineType.None)
      {
        switch (font.j)
        {
          case UnderlineType.Single:
          case UnderlineType.SingleAccounting:
            list.Add("underline");
            break;
          case UnderlineType.Double:
          case UnderlineType.DoubleAccounting:
            list.Add("underline");
            list.Add("double");
            break;
        }
      }
      if (font.k)
      {
        list.Add("line-through");
      }
      if (list.Count > 0)
      {
        if (list.Count == 3)
        {
          list.Remove("double");
        }
        return string.Join(" ", list);
      }
      return null;
    }

    /// <summary>
    /// Maps a border kind to a CSS width in points, a style and a colour; Thin gives '0.5pt solid '
    /// followed by the FormatColor result. GridLine borders are dropped when gridlines are off.
    /// Otherwise they use a fixed colour from ColorValue.d or the sheet's TabColor2, chosen by
    /// SheetView.o. Kinds not listed keep a null style and width 0.
    /// </summary>
    private string GetBorder(Worksheet2 worksheet, BorderLine border)
    {
      string style = null;
      double width = 0.0;
      ColorValue color = border.LineColor;
      switch (border.Kind)
      {
        case BorderLineStyle2.Hair:
        case BorderLineStyle2.Dashed:
        case BorderLineStyle2.SlantDashDot:
          style = "dashed";
          width = 0.5;
          break;
        case BorderLineStyle2.MediumDashed:
          style = "dashed";
          width = 1.0;
          break;
        case BorderLineStyle2.DashDotDot:
        case BorderLineStyle2.DashDot:
        case BorderLineStyle2.Dotted:
          style = "dotted";
          width = 0.5;
          break;
        case BorderLineStyle2.MediumDashDotDot:
        case BorderLineStyle2.MediumDashDot:
          style = "dotted";
          width = 1.0;
          break;
        case BorderLineStyle2.Thin:
          style = "solid";
          width = 0.5;
          break;
        case BorderLineStyle2.Medium:
          style = "solid";
          width = 1.0;
          break;
        case BorderLineStyle2.Thick:
          style = "solid";
          width = 1.5;
          break;
        case BorderLineStyle2.Double:
          style = "double";
          width = 1.0;
          break;
        case BorderLineStyle2.GridLine:
          if (!showGridlines)
          {
            return null;
          }
          style = "solid";
          width = 0.5;
          if (worksheet.SheetView.o)
          {
            color = ColorValue.d(255, 212, 212, 212);
          }
          else
          {
            color = worksheet.TabColor2;
          }
          break;
      }
      return this.FormatBorder(style, width, color);
    }

    /// <summary>
    /// Formats the border as '{width}pt {style} {color}', as in '1.5pt solid #FF0000'.
    /// </summary>
    private string FormatBorder(string style, double width, ColorValue color)
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}pt {1} {2}", width, style,
          this.FormatColor(color));
    }

    /// <summary>
    /// A colour whose ff is 0 becomes 'auto'. Otherwise fc, fd and fe are written as two uppercase
    /// hex digits each, so 255, 0 and 128 give '#FF0080'.
    /// </summary>
    private string FormatColor(ColorValue color)
    {
      if (color.ff == 0)
      {
        return "auto";
      }
      return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}",
          color.fc, color.fd, color.fe);
    }

    /// <summary>
    /// Auto colours and colour kind zero give an empty string, which AddFormatStyles skips.
    /// </summary>
    private string GetBackgroundColor(SpreadsheetDocument document, SortFormat fill)
    {
      ColorKind kind = ((PatternFill) fill).ncl.nbh;
      if (kind == ColorKind.Auto || (byte) kind == 0)
      {
        return string.Empty;
      }

      return FormatColor(document.GetResolvedStyle(((PatternFill) fill).ncl));
    }

    /// <summary>
    /// Builds a CSS linear-gradient from the fill angle plus 90 degrees, followed by each stop's
    /// resolved colour and position. Positions use the current culture's 'p' format, so the exact
    /// percent text for 0.5 follows that culture. Separators go only between stops.
    /// </summary>
    private string GetGradient(SpreadsheetDocument document, SortFormat fill)
    {
      string separator = ", ";
      string space = " ";
      var gradient = (GradientFill3) fill;
      int count = gradient.n.Count;
      int angle = (int) gradient.a + 90;
      var stringBuilder = new StringBuilder();
      stringBuilder.Append("linear-gradient(");
      stringBuilder.Append(angle);
      stringBuilder.Append("deg");
      stringBuilder.Append(separator);
      List<GradientStop3> stops = gradient.n;
      int i = 0;
      int count2 = stops.Count;

      while (i < count2)
      {
        var stop = stops[i];
        stringBuilder.Append(this.FormatColor(document.GetResolvedStyle(stop.ncp)));
        stringBuilder.Append(space);
        stringBuilder.Append(stop.nco.ToString("p"));
        if (i < count - 1)
        {
          stringBuilder.Append(separator);
        }

        i++;
      }

      stringBuilder.Append(')');
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds the colgroup and fills columnWidths. The row-header column fits the digit count of
    /// Row + RowCount + 1, at least 3: 120 rows give '121' (3 digits) and 1500 give '1501' (4).
    /// Data columns use the Pdf-target width in points, rounded. Zero widths are skipped and left
    /// out of the table width.
    /// </summary>
    private void BuildColumns(HtmlTable table)
    {
      double totalWidth = 0.0;
      if (this.showHeadings)
      {
        int digits = Math.Max((this.printRange.Row + this.printRange.RowCount + 1).ToString().Length, 3);
        double value = FontMetrics.PixelsToPoints(this.sheet.Book.MeasureWidth(RenderTarget.Screen) * digits
          + 0.36363636363636365 * this.sheet.Book.GetSheetFormat(0).Font.r);
        table.Text.Columns.Add(new HtmlColumn((int) value));
        totalWidth += value;
      }
      this.columnWidths = new AnchorCollection<int>();
      for (int i = this.printRange.Column; i < this.printRange.Column + this.printRange.ColumnCount; i++)
      {
        double screenWidth = this.sheet.GetColumnWidthInUnits(RenderTarget.Pdf, i, 1, false);
        if (!(screenWidth <= 0.0))
        {
          int width = (int) Math.Round(FontMetrics.PixelsToPoints(screenWidth));
          this.columnWidths.SetValue(i, 1, width);
          totalWidth += width;
        }
      }

      // One col per stored entry, with ivb as its width and d as its span.
      foreach (RangeEntry<int> entry in this.columnWidths)
      {
        var column = new HtmlColumn(entry.ivb);
        column.Text = entry.d;
        table.Text.Columns.Add(column);
      }
      table.Attributes["width"] = HtmlNode.ToPixels((int) totalWidth);
    }
    /// <summary>
    /// Pairs a file extension with the matching data URI format.
    /// </summary>
    private sealed class ImageFormatInfo
    {
      private readonly string extension;

      private readonly ImageFormat2 format;

      public string Extension
      {
        get
        {
          return this.extension;
        }
      }

      public ImageFormat2 Format
      {
        get
        {
          return this.format;
        }
      }

      public ImageFormatInfo(string extension, ImageFormat2 format)
      {
        this.extension = extension;
        this.format = format;
      }
    }

    /// <summary>
    /// The style element. Its Text is hidden to expose the rule map from selector to properties,
    /// and each rule is written as a 'selector{prop:value; }' line. AddRule merges into an existing
    /// selector, with later values winning, and otherwise stores the given dictionary itself.
    /// </summary>
    private class StyleSheet : HtmlNode
    {
      public override string TagName
      {
        get
        {
          return StyleAttr;
        }
      }

      public new Dictionary<string, Dictionary<string, string>> Text
      {
        get
        {
          return this.rules;
        }
      }

      public override void WriteContent(TextWriter writer)
      {
        foreach (KeyValuePair<string, Dictionary<string, string>> keyValuePair in this.rules)
        {
          writer.Write("{0}{{{1}}}\r\n", keyValuePair.Key, this.FormatStyles(keyValuePair.Value));
        }
      }

      public void AddRule(string selector, Dictionary<string, string> rule)
      {
        if (this.rules.ContainsKey(selector))
        {
          Dictionary<string, string> dictionary = this.rules[selector];
          foreach (KeyValuePair<string, string> local in rule)
          {
            dictionary[local.Key] = local.Value;
          }
        }
        else
        {
          this.rules.Add(selector, rule);
        }
      }
      private readonly Dictionary<string, Dictionary<string, string>> rules = new Dictionary<string, Dictionary<string, string>>();
    }

    /// <summary>
    /// Generic element, a div unless a tag is given. WriteContent writes its children before its
    /// own text. Named anchors are the exception: they wait until after non-empty text, which puts
    /// comment markers after the cell value.
    /// </summary>
    private class HtmlElement : HtmlNode
    {
      private readonly string tag;

      public override string TagName
      {
        get
        {
          if (!string.IsNullOrEmpty(this.tag))
          {
            return this.tag;
          }
          return DivTag;
        }
      }

      public List<HtmlNode> Children
      {
        get
        {
          return this.children;
        }
      }

      public HtmlElement()
      {
      }

      public HtmlElement(string tag)
      {
        this.tag = tag;
      }

      public override void WriteContent(TextWriter writer)
      {
        var deferred = new List<HtmlNode>();
        foreach (HtmlNode child in this.children)
        {
          // An a child with a name attribute is held back only when this element has text;
          // otherwise it is written in order.
          if (child.TagName == "a" && !string.IsNullOrEmpty(base.Text) && child.Attributes.ContainsKey("name"))
            deferred.Add(child);
          else
            child.WriteTo(writer);
        }

        base.WriteContent(writer);
        foreach (HtmlNode item in deferred)
          item.WriteTo(writer);
      }
      private readonly List<HtmlNode> children = new List<HtmlNode>();
    }

    /// <summary>
    /// Table node with colgroup, thead and tbody. Its Text and Styles are hidden by the colgroup
    /// and the thead section, so code that needs the inline style map casts to HtmlNode first. An
    /// empty colgroup or thead is not written.
    /// </summary>
    private class HtmlTable : HtmlNode
    {
      public override string TagName
      {
        get
        {
          return TableTag;
        }
      }

      public HtmlTableSection BodySection
      {
        get
        {
          return this.body;
        }
      }

      public new HtmlColumnGroup Text
      {
        get
        {
          return this.columns;
        }
      }

      public new HtmlTableSection Styles
      {
        get
        {
          return this.head;
        }
      }

      public override void WriteContent(TextWriter writer)
      {
        if (this.columns.Columns.Count > 0)
        {
          this.columns.WriteTo(writer);
        }
        if (this.head.Rows.Count > 0)
        {
          this.head.WriteTo(writer);
        }
        this.body.WriteTo(writer);
      }
      private readonly HtmlColumnGroup columns = new HtmlColumnGroup();
      private readonly HtmlTableSection head = new HtmlTableSection("thead");
      private readonly HtmlTableSection body = new HtmlTableSection("tbody");
    }

    private class HtmlTableSection : HtmlNode
    {
      private readonly string tag;

      public override string TagName
      {
        get
        {
          return this.tag;
        }
      }

      public List<HtmlTableRow> Rows
      {
        get
        {
          return this.rows;
        }
      }

      public HtmlTableSection(string tag)
      {
        this.tag = tag;
      }

      public override void WriteContent(TextWriter writer)
      {
        foreach (HtmlTableRow row in this.rows)
        {
          row.WriteTo(writer);
        }
      }
      private readonly List<HtmlTableRow> rows = new List<HtmlTableRow>();
    }

    /// <summary>
    /// Row whose Text setter writes a pixel height style. The setter hides the base property, so it
    /// only works through an HtmlTableRow reference.
    /// </summary>
    private class HtmlTableRow : HtmlNode
    {
      public override string TagName
      {
        get
        {
          return TrTag;
        }
      }

      public List<HtmlElement> Cells
      {
        get
        {
          return this.cells;
        }
      }

      public new int Text
      {
        set
        {
          this.styles[HeightAttr] = ToPixels(value);
        }
      }

      public override void WriteContent(TextWriter writer)
      {
        foreach (HtmlElement cell in this.cells)
        {
          cell.WriteTo(writer);
        }
      }
      private readonly List<HtmlElement> cells = new List<HtmlElement>();
    }

    private class HtmlColumnGroup : HtmlNode
    {
      public override string TagName
      {
        get
        {
          return ColGroupTag;
        }
      }

      public List<HtmlColumn> Columns
      {
        get
        {
          return this.columns;
        }
      }

      public override void WriteContent(TextWriter writer)
      {
        foreach (HtmlColumn column in this.columns)
        {
          column.WriteTo(writer);
        }
      }
      private readonly List<HtmlColumn> columns = new List<HtmlColumn>();
    }

    /// <summary>
    /// Column whose width sets the width attribute and whose Text sets the span attribute. Its
    /// WriteTo writes the open tag only, and HtmlColumnGroup calls it through an HtmlColumn
    /// reference, so cols are written without close tags.
    /// </summary>
    private class HtmlColumn : HtmlNode
    {
      public int ColumnWidth
      {
        set
        {
          this.attributes[WidthAttr] = ToPixels(value);
        }
      }

      public new int Text
      {
        set
        {
          this.attributes[SpanAttr] = Convert.ToString(value);
        }
      }

      public override string TagName
      {
        get
        {
          return ColTag;
        }
      }

      public HtmlColumn()
      {
      }

      public HtmlColumn(int width)
      {
        this.ColumnWidth = width;
      }

      public new void WriteTo(TextWriter writer)
      {
        this.WriteOpenTag(writer);
      }
    }

    /// <summary>
    /// Font element whose close tag has no trailing CRLF, so rich-text runs stay on one line.
    /// Children come before the text, and anchors get no special ordering.
    /// </summary>
    private class HtmlFontElement : HtmlElement
    {
      public override string TagName
      {
        get
        {
          return "font";
        }
      }

      protected override void WriteOpenTag(TextWriter writer)
      {
        writer.Write("<{0}", this.TagName);
        writer.Write(this.FormatAttributes(this.Attributes));
        if (this.FormatInlineStyles && this.Styles.Count > 0)
        {
          writer.Write(" {0}=\"{1}\"", StyleAttr, this.FormatStyles(this.Styles));
        }
        writer.Write(">");
      }

      protected override void WriteCloseTag(TextWriter writer)
      {
        writer.Write("</{0}>", this.TagName);
      }

      public override void WriteContent(TextWriter writer)
      {
        foreach (HtmlNode child in this.Children)
        {
          child.WriteTo(writer);
        }
        if (!string.IsNullOrEmpty(this.Text))
        {
          writer.Write(this.Text);
        }
      }
    }

    /// <summary>
    /// Writes its text between comment markers instead of tags.
    /// </summary>
    private class HtmlCommentElement : HtmlElement
    {
      protected override void WriteOpenTag(TextWriter writer)
      {
        writer.Write(this.openMarker);
      }

      protected override void WriteCloseTag(TextWriter writer)
      {
        writer.Write(this.closeMarker);
      }

      public override void WriteContent(TextWriter writer)
      {
        if (!string.IsNullOrEmpty(this.Text))
        {
          writer.Write(this.Text);
        }
      }
      private readonly string openMarker = "<!--";
      private readonly string closeMarker = "-->";
    }

    /// <summary>
    /// Base of the node tree. WriteTo writes the open tag with its attributes, adding a style
    /// attribute when FormatInlineStyles is set and styles exist. It then writes the content, and a
    /// close tag followed by CRLF. Attribute and style values are written as given, so callers
    /// escape them.
    /// </summary>
    private abstract class HtmlNode
    {
      public abstract string TagName { get; }

      public string Text
      {
        get
        {
          return this.text;
        }
        set
        {
          this.text = value;
        }
      }

      public Dictionary<string, string> Styles
      {
        get
        {
          return this.styles;
        }
        set
        {
          this.styles = value;
        }
      }

      public Dictionary<string, string> Attributes
      {
        get
        {
          return this.attributes;
        }
      }

      public bool FormatInlineStyles
      {
        get
        {
          return this.formatInlineStyles;
        }
        set
        {
          this.formatInlineStyles = value;
        }
      }

      public void WriteTo(TextWriter writer)
      {
        this.WriteOpenTag(writer);
        this.WriteContent(writer);
        this.WriteCloseTag(writer);
      }

      protected virtual void WriteOpenTag(TextWriter writer)
      {
        writer.Write("<{0}", this.TagName);
        writer.Write(this.FormatAttributes(this.Attributes));
        if (this.FormatInlineStyles && this.Styles.Count > 0)
        {
          writer.Write(" {0}=\"{1}\"", StyleAttr, this.FormatStyles(this.Styles));
        }
        writer.Write(">");
      }

      protected virtual void WriteCloseTag(TextWriter writer)
      {
        writer.Write("</{0}>\r\n", this.TagName);
      }

      public virtual void WriteContent(TextWriter writer)
      {
        if (!string.IsNullOrEmpty(this.Text))
        {
          writer.Write(this.Text);
        }
      }

      protected string FormatAttributes(ICollection<KeyValuePair<string, string>> items)
      {
        return this.Format(items, " {0}=\"{1}\"");
      }

      protected string FormatStyles(ICollection<KeyValuePair<string, string>> items)
      {
        return this.Format(items, "{0}:{1}; ");
      }

      public string FormatRule(string selector, ICollection<KeyValuePair<string, string>> items)
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}{{{1}}}", selector, this.FormatStyles(items));
      }

      /// <summary>
      /// Style text with double quotes swapped for single quotes.
      /// </summary>
      public string EscapeStyles(ICollection<KeyValuePair<string, string>> items)
      {
        string text = this.FormatStyles(items).Replace("\"", "'");
        return string.Format(CultureInfo.InvariantCulture, "{0}", text);
      }

      private string Format(ICollection<KeyValuePair<string, string>> items, string pattern)
      {
        var stringBuilder = new StringBuilder();
        if (items != null && items.Count > 0)
        {
          foreach (KeyValuePair<string, string> keyValuePair in items)
          {
            stringBuilder.AppendFormat(pattern, keyValuePair.Key, keyValuePair.Value);
          }
        }
        return stringBuilder.ToString();
      }

      /// <summary>
      /// Formats a pixel value, so 12 becomes '12px'.
      /// </summary>
      public static string ToPixels(int value)
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}px", value);
      }
      /// <summary>
      /// Inline styles are written by default.
      /// </summary>
      private bool formatInlineStyles = true;

      protected Dictionary<string, string> styles = new Dictionary<string, string>();

      protected readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

      protected const string NewLineText = "\r\n";

      public const string DivTag = "div";

      public const string TableTag = "table";

      public const string ColGroupTag = "colgroup";

      public const string ColTag = "col";

      public const string TheadTag = "thead";

      public const string TbodyTag = "tbody";

      public const string TrTag = "tr";

      public const string TdTag = "td";

      public const string ThTag = "th";

      public const string ClassAttr = "class";

      public const string StyleAttr = "style";

      public const string WidthAttr = "width";

      public const string HeightAttr = "height";

      public const string BackgroundStyle = "background";

      public const string BackgroundImageStyle = "background-image";

      public const string PxUnit = "px";

      public const string DisplayStyle = "display";

      public const string NoneValue = "none";

      public const string SpanAttr = "span";

      public const string ColSpanAttr = "colspan";

      public const string RowSpanAttr = "rowspan";

      public const string TextAlignStyle = "text-align";

      public const string RightValue = "right";

      public const string LeftValue = "left";

      public const string CenterValue = "center";

      public const string JustifyValue = "justify";

      public const string VerticalAlignStyle = "vertical-align";

      public const string TopValue = "top";

      public const string MiddleValue = "middle";

      public const string BottomValue = "bottom";

      public const string DirectionStyle = "direction";

      public const string RtlValue = "rtl";

      public const string TextIndentStyle = "text-indent";

      public const string WordWrapStyle = "word-wrap";

      public const string BreakWordValue = "break-word";

      public const string WordBreakStyle = "word-break";

      public const string BreakAllValue = "break-all";

      public const string WhiteSpaceStyle = "white-space";

      public const string NowrapValue = "nowrap";

      public const string NormalValue = "normal";

      public const string ColorStyle = "color";

      public const string BorderStyle = "border";

      public const string SolidValue = "solid";

      public const string BorderTopStyle = "border-top";

      public const string BorderBottomStyle = "border-bottom";

      public const string BorderLeftStyle = "border-left";

      public const string BorderRightStyle = "border-right";

      public const string DoubleValue = "double";

      public const string InsetValue = "inset";

      public const string OutsetValue = "outset";

      public const string DashedValue = "dashed";

      public const string DottedValue = "dotted";

      public const string FontFamilyStyle = "font-family";

      public const string FontSizeStyle = "font-size";

      public const string FontWeightStyle = "font-weight";

      public const string BoldValue = "bold";

      public const string FontStyleStyle = "font-style";

      public const string ItalicValue = "italic";

      public const string TextDecorationStyle = "text-decoration";

      public const string UnderlineValue = "underline";

      public const string OverlineValue = "overline";

      public const string LineThroughValue = "line-through";

      public const string PositionStyle = "position";

      public const string RelativeValue = "relative";

      public const string CellSpacingAttr = "cellspacing";

      public const string CellPaddingAttr = "cellpadding";

      public const string BorderCollapseStyle = "border-collapse";

      public const string CollapseValue = "collapse";

      public const string TableLayoutStyle = "table-layout";

      public const string AutomaticValue = "automatic";

      public const string OverflowStyle = "overflow";

      public const string HiddenValue = "hidden";

      public const string IdAttr = "id";

      public const string TitleAttr = "title";

      public const string PaddingRightStyle = "padding-right";

      public const string PaddingLeftStyle = "padding-left";

      public const string PxUnitAlt = "px";

      public const string FixedValue = "fixed";

      public const string HrefAttr = "href";

      public const string TargetAttr = "target";

      public const string AbsoluteValue = "absolute";

      public const string MarginLeftStyle = "margin-left";

      public const string MarginTopStyle = "margin-top";

      public const string MarginBottomStyle = "margin-bottom";

      public const string ZIndexStyle = "z-index";

      public const string LineHeightStyle = "line-height";

      public const string FloatStyle = "float";
      private string text;
    }

    /// <summary>
    /// Node with no tags that writes only its text; it carries raw markup such as the icon output.
    /// </summary>
    private class HtmlRawNode : HtmlNode
    {
      public override string TagName
      {
        get
        {
          return "";
        }
      }

      protected override void WriteCloseTag(TextWriter writer)
      {
      }

      protected override void WriteOpenTag(TextWriter writer)
      {
      }
    }
  }
}
