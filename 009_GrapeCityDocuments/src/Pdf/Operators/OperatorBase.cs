using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Base class of the operators of a content stream, as read from a page or a form XObject.
  /// An operator writes back as its operands followed by its name.
  /// </summary>
  public abstract class OperatorBase
  {
    /// <summary>
    /// Gets the name of the operator as it stands in the content stream (Tj, cm, Do...).
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Gets a short description of the operator and its operands.
    /// </summary>
    public virtual string Desc => Name;

    /// <summary>
    /// Returns true when the other operator is of the same kind; the subclasses compare their
    /// operands too.
    /// </summary>
    public virtual bool IsSame(OperatorBase other)
    {
      return other != null && other.GetType() == GetType() && other.Name == Name;
    }

    /// <summary>
    /// Writes the operands of the operator; operators without operands write nothing.
    /// </summary>
    internal virtual void WriteOperands(ContentWriter wr)
    {
    }

    /// <summary>
    /// Writes the whole operator: its operands, then its name. An inline image, which is not
    /// written as operands and a name (BI ... ID data EI), overrides it.
    /// </summary>
    internal virtual void WriteInlineImage(ContentWriter wr)
    {
      WriteOperands(wr);
      wr.WriteOperator(Name);
    }

    /// <summary>
    /// Writes the operator to a content stream, on a line of its own.
    /// </summary>
    internal void StoreOp(ContentWriter wr)
    {
      wr.StartNewLine();
      WriteInlineImage(wr);
    }

    /// <inheritdoc />
    public override string ToString() => Desc;
  }

  /// <summary>
  /// An operator that paints something on the page (text, an image, a form, a shading).
  /// </summary>
  public interface IVisualOperator
  {
    /// <summary>
    /// Gets the bounds of what the operator paints, in page coordinates, or null when they are
    /// not known.
    /// </summary>
    RectangleF? GetBounds();
  }
}
