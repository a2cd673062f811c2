/*
 * Defines the token kinds that make up a parsed expression, each a subclass of ExpressionToken
 * carrying its payload behind a plain get/set property. Consumers tell tokens apart by their
 * runtime type and then read the payload. No token checks or computes anything, and an unset
 * payload keeps its default value: null, zero or false.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  /// <summary>
  /// Carries two untyped values; nothing here limits their types or requires either to be non-null.
  /// </summary>
  internal class ObjectPairToken : ExpressionToken
  {
    public object First;

    public object Second;
  }

  /// <summary>
  /// Holds a cell reference, null until a caller sets it.
  /// </summary>
  internal class NameToken : ExpressionToken
  {
    private CellReference reference;

    public CellReference Reference
    {
      get
      {
        return this.reference;
      }
      set
      {
        this.reference = value;
      }
    }
  }

  /// <summary>
  /// Stores an ExpansionDirection under the name Function; until set it is the enum's zero value.
  /// </summary>
  internal class FunctionToken : ExpressionToken
  {
    private ExpansionDirection function;

    public ExpansionDirection Function
    {
      get
      {
        return this.function;
      }
      set
      {
        this.function = value;
      }
    }
  }

  /// <summary>
  /// Stores a GroupMode exposed as Operator, with no check on which members are allowed.
  /// </summary>
  internal class OperatorToken : ExpressionToken
  {
    private GroupMode op;

    public GroupMode Operator
    {
      get
      {
        return this.op;
      }
      set
      {
        this.op = value;
      }
    }
  }

  /// <summary>
  /// Pairs a SortOrder2 callee with a list of argument tuples, each made of a cell reference, a
  /// SortOrder2 and an object array.
  /// </summary>
  internal class ArrayToken : ExpressionToken
  {
    private SortOrder2 callee;

    public SortOrder2 Callee
    {
      get
      {
        return this.callee;
      }
      set
      {
        this.callee = value;
      }
    }

    /// <summary>
    /// Stays null until assigned; the setter keeps the caller's list itself, so later edits to that
    /// list show through this token.
    /// </summary>
    private System.Collections.Generic.List<(CellReference, SortOrder2, object[])> arguments;

    public System.Collections.Generic.List<(CellReference, SortOrder2, object[])> Arguments
    {
      get
      {
        return this.arguments;
      }
      set
      {
        this.arguments = value;
      }
    }
  }

  /// <summary>
  /// Keeps a FillMode as its error code, defaulting to the enum's zero value.
  /// </summary>
  internal class ErrorToken : ExpressionToken
  {
    private FillMode errorCode;

    public FillMode ErrorCode
    {
      get
      {
        return this.errorCode;
      }
      set
      {
        this.errorCode = value;
      }
    }
  }

  /// <summary>
  /// Holds the cell reference the sheet reference points to, null until set.
  /// </summary>
  internal class SheetRefToken : ExpressionToken
  {
    private CellReference target;

    public CellReference Target
    {
      get
      {
        return this.target;
      }
      set
      {
        this.target = value;
      }
    }
  }

  /// <summary>
  /// Holds an untyped value that may be null or of any type.
  /// </summary>
  internal class ValueToken : ExpressionToken
  {
    private object content;

    public object Content
    {
      get
      {
        return this.content;
      }
      set
      {
        this.content = value;
      }
    }
  }

  /// <summary>
  /// Holds an int index that starts at 0; no range is enforced.
  /// </summary>
  internal class IntegerToken : ExpressionToken
  {
    private int index;

    public int Index
    {
      get
      {
        return this.index;
      }
      set
      {
        this.index = value;
      }
    }
  }

  /// <summary>
  /// Stores a PlacementMode as its range payload.
  /// </summary>
  internal class RangeToken : ExpressionToken
  {
    private PlacementMode range;

    public PlacementMode Range
    {
      get
      {
        return this.range;
      }
      set
      {
        this.range = value;
      }
    }
  }

  /// <summary>
  /// Stores a NoRepeatAction as its structure payload.
  /// </summary>
  internal class StructureToken : ExpressionToken
  {
    private NoRepeatAction structure;

    public NoRepeatAction Structure
    {
      get
      {
        return this.structure;
      }
      set
      {
        this.structure = value;
      }
    }
  }

  /// <summary>
  /// Holds a cell reference for the table, null until set.
  /// </summary>
  internal class TableToken : ExpressionToken
  {
    private CellReference table;

    public CellReference Table
    {
      get
      {
        return this.table;
      }
      set
      {
        this.table = value;
      }
    }
  }

  /// <summary>
  /// Carries one boolean that is false until set.
  /// </summary>
  internal class FlagToken : ExpressionToken
  {
    private bool flag;

    public bool Flag
    {
      get
      {
        return this.flag;
      }
      set
      {
        this.flag = value;
      }
    }
  }

  /// <summary>
  /// Token holding an DirectionKind prefix.
  /// </summary>
  internal class PrefixToken : ExpressionToken
  {
    private DirectionKind prefix;

    public DirectionKind Prefix
    {
      get
      {
        return this.prefix;
      }
      set
      {
        this.prefix = value;
      }
    }
  }

  /// <summary>
  /// Holds a single cell reference, null until set.
  /// </summary>
  internal class CellToken : ExpressionToken
  {
    private CellReference cellRef;

    public CellReference CellRef
    {
      get
      {
        return this.cellRef;
      }
      set
      {
        this.cellRef = value;
      }
    }
  }

  /// <summary>
  /// Records whether the token is negated, false by default.
  /// </summary>
  internal class NegationToken : ExpressionToken
  {
    private bool isNegated;

    public bool IsNegated
    {
      get
      {
        return this.isNegated;
      }
      set
      {
        this.isNegated = value;
      }
    }
  }

  /// <summary>
  /// Carries no data; the token's type alone is its meaning.
  /// </summary>
  internal class MissingToken : ExpressionToken
  {
  }

  /// <summary>
  /// Stores a double as given, with no check for NaN or infinity.
  /// </summary>
  internal class NumberToken : ExpressionToken
  {
    private double number;

    public double Number
    {
      get
      {
        return this.number;
      }
      set
      {
        this.number = value;
      }
    }
  }

  /// <summary>
  /// Stores the percent exactly as set; nothing here scales it or checks its range.
  /// </summary>
  internal class PercentToken : ExpressionToken
  {
    private double percent;

    public double Percent
    {
      get
      {
        return this.percent;
      }
      set
      {
        this.percent = value;
      }
    }
  }

  /// <summary>
  /// Holds a boolean literal, false until set.
  /// </summary>
  internal class LogicalToken : ExpressionToken
  {
    private bool logical;

    public bool Logical
    {
      get
      {
        return this.logical;
      }
      set
      {
        this.logical = value;
      }
    }
  }

  /// <summary>
  /// Holds the text literal, which may be null or empty.
  /// </summary>
  internal class TextToken : ExpressionToken
  {
    private string literal;

    public string Literal
    {
      get
      {
        return this.literal;
      }
      set
      {
        this.literal = value;
      }
    }
  }

  /// <summary>
  /// Carries Start and End criteria; nothing here checks that one comes before the other or that
  /// either is set.
  /// </summary>
  internal class RangeBoundsToken : ExpressionToken
  {
    private Criteria start;

    public Criteria Start
    {
      get
      {
        return this.start;
      }
      set
      {
        this.start = value;
      }
    }

    private Criteria end;

    public Criteria End
    {
      get
      {
        return this.end;
      }
      set
      {
        this.end = value;
      }
    }
  }
}
