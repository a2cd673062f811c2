/*
 * Turns chart models into nested JSON through a JsonWriter2, one static method per model. Parents
 * call children, from WriteChartSpace down through the chart body, series, styles, print settings,
 * extension lists and user shapes. Nearly every method opens an object, writes each member only
 * when it is set, and closes the object, so a null model or one with nothing set comes out as an
 * empty object. A child is written by naming it, calling the child writer, then calling
 * WriteEmptyProperty, so a value writer expects its name to be written already. The hover, border
 * and symbol style writers write their own names and must be called inside an already open object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo.Chart;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using ChartModel = GrapeCity.Documents.Excel.Drawing.OOModels.ChartModel;
using Newtonsoft.Json;
#nullable disable
namespace GrapeCity.Documents.Excel;

#nullable disable
internal partial class ChartXmlWriter
{
  /// <summary>
  /// Writes one dimension. "type" is always written as the integer of h, and the "f" formula, "lvl"
  /// level array and "nf" formula follow only when present. The model is dereferenced without a
  /// null check, so callers must pass a non-null dimension, and an empty level list is omitted just
  /// like a null one.
  /// </summary>
  public static void WriteDimension(JsonWriter2 a, DimensionModel b)
  {
    a.WriteStartObject();
    a.WriteProperty("type", (int) b.h);
    if (b.e != null)
    {
      a.WritePropertyName("f");
      ChartXmlWriter.WriteFormula(a, b.e);
      a.WriteEmptyProperty();
    }
    if (b.g != null && b.g.Count > 0)
    {
      a.WritePropertyName("lvl");
      a.WriteStartArray();
      foreach (DimensionLevelModel b1 in b.g)
        ChartXmlWriter.WriteLevelItem(a, b1);
      a.WriteEndArray();
      a.WriteEmptyProperty();
    }
    if (b.f != null)
    {
      a.WritePropertyName("nf");
      ChartXmlWriter.WriteFormula(a, b.f);
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the chart data block. A null model, or one whose item list is null or empty, yields an
  /// empty object. Otherwise "data" holds one object per item.
  /// </summary>
  public static void WriteChartData(JsonWriter2 a, ChartDataModel b)
  {
    a.WriteStartObject();
    if (b != null && b.e != null && b.e.Count > 0)
    {
      a.WritePropertyName("data");
      a.WriteStartArray();
      foreach (ChartDataItemModel b1 in b.e)
      {
        a.WriteStartObject();
        if (b1.e != null)
        {
          // numDim is written whenever its list exists, even when the list is empty. strDim below
          // is left out for an empty list.
          a.WritePropertyName("numDim");
          a.WriteStartArray();
          foreach (NumericDimension fos in b1.e)
            ChartXmlWriter.WriteNumericDimension(a, fos);
          a.WriteEndArray();
          a.WriteEmptyProperty();
        }
        if (b1.f != null && b1.f.Count > 0)
        {
          a.WritePropertyName("strDim");
          a.WriteStartArray();
          foreach (DimensionModel b2 in b1.f)
            ChartXmlWriter.WriteDimension(a, b2);
          a.WriteEndArray();
          a.WriteEmptyProperty();
        }
        // "id" is always written for each item, converted to double, after the two dimension
        // arrays.
        a.WriteProperty("id", (double) b1.h);
        a.WriteEndObject();
      }
      a.WriteEndArray();
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the chart body in a fixed property order, title first and extension list last, each
  /// part only when set; a null chart gives an empty object. The floor and both walls share
  /// WriteWall, and the boolean parts share WriteBooleanValue, so each group has the same nested
  /// shape.
  /// </summary>
  public static void WriteChart(JsonWriter2 a, ChartModel b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.o != null)
      {
        a.WritePropertyName("title");
        ChartXmlWriter.WriteTitle(a, b.o);
        a.WriteEmptyProperty();
      }
      if (b.p != null)
      {
        a.WritePropertyName("autoTitleDeleted");
        ChartXmlWriter.WriteBooleanValue(a, b.p);
        a.WriteEmptyProperty();
      }
      // An empty pivot format list is treated like a null one, and no "pivotFmts" array is
      // written.
      if (b.q != null && b.q.Count > 0)
      {
        a.WritePropertyName("pivotFmts");
        a.WriteStartArray();
        foreach (PivotFormat b1 in b.q)
          ChartXmlWriter.WritePivotFormat(a, b1);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.r != null)
      {
        a.WritePropertyName("view3D");
        ChartXmlWriter.WriteView3D(a, b.r);
        a.WriteEmptyProperty();
      }
      if (b.s != null)
      {
        a.WritePropertyName("floor");
        ChartXmlWriter.WriteWall(a, b.s);
        a.WriteEmptyProperty();
      }
      if (b.t != null)
      {
        a.WritePropertyName("sideWall");
        ChartXmlWriter.WriteWall(a, b.t);
        a.WriteEmptyProperty();
      }
      if (b.u != null)
      {
        a.WritePropertyName("backWall");
        ChartXmlWriter.WriteWall(a, b.u);
        a.WriteEmptyProperty();
      }
      if (b.v != null)
      {
        a.WritePropertyName("plotArea");
        ChartXmlWriter.WritePlotArea(a, b.v);
        a.WriteEmptyProperty();
      }
      if (b.w != null)
      {
        a.WritePropertyName("legend");
        ChartXmlWriter.WriteLegend(a, b.w);
        a.WriteEmptyProperty();
      }
      if (b.x != null)
      {
        a.WritePropertyName("plotVisOnly");
        ChartXmlWriter.WriteBooleanValue(a, b.x);
        a.WriteEmptyProperty();
      }
      if (b.y != null)
      {
        a.WritePropertyName("dispBlanksAs");
        ChartXmlWriter.WriteDisplayBlanksAs(a, b.y);
        a.WriteEmptyProperty();
      }
      if (b.aa != null)
      {
        a.WritePropertyName("dispNaAsBlank");
        ChartXmlWriter.WriteBooleanValue(a, b.aa);
        a.WriteEmptyProperty();
      }
      if (b.z != null)
      {
        a.WritePropertyName("");
        ChartXmlWriter.WriteBooleanValue(a, b.z);
        a.WriteEmptyProperty();
      }
      if (b.ab != null)
      {
        a.WritePropertyName("extLst");
        ChartXmlWriter.WriteExtensionListWithFlag(a, b.ab);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes a bare integer rather than an object, so the caller must write the property name first.
  /// WriteChartSpace uses it for "style" when the plot area is not a ChartEx one.
  /// </summary>
  public static void WriteStyleValue(JsonWriter2 a, ChartStyle b) => a.WriteValue((int) b.aj);

  /// <summary>
  /// Writes the pivot source: "name" as a plain string, then the nested unsigned value, then each
  /// extension as an element of an "extLst" array. An empty extension list is skipped, and a null
  /// source gives an empty object.
  /// </summary>
  public static void WritePivotSource(JsonWriter2 a, PivotSource b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.d != null)
        a.WriteProperty("name", b.d);
      if (b.e != null)
      {
        a.WritePropertyName("");
        ChartXmlWriter.WriteUnsignedIntValue(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null && b.f.Count > 0)
      {
        a.WritePropertyName("extLst");
        a.WriteStartArray();
        foreach (ExtensionModel b1 in b.f)
          ChartXmlWriter.WriteExtensionListWithFlag(a, b1);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Each of the five protection flags is a nested boolean written only when set, so an unset flag
  /// is absent rather than false. A null protection model gives an empty object.
  /// </summary>
  public static void WriteProtection(JsonWriter2 a, ChartProtection b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.f != null)
      {
        a.WritePropertyName("chartObject");
        ChartXmlWriter.WriteBooleanValue(a, b.f);
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("data");
        ChartXmlWriter.WriteBooleanValue(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.h != null)
      {
        a.WritePropertyName("formatting");
        ChartXmlWriter.WriteBooleanValue(a, b.h);
        a.WriteEmptyProperty();
      }
      if (b.i != null)
      {
        a.WritePropertyName("selection");
        ChartXmlWriter.WriteBooleanValue(a, b.i);
        a.WriteEmptyProperty();
      }
      if (b.j != null)
      {
        a.WritePropertyName("userInterface");
        ChartXmlWriter.WriteBooleanValue(a, b.j);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// The six header and footer strings are written only when non-null, while "alignWithMargins" is
  /// always written, true or false.
  /// </summary>
  public static void WriteHeaderFooter(JsonWriter2 a, HeaderFooter b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.j != null)
        a.WriteProperty("oddHeader", b.j);
      if (b.k != null)
        a.WriteProperty("oddFooter", b.k);
      if (b.l != null)
        a.WriteProperty("evenHeader", b.l);
      if (b.m != null)
        a.WriteProperty("evenFooter", b.m);
      if (b.n != null)
        a.WriteProperty("firstHeader", b.n);
      if (b.o != null)
        a.WriteProperty("firstFooter", b.o);
      a.WriteProperty("alignWithMargins", b.p);
      // The two "different" flags are written only when true, so a false value looks the same to a
      // reader as an absent one. Example: q false and r true write only "differentFirst": true.
      if (b.q)
        a.WriteProperty("differentOddEven", b.q);
      if (b.r)
        a.WriteProperty("differentFirst", b.r);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// All six margins are written whenever the model exists, zero values included. The keys are l,
  /// r, t and b plus header and footer.
  /// </summary>
  public static void WritePageMargins(JsonWriter2 a, PageMargins b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      a.WriteProperty("l", b.h);
      a.WriteProperty("r", b.i);
      a.WriteProperty("t", b.j);
      a.WriteProperty("b", b.k);
      a.WriteProperty("header", b.l);
      a.WriteProperty("footer", b.m);
    }
    a.WriteEndObject();
  }

  public static void WritePlaceholder(JsonWriter2 a, ChartPageOrientation b)
  {
    a.WriteStartObject();
    a.WriteEndObject();
  }

  /// <summary>
  /// autoUpdate is written as a nested boolean value and id as a plain string, each only when set;
  /// a null model gives an empty object.
  /// </summary>
  public static void WriteExternalData(JsonWriter2 a, ExternalData b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.c != null)
      {
        a.WritePropertyName("autoUpdate");
        ChartXmlWriter.WriteBooleanValue(a, b.c);
        a.WriteEmptyProperty();
      }
      if (b.d != null)
        a.WriteProperty("id", b.d);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Every page setup member is written whenever the model exists. paperSize, firstPageNumber and
  /// copies are converted to double and orientation to its integer, so all of them appear as JSON
  /// numbers.
  /// </summary>
  public static void WritePageSetup(JsonWriter2 a, ChartPageSetup b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      a.WriteProperty("paperSize", (double) b.j);
      a.WriteProperty("firstPageNumber", (double) b.k);
      a.WriteProperty("orientation", (int) b.l);
      a.WriteProperty("blackAndWhite", b.m);
      a.WriteProperty("draft", b.n);
      a.WriteProperty("useFirstPageNumber", b.o);
      a.WriteProperty("horizontalDpi", b.p);
      a.WriteProperty("verticalDpi", b.q);
      a.WriteProperty("copies", (double) b.r);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Groups the print settings under headerFooter, pageMargins, pageSetup and legacyDrawingHF,
  /// passing each to its own writer only when it is present.
  /// </summary>
  public static void WritePrintSettings(JsonWriter2 a, ChartPrintSettings b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.e != null)
      {
        a.WritePropertyName("headerFooter");
        ChartXmlWriter.WriteHeaderFooter(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null)
      {
        a.WritePropertyName("pageMargins");
        ChartXmlWriter.WritePageMargins(a, b.f);
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("pageSetup");
        ChartXmlWriter.WritePageSetup(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.h != null)
      {
        a.WritePropertyName("legacyDrawingHF");
        ChartXmlWriter.WriteLegacyDrawingHF(a, b.h);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes lumMod and lumOff through WriteColorModifierModel when each is set. The modifier is
  /// dereferenced without a check, so it must not be null.
  /// </summary>
  public static void WriteColorModifier(JsonWriter2 a, LuminanceModifier b)
  {
    a.WriteStartObject();
    if (b.LumMod != null)
    {
      a.WritePropertyName("lumMod");
      ChartXmlWriter.WriteColorModifierModel(a, b.LumMod);
      a.WriteEmptyProperty();
    }
    if (b.LumOff != null)
    {
      a.WritePropertyName("lumOff");
      ChartXmlWriter.WriteColorModifierModel(a, b.LumOff);
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the chart color styles. Scheme colors and luminance variations become arrays, each
  /// skipped when null or empty, and an "attribute" object follows that is always written.
  /// </summary>
  public static void WriteColorStyles(JsonWriter2 a, DataLabelBlock b)
  {
    a.WriteStartObject();
    if (b.ColorSpecs != null && b.ColorSpecs.Count > 0)
    {
      a.WritePropertyName("schemeClr");
      a.WriteStartArray();
      foreach (SchemeColor b1 in b.ColorSpecs)
        ChartXmlWriter.WriteSchemeColor(a, b1);
      a.WriteEndArray();
      a.WriteEmptyProperty();
    }
    if (b.LabelPairs != null && b.LabelPairs.Count > 0)
    {
      a.WritePropertyName("variation");
      a.WriteStartArray();
      foreach (LuminanceModifier b2 in b.LabelPairs)
        ChartXmlWriter.WriteColorModifier(a, b2);
      a.WriteEndArray();
      a.WriteEmptyProperty();
    }
    a.WritePropertyName("attribute");
    a.WriteStartObject();
    // The attribute always carries the two fixed namespace strings; meth comes from Method and id
    // from Language. The block is dereferenced directly, which is why WriteChartSpace calls this
    // only when its color block is non-null.
    a.WriteProperty("cs", "http://schemas.microsoft.com/office/drawing/2012/chartStyle");
    a.WriteProperty("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
    a.WriteProperty("meth", b.Method);
    a.WriteProperty("id", b.Language);
    a.WriteEndObject();
    a.WriteEmptyProperty();
    a.WriteEndObject();
  }

  /// <summary>
  /// Only the exact string "auto" is written as the number 0, because string.Equals compares
  /// ordinally and case-sensitively; any other value, null included, is written as it is. Example:
  /// "auto" gives {"val":0}, but "AUTO" gives {"val":"AUTO"}.
  /// </summary>
  public static void WriteColorValue(JsonWriter2 a, ColorValueModel b)
  {
    a.WriteStartObject();
    if (string.Equals(b.bf, "auto"))
      a.WriteProperty("val", 0);
    else
      a.WriteProperty("val", b.bf);
    a.WriteEndObject();
  }

  /// <summary>
  /// Produces an object whose only property, styleClr, holds the {"val": ...} object from
  /// WriteColorValue.
  /// </summary>
  public static void WriteStyleColor(JsonWriter2 a, ColorValueModel b)
  {
    a.WriteStartObject();
    a.WritePropertyName("styleClr");
    ChartXmlWriter.WriteColorValue(a, b);
    a.WriteEndObject();
  }

  /// <summary>
  /// "idx" is always written, converted to double, and the optional HSL color and style color
  /// follow.
  /// </summary>
  public static void WriteStyleReference(JsonWriter2 a, ColorReference b)
  {
    a.WriteStartObject();
    a.WriteProperty("idx", (double) b.q);
    if (b.l != null)
    {
      a.WritePropertyName("");
      ChartXmlWriter.WriteHslColor(a, b.l);
      a.WriteEmptyProperty();
    }
    if (b.p != null)
    {
      a.WritePropertyName("ColorProp");
      ChartXmlWriter.WriteStyleColor(a, b.p);
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes only "mods" from t. WriteShapeStyle passes the whole style here and calls this only
  /// when t is set.
  /// </summary>
  public static void WriteStyleMods(JsonWriter2 a, ShapeStyle b)
  {
    a.WriteStartObject();
    a.WriteProperty("mods", b.t);
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes one style entry: the attribute with mods, then the line, fill and effect references,
  /// the font reference, and the shape, run and body properties, each only when set. The style
  /// itself must be non-null.
  /// </summary>
  public static void WriteShapeStyle(JsonWriter2 a, ShapeStyle b)
  {
    a.WriteStartObject();
    if (b.t != null)
    {
      a.WritePropertyName("attribute");
      ChartXmlWriter.WriteStyleMods(a, b);
      a.WriteEmptyProperty();
    }
    if (b.k != null)
    {
      a.WritePropertyName("lnRef");
      ChartXmlWriter.WriteStyleReference(a, b.k);
      a.WriteEmptyProperty();
    }
    if (b.m != null)
    {
      a.WritePropertyName("fillRef");
      ChartXmlWriter.WriteStyleReference(a, b.m);
      a.WriteEmptyProperty();
    }
    if (b.n != null)
    {
      a.WritePropertyName("effectRef");
      ChartXmlWriter.WriteStyleReference(a, b.n);
      a.WriteEmptyProperty();
    }
    if (b.o != null)
    {
      a.WritePropertyName("fontRef");
      ChartXmlWriter.WriteFontReference(a, b.o);
      a.WriteEmptyProperty();
    }
    if (b.p != null)
    {
      a.WritePropertyName("spPr");
      ChartXmlWriter.WriteShapeProperties(a, b.p);
      a.WriteEmptyProperty();
    }
    if (b.q != null)
    {
      a.WritePropertyName("defRPr");
      ChartXmlWriter.WriteRunProperties(a, b.q);
      a.WriteEmptyProperty();
    }
    if (b.r != null)
    {
      a.WritePropertyName("bodyPr");
      ChartXmlWriter.WriteBodyProperties(a, b.r);
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// symbol is written as the ToString text of e and size as an int. The layout must be non-null.
  /// </summary>
  public static void WriteMarkerLayout(JsonWriter2 a, MarkerLayout b)
  {
    a.WriteStartObject();
    a.WriteProperty("symbol", b.e.ToString());
    a.WriteProperty("size", (int) b.g);
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the shared attribute object of a style block: the two namespace constants and the id,
  /// converted from uint to double. The conversion is exact for every uint, so an id of 4294967295
  /// stays 4294967295.
  /// </summary>
  public static void WriteAttributeHeader(JsonWriter2 a, uint b)
  {
    a.WriteStartObject();
    a.WriteProperty("cs", ChartXmlWriter.ChartStyleNamespace);
    a.WriteProperty("a", ChartXmlWriter.DrawingMlNamespace);
    a.WriteProperty("id", (double) b);
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the full style block used for ChartEx charts. The attribute header, with bq as its id,
  /// always comes first, and the style entries follow in a fixed order, each only when set. Every
  /// entry goes through WriteShapeStyle except dataPointMarkerLayout, which goes through
  /// WriteMarkerLayout.
  /// </summary>
  public static void WriteChartStyle(JsonWriter2 a, ChartStyle b)
  {
    a.WriteStartObject();
    a.WritePropertyName("attribute");
    ChartXmlWriter.WriteAttributeHeader(a, b.bq);
    a.WriteEmptyProperty();
    if (b.ak != null)
    {
      a.WritePropertyName("axisTitle");
      ChartXmlWriter.WriteShapeStyle(a, b.ak);
      a.WriteEmptyProperty();
    }
    if (b.al != null)
    {
      a.WritePropertyName("categoryAxis");
      ChartXmlWriter.WriteShapeStyle(a, b.al);
      a.WriteEmptyProperty();
    }
    if (b.am != null)
    {
      a.WritePropertyName("chartArea");
      ChartXmlWriter.WriteShapeStyle(a, b.am);
      a.WriteEmptyProperty();
    }
    if (b.an != null)
    {
      a.WritePropertyName("dataLabel");
      ChartXmlWriter.WriteShapeStyle(a, b.an);
      a.WriteEmptyProperty();
    }
    if (b.ao != null)
    {
      a.WritePropertyName("dataLabelCallout");
      ChartXmlWriter.WriteShapeStyle(a, b.ao);
      a.WriteEmptyProperty();
    }
    if (b.ap != null)
    {
      a.WritePropertyName("dataPoint");
      ChartXmlWriter.WriteShapeStyle(a, b.ap);
      a.WriteEmptyProperty();
    }
    if (b.aq != null)
    {
      a.WritePropertyName("dataPoint3D");
      ChartXmlWriter.WriteShapeStyle(a, b.aq);
      a.WriteEmptyProperty();
    }
    if (b.ar != null)
    {
      a.WritePropertyName("dataPointLine");
      ChartXmlWriter.WriteShapeStyle(a, b.ar);
      a.WriteEmptyProperty();
    }
    // @as is a verbatim identifier, needed because as is a C# keyword; it is an ordinary member
    // like the others.
    if (b.@as != null)
    {
      a.WritePropertyName("dataPointMarker");
      ChartXmlWriter.WriteShapeStyle(a, b.@as);
      a.WriteEmptyProperty();
    }
    if (b.at != null)
    {
      a.WritePropertyName("dataPointMarkerLayout");
      ChartXmlWriter.WriteMarkerLayout(a, b.at);
      a.WriteEmptyProperty();
    }
    if (b.au != null)
    {
      a.WritePropertyName("dataPointWireframe");
      ChartXmlWriter.WriteShapeStyle(a, b.au);
      a.WriteEmptyProperty();
    }
    if (b.av != null)
    {
      a.WritePropertyName("dataTable");
      ChartXmlWriter.WriteShapeStyle(a, b.av);
      a.WriteEmptyProperty();
    }
    if (b.aw != null)
    {
      a.WritePropertyName("downBar");
      ChartXmlWriter.WriteShapeStyle(a, b.aw);
      a.WriteEmptyProperty();
    }
    if (b.ax != null)
    {
      a.WritePropertyName("dropLine");
      ChartXmlWriter.WriteShapeStyle(a, b.ax);
      a.WriteEmptyProperty();
    }
    if (b.ay != null)
    {
      a.WritePropertyName("errorBar");
      ChartXmlWriter.WriteShapeStyle(a, b.ay);
      a.WriteEmptyProperty();
    }
    if (b.az != null)
    {
      a.WritePropertyName("floor");
      ChartXmlWriter.WriteShapeStyle(a, b.az);
      a.WriteEmptyProperty();
    }
    if (b.ba != null)
    {
      a.WritePropertyName("gridlineMajor");
      ChartXmlWriter.WriteShapeStyle(a, b.ba);
      a.WriteEmptyProperty();
    }
    if (b.bb != null)
    {
      a.WritePropertyName("gridlineMinor");
      ChartXmlWriter.WriteShapeStyle(a, b.bb);
      a.WriteEmptyProperty();
    }
    if (b.bc != null)
    {
      a.WritePropertyName("hiLoLine");
      ChartXmlWriter.WriteShapeStyle(a, b.bc);
      a.WriteEmptyProperty();
    }
    if (b.bd != null)
    {
      a.WritePropertyName("leaderLine");
      ChartXmlWriter.WriteShapeStyle(a, b.bd);
      a.WriteEmptyProperty();
    }
    if (b.be != null)
    {
      a.WritePropertyName("legend");
      ChartXmlWriter.WriteShapeStyle(a, b.be);
      a.WriteEmptyProperty();
    }
    if (b.bf != null)
    {
      a.WritePropertyName("plotArea");
      ChartXmlWriter.WriteShapeStyle(a, b.bf);
      a.WriteEmptyProperty();
    }
    if (b.bg != null)
    {
      a.WritePropertyName("plotArea3D");
      ChartXmlWriter.WriteShapeStyle(a, b.bg);
      a.WriteEmptyProperty();
    }
    if (b.bh != null)
    {
      a.WritePropertyName("seriesAxis");
      ChartXmlWriter.WriteShapeStyle(a, b.bh);
      a.WriteEmptyProperty();
    }
    if (b.bi != null)
    {
      a.WritePropertyName("seriesLine");
      ChartXmlWriter.WriteShapeStyle(a, b.bi);
      a.WriteEmptyProperty();
    }
    if (b.bj != null)
    {
      a.WritePropertyName("title");
      ChartXmlWriter.WriteShapeStyle(a, b.bj);
      a.WriteEmptyProperty();
    }
    if (b.bk != null)
    {
      a.WritePropertyName("trendline");
      ChartXmlWriter.WriteShapeStyle(a, b.bk);
      a.WriteEmptyProperty();
    }
    if (b.bl != null)
    {
      a.WritePropertyName("trendlineLabel");
      ChartXmlWriter.WriteShapeStyle(a, b.bl);
      a.WriteEmptyProperty();
    }
    if (b.bm != null)
    {
      a.WritePropertyName("upBar");
      ChartXmlWriter.WriteShapeStyle(a, b.bm);
      a.WriteEmptyProperty();
    }
    if (b.bn != null)
    {
      a.WritePropertyName("valueAxis");
      ChartXmlWriter.WriteShapeStyle(a, b.bn);
      a.WriteEmptyProperty();
    }
    if (b.bo != null)
    {
      a.WritePropertyName("wall");
      ChartXmlWriter.WriteShapeStyle(a, b.bo);
      a.WriteEmptyProperty();
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes the top-level chart space. c and d are used only to pass them on to WriteUserShapes.
  /// Several parts are written or shaped differently depending on whether the chart's plot area is
  /// a ChartEx one.
  /// </summary>
  public static void WriteChartSpace(JsonWriter2 a, ChartDocument b, double c, double d)
  {
    a.WriteStartObject();
    if (b != null)
    {
      // flag is true only when a chart exists and ChartConverter.IsChartExPlotArea accepts its
      // plot area. Without a chart it is false, and the classic-chart branches below are taken.
      bool flag = b.af != null && ChartConverter.IsChartExPlotArea(b.af.v);
      int colorSpecCount = b.ao?.ColorSpecs?.Count ?? 0;
      int colorGroupCount = b.ao?.ColorGroups?.Count ?? 0;
      // The color scheme is written when either the color spec list or the color group list has
      // entries, and a missing block or list counts as zero. Example: 0 specs and 3 groups give
      // Max 3, so colorScheme is written; 0 and 0 skip it.
      if (Math.Max(colorSpecCount, colorGroupCount) > 0)
      {
        a.WritePropertyName("colorScheme");
        ChartXmlWriter.WriteColorScheme(a, ThemeColorConverter.ToModels(b.ao));
        a.WriteEmptyProperty();
      }
      // date1904 and lang are written only for classic charts and are dropped for ChartEx charts
      // even when set.
      if (!flag && b.v != null)
      {
        a.WritePropertyName("date1904");
        ChartXmlWriter.WriteBooleanValue(a, b.v);
        a.WriteEmptyProperty();
      }
      if (!flag && b.w != null)
      {
        a.WritePropertyName("lang");
        ChartXmlWriter.WriteLanguage(a, b.w);
        a.WriteEmptyProperty();
      }
      if (b.x != null)
      {
        a.WritePropertyName("roundedCorners");
        ChartXmlWriter.WriteBooleanValue(a, b.x);
        a.WriteEmptyProperty();
      }
      if (b.y != null)
      {
        a.WritePropertyName("style");
        // A ChartEx chart writes the full style object, while a classic chart writes only the
        // style's integer value.
        if (flag)
          ChartXmlWriter.WriteChartStyle(a, b.y);
        else
          ChartXmlWriter.WriteStyleValue(a, b.y);
        a.WriteEmptyProperty();
      }
      // The alternate-content flag is written for every classic chart space, whatever its value,
      // and never for a ChartEx one.
      if (!flag)
        a.WriteProperty("alternatContentSet", b.z);
      if (b.aa != null)
        a.WriteProperty("alternateContent", b.aa);
      if (b.ac != null)
      {
        a.WritePropertyName("clrMapOvr");
        ChartXmlWriter.WriteColorMapOverride(a, b.ac);
        a.WriteEmptyProperty();
      }
      if (b.ad != null)
      {
        a.WritePropertyName("pivotSource");
        ChartXmlWriter.WritePivotSource(a, b.ad);
        a.WriteEmptyProperty();
      }
      if (b.ae != null)
      {
        a.WritePropertyName("protection");
        ChartXmlWriter.WriteProtection(a, b.ae);
        a.WriteEmptyProperty();
      }
      // chartData is written only for ChartEx charts and is skipped for classic charts even when
      // present.
      if (flag && b.am != null)
      {
        a.WritePropertyName("chartData");
        ChartXmlWriter.WriteChartData(a, b.am);
        a.WriteEmptyProperty();
      }
      if (b.af != null)
      {
        a.WritePropertyName("chart");
        ChartXmlWriter.WriteChart(a, b.af);
        a.WriteEmptyProperty();
      }
      // The same color block that fed colorScheme above is written again here, in its own shape,
      // under colors.
      if (b.ao != null)
      {
        a.WritePropertyName("colors");
        ChartXmlWriter.WriteColorStyles(a, b.ao);
        a.WriteEmptyProperty();
      }
      if (b.ag != null)
      {
        a.WritePropertyName("spPr");
        ChartXmlWriter.WriteShapeProperties(a, b.ag);
        a.WriteEmptyProperty();
      }
      if (b.ah != null)
      {
        a.WritePropertyName("txPr");
        ChartXmlWriter.WriteTextProperties(a, b.ah);
        a.WriteEmptyProperty();
      }
      if (b.ai != null)
      {
        a.WritePropertyName("externalData");
        ChartXmlWriter.WriteExternalData(a, b.ai);
        a.WriteEmptyProperty();
      }
      if (b.aj != null)
      {
        a.WritePropertyName("printSettings");
        ChartXmlWriter.WritePrintSettings(a, b.aj);
        a.WriteEmptyProperty();
      }
      // The array is opened and closed here because WriteUserShapes writes only the elements. A
      // shape set with nothing to write still gives an empty array.
      if (b.ak != null)
      {
        a.WritePropertyName("userShapes");
        a.WriteStartArray();
        ChartXmlWriter.WriteUserShapes(a, b.ak, c, d);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.al != null)
      {
        a.WritePropertyName("extLst");
        ChartXmlWriter.WriteExtensionListWithFlag(a, b.al);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Renders the list into a string with a separate Newtonsoft JsonTextWriter and inserts the
  /// result raw. The inner writer is disposed before ToString so that its output is flushed into
  /// the StringWriter. A null list becomes the raw value null.
  /// </summary>
  private static void WriteColorScheme(JsonWriter2 a, IReadOnlyList<ItemFilter> b)
  {
    using (StringWriter stringWriter = new StringWriter())
    {
      using (JsonTextWriter jsonWriter = new JsonTextWriter((TextWriter) stringWriter))
        ChartXmlWriter.WriteJsonValueList(jsonWriter, b);
      a.WriteRawValue(stringWriter.ToString());
    }
  }

  /// <summary>
  /// A null list is written as JSON null, not as an empty array. Each entry goes through
  /// WriteJsonValue, so a null entry becomes a null element.
  /// </summary>
  private static void WriteJsonValueList(JsonTextWriter a, IReadOnlyList<ItemFilter> b)
  {
    if (b == null)
    {
      ((JsonWriter) a).WriteNull();
    }
    else
    {
      ((JsonWriter) a).WriteStartArray();
      foreach (ItemFilter b1 in (IEnumerable<ItemFilter>) b)
        ChartXmlWriter.WriteJsonValue(a, b1);
      ((JsonWriter) a).WriteEndArray();
    }
  }

  /// <summary>
  /// A null list is written as null, and each string, null ones included, becomes one array
  /// element.
  /// </summary>
  private static void WriteJsonStringList(JsonTextWriter a, IReadOnlyList<string> b)
  {
    if (b == null)
    {
      ((JsonWriter) a).WriteNull();
    }
    else
    {
      ((JsonWriter) a).WriteStartArray();
      foreach (string str in (IEnumerable<string>) b)
        ((JsonWriter) a).WriteValue(str);
      ((JsonWriter) a).WriteEndArray();
    }
  }

  /// <summary>
  /// An entry becomes a single number when Index has a value, otherwise its Names list, otherwise
  /// null. Index wins when both are set, so Index 2 with Names ["a"] writes just 2.
  /// </summary>
  private static void WriteJsonValue(JsonTextWriter a, ItemFilter b)
  {
    if (b == null)
    {
      ((JsonWriter) a).WriteNull();
    }
    else
    {
      double? c = b.Index;
      if (c.HasValue)
      {
        c = b.Index;
        ((JsonWriter) a).WriteValue(c.Value);
      }
      else if (b.Names != null)
        ChartXmlWriter.WriteJsonStringList(a, b.Names);
      else
        ((JsonWriter) a).WriteNull();
    }
  }

  /// <summary>
  /// Adds properties to an object the caller has already opened, with no object of its own.
  /// useAnimation is written only when c has a value, then the hover style adds its own property
  /// name. The model must be non-null.
  /// </summary>
  public static void WriteAnimation(JsonWriter2 a, AnimationModel b)
  {
    bool? c = b.c;
    if (c.HasValue)
    {
      c = b.c;
      a.WriteProperty("useAnimation", c.Value);
    }
    if (b.d != null)
      ChartXmlWriter.WriteHoverStyle(a, b.d);
  }

  /// <summary>
  /// Writes the name hoverStyle and then its object. A null or empty color is left out, as are
  /// unset numbers and flags, and the border and symbol styles add their own names inside.
  /// </summary>
  public static void WriteHoverStyle(JsonWriter2 a, HoverStyleModel b)
  {
    a.WritePropertyName("hoverStyle");
    a.WriteStartObject();
    if (b.i != null)
      ChartXmlWriter.WriteBorderStyle(a, b.i);
    if (!string.IsNullOrEmpty(b.g))
      a.WriteProperty("color", b.g);
    if (b.h.HasValue)
      a.WriteProperty("transparency", b.h.Value);
    if (b.f.HasValue)
      a.WriteProperty("applyHoverStyle", b.f.Value);
    if (b.j != null)
      ChartXmlWriter.WriteSymbolStyle(a, b.j);
    a.WriteEndObject();
  }

  /// <summary>
  /// width, transparency and dashStyle appear only when they have values, and color only when
  /// non-empty. The object is written even when everything is unset, giving "borderStyle": {}.
  /// </summary>
  public static void WriteBorderStyle(JsonWriter2 a, BorderStyleModel b)
  {
    a.WritePropertyName("borderStyle");
    a.WriteStartObject();
    if (b.e.HasValue)
      a.WriteProperty("width", b.e.Value);
    if (!string.IsNullOrEmpty(b.f))
      a.WriteProperty("color", b.f);
    if (b.g.HasValue)
      a.WriteProperty("transparency", b.g.Value);
    if (b.h.HasValue)
      a.WriteProperty("dashStyle", b.h.Value);
    a.WriteEndObject();
  }

  /// <summary>
  /// Color, transparency and the nested borderStyle are each optional. Reusing WriteBorderStyle
  /// makes symbol borders nest exactly like hover borders.
  /// </summary>
  public static void WriteSymbolStyle(JsonWriter2 a, SymbolStyleModel b)
  {
    a.WritePropertyName("symbolStyle");
    a.WriteStartObject();
    if (!string.IsNullOrEmpty(b.d))
      a.WriteProperty("color", b.d);
    if (b.e.HasValue)
      a.WriteProperty("transparency", b.e.Value);
    if (b.f != null)
      ChartXmlWriter.WriteBorderStyle(a, b.f);
    a.WriteEndObject();
  }

  /// <summary>
  /// A null list model passes null items and a null read flag, so it comes out as an empty object.
  /// </summary>
  public static void WriteChartExtensionList(JsonWriter2 a, ChartExtensionListModel b)
  {
    ChartXmlWriter.WriteExtensionList(a, b?.c, b?.d, ChartXmlWriter.WriteChartExtension);
  }

  /// <summary>
  /// An extension list (the chart's, a data label's, ...): its entries under "ext", each written
  /// by <paramref name="writeItem" />, and its read flag under "dumy"; an absent list
  /// (<paramref name="read" /> null) is an empty object.
  /// </summary>
  internal static void WriteExtensionList<T>(JsonWriter2 a, List<T> items, bool? read, Action<JsonWriter2, T> writeItem)
  {
    a.WriteStartObject();
    // Entries are written only when the read flag has a value, so with a null flag a list is
    // dropped even if it has entries. Example: read false with two items gives "ext" with two
    // entries plus "dumy": false.
    if (read.HasValue)
    {
      if (items != null && items.Count > 0)
      {
        a.WritePropertyName("ext");
        a.WriteStartArray();
        foreach (T item in items)
          writeItem(a, item);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      a.WriteProperty("dumy", read.Value);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes one chart extension: layout, field table and the show-range flag as nested values, each
  /// when set, then uri last as a plain string. A null extension is an empty object.
  /// </summary>
  public static void WriteChartExtension(JsonWriter2 a, ChartExtensionModel b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.e != null)
      {
        a.WritePropertyName("layout");
        ChartXmlWriter.WriteLayout(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null)
      {
        a.WritePropertyName("dlblFieldTable");
        ChartXmlWriter.WriteDataLabelFieldTable(a, b.f);
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("showDataLabelsRange");
        ChartXmlWriter.WriteBooleanValue(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.h != null)
        a.WriteProperty("uri", b.h);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Routes a data label list through the shared extension list writer, with each entry written by
  /// WriteDataLabelExtension and the same null rules.
  /// </summary>
  public static void WriteDataLabelExtensionList(JsonWriter2 a, DataLabelExtensionListModel b)
  {
    ChartXmlWriter.WriteExtensionList(a, b?.c, b?.d, ChartXmlWriter.WriteDataLabelExtension);
  }

  /// <summary>
  /// Writes one data label extension in fixed order, with uri always last when set: layout,
  /// show-range flag, show-leader-lines flag, leader lines, shape properties. A null entry is an
  /// empty object.
  /// </summary>
  public static void WriteDataLabelExtension(JsonWriter2 a, DataLabelExtensionModel b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.g != null)
      {
        a.WritePropertyName("layout");
        ChartXmlWriter.WriteLayout(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.h != null)
      {
        a.WritePropertyName("showDataLabelsRange");
        ChartXmlWriter.WriteBooleanValue(a, b.h);
        a.WriteEmptyProperty();
      }
      if (b.i != null)
      {
        a.WritePropertyName("showLeaderLines");
        ChartXmlWriter.WriteBooleanValue(a, b.i);
        a.WriteEmptyProperty();
      }
      if (b.j != null)
      {
        a.WritePropertyName("leaderLines");
        ChartXmlWriter.WriteChartLines(a, b.j);
        a.WriteEmptyProperty();
      }
      if (b.k != null)
      {
        a.WritePropertyName("spPr");
        ChartXmlWriter.WriteShapeProperties(a, b.k);
        a.WriteEmptyProperty();
      }
      if (b.l != null)
        a.WriteProperty("uri", b.l);
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes each user shape as an element of the array the caller opened. A null c member ends the
  /// method with nothing written. Shapes come from two lists, c.c first and then c.d, and each list
  /// is skipped when null or empty.
  /// </summary>
  public static void WriteUserShapes(JsonWriter2 a, UserShapes b, double c, double d)
  {
    if (b.c == null)
      return;
    if (b.c.c != null && b.c.c.Count > 0)
    {
      foreach (UserShape b1 in b.c.c)
      {
        // Reads the c member declared on DrawingAnchor. Anchors that have it go to yd.c, and the
        // rest go to the picture writer only when v is set, so an anchor with neither writes
        // nothing.
        if (((Drawing.OOModels.DrawingAnchor) b1).c != null)
        {
          yd.c(b1, a, c, d);
        }
        else
        {
          if (b1.v != null)
            PictureSerializer.WriteImageObject(b1, a, c, d);
        }
      }
    }
    // The second list is routed by the same rule, and c and d are passed through unchanged to both
    // writers.
    if (b.c.d == null || b.c.d.Count <= 0)
      return;
    foreach (UserShapeEntryModel b2 in b.c.d)
    {
      if (b2.c != null)
      {
        yd.c(b2, a, c, d);
      }
      else
      {
        if (b2.v != null)
          PictureSerializer.WriteImageObject(b2, a, c, d);
      }
    }
  }

  /// <summary>
  /// Writes the members shared by every series type, each only when set, in this order: idx, order,
  /// text, shape properties, marker, data points, labels, trendlines, error bars, extension list.
  /// Empty point, trendline and error bar lists are omitted.
  /// </summary>
  public static void WriteSeries(JsonWriter2 a, DataLabelsBase b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.a != null)
      {
        a.WritePropertyName("idx");
        ChartXmlWriter.WriteUnsignedIntValue(a, b.a);
        a.WriteEmptyProperty();
      }
      if (b.b != null)
      {
        a.WritePropertyName("order");
        ChartXmlWriter.WriteUnsignedIntValue(a, b.b);
        a.WriteEmptyProperty();
      }
      if (b.c != null)
      {
        a.WritePropertyName("tx");
        ChartXmlWriter.WriteSeriesText(a, b.c);
        a.WriteEmptyProperty();
      }
      if (b.d != null)
      {
        a.WritePropertyName("spPr");
        ChartXmlWriter.WriteShapeProperties(a, b.d);
        a.WriteEmptyProperty();
      }
      if (b.e != null)
      {
        a.WritePropertyName("marker");
        ChartXmlWriter.WriteMarker(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null && b.f.Count > 0)
      {
        a.WritePropertyName("dPt");
        a.WriteStartArray();
        foreach (Drawing.OOModels.DataPoint b1 in b.f)
          ChartXmlWriter.WriteDataPoint(a, b1);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("");
        ChartXmlWriter.WriteDataLabels(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.r != null && b.r.Count > 0)
      {
        a.WritePropertyName("trendline");
        a.WriteStartArray();
        foreach (TrendlineModel b2 in b.r)
          ChartXmlWriter.WriteTrendline(a, b2);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.s != null && b.s.Count > 0)
      {
        a.WritePropertyName("errBars");
        a.WriteStartArray();
        foreach (ErrorBarsModel b3 in b.s)
          ChartXmlWriter.WriteErrorBars(a, b3);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.t != null)
      {
        a.WritePropertyName("extLst");
        ChartXmlWriter.WriteExtensionListWithFlag(a, b.t);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes a bar series: cat and val first, then the same shared series members as WriteSeries, in
  /// the same order and under the same rules.
  /// </summary>
  public static void WriteBarSeries(JsonWriter2 a, BarSeriesModel b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.a != null)
      {
        a.WritePropertyName("cat");
        ChartXmlWriter.WriteSeriesDataSource(a, b.a);
        a.WriteEmptyProperty();
      }
      if (b.b != null)
      {
        a.WritePropertyName("val");
        ChartXmlWriter.WriteNumberSource(a, b.b);
        a.WriteEmptyProperty();
      }
      // The bar series declares its own a and b, whose types differ from the base ones, so b.a and
      // b.b above are the members written as cat and val. The casts are what reach the base idx
      // and order.
      if (((DataLabelsBase) b).a != null)
      {
        a.WritePropertyName("idx");
        ChartXmlWriter.WriteUnsignedIntValue(a, ((DataLabelsBase) b).a);
        a.WriteEmptyProperty();
      }
      if (((DataLabelsBase) b).b != null)
      {
        a.WritePropertyName("order");
        ChartXmlWriter.WriteUnsignedIntValue(a, ((DataLabelsBase) b).b);
        a.WriteEmptyProperty();
      }
      if (b.c != null)
      {
        a.WritePropertyName("tx");
        ChartXmlWriter.WriteSeriesText(a, b.c);
        a.WriteEmptyProperty();
      }
      if (b.d != null)
      {
        a.WritePropertyName("spPr");
        ChartXmlWriter.WriteShapeProperties(a, b.d);
        a.WriteEmptyProperty();
      }
      if (b.e != null)
      {
        a.WritePropertyName("marker");
        ChartXmlWriter.WriteMarker(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null && b.f.Count > 0)
      {
        a.WritePropertyName("dPt");
        a.WriteStartArray();
        foreach (Drawing.OOModels.DataPoint b1 in b.f)
          ChartXmlWriter.WriteDataPoint(a, b1);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("");
        ChartXmlWriter.WriteDataLabels(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.r != null && b.r.Count > 0)
      {
        a.WritePropertyName("trendline");
        a.WriteStartArray();
        foreach (TrendlineModel b2 in b.r)
          ChartXmlWriter.WriteTrendline(a, b2);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.s != null && b.s.Count > 0)
      {
        a.WritePropertyName("errBars");
        a.WriteStartArray();
        foreach (ErrorBarsModel b3 in b.s)
          ChartXmlWriter.WriteErrorBars(a, b3);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.t != null)
      {
        a.WritePropertyName("extLst");
        ChartXmlWriter.WriteExtensionListWithFlag(a, b.t);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  /// <summary>
  /// Writes a scatter series: xVal and yVal first, then the shared series members in the same order
  /// as WriteSeries.
  /// </summary>
  public static void WriteScatterSeries(JsonWriter2 a, ScatterSeriesModel b)
  {
    a.WriteStartObject();
    if (b != null)
    {
      if (b.a != null)
      {
        a.WritePropertyName("xVal");
        ChartXmlWriter.WriteSeriesDataSource(a, b.a);
        a.WriteEmptyProperty();
      }
      if (b.b != null)
      {
        a.WritePropertyName("yVal");
        ChartXmlWriter.WriteNumberSource(a, b.b);
        a.WriteEmptyProperty();
      }
      // As in the bar series, the own a and b hide the base members, so the casts are needed to
      // reach idx and order.
      if (((DataLabelsBase) b).a != null)
      {
        a.WritePropertyName("idx");
        ChartXmlWriter.WriteUnsignedIntValue(a, ((DataLabelsBase) b).a);
        a.WriteEmptyProperty();
      }
      if (((DataLabelsBase) b).b != null)
      {
        a.WritePropertyName("order");
        ChartXmlWriter.WriteUnsignedIntValue(a, ((DataLabelsBase) b).b);
        a.WriteEmptyProperty();
      }
      if (b.c != null)
      {
        a.WritePropertyName("tx");
        ChartXmlWriter.WriteSeriesText(a, b.c);
        a.WriteEmptyProperty();
      }
      if (b.d != null)
      {
        a.WritePropertyName("spPr");
        ChartXmlWriter.WriteShapeProperties(a, b.d);
        a.WriteEmptyProperty();
      }
      if (b.e != null)
      {
        a.WritePropertyName("marker");
        ChartXmlWriter.WriteMarker(a, b.e);
        a.WriteEmptyProperty();
      }
      if (b.f != null && b.f.Count > 0)
      {
        a.WritePropertyName("dPt");
        a.WriteStartArray();
        foreach (Drawing.OOModels.DataPoint b1 in b.f)
          ChartXmlWriter.WriteDataPoint(a, b1);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.g != null)
      {
        a.WritePropertyName("");
        ChartXmlWriter.WriteDataLabels(a, b.g);
        a.WriteEmptyProperty();
      }
      if (b.r != null && b.r.Count > 0)
      {
        a.WritePropertyName("trendline");
        a.WriteStartArray();
        foreach (TrendlineModel b2 in b.r)
          ChartXmlWriter.WriteTrendline(a, b2);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.s != null && b.s.Count > 0)
      {
        a.WritePropertyName("errBars");
        a.WriteStartArray();
        foreach (ErrorBarsModel b3 in b.s)
          ChartXmlWriter.WriteErrorBars(a, b3);
        a.WriteEndArray();
        a.WriteEmptyProperty();
      }
      if (b.t != null)
      {
        a.WritePropertyName("extLst");
        ChartXmlWriter.WriteExtensionListWithFlag(a, b.t);
        a.WriteEmptyProperty();
      }
    }
    a.WriteEndObject();
  }

  public static void WriteSurfaceSeries(JsonWriter2 a, SurfaceSeriesModel b)
  {
    a.WriteStartObject();
    a.WriteEndObject();
  }
}
