using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// The operators of a content stream, in the order they run. Operators of form XObjects are
  /// held by their <see cref="DoFormXObject"/> operator.
  /// </summary>
  public class OperatorList : List<OperatorBase>
  {
    /// <summary>
    /// Reads the operators of content (see <see cref="OperatorListBuilder"/>); without readForms
    /// the Do operators of forms are kept without the forms' operators.
    /// </summary>
    internal static OperatorList b(ContentSource content, System.Numerics.Matrix3x2 matrix, GrapeCity.Documents.Fonts.PageResources resources, RenderOptions options, GrapeCity.Documents.Pdf.Layers.ViewState viewState, bool readForms)
      => OperatorListBuilder.Build(content, matrix, resources, options, viewState, readForms);

    /// <summary>
    /// Calls the visitor for each operator, in order, going into the operators of form
    /// XObjects after their Do operator. The position passed tells the level and index of each
    /// operator. Returns true (and stops) as soon as the visitor returns true.
    /// </summary>
    public static bool Enumerate(OperatorList operators, Func<PdfOperatorPosition, OperatorBase, bool> visitor)
    {
      if (operators == null)
        return false;
      var pos = PdfOperatorPosition.Create();
      return Enumerate(operators, ref pos, visitor);
    }

    static bool Enumerate(OperatorList operators, ref PdfOperatorPosition pos, Func<PdfOperatorPosition, OperatorBase, bool> visitor)
    {
      for (int i = 0; i < operators.Count; i++)
      {
        pos.Index[pos.Index.Length - 1] = i;
        var op = operators[i];
        if (visitor(pos.Clone(), op))
          return true;
        if (op is DoFormXObject dfx && dfx.Operators != null && dfx.Operators.Count > 0)
        {
          pos.Push();
          bool stop = Enumerate(dfx.Operators, ref pos, visitor);
          pos.Pop();
          if (stop)
            return true;
        }
      }
      return false;
    }
  }
}
