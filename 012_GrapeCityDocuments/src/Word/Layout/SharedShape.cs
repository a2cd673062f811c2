/*
 * Holds the layout state of an ordinary shape on top of the shared shape data. This includes its
 * page column, the text frame layout inside it, theme fill and line styles, the geometry type, a
 * list of integers and a freeform path. Every member is a plain slot assigned during layout, and
 * reference-typed members stay null until set.
 */
using GrapeCity.Documents.Rendering;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word.Layout
{
  public class SharedShape : SharedObject
  {
    private PageColumn _Column;

    private TextFrameLayout _TextFrameContainer;

    private Fill _ThemeFillInfo;

    private LineStyle2 _ThemeLineInfo;

    private ShapeGeometryType _GeometryType;

    private List<int> _CustomGeometryAdj;

    private ShapePath _FreeformInfo;

    internal PageColumn Column
    {
      get
      {
        return this._Column;
      }
      set
      {
        this._Column = value;
      }
    }

    /// <summary>
    /// Holds the TextFrameLayout built for this shape's text; it stays null for a shape whose text
    /// has not been laid out.
    /// </summary>
    internal TextFrameLayout Placement
    {
      get
      {
        return this._TextFrameContainer;
      }
      set
      {
        this._TextFrameContainer = value;
      }
    }

    internal Fill ShapeLeft
    {
      get
      {
        return this._ThemeFillInfo;
      }
      set
      {
        this._ThemeFillInfo = value;
      }
    }

    internal LineStyle2 Outline4
    {
      get
      {
        return this._ThemeLineInfo;
      }
      set
      {
        this._ThemeLineInfo = value;
      }
    }

    internal ShapeGeometryType GeometryType
    {
      get
      {
        return this._GeometryType;
      }
      set
      {
        this._GeometryType = value;
      }
    }

    /// <summary>
    /// Null until assigned; the constructor creates no list.
    /// </summary>
    internal List<int> PathIndices
    {
      get
      {
        return this._CustomGeometryAdj;
      }
      set
      {
        this._CustomGeometryAdj = value;
      }
    }

    internal ShapePath Content
    {
      get
      {
        return this._FreeformInfo;
      }
      set
      {
        this._FreeformInfo = value;
      }
    }

    /// <summary>
    /// Always registers the shape with ShapeKind.Shape2.
    /// </summary>
    internal SharedShape(Shape shape)
      : base(shape, ShapeKind.Shape2)
    {
    }
  }
}
