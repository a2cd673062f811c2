/*
 * Holds one laid-out run of paragraph text, together with the inline and floating object fragments
 * attached to it, and renders it to a GcGraphics. The TextLayout is drawn under a transform that
 * moves it to the fragment's rectangle and rotates it, at the target's resolution, and both the
 * transform and the resolution are restored afterwards. When the page's layout allows structure
 * and the target is PDF graphics, the drawing is wrapped in a marked-content sequence linked to a
 * new "P" structure element. Inline objects are drawn afterwards, and Release frees the child
 * fragments before the base.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.MarkedContent;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Rendering;
using System.Numerics;

namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// Represents a TextFragment on a <see cref="LayoutPage"/>.
  /// </summary>
  public class TextFragment : BlockElement
  {
    private readonly TextLayout _textLayout;

    private readonly ObjectRect _rectText;

    private readonly CellBorders _layoutInfo;

    private readonly Shading2 _line;

    private List<ObjectFragment> _inlines;
    private List<ObjectFragment> _objects;

    private List<ObjectRect> _objectRects;

    private readonly bool _startsLine;

    private bool _isLastInLine;

    private bool _isBreak;

    private bool _isHidden;

    /// <exception cref="ArgumentNullException">Thrown when textLayout is null.</exception>
    internal TextFragment(TextLayout textLayout)
    {
      // The null check must come before ContentRectangle is read on the next line, or a null
      // argument would surface as a NullReferenceException instead.
      _textLayout = textLayout ?? throw new ArgumentNullException(nameof(textLayout));
      _rectText = new ObjectRect(textLayout.ContentRectangle);
    }

    /// <summary>
    /// Copies the layout item's properties. The fields set only here (layout info, tab layout and
    /// the four flags) stay at their defaults when the one-argument constructor is used.
    /// </summary>
    internal TextFragment(TextLayout textLayout, ParagraphLayoutItem item) : this(textLayout)
    {
      _layoutInfo = item.Metrics;
      _line = item.TabLayout;
      // A missing source paragraph gives a null WordParagraph.
      _wordParagraph = item.SourceParagraph?.Paragraph;
      _startsLine = item.IsInTable;
      _isLastInLine = item.IsCollapsed;
      _isBreak = item.HasBreakBefore;
      _isHidden = item.IsSpaced;
    }

    /// <summary>
    /// Returns the <see cref="GrapeCity.Documents.Text.TextLayout"/> object associated with this fragment.
    /// </summary>
    public TextLayout TextLayout => _textLayout;

    private readonly Paragraph _wordParagraph;

    /// <summary>
    /// Gets the <see cref="Paragraph"/> object that this fragment is associated with.
    /// May be null if this is a floating TextBox fragment.
    /// </summary>
    public Paragraph WordParagraph => _wordParagraph;

    /// <summary>
    /// A List of <see cref="ObjectFragment">ObjectFragments</see> representing all objects that are inlined with
    /// the current object.
    /// </summary>
    public List<ObjectFragment> Inlines => _inlines;

    /// <summary>
    /// A List of all the floating <see cref="ObjectFragment">ObjectFragments</see> that are anchored in the current object.
    /// </summary>
    public List<ObjectFragment> Objects => _objects;

    internal ObjectRect ContentRect => _rectText;

    internal CellBorders LayoutInfo => _layoutInfo;

    /// <summary>
    /// These three read widths from _layoutInfo, which only the item constructor assigns.
    /// </summary>
    internal float IsPlain => _layoutInfo.DiagonalWidth;
    internal float StartsNewPage => _layoutInfo.TopWidth;
    internal float EndsNewPage => _layoutInfo.BottomWidth;

    internal Shading2 Line => _line;

    internal bool IsLastInLine
    {
      get { return _isLastInLine; }
      set { _isLastInLine = value; }
    }

    internal bool IsBreak
    {
      get { return _isBreak; }
      set { _isBreak = value; }
    }

    internal bool IsHidden
    {
      get { return _isHidden; }
      set { _isHidden = value; }
    }

    internal List<ObjectRect> ObjectRects
    {
      get { return _objectRects; }
      set { _objectRects = value; }
    }

    internal bool StartsLine => _startsLine;

    /// <summary>
    /// Creates the list on first use with capacity needed. Later calls ignore needed and return the
    /// existing list.
    /// </summary>
    internal List<ObjectFragment> EnsureInlines(int needed)
    {
      var inlines = _inlines;
      if (inlines == null)
      {
        inlines = new List<ObjectFragment>(needed);
        _inlines = inlines;
      }
      return inlines;
    }

    /// <summary>
    /// Follows the same lazy rule as EnsureInlines, applied to the floating objects list.
    /// </summary>
    internal List<ObjectFragment> EnsureObjects(int needed)
    {
      var objects = _objects;
      if (objects == null)
      {
        objects = new List<ObjectFragment>(needed);
        _objects = objects;
      }
      return objects;
    }

    /// <summary>
    /// Releases every child fragment and drops both lists, so Inlines and Objects read null
    /// afterwards and the Ensure methods would build fresh lists. The base is released last.
    /// </summary>
    internal override void Release()
    {
      var inlines = _inlines;
      if (inlines != null)
      {
        for (int i = 0; i < inlines.Count; i++)
        {
          inlines[i].Release();
        }
        _inlines = null;
      }

      var objects = _objects;
      if (objects != null)
      {
        for (int i = 0; i < objects.Count; i++)
        {
          objects[i].Release();
        }
        _objects = null;
      }
      base.Release();
    }

    internal override void Draw(GcGraphics g)
    {
      LayoutRect r = Rect;
      var oldMat = g.Transform;
      // The rotation is multiplied in first, so it turns the fragment about its own origin before
      // the translation to P0 and the previous transform apply. Multiplying by π/180 converts
      // RotationAngle from degrees to radians.
      Matrix3x2 mat = Matrix3x2.CreateTranslation(r.P0X, r.P0Y) * oldMat;
      if (r.RotationAngle != 0)
      {
        mat = Matrix3x2.CreateRotation(r.RotationAngle * 0.017453292f) * mat;
      }

      g.Transform = mat;

      var page = this.Page;
      var wl = page.WordLayout;

      var textLayout = _textLayout;
      // The layout's resolution is switched to the target's for drawing and restored in finally,
      // even if drawing throws.
      float oldRes = textLayout.Resolution;
      textLayout.Resolution = g.Resolution;
      try
      {
        if (wl.PartElement != null && wl.CanAddStructure)
        {
          var pdfgraph = g as EldeRaGraphics;
          // Non-PDF graphics cannot carry tags, so on those targets the text is drawn untagged.
          if (pdfgraph != null)
          {
            var elem = new StructElement("P")
            {
              DefaultPage = wl.CurrentPdfPage
            };
            wl.PartElement.Children.Add(elem);

            // StructureIndex supplies this fragment's marked-content id and is then incremented,
            // so the next tagged fragment gets a distinct id; the content item links the structure
            // element to that id.
            int mcid = wl.StructureIndex;
            pdfgraph.BeginMarkedContent(new TagMcid("P", mcid));
            pdfgraph.DrawTextLayout(textLayout, System.Drawing.PointF.Empty);
            pdfgraph.EndMarkedContent();

            elem.ContentItems.Add(new McidContentItemLink(mcid));
            wl.StructureIndex = mcid + 1;
          }
          else
          {
            g.DrawTextLayout(textLayout, System.Drawing.PointF.Empty);
          }
        }
        else
        {
          g.DrawTextLayout(textLayout, System.Drawing.PointF.Empty);
        }
      }
      finally
      {
        textLayout.Resolution = oldRes;
        g.Transform = oldMat;
      }

      // Inlines are drawn after the transform is restored, so they are placed by their own page
      // rectangles; those without dimension are skipped.
      if (_inlines != null)
      {
        for (int i = 0; i < _inlines.Count; i++)
        {
          var f = _inlines[i];
          if (f.Rect.HasDimension)
            f.Draw(g);
        }
      }
    }
  }
}
