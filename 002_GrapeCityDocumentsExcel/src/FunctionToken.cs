/*
 * Formula node that is either an operator applied to its arguments (Op set) or a named function
 * call. One constructor derives ValueType from the operator. The other normalises a function name
 * by dropping its leading prefixes. Write chooses its output from formula.Alignment: the Invalid
 * mode gives display forms such as a trailing '#' or a leading '@', and File mode adds "_xlws."
 * and "_xlfn." prefixes. The private helpers and the TokenWriterExtensions methods emit operands,
 * arguments and array rows, and each one recurses through Write.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal partial class FunctionToken : FormulaToken
	{
		private OperatorCode op;
		private int sheetIndex;
		private string functionName;
		/// <summary>
		/// Public field, copied by Clone and consulted by IsArrayLike.
		/// </summary>
		public ArrayKind ArrayMode;
		private LookupResultMode signature;
		private bool isOperatorNode;
		private ReferenceAxis context;
		private IFunctionInvoker attributes;
		/// <summary>
		/// Set only by the named constructor; Clone passes it back through that constructor.
		/// </summary>
		private int paramCount;
		public OperatorCode Op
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
		public int SheetIndex
		{
			get
			{
				return this.sheetIndex;
			}
			set
			{
				this.sheetIndex = value;
			}
		}
		public string FunctionName
		{
			get
			{
				return this.functionName;
			}
			set
			{
				this.functionName = value;
			}
		}
		public LookupResultMode Signature
		{
			get
			{
				return this.signature;
			}
			set
			{
				this.signature = value;
			}
		}
		public bool IsOperatorNode
		{
			get
			{
				return this.isOperatorNode;
			}
			set
			{
				this.isOperatorNode = value;
			}
		}
		public ReferenceAxis Context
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
		public IFunctionInvoker Attributes
		{
			get
			{
				return this.attributes;
			}
			set
			{
				this.attributes = value;
			}
		}
		public int ParamCount
		{
			get
			{
				return this.paramCount;
			}
			private set
			{
				this.paramCount = value;
			}
		}
		public bool HasOperator
		{
			get
			{
				return this.Op != OperatorCode.None;
			}
		}
		/// <summary>
		/// With no Attributes the call counts as array-like. For names that FontMetrics classes as
		/// lambda or let, the last argument (the body) decides. ArrayKind.Single falls back to the
		/// ValueType rule of the base class. Any other mode is array-like for a single-value type,
		/// or for a signature other than None combined with StrongArray.
		/// </summary>
		public override bool IsArrayLike(bool includeReferences, bool includeSingleCell)
		{
			bool flag = !includeSingleCell && this.IsSingleCell;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = this.Attributes == null;
				if (flag2)
				{
					result = true;
				}
				else
				{
					bool flag3 = FontMetrics.IsLambdaFunction(this.FunctionName);
					if (flag3)
					{
						// Needs at least one argument; with an empty list the index is -1 and List
						// throws.
						result = this.Arguments[this.Arguments.Count - 1].IsArrayLike(includeReferences, includeSingleCell);
						return result;
					}
					bool flag4 = FontMetrics.IsLetFunction(this.FunctionName);
					if (flag4)
					{
						result = this.Arguments[this.Arguments.Count - 1].IsArrayLike(includeReferences, includeSingleCell);
					}
					else if (this.ArrayMode == ArrayKind.Single)
					{
						result = base.IsArrayLike(includeReferences, includeSingleCell);
					}
					else
					{
						result = (ValueKindExtensions.IsSingleValue(this.ValueType) || (this.Signature != LookupResultMode.None && this.ArrayMode == ArrayKind.StrongArray));
					}
				}
			}
			return result;
		}
		/// <summary>
		/// An operator at position p spans p to p+1.
		/// </summary>
		public FunctionToken(OperatorCode op, int position) : this(op, position, position + 1)
		{
		}
		public FunctionToken(OperatorCode op, int start, int end) : base(start, end)
		{
			this.Op = op;
			// Operators outside these groups, such as None, keep the default ValueType.
			switch (this.Op)
			{
			case OperatorCode.Add:
			case OperatorCode.Sub:
			case OperatorCode.Mul:
			case OperatorCode.Div:
			case OperatorCode.Exp:
			case OperatorCode.Per:
				this.ValueType = ValueTypes.Number;
				break;
			case OperatorCode.Concat:
				this.ValueType = ValueTypes.Text;
				break;
			case OperatorCode.Range:
			case OperatorCode.Union:
			case OperatorCode.Intersect:
			case OperatorCode.DynamicRange:
			case OperatorCode.Single:
				this.ValueType = ValueTypes.Value;
				break;
			case OperatorCode.EqualTo:
			case OperatorCode.NotEqualTo:
			case OperatorCode.LessThan:
			case OperatorCode.LessThanOrEqualTo:
			case OperatorCode.GreaterThan:
			case OperatorCode.GreaterThanOrEqualTo:
				this.ValueType = ValueTypes.Logical;
				break;
			}
		}
		/// <summary>
		/// Each prefix is checked once, in this order, and removed by its 6 characters.
		/// "_xlfn._xlws.FILTER" becomes "FILTER", but "_xlws._xlfn.X" becomes "_xlfn.X" because the
		/// "_xlfn." check has already run. A null name leaves FunctionName null.
		/// </summary>
		public FunctionToken(int start, int end, int paramCount, string name) : base(start, end)
		{
			bool flag = name != null;
			if (flag)
			{
				bool flag2 = name.StartsWith("_xlfn.", StringComparison.Ordinal);
				if (flag2)
				{
					name = name.Substring(6);
				}
				bool flag3 = name.StartsWith("_xlws.", StringComparison.Ordinal);
				if (flag3)
				{
					name = name.Substring(6);
				}
				bool flag4 = name.StartsWith("_xlpm.", StringComparison.Ordinal);
				if (flag4)
				{
					name = name.Substring(6);
				}
				this.FunctionName = name;
			}
			this.ParamCount = paramCount;
		}
		/// <summary>
		/// Clone goes through the name constructor, so Op is set by the initializer and ValueType
		/// is not derived from it; Duplicate copies ValueType, the flags and the arguments
		/// afterwards.
		/// </summary>
		public override FormulaToken Clone()
		{
			return new FunctionToken((int)this.StartPosition, (int)this.EndPosition, this.ParamCount, this.FunctionName)
			{
				Op = this.Op,
				SheetIndex = this.SheetIndex,
				NeedsPrefix = base.NeedsPrefix,
				IsOperatorNode = this.IsOperatorNode,
				ArrayMode = this.ArrayMode,
				Signature = this.Signature,
				Context = this.Context,
				Attributes = this.Attributes
			};
		}
		/// <summary>
		/// An operator node writes Arguments[0], then the symbol, then Arguments[1] if there is
		/// one. A one-argument operator therefore comes out postfix, as in "A1%". Arguments[0] must
		/// exist.
		/// </summary>
		public override void Write(FormulaWriter writer, ParsedFormula formula)
		{
			bool flag = this.Op != OperatorCode.None;
			if (flag)
			{
				FunctionToken.WriteOperand(writer, formula, this.Arguments[0]);
				FunctionToken.WriteOperator(writer, this.Op);
				bool flag2 = this.Arguments.Count > 1;
				if (flag2)
				{
					FunctionToken.WriteOperand(writer, formula, this.Arguments[1]);
				}
			}
			else
			{
				// In the Invalid mode ANCHORARRAY is shown as its argument followed by '#', with
				// no parentheses.
				bool flag3 = this.FunctionName == "ANCHORARRAY" && formula.Alignment == OutputFormat.Invalid;
				if (flag3)
				{
					this.Arguments[0].Write(writer, formula);
					writer.Append("#");
				}
				else
				{
					bool flag4 = this.FunctionName == "SINGLE" && formula.Alignment == OutputFormat.Invalid;
					if (flag4)
					{
						writer.Append("@");
						this.Arguments[0].Write(writer, formula);
					}
					else
					{
						// In the Invalid mode these set formula.IsVisible and formula.IsBold while
						// their argument is written. _TRO_ALL sets both, _TRO_LEADING only
						// IsVisible, and _TRO_TRAILING only IsBold. Both flags are then reset to
						// false, not to their earlier values. In any other mode they are written
						// as ordinary calls.
						bool flag5 = this.FunctionName == "_TRO_ALL" || this.FunctionName == "_TRO_TRAILING" || this.FunctionName == "_TRO_LEADING";
						if (flag5)
						{
							bool flag6 = formula.Alignment == OutputFormat.Invalid;
							if (flag6)
							{
								formula.IsVisible = (this.FunctionName == "_TRO_ALL" || this.FunctionName == "_TRO_LEADING");
								formula.IsBold = (this.FunctionName == "_TRO_ALL" || this.FunctionName == "_TRO_TRAILING");
								this.Arguments[0].Write(writer, formula);
								formula.IsVisible = false;
								formula.IsBold = false;
								return;
							}
						}
						// A sheet index of 2 gives the prefix "[2]!" ahead of the name.
						bool flag7 = this.SheetIndex > 0;
						if (flag7)
						{
							writer.Append("[" + this.SheetIndex.ToString() + "]!");
						}
						string text = this.FunctionName;
						// "_xlws." is added first, so the KnownFunctions lookup for FILTER is done
						// on "_xlws.FILTER". If that lookup succeeds the result is
						// "_xlfn._xlws.FILTER".
						bool flag8 = formula.Alignment == OutputFormat.File;
						if (flag8)
						{
							bool flag9 = this.FunctionName == "FILTER" || this.FunctionName == "SORT";
							if (flag9)
							{
								text = "_xlws." + text;
							}
							bool flag10 = FormulaParser.KnownFunctions.Contains(text);
							if (flag10)
							{
								text = "_xlfn." + text;
							}
						}
						// Applied after the File prefixes, so "_xlpm." ends up outermost.
						bool flag11 = formula.Alignment != OutputFormat.Invalid && base.NeedsPrefix && !this.FunctionName.StartsWith("_xlpm.");
						if (flag11)
						{
							text = "_xlpm." + text;
						}
						// The "_xludf." prefix is matched case-insensitively and removed only when
						// the formula is marked.
						bool flag12 = formula.IsMarked && text.StartsWith("_xludf.", StringComparison.OrdinalIgnoreCase);
						if (flag12)
						{
							text = text.Substring("_xludf.".Length);
						}
						writer.Append(text);
						int num = this.Arguments.Count;
						// IMAGE in File mode with IsSkipped set writes at most 5 arguments; 7
						// arguments give 5.
						bool flag13 = this.FunctionName == "IMAGE" && formula.Alignment == OutputFormat.File && formula.IsSkipped;
						if (flag13)
						{
							num = Math.Min(5, num);
						}
						TokenWriterExtensions.WriteArguments(this, writer, formula, num);
						this.WriteArrayRows(writer, formula);
					}
				}
			}
		}
		/// <summary>
		/// A null or missing operand writes nothing, which leaves only the operator symbol. For an
		/// implicit intersection in the Invalid mode on an IsInvalid formula, '@' is written first.
		/// A non-unary operator operand whose precedence is below that of Single is parenthesised,
		/// so the '@' covers the whole sub-expression.
		/// </summary>
		private static void WriteOperand(FormulaWriter writer, ParsedFormula formula, FormulaToken token)
		{
			bool flag = token == null || token.IsMissing;
			if (!flag)
			{
				bool flag2 = token.IsImplicitIntersection && formula.IsInvalid && formula.Alignment == OutputFormat.Invalid;
				if (flag2)
				{
					writer.Append("@");
					FunctionToken functionToken = token as FunctionToken;
					bool flag3 = functionToken != null && functionToken.HasOperator;
					if (flag3)
					{
						bool flag4 = !OperatorHelper.IsUnaryOperator(functionToken.Op) && OperatorHelper.GetPrecedence(functionToken.Op) < OperatorHelper.GetPrecedence(OperatorCode.Single);
						if (flag4)
						{
							writer.Append("(");
							token.Write(writer, formula);
							writer.Append(")");
						}
						else
						{
							token.Write(writer, formula);
						}
					}
					else
					{
						token.Write(writer, formula);
					}
				}
				else
				{
					token.Write(writer, formula);
				}
			}
		}
		/// <summary>
		/// Union is written as ',' and Intersect as a single space. None and any unlisted code
		/// write nothing.
		/// </summary>
		public static void WriteOperator(FormulaWriter writer, OperatorCode op)
		{
			switch (op)
			{
			default:
				return;
			case OperatorCode.Add:
				writer.Append("+");
				return;
			case OperatorCode.Sub:
				writer.Append("-");
				return;
			case OperatorCode.Mul:
				writer.Append("*");
				return;
			case OperatorCode.Div:
				writer.Append("/");
				return;
			case OperatorCode.Exp:
				writer.Append("^");
				return;
			case OperatorCode.Per:
				writer.Append("%");
				return;
			case OperatorCode.Concat:
				writer.Append("&");
				return;
			case OperatorCode.Range:
				writer.Append(":");
				return;
			case OperatorCode.Union:
				writer.Append(",");
				return;
			case OperatorCode.Intersect:
				writer.Append(" ");
				return;
			case OperatorCode.DynamicRange:
				writer.Append("#");
				return;
			case OperatorCode.Single:
				writer.Append("@");
				return;
			case OperatorCode.EqualTo:
				writer.Append("=");
				return;
			case OperatorCode.NotEqualTo:
				writer.Append("<>");
				return;
			case OperatorCode.LessThan:
				writer.Append("<");
				return;
			case OperatorCode.LessThanOrEqualTo:
				writer.Append("<=");
				return;
			case OperatorCode.GreaterThan:
				writer.Append(">");
				return;
			case OperatorCode.GreaterThanOrEqualTo:
				writer.Append(">=");
				return;
			}
		}
	}
}
