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
    /// <summary>
    /// Finds the operator at a position: the list that holds it (the page's, or the operators of
    /// the form XObjects its index goes into) and its index there; false when the position is
    /// outside the lists.
    /// </summary>
    public bool GetOperator(PdfOperatorPosition position, out OperatorList list, out int index)
    {
      return FindOperatorWithResources(position, null, out list, out index, out _);
    }

    /// <summary>
    /// Finds the operator at a position as <see cref="GetOperator"/> does, with the resources in
    /// force there: pageResources on the page's level, inside a form its own resources (else
    /// those around it).
    /// </summary>
    internal bool FindOperatorWithResources(PdfOperatorPosition position, GrapeCity.Documents.Fonts.PageResources pageResources, out OperatorList list, out int index, out GrapeCity.Documents.Fonts.PageResources resources)
    {
      list = this;
      index = -1;
      resources = pageResources;
      var path = position.Index;
      if (path == null || path.Length == 0)
        return false;
      for (int level = 0; level < path.Length; level++)
      {
        int i = path[level];
        if (i < 0 || i >= list.Count)
          return false;
        if (level == path.Length - 1)
        {
          index = i;
          return true;
        }
        if (!(list[i] is DoFormXObject form) || form.Operators == null)
          return false;
        resources = form.FormXObject?.InternalResources ?? resources;
        list = form.Operators;
      }
      return false;
    }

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
