/*
 * Holds layout state for a group or canvas shape. This includes its member shape layouts, the
 * context used for their text frames, the theme fill and line styles, and an expanded flag. Each
 * property is a plain slot that the layout fills in; the class itself computes nothing.
 */
using GrapeCity.Documents.Rendering;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word.Layout
{
  public class SharedGroupShape : SharedObject
  {
    private DocumentLayoutContext _TextFrameContainer;

    private List<ShapeLayout> _GroupChildren;

    private Fill _ThemeFillInfo;

    private LineStyle2 _ThemeLineInfo;

    private bool _IsExpanded;

    /// <summary>
    /// Both constructors pass ShapeKind.Group, so Kind cannot tell a group apart from a canvas;
    /// only the type of WordShape does.
    /// </summary>
    internal SharedGroupShape(GroupShape shape)
      : base(shape, ShapeKind.Group)
    {
    }

    internal SharedGroupShape(CanvasShape shape)
      : base(shape, ShapeKind.Group)
    {
    }

    internal DocumentLayoutContext Context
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

    /// <summary>
    /// Null until assigned; the constructors never create the list.
    /// </summary>
    internal List<ShapeLayout> Members
    {
      get
      {
        return this._GroupChildren;
      }
      set
      {
        this._GroupChildren = value;
      }
    }

    internal Fill Appearance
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

    internal LineStyle2 Outline2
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

    internal bool IsExpanded
    {
      get
      {
        return this._IsExpanded;
      }
      set
      {
        this._IsExpanded = value;
      }
    }
  }
}
