/*
 * Serializes an in-memory spreadsheet drawing model into DrawingML worksheet drawing XML, an
 * xdr:wsDr root, through an XmlWriter. WriteWorksheetDrawing is the entry point. It writes loose
 * alternate-content blocks, then sends each anchor to the one-cell, two-cell or absolute anchor
 * writer, which write cell markers, shapes, graphic frames, pictures and nested
 * mc:AlternateContent. Text bodies flow through body properties, list styles and paragraphs down
 * to runs and fills. A DrawingContext travels through the calls and supplies shape ids. Many
 * elements are started with a null namespace, so their prefix must already be bound by an
 * enclosing element.
 */
using System;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
  internal partial class DrawingPartWriter
  {
    /// <summary>
    /// Writes a time slicer as mc:AlternateContent. The Choice, guarded by Requires="tsle", holds
    /// an xdr:graphicFrame whose graphic data names the timeslicer. The Fallback holds a plain
    /// rectangle shape with a fixed notice text, for consumers that do not understand that
    /// namespace.
    /// </summary>
    private static void WriteTimeSlicerFrame(XmlWriter writer, string prefix, string localName, string
    ns, TimeSlicerFrame frame, DrawingContext context)
    {
      // An invalid frame produces no output at all, not even an empty AlternateContent wrapper.
      if (!frame.IsValid)
      {
        return;
      }

      writer.WriteStartElement("mc", "AlternateContent", "http://schemas.openxmlformats.org/markup-compatibility/2006");
      writer.WriteStartElement("mc", "Choice", "http://schemas.openxmlformats.org/markup-compatibility/2006");
      // The tsle prefix is declared on the Choice itself so that the Requires value below can name
      // it. A consumer that does not know this namespace skips the Choice and uses the Fallback
      // instead.
      writer.WriteAttributeString("xmlns", "tsle", null, "http://schemas.microsoft.com/office/drawing/2012/timeslicer");
      writer.WriteAttributeString("Requires", "tsle");

      // Each call takes a fresh id from the generator, keyed by this worksheet's index. The
      // Fallback shape below uses a fixed id of 0 instead, so only the Choice consumes an id.
      int id = context.ShapeIdGenerator.GetNextId(context.Worksheet.Index);


      // The xdr and a prefixes are given a null namespace, so they take the namespaces already
      // bound to those prefixes by enclosing elements such as wsDr; those prefixes must be in
      // scope when this runs.
      writer.WriteStartElement("xdr", "graphicFrame", null);

      writer.WriteAttributeString("macro", "");

      writer.WriteStartElement("xdr", "nvGraphicFramePr", null);

      writer.WriteStartElement("xdr", "cNvPr", null);
      writer.WriteAttributeString("id", id.ToString());
      writer.WriteAttributeString("name", frame.Name);

      // Optional properties come from the parsed Choice graphic frame. When any link in this chain
      // is null, cNvPr carries only id and name.
      var properties = frame.Choice?.GraphicFrame?.NonVisual?.DrawingProperties;
      if (properties != null)
      {
        // hidden, descr and title are each written only when set, so a visible frame with no
        // description and no title gets none of them.
        if (properties.Hidden)
        {
          writer.WriteAttributeString("hidden", "1");
        }
        var alternativeText = properties.Description;
        if (!string.IsNullOrEmpty(alternativeText))
        {
          writer.WriteAttributeString("descr", alternativeText);
        }
        var title = properties.Title;
        if (!string.IsNullOrEmpty(title))
        {
          writer.WriteAttributeString("title", title);
        }
        if (properties.ExtensionList != null)
        {
          // The extension list becomes a child of cNvPr, so it has to come after all of cNvPr's
          // attributes, because XmlWriter rejects attributes once child content has begun.
          WriteExtensionList(writer, "a", "extLst", ANamespaceUri, properties.ExtensionList, context);
        }
      }
      writer.WriteEndElement();

      writer.WriteStartElement("xdr", "cNvGraphicFramePr", null);

      // graphicFrameLocks is emitted only when noMove or noResize is set; otherwise
      // cNvGraphicFramePr is written with no children.
      var locks = frame.Choice?.GraphicFrame?.NonVisual?.FrameProperties?.Locks;
      if (locks != null)
      {
        if (locks.NoMove || locks.NoResize)
        {
          writer.WriteStartElement("a", "graphicFrameLocks", null);
          if (locks.NoMove)
            writer.WriteAttributeString("noMove", "1");
          if (locks.NoResize)
            writer.WriteAttributeString("noResize", "1");
          writer.WriteEndElement();
        }
      }
      writer.WriteEndElement();

      // Closes nvGraphicFramePr, which must precede xfrm and graphic inside the graphic frame.
      writer.WriteEndElement();

      // xfrm is always written. When both Position and Extent are null, it is written empty.
      writer.WriteStartElement("xdr", "xfrm", null);
      if (frame.Position != null)
      {
        WriteOOModel(writer, "a", "off", ANamespaceUri, frame.Position);
      }
      if (frame.Extent != null)
      {
        WriteOOModel(writer, "a", "ext", ANamespaceUri, frame.Extent);
      }
      writer.WriteEndElement();

      writer.WriteStartElement("a", "graphic", null);

      // The graphicData uri repeats the timeslicer namespace, which identifies the kind of graphic
      // nested inside.
      writer.WriteStartElement("a", "graphicData", null);
      writer.WriteAttributeString("uri", "http://schemas.microsoft.com/office/drawing/2012/timeslicer");

      // The sle prefix is bound here to the same namespace URI as tsle, so both prefixes refer to
      // one namespace. Only the display name is serialized inside the element.
      writer.WriteStartElement("sle", "timeslicer", "http://schemas.microsoft.com/office/drawing/2012/timeslicer");
      writer.WriteAttributeString("name", frame.DisplayName);

      writer.WriteEndElement();

      writer.WriteEndElement(); //graphicData
      writer.WriteEndElement(); //graphic
      writer.WriteEndElement(); //xdr:graphicFrame
      writer.WriteEndElement(); //Choice

      // The mc prefix is still in scope from AlternateContent, so the null namespace resolves to
      // markup compatibility. The Fallback content does not depend on the frame: it is a
      // zero-sized white rectangle with a green outline of width 1 and a fixed notice text.
      writer.WriteStartElement("mc", "Fallback", null);

      writer.WriteStartElement("xdr", "sp", null);
      writer.WriteAttributeString("macro", "");
      writer.WriteAttributeString("textlink", "");
      {
        writer.WriteStartElement("xdr", "nvSpPr", null);
        {
          writer.WriteStartElement("xdr", "cNvPr", null);
          // The fallback shape uses id 0 and an empty name rather than an id from the generator.
          writer.WriteAttributeString("id", "0");
          writer.WriteAttributeString("name", "");
          writer.WriteEndElement();

          writer.WriteStartElement("xdr", "cNvSpPr", null);
          {
            writer.WriteStartElement("a", "spLocks", null);
            writer.WriteAttributeString("noTextEdit", "1");
            writer.WriteEndElement(); //a:spLocks
          }
          writer.WriteEndElement(); //xdr:cNvSpPr

          writer.WriteEndElement(); //xdr:nvSpPr
        }
        writer.WriteStartElement("xdr", "spPr", null);
        {
          //xdr:spPr/a:xfrm
          {
            writer.WriteStartElement("a", "xfrm", null);
            writer.WriteStartElement("a", "off", null);
            writer.WriteAttributeString("x", "0");
            writer.WriteAttributeString("y", "0");
            writer.WriteEndElement();

            writer.WriteStartElement("a", "ext", null);
            writer.WriteAttributeString("cx", "0");
            writer.WriteAttributeString("cy", "0");
            writer.WriteEndElement();
            writer.WriteEndElement(); //a:xfrm
          }
          //xdr:spPr/a:prstGeom
          {
            writer.WriteStartElement("a", "prstGeom", null);
            writer.WriteAttributeString("prst", "rect");
            writer.WriteStartElement("a", "avLst", null);
            writer.WriteEndElement();
            writer.WriteEndElement(); //a:prstGeom
          }
          //xdr:spPr/a:solidFill
          {
            writer.WriteStartElement("a", "solidFill", null);
            writer.WriteStartElement("a", "prstClr", null);
            writer.WriteAttributeString("val", "white");
            writer.WriteEndElement(); //a:prstClr
            writer.WriteEndElement(); //a:solidFill
          }
          //xdr:spPr/a:ln
          {
            writer.WriteStartElement("a", "ln", null);
            writer.WriteAttributeString("w", "1");
            writer.WriteStartElement("a", "solidFill", null);
            {
              writer.WriteStartElement("a", "prstClr", null);
              writer.WriteAttributeString("val", "green");
              writer.WriteEndElement(); //a:prstClr
            }
            writer.WriteEndElement(); //a:solidFill
            writer.WriteEndElement(); //a:ln
          }
        }
        writer.WriteEndElement(); //xdr:spPr

        writer.WriteStartElement("xdr", "txBody", null);
        {
          writer.WriteStartElement("a", "bodyPr", null);
          writer.WriteAttributeString("vertOverflow", "clip");
          writer.WriteAttributeString("horzOverflow", "clip");
          writer.WriteEndElement(); //a:bodyPr

          writer.WriteStartElement("a", "lstStyle", null);
          writer.WriteEndElement(); //a:lstStyle

          writer.WriteStartElement("a", "p", null);
          {
            writer.WriteStartElement("a", "r", null);
            {
              writer.WriteStartElement("a", "rPr", null);
              writer.WriteAttributeString("lang", "zh-Hans");
              writer.WriteAttributeString("altLang", "en-US");
              writer.WriteAttributeString("sz", "1100");
              writer.WriteEndElement(); //a:rPr
              writer.WriteStartElement("a", "t", null);
              writer.WriteString("Timeline: Works in Excel 2013 or higher. Do not move or resize.");
              writer.WriteEndElement(); //a:t
            }
            writer.WriteEndElement(); //a:r
          }
          writer.WriteEndElement(); //a:p
        }
        writer.WriteEndElement(); //xdr:txBody
      }
      writer.WriteEndElement(); //xdr:sp
      writer.WriteEndElement(); //Fallback
      writer.WriteEndElement(); //AlternateContent
    }

    /// <summary>
    /// Writes a cell marker as four child elements in the fixed order col, colOff, row, rowOff.
    /// Each value is formatted with the invariant culture, so the text does not depend on the
    /// current culture. For example, column 2 with offset 9525 and row 5 with offset 0 gives
    /// &lt;col&gt;2&lt;/col&gt;&lt;colOff&gt;9525&lt;/colOff&gt;&lt;row&gt;5&lt;/row&gt;&lt;rowOff&gt;0&lt;/rowOff&gt;
    /// in the spreadsheet drawing namespace.
    /// </summary>
    public static void WriteCellMarker(XmlWriter writer, string prefix, string localName, string ns, AnchorPoint2 anchorCoordinate)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteElementString("col", SpreadsheetDrawingNamespace, anchorCoordinate.ColumnIndex.ToString(FormatContext.InvariantCultureInfo));
      writer.WriteElementString("colOff", SpreadsheetDrawingNamespace, anchorCoordinate.ColumnOffsetEmu.ToString(FormatContext.InvariantCultureInfo));
      writer.WriteElementString("row", SpreadsheetDrawingNamespace, anchorCoordinate.RowIndex.ToString(FormatContext.InvariantCultureInfo));
      writer.WriteElementString("rowOff", SpreadsheetDrawingNamespace, anchorCoordinate.RowOffsetEmu.ToString(FormatContext.InvariantCultureInfo));
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one xdr:twoCellAnchor: an optional editAs attribute, the from and to markers, then
    /// every non-null object slot in a fixed order, then clientData. The slots are not exclusive,
    /// so an anchor with several objects set writes all of them in this order. It is used for
    /// top-level anchors and also inside an alternate Choice.
    /// </summary>
    public static void WriteTwoCellAnchorBody(XmlWriter writer, TwoCellAnchor anchor, DrawingContext context)
    {
      WriteStartElement(writer, "xdr", "twoCellAnchor", SpreadsheetDrawingNamespace);

      // editAs is omitted for EditAsMode.twoCell. Any other value is written as its enum member
      // name via ToString.
      if (anchor.f != EditAsMode.twoCell)
        writer.WriteAttributeString("editAs", anchor.f.ToString());

      if (anchor.From != null)
        WriteCellMarker(writer, "xdr", "from", SpreadsheetDrawingNamespace, anchor.From);

      if (anchor.To != null)
        WriteCellMarker(writer, "xdr", "to", SpreadsheetDrawingNamespace, anchor.To);

      bool isChartEx = ChartConverter.IsChartExAnchor(anchor);
      // In this anchor the alternate content block comes before sp, grpSp, graphicFrame, cxnSp and
      // pic.
      if (anchor.AbsoluteChoice != null)
        WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, anchor.AbsoluteChoice, context, isChartEx);
      if (anchor.Shape != null)
        WriteXdrShape(writer, "xdr", "sp", SpreadsheetDrawingNamespace, anchor.Shape, context);
      if (anchor.GroupShape != null)
        WriteGroupShape(writer, "xdr", "grpSp", SpreadsheetDrawingNamespace, anchor.GroupShape, context);
      if (anchor.GraphicFrame != null)
        WriteXdrGraphicFrame(writer, "xdr", "graphicFrame", SpreadsheetDrawingNamespace, anchor.GraphicFrame, context, false);
      if (anchor.ConnectionShape != null)
        WriteXdrConnector(writer, "xdr", "cxnSp", SpreadsheetDrawingNamespace, anchor.ConnectionShape, context);
      if (anchor.Picture != null)
        WriteXdrPictureWithEffects(writer, "xdr", "pic", SpreadsheetDrawingNamespace, anchor.Picture, context);
      // clientData is written last, after every object slot.
      if (anchor.ClientData != null)
        WriteClientData(writer, "xdr", "clientData", SpreadsheetDrawingNamespace, anchor.ClientData);

      writer.WriteEndElement(); //twoCellAnchor
    }

    /// <summary>
    /// Wraps a two-cell anchor in mc:AlternateContent. Its Choice requires a14 and its Fallback is
    /// empty, so a consumer that does not understand a14 drops the anchor entirely instead of
    /// rendering a substitute. The anchor itself is written by the same body writer used for plain
    /// anchors.
    /// </summary>
    public static void WriteTwoCellAnchorAlternate(XmlWriter writer, string prefix, string localName, string ns, TwoCellAnchor anchor, DrawingContext context)
    {
      WriteStartElement(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace);
      WriteStartElement(writer, "mc", "Choice", MarkupCompatibilityNamespace);
      // a14 is declared on the Choice so the Requires value can reference it.
      writer.WriteAttributeString("xmlns", "a14", null, A14Namespace);
      writer.WriteAttributeString("Requires", "a14");

      WriteTwoCellAnchorBody(writer, anchor, context);

      writer.WriteEndElement(); //Choice
      WriteStartElement(writer, "mc", "Fallback", MarkupCompatibilityNamespace);
      writer.WriteEndElement(); //Fallback
      writer.WriteEndElement(); //AlternateContent
    }

    /// <summary>
    /// Writes an mc:AlternateContent block for a shape model. AlternateChartFrame and
    /// TimeSlicerFrame instances go to their own writers, which produce the whole wrapper
    /// themselves. Any other model gets a generic wrapper with xmlns:a14, its Choice when present
    /// and a Fallback when present. The choice argument must not be null, because choice.Choice is
    /// read directly below.
    /// </summary>
    private static void WriteAlternateContent(XmlWriter writer, string prefix, string localName, string ns, AlternateContentShape choice, DrawingContext context, bool isChartEx = false)
    {
      // The chart-ex flag is true exactly when the Choice's graphic frame carries a chart
      // reference. A null anywhere along the chain yields false.
      isChartEx = choice?.Choice?.GraphicFrame?.Graphic?.GraphicData?.ChartReference != null;

      // The type tests run before any element is started, so these branches write nothing of their
      // own before they delegate.
      if (choice is AlternateChartFrame)
      {
        WriteSlicerAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, choice as AlternateChartFrame, context);
        return;
      }
      if (choice is TimeSlicerFrame)
      {
        WriteTimeSlicerFrame(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, choice as TimeSlicerFrame, context);
        return;
      }

      // Every caller in this file passes MarkupCompatibilityNamespace as ns, so the wrapper is
      // always in the markup compatibility namespace.
      WriteStartElement(writer, "mc", "AlternateContent", ns);
      writer.WriteAttributeString("xmlns", "a14", null, A14Namespace);
      {
        if (choice.Choice != null)
        {
          WriteAlternateChoice(writer, "mc", "Choice", ns, choice.Choice, isChartEx, context);
        }
        if (choice.Fallback != null)
        {
          WriteAlternateFallback(writer, "mc", "Fallback", ns, choice.Fallback);
        }
      }
      writer.WriteEndElement(); //AlternateContent
    }

    /// <summary>
    /// Writes mc:Choice with its Requires attribute, then the graphic frame, two-cell anchor and
    /// one-cell anchor it holds, in that order, each only when non-null.
    /// </summary>
    private static void WriteAlternateChoice(XmlWriter writer, string prefix, string localName, string ns, AlternateChoice choice, bool isChartEx, DrawingContext context)
    {
      WriteStartElement(writer, "mc", localName, null);
      // Only a chart-ex choice with a non-empty Requires gets the extra cx1 or cx2 declaration. It
      // sits on the Choice so the Requires value can name that prefix. Other choices write
      // Requires alone.
      if (isChartEx && !string.IsNullOrEmpty(choice.Requires))
      {
        // This cast assumes that the chart reference content of a chart-ex choice is a
        // ChartDocument; its type is that of the first series of its plot area's region.
        DrawingCollection region = ((ChartDocument)choice.GraphicFrame.Graphic.GraphicData.ChartReference.Content).Chart?.PlotArea?.Region;
        // Only the first region element is inspected. An empty or missing region leaves chartType
        // null, which selects cx1.
        ChartExType? chartType = region?.Elements != null && region.Elements.Count > 0 ? region.Elements[0]?.Title : null;
        // Example: if the first region element's Title is ChartExType.funnel, xmlns:cx2 is
        // declared. Any other value, or none, declares xmlns:cx1.
        if (chartType.HasValue && chartType.Value == ChartExType.funnel)
          writer.WriteAttributeString("xmlns", "cx2", null, ChartExCx2Namespace);
        else
          writer.WriteAttributeString("xmlns", "cx1", null, ChartExCx1Namespace);
      }
      writer.WriteAttributeString("Requires", choice.Requires);
      if (choice.GraphicFrame != null)
        WriteXdrGraphicFrame(writer, "xdr", "graphicFrame", SpreadsheetDrawingNamespace, choice.GraphicFrame, context, isChartEx);
      if (choice.TwoCellAnchor != null)
        WriteTwoCellAnchorBody(writer, choice.TwoCellAnchor, context);
      if (choice.OneCellAnchor != null)
        WriteOneCellAnchorBody(writer, choice.OneCellAnchor, context);
      writer.WriteEndElement(); //Choice
    }

    /// <summary>
    /// Writes mc:Fallback as an element with no content, so consumers that skip the Choice receive
    /// no substitute.
    /// </summary>
    private static void WriteAlternateFallback(XmlWriter writer, string prefix, string localName, string ns, AlternateFallback fallback)
    {
      WriteStartElement(writer, "mc", localName, null);
      writer.WriteEndElement(); //Fallback
    }

    /// <summary>
    /// Writes one xdr:oneCellAnchor: the from marker and the extent first, then each non-null
    /// object slot, then clientData. Unlike the two-cell writer, the alternate content block comes
    /// after the picture here, and pictures go through WriteXdrPictureStyled. false is passed as
    /// the chart-ex flag, and WriteAlternateContent derives the flag from the choice itself.
    /// </summary>
    public static void WriteOneCellAnchorBody(XmlWriter writer, OneCellAnchor anchor, DrawingContext context)
    {
      WriteStartElement(writer, "xdr", "oneCellAnchor", SpreadsheetDrawingNamespace);

      if (anchor.From != null)
        WriteCellMarker(writer, "xdr", "from", SpreadsheetDrawingNamespace, anchor.From);
      // ext follows from because a one-cell anchor has one marker plus a size instead of a second
      // marker.
      if (anchor.Extent != null)
        WriteOOModel(writer, "xdr", "ext", SpreadsheetDrawingNamespace, anchor.Extent);

      if (anchor.Shape != null)
        WriteXdrShape(writer, "xdr", "sp", SpreadsheetDrawingNamespace, anchor.Shape, context);
      if (anchor.GroupShape != null)
        WriteGroupShape(writer, "xdr", "grpSp", SpreadsheetDrawingNamespace, anchor.GroupShape, context);
      if (anchor.GraphicFrame != null)
        WriteXdrGraphicFrame(writer, "xdr", "graphicFrame", SpreadsheetDrawingNamespace, anchor.GraphicFrame, context, false);
      if (anchor.ConnectionShape != null)
        WriteXdrConnector(writer, "xdr", "cxnSp", SpreadsheetDrawingNamespace, anchor.ConnectionShape, context);
      if (anchor.Picture != null)
        WriteXdrPictureStyled(writer, "xdr", "pic", SpreadsheetDrawingNamespace, anchor.Picture, context);
      if (anchor.AbsoluteChoice != null)
        WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, anchor.AbsoluteChoice, context, false);
      if (anchor.ClientData != null)
        WriteClientData(writer, "xdr", "clientData", SpreadsheetDrawingNamespace, anchor.ClientData);

      writer.WriteEndElement(); //oneCellAnchor
    }

    /// <summary>
    /// Writes an anchor element whose name comes from the caller; WriteWorksheetDrawing passes
    /// xdr:absoluteAnchor. It writes xdr:pos and xdr:ext first when their models are set, then the
    /// object slots, alternate content and clientData in the same order as the one-cell writer.
    /// Pictures here go through WriteXdrPicture.
    /// </summary>
    public static void WriteAbsoluteAnchorBody(XmlWriter writer, string prefix, string localName, string ns, AbsoluteAnchorShape anchor, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);

      if (anchor.a != null)
        WriteOOModel(writer, "xdr", "pos", SpreadsheetDrawingNamespace, anchor.a);
      if (anchor.b != null)
        WriteOOModel(writer, "xdr", "ext", SpreadsheetDrawingNamespace, anchor.b);

      if (anchor.Shape != null)
        WriteXdrShape(writer, "xdr", "sp", SpreadsheetDrawingNamespace, anchor.Shape, context);
      if (anchor.GroupShape != null)
        WriteGroupShape(writer, "xdr", "grpSp", SpreadsheetDrawingNamespace, anchor.GroupShape, context);
      if (anchor.GraphicFrame != null)
        WriteXdrGraphicFrame(writer, "xdr", "graphicFrame", SpreadsheetDrawingNamespace, anchor.GraphicFrame, context, false);
      if (anchor.ConnectionShape != null)
        WriteXdrConnector(writer, "xdr", "cxnSp", SpreadsheetDrawingNamespace, anchor.ConnectionShape, context);
      if (anchor.Picture != null)
        WriteXdrPicture(writer, "xdr", "pic", SpreadsheetDrawingNamespace, anchor.Picture, context);
      if (anchor.AbsoluteChoice != null)
        WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, anchor.AbsoluteChoice, context, false);
      if (anchor.ClientData != null)
        WriteClientData(writer, "xdr", "clientData", SpreadsheetDrawingNamespace, anchor.ClientData);

      writer.WriteEndElement(); //prefix+localName
    }

    /// <summary>
    /// Writes a worksheet's whole drawing part. It opens xdr:wsDr, binds the a prefix, writes every
    /// loose alternate-content block and then every anchor in list order, and closes the root.
    /// AlternateContents may be null and is then skipped. Anchors is enumerated without a null
    /// check, so it must be non-null.
    /// </summary>
    public static void WriteWorksheetDrawing(XmlWriter writer, WorksheetDrawing dr, DrawingContext context)
    {
      writer.WriteStartElement("xdr", "wsDr", SpreadsheetDrawingNamespace);

      // Binding a on the root lets every descendant start a-prefixed elements with a null
      // namespace.
      writer.WriteAttributeString("xmlns", "a", null, ANamespaceUri);

      // Loose alternate content is always written before all anchors in the output.
      if (dr.AlternateContents != null)
      {
        foreach (AlternateContentShape oo in dr.AlternateContents)
        {
          WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, oo, context, false);
        }
      }

      foreach (Drawing.OOModels.DrawingAnchor oo in dr.Anchors)
      {
        // Unrecognized anchors are written from their stored OOContent as alternate content,
        // bypassing the typed anchor writers.
        if (oo.Unrecognized)
        {
          WriteAlternateContent(writer, "mc", "AlternateContent", MarkupCompatibilityNamespace, oo.OOContent, context, false);
          continue;
        }

        if (oo is OneCellAnchor)
        {
          WriteOneCellAnchorBody(writer, oo as OneCellAnchor, context);
          continue;
        }

        // AlternateTwoCellAnchor is tested inside the TwoCellAnchor branch, so it is reached only
        // as a subtype of TwoCellAnchor. Such anchors get the a14 AlternateContent wrapper, while
        // plain two-cell anchors are written bare.
        if (oo is TwoCellAnchor)
        {

          if (oo is AlternateTwoCellAnchor)
          {
            WriteTwoCellAnchorAlternate(writer, "xdr", "twoCellAnchor", SpreadsheetDrawingNamespace, oo as TwoCellAnchor, context);
          }
          else
          {
            WriteTwoCellAnchorBody(writer, oo as TwoCellAnchor, context);
          }
          continue;
        }

        // An anchor that matches none of the three types writes nothing.
        if (oo is AbsoluteAnchorShape)
        {
          WriteAbsoluteAnchorBody(writer, "xdr", "absoluteAnchor", SpreadsheetDrawingNamespace, oo as AbsoluteAnchorShape, context);
          continue;
        }
      }
      writer.WriteEndElement(); //Dr
    }

    /// <summary>
    /// Writes a paragraph as an optional pPr, then its runs in list order, then an optional
    /// endParaRPr. Text runs become r, line breaks br and fields fld; any other run type is skipped
    /// with no output. The given prefix and namespace are reused for every child, so the caller
    /// decides which namespace the whole paragraph lands in.
    /// </summary>
    public static void WriteParagraph(XmlWriter writer, string prefix, string localName, string ns, ParagraphModel paragraph, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      {
        if (paragraph.ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, prefix, "pPr", ns, paragraph.ParagraphProperties, context);
        }
        if (paragraph.TextRuns != null)
        {
          foreach (ParagraphRunBase oo in paragraph.TextRuns)
          {
            if (oo is Drawing.OOModels.TextRunElement)
            {
              WriteTextRun(writer, prefix, "r", ns, oo as Drawing.OOModels.TextRunElement, context);
              continue;
            }

            if (oo is TextLineBreak)
            {
              WriteTextRunWrapper(writer, prefix, "br", ns, oo as TextLineBreak, context);
              continue;
            }
            if (oo is TextField)
            {
              WriteTextField(writer, prefix, "fld", ns, oo as TextField, context);
              continue;
            }
          }
        }
        if (paragraph.EndParagraphRunProperties != null)
        {
          WriteRunProperties(writer, prefix, "endParaRPr", ns, paragraph.EndParagraphRunProperties, context);
        }
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a list style as defPPr, then lvl1pPr through lvl9pPr, then extLst, each only when
    /// set. A style with no levels yields an empty element. The children always use the a prefix
    /// and ANamespaceUri, whatever prefix and ns the outer element got.
    /// </summary>
    public static void WriteListStyle(XmlWriter writer, string prefix, string localName, string ns, TextListStyle listStyle, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      {
        if (listStyle.DefaultParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "defPPr", ANamespaceUri, listStyle.DefaultParagraphProperties, context);
        }
        if (listStyle.Level1ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl1pPr", ANamespaceUri, listStyle.Level1ParagraphProperties, context);
        }
        if (listStyle.Level2ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl2pPr", ANamespaceUri, listStyle.Level2ParagraphProperties, context);
        }
        if (listStyle.Level3ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl3pPr", ANamespaceUri, listStyle.Level3ParagraphProperties, context);
        }
        if (listStyle.Level4ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl4pPr", ANamespaceUri, listStyle.Level4ParagraphProperties, context);
        }
        if (listStyle.Level5ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl5pPr", ANamespaceUri, listStyle.Level5ParagraphProperties, context);
        }
        if (listStyle.Level6ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl6pPr", ANamespaceUri, listStyle.Level6ParagraphProperties, context);
        }
        if (listStyle.Level7ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl7pPr", ANamespaceUri, listStyle.Level7ParagraphProperties, context);
        }
        if (listStyle.Level8ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl8pPr", ANamespaceUri, listStyle.Level8ParagraphProperties, context);
        }
        if (listStyle.Level9ParagraphProperties != null)
        {
          WriteParagraphProperties(writer, "a", "lvl9pPr", ANamespaceUri, listStyle.Level9ParagraphProperties, context);
        }
        if (listStyle.ExtensionList != null)
        {
          WriteExtensionList(writer, "a", "extLst", ANamespaceUri, listStyle.ExtensionList, context);
        }
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes normAutofit and leaves out each attribute at its default value: fontScale when it
    /// equals 100000, lnSpcReduction when it equals 0. For example, 62500 and 20000 give
    /// fontScale="62500" lnSpcReduction="20000", while 100000 and 0 give an empty element. Both
    /// properties must hold a value, since Value is read directly.
    /// </summary>
    public static void WriteNormalAutofit(XmlWriter writer, string prefix, string localName, string ns, NormalAutofit normAutofit)
    {
      WriteStartElement(writer, prefix, localName, ns);
      {
        if (normAutofit.FontScale.Value != 100000)
        {
          writer.WriteAttributeString("fontScale", normAutofit.FontScale.Value.ToString(FormatContext.InvariantCultureInfo));
        }
        if (normAutofit.LnSpcReduction.Value != 0)
        {
          writer.WriteAttributeString("lnSpcReduction", normAutofit.LnSpcReduction.Value.ToString(FormatContext.InvariantCultureInfo));
        }
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the element with no attributes or children, so its presence alone is the setting.
    /// </summary>
    public static void WriteShapeAutofit(XmlWriter writer, string prefix, string localName, string ns, ShapeAutofit shapeAutofit)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the element with no attributes or children, so its presence alone is the setting.
    /// </summary>
    public static void WriteNoAutofit(XmlWriter writer, string prefix, string localName, string ns, NoAutofit noAutofit)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes bodyPr with all its attributes first, then its child elements: preset warp, autofit,
    /// 3D scene and shape, flat text and extension list. Attributes have to come first because
    /// XmlWriter cannot add attributes once a child has started. Nullable settings are written
    /// whenever they hold a value, boolean flags only when true, and enum values by their member
    /// names.
    /// </summary>
    public static void WriteBodyProperties(XmlWriter writer, string prefix, string localName, string ns, BodyProperties bodyPr, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      if (bodyPr.Rotation != null)
      {
        // rot is formatted with the invariant culture. The enum attributes that follow use plain
        // ToString.
        writer.WriteAttributeString("rot", bodyPr.Rotation.Value.ToString(FormatContext.InvariantCultureInfo));
      }
      if (bodyPr.IsWordArtFormatting)
      {
        writer.WriteAttributeString("spcFirstLastPara", bodyPr.IsWordArtFormatting ? "1" : "0");
      }
      if (bodyPr.VerticalOverflow != null)
      {
        writer.WriteAttributeString("vertOverflow", bodyPr.VerticalOverflow.Value.ToString());
      }
      if (bodyPr.HorizontalOverflow != null)
      {
        writer.WriteAttributeString("horzOverflow", bodyPr.HorizontalOverflow.Value.ToString());
      }
      if (bodyPr.OrientationOnText != null)
      {
        writer.WriteAttributeString("vert", bodyPr.OrientationOnText.Value.ToString());
      }
      if (bodyPr.WrapingText != null)
      {
        writer.WriteAttributeString("wrap", bodyPr.WrapingText.Value.ToString());
      }
      if (bodyPr.LeftInsetEmu != null)
      {
        // Each inset is omitted when it equals its constant. A left inset of 91440 writes nothing,
        // while 91441 writes lIns="91441". Insets that are written use plain ToString rather than
        // the invariant culture.
        const int LeftInsetEmuIgnoreValue = 91440;
        if (bodyPr.LeftInsetEmu != LeftInsetEmuIgnoreValue)
          writer.WriteAttributeString("lIns", bodyPr.LeftInsetEmu.Value.ToString());
      }
      if (bodyPr.TopInsetEmu != null)
      {
        const int TopInsetEmuIgnoreValue = 45720;
        if (bodyPr.TopInsetEmu != TopInsetEmuIgnoreValue)
          writer.WriteAttributeString("tIns", bodyPr.TopInsetEmu.Value.ToString());
      }
      if (bodyPr.RightInsetEmu != null)
      {
        const int RightInsetEmuIgnoreValue = 91440;
        if (bodyPr.RightInsetEmu != RightInsetEmuIgnoreValue)
          writer.WriteAttributeString("rIns", bodyPr.RightInsetEmu.Value.ToString());
      }
      if (bodyPr.BottomInsetEmu != null)
      {
        const int BottomInsetEmuIgnoreValue = 45720;
        if (bodyPr.BottomInsetEmu != BottomInsetEmuIgnoreValue)
          writer.WriteAttributeString("bIns", bodyPr.BottomInsetEmu.Value.ToString());
      }
      // Column count and column spacing are written only when nonzero, so a value of 0 leaves
      // numCol and spcCol out.
      if (bodyPr.ColumnNumber != 0)
      {
        writer.WriteAttributeString("numCol", bodyPr.ColumnNumber.ToString(FormatContext.InvariantCultureInfo));
      }
      if (bodyPr.ColumnSpacingEmu != 0)
      {
        writer.WriteAttributeString("spcCol", bodyPr.ColumnSpacingEmu.ToString(FormatContext.InvariantCultureInfo));
      }
      // rtlCol and anchorCtr are nullable, so a set false is written explicitly as "0", unlike the
      // plain boolean flags.
      if (bodyPr.IsRightToLeftColumns != null)
      {
        writer.WriteAttributeString("rtlCol", bodyPr.IsRightToLeftColumns.Value ? "1" : "0");
      }
      if (bodyPr.IsWordArtCompatible)
      {
        writer.WriteAttributeString("fromWordArt", bodyPr.IsWordArtCompatible ? "1" : "0");
      }
      if (bodyPr.Hanging != null)
      {
        writer.WriteAttributeString("anchor", bodyPr.Hanging.Value.ToString());
      }
      if (bodyPr.CenterTextInSpace != null)
      {
        writer.WriteAttributeString("anchorCtr", bodyPr.CenterTextInSpace.Value ? "1" : "0");
      }
      if (bodyPr.ForceAntiAliasing)
      {
        writer.WriteAttributeString("forceAA", bodyPr.ForceAntiAliasing ? "1" : "0");
      }
      if (bodyPr.UpRight)
      {
        writer.WriteAttributeString("upright", bodyPr.UpRight ? "1" : "0");
      }
      if (bodyPr.FontSpacingCompat)
      {
        writer.WriteAttributeString("compatLnSpc", bodyPr.FontSpacingCompat ? "1" : "0");
      }
      if (bodyPr.PrstTxWarp != null)
      {
        WriteOOModel(writer, "a", "prstTxWarp", ANamespaceUri, bodyPr.PrstTxWarp);
      }
      // The three autofit kinds are checked independently. If the model sets more than one, each
      // is written in the order noAutofit, normAutofit, spAutoFit.
      if (bodyPr.NoAutofit != null)
      {
        WriteNoAutofit(writer, "a", "noAutofit", ANamespaceUri, bodyPr.NoAutofit);
      }
      if (bodyPr.NormAutofit != null)
      {
        WriteNormalAutofit(writer, "a", "normAutofit", ANamespaceUri, bodyPr.NormAutofit);
      }
      if (bodyPr.SpAutofit != null)
      {
        WriteShapeAutofit(writer, "a", "spAutoFit", ANamespaceUri, bodyPr.SpAutofit);
      }
      if (bodyPr.Scene3d != null)
      {
        WriteScene3D(writer, "a", "scene3d", ANamespaceUri, bodyPr.Scene3d, context);
      }
      if (bodyPr.Sp3d != null)
      {
        WriteShape3D(writer, "a", "sp3d", ANamespaceUri, bodyPr.Sp3d, context);
      }
      if (bodyPr.FlatText != null)
      {
        WriteOOModel(writer, "a", "flatTx", ANamespaceUri, bodyPr.FlatText);
      }
      if (bodyPr.ExtensionList != null)
      {
        WriteExtensionList(writer, "a", "extLst", ANamespaceUri, bodyPr.ExtensionList, context);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a text body as bodyPr, lstStyle, then each paragraph in order. Paragraphs must be a
    /// non-null list, and null entries in it are skipped rather than written empty. The children
    /// always use the a prefix and ANamespaceUri, while the outer element takes the caller's prefix
    /// and namespace.
    /// </summary>
    public static void WriteTextBody(XmlWriter writer, string prefix, string localName, string ns, TextBody textBody, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      {
        if (textBody.BodyProperties != null)
        {
          WriteBodyProperties(writer, "a", "bodyPr", ANamespaceUri, textBody.BodyProperties, context);
        }
        if (textBody.ListStyle != null)
        {
          WriteListStyle(writer, "a", "lstStyle", ANamespaceUri, textBody.ListStyle, context);
        }
        for (int i = 0; i < textBody.Paragraphs.Count; i++)
        {
          if (textBody.Paragraphs[i] != null)
            WriteParagraph(writer, "a", "p", ANamespaceUri, textBody.Paragraphs[i], context);
        }
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes an element under the caller's name with nothing inside it.
    /// </summary>
    public static void WriteEmptyElementH(XmlWriter writer, string prefix, string localName, string ns, EmptyElementH element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    public static void WriteEmptyElementI(XmlWriter writer, string prefix, string localName, string ns, EmptyElementI element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    public static void WriteEmptyElementL(XmlWriter writer, string prefix, string localName, string ns, EmptyElementL element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    /// <summary>
    /// type is always written as the enum member name. startAt is omitted when it is 1, so StartAt
    /// 3 gives startAt="3".
    /// </summary>
    public static void WriteAutoNumber(XmlWriter writer, string prefix, string localName, string ns, AutoNumber autoNumberBullet)
    {
      WriteStartElement(writer, prefix, localName, ns);
      {
        writer.WriteAttributeString("type", autoNumberBullet.Type.ToString());
        if (autoNumberBullet.StartAt != 1)
        {
          writer.WriteAttributeString("startAt", autoNumberBullet.StartAt.ToString(FormatContext.InvariantCultureInfo));
        }
      }
      writer.WriteEndElement();
    }

    public static void WriteBulletChar(XmlWriter writer, string prefix, string localName, string ns, BulletChar characterBullet)
    {
      WriteStartElement(writer, prefix, localName, ns);
      // The char attribute is written only for a non-null Char.
      if (characterBullet.Char != null)
      {
        writer.WriteAttributeString("char", characterBullet.Char);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the holder element under the caller's name. When a blip is present, it is nested
    /// through the other WriteBlip overload, which takes the blip itself. A holder without a blip
    /// yields an empty element.
    /// </summary>
    public static void WriteBlip(XmlWriter writer, string prefix, string localName, string ns, BlipHolder blipFill, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      if (blipFill.Blip != null)
      {
        WriteBlip(writer, blipFill.Blip, context);
      }
      writer.WriteEndElement();
    }

    public static void WriteEmptyElementP(XmlWriter writer, string prefix, string localName, string ns, EmptyElementP element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a font reference element: typeface and panose when non-null, pitchFamily unless it is
    /// 0 and charset unless it is 1. For example, PitchFamily 34 and Charset 0 give
    /// pitchFamily="34" charset="0", while 0 and 1 leave both out.
    /// </summary>
    public static void WriteTypeface(XmlWriter writer, string prefix, string localName, string ns, RunProperties latinFont)
    {
      WriteStartElement(writer, prefix, localName, ns);
      if (latinFont.Typeface != null)
      {
        writer.WriteAttributeString("typeface", latinFont.Typeface);
      }
      if (latinFont.Panose != null)
      {
        // The stored Panose text is the attribute value.
        writer.WriteAttributeString("panose", latinFont.Panose);
      }
      if (latinFont.PitchFamily != 0)
      {
        writer.WriteAttributeString("pitchFamily", latinFont.PitchFamily.ToString(FormatContext.InvariantCultureInfo));
      }
      if (latinFont.Charset != 1)
      {
        writer.WriteAttributeString("charset", latinFont.Charset.ToString(FormatContext.InvariantCultureInfo));
      }
      writer.WriteEndElement();
    }

    public static void WriteEmptyElementS(XmlWriter writer, string prefix, string localName, string ns, EmptyElementS element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    public static void WriteEmptyElementT(XmlWriter writer, string prefix, string localName, string ns, EmptyElementT element)
    {
      WriteStartElement(writer, prefix, localName, ns);
      writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a fill container, then each non-null fill kind in the fixed order noFill, solidFill,
    /// gradFill, blipFill, pattFill, grpFill. Only blipFill uses a dedicated writer that takes the
    /// context; the others go through WriteOOModel. A model with no fill set yields an empty
    /// container.
    /// </summary>
    public static void WriteFillProperties(XmlWriter writer, string prefix, string localName, string ns, FillProperties textRunProperties, DrawingContext context)
    {
      WriteStartElement(writer, prefix, localName, ns);
      if (textRunProperties.NoFill != null)
      {
        WriteOOModel(writer, "a", "noFill", ANamespaceUri, textRunProperties.NoFill);
      }
      if (textRunProperties.SolidFill != null)
      {
        WriteOOModel(writer, "a", "solidFill", ANamespaceUri, textRunProperties.SolidFill);
      }
      if (textRunProperties.GradFill != null)
      {
        WriteOOModel(writer, "a", "gradFill", ANamespaceUri, textRunProperties.GradFill);
      }
      if (textRunProperties.BlipFill != null)
      {
        WriteBlipFill(writer, "a", "blipFill", ANamespaceUri, textRunProperties.BlipFill, context);
      }
      if (textRunProperties.PattFill != null)
      {
        WriteOOModel(writer, "a", "pattFill", ANamespaceUri, textRunProperties.PattFill);
      }
      if (textRunProperties.GrpFill != null)
      {
        WriteOOModel(writer, "a", "grpFill", ANamespaceUri, textRunProperties.GrpFill);
      }
      writer.WriteEndElement();
    }
  }
}
