using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using Font = GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// An operator that the operator model keeps as it was read: its name and operands (q, Q, cm,
  /// BT, ET, Td, path construction, ...).
  /// </summary>
  public class GenericOperator : OperatorBase
  {
    private readonly string m_Name;

    /// <summary>Gets the operands of the operator, in the order they were read.</summary>
    public readonly IPdfObject[] Operands;

    internal GenericOperator(string name, IPdfObject[] operands)
    {
      m_Name = name;
      Operands = operands ?? Array.Empty<IPdfObject>();
    }

    /// <inheritdoc />
    public override string Name => m_Name;

    internal override void WriteOperands(ContentWriter wr)
    {
      foreach (var o in Operands)
        wr.Write(o);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (!base.IsSame(other) || !(other is GenericOperator g) || g.Operands.Length != Operands.Length)
        return false;
      for (int i = 0; i < Operands.Length; i++)
        if (!Equals(Operands[i], g.Operands[i]) && Operands[i]?.ToString() != g.Operands[i]?.ToString())
          return false;
      return true;
    }
  }

  /// <summary>
  /// An operator with one number operand (Tc, Tw, w, M, ...).
  /// </summary>
  public abstract class SetNumberOperator : OperatorBase
  {
    internal readonly float Value;

    internal SetNumberOperator(float value)
    {
      Value = value;
    }

    internal override void WriteOperands(ContentWriter wr) => wr.WriteFloat(Value);

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other) => base.IsSame(other) && other is SetNumberOperator n && n.Value == Value;
  }

  /// <summary>Tc: sets the character spacing.</summary>
  public class SetCharacterSpacing : SetNumberOperator
  {
    internal SetCharacterSpacing(float charSpace) : base(charSpace) { }
    /// <inheritdoc />
    public override string Name => "Tc";
  }

  /// <summary>Tw: sets the word spacing.</summary>
  public class SetWordSpacing : SetNumberOperator
  {
    internal SetWordSpacing(float wordSpace) : base(wordSpace) { }
    /// <inheritdoc />
    public override string Name => "Tw";
  }

  /// <summary>w: sets the line width.</summary>
  public class SetLineWidth : SetNumberOperator
  {
    internal SetLineWidth(float width) : base(width) { }
    /// <inheritdoc />
    public override string Name => "w";
  }

  /// <summary>M: sets the miter limit.</summary>
  public class SetMiterLimit : SetNumberOperator
  {
    internal SetMiterLimit(float limit) : base(limit) { }
    /// <inheritdoc />
    public override string Name => "M";
  }

  /// <summary>J: sets the line cap style (0 butt, 1 round, 2 projecting square).</summary>
  public class SetLineCapStyle : SetNumberOperator
  {
    internal SetLineCapStyle(LineCapStyle style) : base((int)style) { }
    /// <inheritdoc />
    public override string Name => "J";
    internal override void WriteOperands(ContentWriter wr) => wr.WriteInt((int)Value);
  }

  /// <summary>j: sets the line join style (0 miter, 1 round, 2 bevel).</summary>
  public class SetLineJoinStyle : SetNumberOperator
  {
    internal SetLineJoinStyle(LineJoinStyle style) : base((int)style) { }
    /// <inheritdoc />
    public override string Name => "j";
    internal override void WriteOperands(ContentWriter wr) => wr.WriteInt((int)Value);
  }

  /// <summary>Tr: sets the text rendering mode.</summary>
  public class SetTextRenderingMode : SetNumberOperator
  {
    internal SetTextRenderingMode(int mode) : base(mode) { }
    /// <inheritdoc />
    public override string Name => "Tr";
    internal override void WriteOperands(ContentWriter wr) => wr.WriteInt((int)Value);
  }

  /// <summary>d: sets the dash pattern (the array of dash and gap lengths, and the phase).</summary>
  public class SetLineDashPattern : OperatorBase
  {
    internal readonly float Phase;
    internal readonly float[] Pattern;

    internal SetLineDashPattern(float phase, float[] pattern)
    {
      Phase = phase;
      Pattern = pattern ?? Array.Empty<float>();
    }

    /// <inheritdoc />
    public override string Name => "d";

    internal override void WriteOperands(ContentWriter wr)
    {
      var array = new PdfArray();
      foreach (var v in Pattern)
        array.Add(new PdfNumber(v));
      wr.Write(array);
      wr.WriteFloat(Phase);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other) => base.IsSame(other) && other is SetLineDashPattern d && d.Phase == Phase && d.Pattern.AsSpan().SequenceEqual(Pattern);
  }

  /// <summary>T*: moves to the start of the next line (by the leading).</summary>
  public class MoveToStartNextLine : OperatorBase
  {
    /// <summary>The operator (it has no operands, so one serves everywhere).</summary>
    public static readonly MoveToStartNextLine Instance = new MoveToStartNextLine();

    internal MoveToStartNextLine()
    {
    }

    /// <inheritdoc />
    public override string Name => "T*";
  }

  /// <summary>Tm: sets the text matrix and the text line matrix.</summary>
  public class SetTextMatrix : OperatorBase
  {
    /// <summary>Gets or sets the matrix.</summary>
    public Matrix3x2 Matrix;

    internal SetTextMatrix(Matrix3x2 matrix)
    {
      Matrix = matrix;
    }

    /// <inheritdoc />
    public override string Name => "Tm";

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteFloat(Matrix.M11);
      wr.WriteFloat(Matrix.M12);
      wr.WriteFloat(Matrix.M21);
      wr.WriteFloat(Matrix.M22);
      wr.WriteFloat(Matrix.M31);
      wr.WriteFloat(Matrix.M32);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other) => base.IsSame(other) && other is SetTextMatrix m && m.Matrix == Matrix;
  }

  /// <summary>Tf: sets the font (by its resource name) and the font size.</summary>
  public class SetTextFontAndSize : OperatorBase
  {
    internal readonly Font Font;
    /// <summary>Gets the resource name of the font.</summary>
    public readonly PdfName FontName;
    /// <summary>Gets the font size.</summary>
    public readonly float FontSize;

    internal SetTextFontAndSize(Font font, PdfName fontName, float fontSize)
    {
      Font = font;
      FontName = fontName;
      FontSize = fontSize;
    }

    /// <inheritdoc />
    public override string Name => "Tf";

    /// <inheritdoc />
    public override string Desc => string.Format("Set font [{0}] size [{1}]", FontName, FontSize);

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteName(FontName);
      wr.WriteFloat(FontSize);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other) => base.IsSame(other) && other is SetTextFontAndSize f && f.FontName == FontName && f.FontSize == FontSize;
  }

  /// <summary>gs: applies the graphics state parameters of an ExtGState resource.</summary>
  public class SetGraphicsState : OperatorBase
  {
    /// <summary>Gets the resource name of the parameters.</summary>
    public readonly PdfName StateName;
    /// <summary>Gets the parameters; null when the resources do not hold them.</summary>
    public readonly ColorValue State;

    internal SetGraphicsState(PdfName name, ColorValue state)
    {
      StateName = name;
      State = state;
    }

    /// <inheritdoc />
    public override string Name => "gs";

    internal override void WriteOperands(ContentWriter wr) => wr.WriteName(StateName);

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other) => base.IsSame(other) && other is SetGraphicsState g && g.StateName == StateName;
  }

  /// <summary>
  /// A path painting or clipping operator (S, s, f, F, f*, B, B*, b, b*, n, W, W*) with the path
  /// it ends, in user space, and the graphics state it ran in.
  /// </summary>
  public class PathOperator : OperatorBase, IVisualOperator
  {
    private readonly string m_Name;
    /// <summary>The path, in the user space of <see cref="GraphicsState"/>.</summary>
    internal readonly ContentProcessor.PathBuilder Path;
    internal readonly ContentProcessor.GraphicsContext GraphicsState;
    /// <summary>False when the path was written already, with the W or W* before this operator.</summary>
    internal bool WritesPath = true;

    internal PathOperator(string name, ContentProcessor.PathBuilder path, ContentProcessor.GraphicsContext state)
    {
      m_Name = name;
      Path = path;
      GraphicsState = state;
    }

    /// <inheritdoc />
    public override string Name => m_Name;

    /// <summary>
    /// Writes the path construction operators (m, l, c, h, in user space) before the painting
    /// operator itself.
    /// </summary>
    internal override void WriteInlineImage(ContentWriter wr)
    {
      if (Path != null && WritesPath)
      {
        foreach (var sub in Path.SubPaths)
        {
          wr.WriteFloat(sub.StartX);
          wr.WriteFloat(sub.StartY);
          wr.WriteOperator("m");
          foreach (var cmd in sub.Commands)
          {
            if (cmd is ContentProcessor.LineCommand l)
            {
              wr.WriteFloat(l.X);
              wr.WriteFloat(l.Y);
              wr.WriteOperator("l");
            }
            else if (cmd is ContentProcessor.CurveCommand c)
            {
              wr.WriteFloat(c.X1); wr.WriteFloat(c.Y1);
              wr.WriteFloat(c.X2); wr.WriteFloat(c.Y2);
              wr.WriteFloat(c.X3); wr.WriteFloat(c.Y3);
              wr.WriteOperator("c");
            }
          }
          if (sub.Closed)
            wr.WriteOperator("h");
          wr.StartNewLine();
        }
      }
      wr.WriteOperator(m_Name);
    }

    /// <inheritdoc />
    public RectangleF? GetBounds()
    {
      if (Path == null || Path.SubPaths.Count == 0)
        return null;
      var m = GraphicsState?.an ?? Matrix3x2.Identity;
      float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
      void Add(float x, float y)
      {
        var p = Vector2.Transform(new Vector2(x, y), m);
        x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y);
        x1 = Math.Max(x1, p.X); y1 = Math.Max(y1, p.Y);
      }
      foreach (var sub in Path.SubPaths)
      {
        Add(sub.StartX, sub.StartY);
        foreach (var cmd in sub.Commands)
        {
          if (cmd is ContentProcessor.LineCommand l)
            Add(l.X, l.Y);
          else if (cmd is ContentProcessor.CurveCommand c)
          {
            Add(c.X1, c.Y1); Add(c.X2, c.Y2); Add(c.X3, c.Y3);
          }
        }
      }
      return RectangleF.FromLTRB(x0, y0, x1, y1);
    }
  }

  /// <summary>BMC: begins marked content with a tag.</summary>
  public class BeginMarkedContent : OperatorBase
  {
    /// <summary>Gets the tag.</summary>
    public readonly PdfName Tag;

    internal BeginMarkedContent(PdfName tag)
    {
      Tag = tag;
    }

    /// <inheritdoc />
    public override string Name => "BMC";

    internal override void WriteOperands(ContentWriter wr) => wr.WriteName(Tag);
  }

  /// <summary>
  /// BDC: begins marked content with a tag and a property list (inline, or named in the
  /// Properties resources).
  /// </summary>
  public class BeginMarkedContentWithParams : OperatorBase
  {
    /// <summary>Gets the tag.</summary>
    public readonly PdfName Tag;
    /// <summary>Gets the property list; null when it is not found.</summary>
    public readonly IPdfDict Dict;
    /// <summary>Gets the resource name of the property list; null when it stands inline.</summary>
    public readonly PdfName PropertiesName;
    /// <summary>Gets the operators between this operator and its EMC (they stand in the list of the content too).</summary>
    public OperatorList Operators { get; } = new OperatorList();

    internal BeginMarkedContentWithParams(PdfName tag, IPdfDict dict, PdfName propertiesName)
    {
      Tag = tag;
      Dict = dict;
      PropertiesName = propertiesName;
    }

    /// <inheritdoc />
    public override string Name => "BDC";

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteName(Tag);
      if (PropertiesName != null)
        wr.WriteName(PropertiesName);
      else
        wr.Write((IPdfObject)Dict ?? new PdfDict());
    }
  }

  /// <summary>
  /// BDC with the tag OC: begins the content of an optional content group (a layer), with
  /// whether the view showed it when the content was read.
  /// </summary>
  public class BeginLayer : BeginMarkedContentWithParams
  {
    /// <summary>Gets the optional content group or membership dictionary.</summary>
    public readonly Layers.OptionalContentIdentifier Layer;
    /// <summary>Gets whether the layer is shown.</summary>
    public readonly bool Active;

    internal BeginLayer(PdfName tag, IPdfDict dict, PdfName propertiesName, Layers.OptionalContentIdentifier layer, bool active)
      : base(tag, dict, propertiesName)
    {
      Layer = layer;
      Active = active;
    }
  }

  /// <summary>EMC: ends marked content.</summary>
  public class EndMarkedContent : OperatorBase
  {
    /// <inheritdoc />
    public override string Name => "EMC";
  }

  /// <summary>
  /// An operator that paints an image: the image, and the matrices that place its unit square.
  /// </summary>
  public interface IImageOperator
  {
    /// <summary>Gets the image.</summary>
    Graphics.Images.PdfImageBase Image { get; }
    /// <summary>Gets the current transformation matrix (to the page) the image is painted with.</summary>
    Matrix3x2 Matrix { get; }
    /// <summary>Gets the matrix relative to the content stream the operator stands in.</summary>
    Matrix3x2 Transform { get; }
  }

  /// <summary>Do on an image XObject.</summary>
  public class DoImage : DoXObject, IImageOperator
  {
    internal readonly Graphics.Images.PdfImageBase i;

    internal DoImage(PdfName name, ContentProcessor.GraphicsContext state, PageResources resources, Graphics.Images.PdfImageBase image)
      : base(name, state, resources)
    {
      i = image;
    }

    /// <summary>Gets the image.</summary>
    public Graphics.Images.PdfImageBase Image => i;

    Matrix3x2 IImageOperator.Transform => GraphicsState.RelativeCtm;

    /// <inheritdoc />
    public override void GetBoundsEx(out Quadrilateral bounds)
    {
      bounds = Matrix3x2.Multiply(ContentProcessor.r, Matrix).Transform(new RectangleF(0, 0, 1, 1));
    }

    /// <summary>Gets the bounds of the image in the space of the content stream it stands in.</summary>
    public Quadrilateral GetContentStreamBoundsEx()
    {
      return Matrix3x2.Multiply(ContentProcessor.r, GraphicsState.RelativeCtm).Transform(new RectangleF(0, 0, 1, 1));
    }

    /// <inheritdoc />
    public override string Desc => string.Format("Draw image [{0}]", XObjectName);
  }

  /// <summary>
  /// An image painted by a form XObject whose whole content is that image: the Do of the form,
  /// seen as an image with the form's matrix applied.
  /// </summary>
  public class DoImageWrapper : DoXObject, IImageOperator
  {
    /// <summary>Gets the form XObject.</summary>
    public readonly FormXObject FormXObject;

    /// <summary>The image the form paints.</summary>
    internal readonly DoImage Inner;

    internal DoImageWrapper(PdfName name, ContentProcessor.GraphicsContext state, PageResources resources, FormXObject form, DoImage inner)
      : base(name, state, resources)
    {
      FormXObject = form;
      Inner = inner;
    }

    /// <summary>Gets the image.</summary>
    public Graphics.Images.PdfImageBase Image => Inner.Image;

    /// <summary>Gets the state the image is painted with (inside the form).</summary>
    internal new ContentProcessor.GraphicsContext GraphicsState => Inner.GraphicsState;

    Matrix3x2 IImageOperator.Matrix => Inner.Matrix;

    Matrix3x2 IImageOperator.Transform => ((IImageOperator)Inner).Transform;

    /// <inheritdoc />
    public override void GetBoundsEx(out Quadrilateral bounds) => Inner.GetBoundsEx(out bounds);
  }
}
