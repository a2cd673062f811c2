/*
 * Bundles an expression's source text and label with its result type, array context, precedence
 * and token list. All of these are plain settable state, with no checks and no links between them.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Template
{
  internal class ParsedExpression
  {
    public string Text;

    public string Label;

    private Expression2 resultType;

    public Expression2 ResultType
    {
      get
      {
        return this.resultType;
      }
      set
      {
        this.resultType = value;
      }
    }

    private FormulaArrayContext context;

    public FormulaArrayContext Context
    {
      get
      {
        return this.context;
      }
      set
      {
        this.context = value;
      }
    }

    private int precedence;

    public int Precedence
    {
      get
      {
        return this.precedence;
      }
      set
      {
        this.precedence = value;
      }
    }

    /// <summary>
    /// The setter stores the caller's list instance rather than a copy, and the list is null until
    /// assigned.
    /// </summary>
    private System.Collections.Generic.IList<ExpressionToken> tokens;

    public System.Collections.Generic.IList<ExpressionToken> Tokens
    {
      get
      {
        return tokens;
      }
      set
      {
        tokens = value;
      }
    }
  }
}
