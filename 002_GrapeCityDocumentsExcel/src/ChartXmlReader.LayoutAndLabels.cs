/*
 * Parses chart XML into chart model objects by walking a forward-only XmlReader. Each reader
 * method is entered with the reader on a start tag and creates a fresh model. It then either scans
 * the attributes for a single value, or loops over descendant elements and hands each recognized
 * local name to another reader method, storing the result in a field or appending it to a list.
 * Elements with other names are passed over. Methods end with MoveToElement, so the caller's loop
 * can resume with Read. Loops stop once depth falls back to the starting element's depth, which
 * keeps each method inside its own element.
 */
namespace GrapeCity.Documents.Excel {
  using GrapeCity.Documents.Excel.Drawing.OOModels;

  internal partial class ChartXmlReader {
    /// <summary>
    /// Collects every pt child, in document order, into obj.e through ReadStringPoint. Any other
    /// child, such as a count element, is passed over.
    /// </summary>
    public static Drawing.OOModels.StringCache ReadStringCache2(System.Xml.XmlReader reader) {
      Drawing.OOModels.StringCache obj = new Drawing.OOModels.StringCache();
      // A self-closing element has no children. Returning here stops the loop's first Read from
      // landing on the next sibling, which the caller's own Read would then step over.
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      // Depth of this start tag. For example, a cache at depth 3 has pt children at depth 4, and
      // its end tag is back at depth 3, where the loop stops.
      int depth = reader.Depth;
      bool advanced = false;
      // advanced skips one Read after a child read has already moved the reader forward. Nothing
      // in this method sets it, so every pass calls Read.
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == "pt") {
          obj.e.Add(ReadStringPoint(reader));
        }
        // Checked again after the child has been handled: if that left the reader at or above this
        // element's depth, the loop ends instead of reading past this element.
        if (reader.Depth <= depth) break;
      }
      // Puts the reader back on the element node if it is on an attribute. On an element or end
      // tag this has no effect, so the caller's next Read continues after this element.
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Fills a multi-level cache: ptCount goes into d, and each lvl is appended to e as a
    /// single-level cache read by ReadStringCache, so two lvl children give e.Count == 2 with the
    /// first level first. Extensions go into f.
    /// </summary>
    public static MultiLevelStringCache ReadMultiLevelStringCache(System.Xml.XmlReader reader) {
      MultiLevelStringCache obj = new MultiLevelStringCache();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "ptCount": {
              obj.d = ReadUnsignedIntValue(reader);
              break;
            }
            case "lvl": {
              obj.e.Add(ReadStringCache(reader));
              break;
            }
            case "extLst": {
              obj.f = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    // multiLvlStrRef
    public static MultiLevelStringReference ReadMultiLevelStringReference(System.Xml.XmlReader reader) {
      // Fills a reference: the formula text of the f child goes into d, its cached levels into e
      // and extensions into the field named f.
      MultiLevelStringReference obj = new MultiLevelStringReference();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "f": {
              // ReadElementContentAsString consumes the whole element, end tag included, and
              // leaves the reader on the following node. It throws XmlException if the element
              // contains child elements.
              obj.d = reader.ReadElementContentAsString();
              // The reader already sits on the next sibling or on this element's end tag, so the
              // next pass must not call Read, or that node would be skipped.
              advanced = true;
              break;
            }
            case "multiLvlStrCache": {
              obj.e = ReadMultiLevelStringCache(reader);
              break;
            }
            case "extLst": {
              obj.f = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Each recognized child has its own field: f for the multi-level reference, g for the number
    /// reference, h for the number literal read as a cache, i for the string reference and j for
    /// the string literal. Nothing here limits the input to one of them, and fields with no
    /// matching child keep their defaults.
    /// </summary>
    public static SeriesDataSource ReadSeriesDataSource(System.Xml.XmlReader reader) {
      SeriesDataSource obj = new SeriesDataSource();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "multiLvlStrRef": {
              obj.f = ReadMultiLevelStringReference(reader);
              break;
            }
            case "numRef": {
              obj.g = ReadNumberReference(reader);
              break;
            }
            case "numLit": {
              obj.h = ReadNumberCache(reader);
              break;
            }
            case "strRef": {
              obj.i = ReadStringReference(reader);
              break;
            }
            case "strLit": {
              obj.j = ReadStringCache(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Series text is either a string reference stored in c or literal v text stored in d. If both
    /// appear, both are kept.
    /// </summary>
    public static SeriesText2 ReadSeriesText2(System.Xml.XmlReader reader) {
      SeriesText2 obj = new SeriesText2();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "strRef": {
              obj.c = ReadStringReference(reader);
              break;
            }
            case "v": {
              // Reading v as content moves the reader past its end tag, so advanced stops the next
              // Read from skipping a node.
              obj.d = reader.ReadElementContentAsString();
              advanced = true;
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Attribute-only element: only val is parsed, into LayoutTargetValue. The element's content is
    /// not read here.
    /// </summary>
    public static LayoutTargetElement ReadLayoutTarget(System.Xml.XmlReader reader) {
      LayoutTargetElement obj = new LayoutTargetElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      // MoveToNextAttribute visits each attribute once and returns false after the last, leaving
      // the reader on that attribute; the MoveToElement below handles that.
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
            // LayoutTargetValue does not define. No reader shown catches it, so the exception ends
            // the whole parse.
            obj.b = (LayoutTargetValue)System.Enum.Parse(typeof(LayoutTargetValue), reader.ReadContentAsString());
            break;
          }
        }
      }
      // Returns from the last attribute to the element, so the caller's Read steps into or past
      // this element rather than continuing from an attribute.
      reader.MoveToElement();
      return obj;
    }

    // xMode
    public static LayoutModeElement ReadLayoutMode(System.Xml.XmlReader reader) {
      // Shared by the xMode, yMode, wMode and hMode children of a manual layout. Each call builds
      // a new model, so the four fields never share an instance.
      LayoutModeElement obj = new LayoutModeElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            obj.b = (LayoutModeValue)System.Enum.Parse(typeof(LayoutModeValue), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // manualLayout
    public static ManualLayout ReadManualLayout(System.Xml.XmlReader reader) {
      // Fills a manual layout: the target goes into l, the four modes into m through p, x, y, w
      // and h into q through t via ReadDoubleValue, and extensions into u. A repeated child
      // overwrites the earlier value.
      ManualLayout obj = new ManualLayout();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "layoutTarget": {
              obj.l = ReadLayoutTarget(reader);
              break;
            }
            case "xMode": {
              obj.m = ReadLayoutMode(reader);
              break;
            }
            case "yMode": {
              obj.n = ReadLayoutMode(reader);
              break;
            }
            case "wMode": {
              obj.o = ReadLayoutMode(reader);
              break;
            }
            case "hMode": {
              obj.p = ReadLayoutMode(reader);
              break;
            }
            case "x": {
              obj.q = ReadDoubleValue(reader);
              break;
            }
            case "y": {
              obj.r = ReadDoubleValue(reader);
              break;
            }
            case "w": {
              obj.s = ReadDoubleValue(reader);
              break;
            }
            case "h": {
              obj.t = ReadDoubleValue(reader);
              break;
            }
            case "extLst": {
              obj.u = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    // layout
    public static ChartLayout ReadChartLayout(System.Xml.XmlReader reader) {
      // Only manualLayout (into c) and extensions (into d) are recognized. An empty layout element
      // still returns a non-null model with neither field assigned.
      ChartLayout obj = new ChartLayout();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "manualLayout": {
              obj.c = ReadManualLayout(reader);
              break;
            }
            case "extLst": {
              obj.d = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// pos, align and overlay are read from attributes first, and then children fill text, layout,
    /// overlay, shape properties, text properties and extensions. The attributes are scanned before
    /// the empty check because a self-closing element can still carry them.
    /// </summary>
    public static ChartTitleModel ReadLegend(System.Xml.XmlReader reader) {
      ChartTitleModel obj = new ChartTitleModel();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "pos": {
            // Throws ArgumentException if pos names no PositionValue member. The same applies to
            // align and AlignValue below.
            obj.o = (PositionValue)System.Enum.Parse(typeof(PositionValue), reader.ReadContentAsString());
            break;
          }
          case "align": {
            obj.p = (AlignValue)System.Enum.Parse(typeof(AlignValue), reader.ReadContentAsString());
            break;
          }
          case "overlay": {
            // ReadContentAsBoolean accepts true, false, 1 and 0 and throws otherwise. The overlay
            // child handled below is read later and overwrites this value, so if both are present
            // the child wins.
            obj.k = (BooleanValue)reader.ReadContentAsBoolean();
            break;
          }
        }
      }
      // This must come before the empty and depth checks: on an attribute, Depth is one greater
      // than the element's and IsEmptyElement is false, so the loop bound would be off by one.
      reader.MoveToElement();
      // Checked only after the attributes, so a self-closing element with attributes still returns
      // the values it parsed.
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "tx": {
              obj.i = ReadSeriesText(reader);
              break;
            }
            case "layout": {
              obj.j = ReadChartLayout(reader);
              break;
            }
            case "overlay": {
              obj.k = ReadBooleanValue(reader);
              break;
            }
            case "spPr": {
              obj.l = ReadShapeProperties(reader);
              break;
            }
            case "txPr": {
              obj.m = ReadTextBody(reader);
              break;
            }
            case "extLst": {
              obj.n = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    // rotX
    public static RotationXElement ReadRotationX(System.Xml.XmlReader reader) {
      RotationXElement obj = new RotationXElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // sbyte accepts -128 through 127: "-20" parses, while "200" throws OverflowException
            // and a non-numeric value throws FormatException.
            obj.b = sbyte.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // hPercent
    public static HeightPercentElement ReadHeightPercent(System.Xml.XmlReader reader) {
      HeightPercentElement obj = new HeightPercentElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // ushort accepts 0 through 65535, so a negative value such as "-1" throws
            // OverflowException.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // rotY
    public static RotationYElement ReadRotationY(System.Xml.XmlReader reader) {
      RotationYElement obj = new RotationYElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Same ushort range as above.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // depthPercent
    public static DepthPercentElement ReadDepthPercent(System.Xml.XmlReader reader) {
      DepthPercentElement obj = new DepthPercentElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Same ushort range as above.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // perspective
    public static PerspectiveElement ReadPerspective(System.Xml.XmlReader reader) {
      PerspectiveElement obj = new PerspectiveElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // byte accepts 0 through 255, so "300" throws OverflowException.
            obj.b = byte.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Fills view settings: rotX, hPercent, rotY, depthPercent and perspective each go through a
    /// one-attribute reader with its own numeric range, rAngAx goes through ReadBooleanValue, and
    /// extensions go into n.
    /// </summary>
    public static View3D ReadView3D(System.Xml.XmlReader reader) {
      View3D obj = new View3D();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "rotX": {
              obj.h = ReadRotationX(reader);
              break;
            }
            case "hPercent": {
              obj.i = ReadHeightPercent(reader);
              break;
            }
            case "rotY": {
              obj.j = ReadRotationY(reader);
              break;
            }
            case "depthPercent": {
              obj.k = ReadDepthPercent(reader);
              break;
            }
            case "rAngAx": {
              obj.l = ReadBooleanValue(reader);
              break;
            }
            case "perspective": {
              obj.m = ReadPerspective(reader);
              break;
            }
            case "extLst": {
              obj.n = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Fills a WallModel from thickness (e), shape properties (f), picture options (g) and
    /// extensions (h). The picture options are read by ReadPictureOptions.
    /// </summary>
    public static WallModel ReadSurface(System.Xml.XmlReader reader) {
      WallModel obj = new WallModel();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "thickness": {
              obj.e = ReadUnsignedIntValue(reader);
              break;
            }
            case "spPr": {
              obj.f = ReadShapeProperties(reader);
              break;
            }
            case "pictureOptions": {
              obj.g = ReadPictureOptions(reader);
              break;
            }
            case "extLst": {
              obj.h = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// The four show flags go into b through e via ReadBooleanValue, shape and text properties into
    /// f and g, and extensions into h.
    /// </summary>
    public static DataTableSettings ReadDataTableSettings(System.Xml.XmlReader reader) {
      DataTableSettings obj = new DataTableSettings();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "showHorzBorder": {
              obj.b = ReadBooleanValue(reader);
              break;
            }
            case "showVertBorder": {
              obj.c = ReadBooleanValue(reader);
              break;
            }
            case "showOutline": {
              obj.d = ReadBooleanValue(reader);
              break;
            }
            case "showKeys": {
              obj.e = ReadBooleanValue(reader);
              break;
            }
            case "spPr": {
              obj.f = ReadShapeProperties(reader);
              break;
            }
            case "txPr": {
              obj.g = ReadTextBody(reader);
              break;
            }
            case "extLst": {
              obj.h = ReadExtensionListWithFlag(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    public static GapAmountElement ReadBubbleScale(System.Xml.XmlReader reader) {
      GapAmountElement obj = new GapAmountElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as ushort, so values outside 0 through 65535 throw.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static OverlapElement ReadSignedByteValue(System.Xml.XmlReader reader) {
      OverlapElement obj = new OverlapElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as sbyte, so only -128 through 127 are accepted.
            obj.b = sbyte.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static FlowEnumElement ReadFlowEnumValue(System.Xml.XmlReader reader) {
      FlowEnumElement obj = new FlowEnumElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Throws ArgumentException if val names no BarShapeKind member.
            obj.b = (BarShapeKind)System.Enum.Parse(typeof(BarShapeKind), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static BubbleScalePercentElement ReadUnsignedIntValue2(System.Xml.XmlReader reader) {
      BubbleScalePercentElement obj = new BubbleScalePercentElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as uint, so 0 through 4294967295 are accepted and a negative value throws
            // OverflowException.
            obj.b = uint.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static SizeRepresentsElement ReadEnumValueElement(System.Xml.XmlReader reader) {
      SizeRepresentsElement obj = new SizeRepresentsElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Throws ArgumentException if val names no EnumValue member.
            obj.b = (EnumValue)System.Enum.Parse(typeof(EnumValue), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static FirstSliceAngleElement ReadFirstSliceAngle(System.Xml.XmlReader reader) {
      FirstSliceAngleElement obj = new FirstSliceAngleElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as ushort, so values above 65535 throw OverflowException.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static HoleSizeElement ReadByteValue(System.Xml.XmlReader reader) {
      HoleSizeElement obj = new HoleSizeElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as byte, so only 0 through 255 are accepted.
            obj.b = byte.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static SplitTypeElement ReadEnumOptionElement(System.Xml.XmlReader reader) {
      SplitTypeElement obj = new SplitTypeElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Throws ArgumentException if val names no EnumOption member.
            obj.b = (EnumOption)System.Enum.Parse(typeof(EnumOption), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Appends each secondPiePt value to list b in document order. Duplicates are kept, and a
    /// self-closing element returns the model with nothing added.
    /// </summary>
    public static CustomSplitElement ReadSecondPiePoints(System.Xml.XmlReader reader) {
      CustomSplitElement obj = new CustomSplitElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      bool advanced = false;
      while (advanced || reader.Read()) {
        advanced = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == "secondPiePt") {
          obj.b.Add(ReadUnsignedIntValue(reader));
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    public static SecondPieSizeElement ReadSecondPieSize(System.Xml.XmlReader reader) {
      SecondPieSizeElement obj = new SecondPieSizeElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Parsed as ushort, so negative values or values above 65535 throw.
            obj.b = ushort.Parse(reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // numFmt
    public static ChartNumberFormat ReadNumberFormat(System.Xml.XmlReader reader) {
      // formatCode goes into d as raw text and sourceLinked into e. Both are attributes, so any
      // element content is left unread.
      ChartNumberFormat obj = new ChartNumberFormat();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "formatCode": {
            obj.d = reader.ReadContentAsString();
            break;
          }
          case "sourceLinked": {
            obj.e = reader.ReadContentAsBoolean();
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static LabelAlignmentElement ReadTextAlignment(System.Xml.XmlReader reader) {
      LabelAlignmentElement obj = new LabelAlignmentElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Throws ArgumentException if val names no TextAlignment2 member.
            obj.b = (TextAlignment2)System.Enum.Parse(typeof(TextAlignment2), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    public static DataLabelPositionElement ReadDataLabelPosition(System.Xml.XmlReader reader) {
      DataLabelPositionElement obj = new DataLabelPositionElement();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      while (reader.MoveToNextAttribute()) {
        switch (reader.LocalName) {
          case "val": {
            // Throws ArgumentException if val names no DataLabelPosition2 member.
            obj.b = (DataLabelPosition2)System.Enum.Parse(typeof(DataLabelPosition2), reader.ReadContentAsString());
            break;
          }
        }
      }
      reader.MoveToElement();
      return obj;
    }

    // dLbl
    public static ChartDataLabel ReadDataLabel(System.Xml.XmlReader reader) {
      // Fills one label from idx (a), delete (n), layout (b), text (c), number format (o), shape
      // and text properties (p, q), position (r), the show flags (s through x), separator (y) and
      // extensions (d). Extensions are read with ParseChartExtensionList.
      ChartDataLabel obj = new ChartDataLabel();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      // Plays the same role as advanced in the readers above. Only the separator text read sets
      // it.
      bool attemptRead = false;
      int depth = reader.Depth;
      while (attemptRead || reader.Read()) {
        attemptRead = false;
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "idx": {
              obj.a = ReadUnsignedIntValue(reader);
              break;
            }
            case "delete": {
              obj.n = ReadBooleanValue(reader);
              break;
            }
            case "layout": {
              obj.b = ReadChartLayout(reader);
              break;
            }
            case "tx": {
              obj.c = ReadSeriesText(reader);
              break;
            }
            case "numFmt": {
              obj.o = ReadNumberFormat(reader);
              break;
            }
            case "spPr": {
              obj.p = ReadShapeProperties(reader);
              break;
            }
            case "txPr": {
              obj.q = ReadTextBody(reader);
              break;
            }
            case "dLblPos": {
              obj.r = ReadDataLabelPosition(reader);
              break;
            }
            case "showLegendKey": {
              obj.s = ReadBooleanValue(reader);
              break;
            }
            case "showVal": {
              obj.t = ReadBooleanValue(reader);
              break;
            }
            case "showCatName": {
              obj.u = ReadBooleanValue(reader);
              break;
            }
            case "showSerName": {
              obj.v = ReadBooleanValue(reader);
              break;
            }
            case "showPercent": {
              obj.w = ReadBooleanValue(reader);
              break;
            }
            case "showBubbleSize": {
              obj.x = ReadBooleanValue(reader);
              break;
            }
            case "separator": {
              // A self-closing separator has no text content, so it goes to ReadStringValue
              // instead, and the reader is not moved past the element.
              if (reader.IsEmptyElement) {
                obj.y = ReadStringValue(reader);
                break;
              }
              // This consumes the whole separator element and leaves the reader on the following
              // node, so attemptRead stops the loop from skipping that node.
              obj.y = reader.ReadElementContentAsString();
              attemptRead = true;
              break;
            }
            case "extLst": {
              obj.d = ParseChartExtensionList(reader);
              break;
            }
          }
        }
        if (reader.Depth <= depth) break;
      }
      reader.MoveToElement();
      return obj;
    }

    /// <summary>
    /// Fills a labels block: each dLbl goes into list a, shared settings fill n through y,
    /// showLeaderLines goes into b, the leaderLines format into c, and extensions are read with
    /// ParseSeriesExtensionList.
    /// </summary>
    public static DataLabels ReadDataLabels(System.Xml.XmlReader reader) {
      DataLabels obj = new DataLabels();
      if (reader.IsEmptyElement && !reader.HasAttributes) return obj;
      if (reader.IsEmptyElement) return obj;
      int depth = reader.Depth;
      // This loop has no advanced flag and calls Read on every pass, because no case here moves
      // the reader past the end of the child it handled.
      while (reader.Read()) {
        if (reader.Depth <= depth) break;
        if (reader.NodeType == System.Xml.XmlNodeType.Element) {
          switch (reader.LocalName) {
            case "dLbl": {
              // dLbl elements accumulate: two dLbl children give a.Count == 2 in document order,
              // while the other children overwrite their field if repeated.
              obj.a.Add(ReadDataLabel(reader));
              break;
            }
            case "delete": {
              obj.n = ReadBooleanValue(reader);
              break;
            }
            case "numFmt": {
              obj.o = ReadNumberFormat(reader);
              break;
            }
            case "spPr": {
              obj.p = ReadShapeProperties(reader);
              break;
            }
            case "txPr": {
              obj.q = ReadTextBody(reader);
              break;
            }
            case "dLblPos": {
              obj.r = ReadDataLabelPosition(reader);
              break;
            }
            case "showLegendKey": {
              obj.s = ReadBooleanValue(reader);
              break;
            }
            case "showVal": {
              obj.t = ReadBooleanValue(reader);
              break;
            }
            case "showCatName": {
              obj.u = ReadBooleanValue(reader);
              break;
            }
            case "showSerName": {
              obj.v = ReadBooleanValue(reader);
              break;
            }
            case "showPercent": {
              obj.w = ReadBooleanValue(reader);
              break;
            }
            case "showBubbleSize": {
              obj.x = ReadBooleanValue(reader);
              break;
            }
            case "separator": {
              if (reader.IsEmptyElement) {
                obj.y = ReadStringValue(reader);
                break;
              }
              // ReadString returns the text and stops at the separator's end tag instead of moving
              // past it, so the plain Read in the loop header continues correctly.
              obj.y = reader.ReadString();
              break;
            }
            case "showLeaderLines": {
              obj.b = ReadBooleanValue(reader);
              break;
            }
            case "leaderLines": {
              obj.c = ReadSeriesFormat(reader);
              break;
            }
            case "extLst": {
              obj.d = ParseSeriesExtensionList(reader);
              break;
            }
          }
        }
        // Ends the loop if handling a child left the reader at this element's depth or above.
        if (reader.Depth <= depth) break;
      }
      // Restores the element position if the reader ended on an attribute. Otherwise it leaves the
      // reader in place, so the caller's Read moves on after this element.
      reader.MoveToElement();
      return obj;
    }
  }
}
