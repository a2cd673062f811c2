/*
 * Extension helpers that write a token's parenthesised argument list and its trailing array rows.
 * Each child is rendered through its own Write.
 */
namespace GrapeCity.Documents.Excel
{
	internal static class TokenWriterExtensions
	{
		/// <summary>
		/// Each row is written as "(a,b,...)" from that row token's Arguments, and null entries
		/// leave an empty slot, so 1, null, 3 gives "(1,,3)". No rows writes nothing.
		/// </summary>
		internal static void WriteArrayRows(this FormulaToken token, FormulaWriter writer, ParsedFormula formula)
		{
			bool flag = token.ArrayRows.Count > 0;
			if (flag)
			{
				foreach (FormulaToken current in token.ArrayRows)
				{
					bool flag2 = true;
					writer.Append("(");
					foreach (FormulaToken current2 in current.Arguments)
					{
						bool flag3 = !flag2;
						if (flag3)
						{
							writer.Append(",");
						}
						bool flag4 = current2 != null;
						if (flag4)
						{
							current2.Write(writer, formula);
						}
						flag2 = false;
					}
					writer.Append(")");
				}
			}
		}
		/// <summary>
		/// Writes the first count arguments, and count must not exceed Arguments.Count. A count of
		/// 0 gives "()".
		/// </summary>
		internal static void WriteArguments(this FormulaToken token, FormulaWriter writer, ParsedFormula formula, int count)
		{
			writer.Append("(");
			bool flag = true;
			for (int i = 0; i < count; i++)
			{
				FormulaToken argument = token.Arguments[i];
				bool flag2 = !flag;
				if (flag2)
				{
					writer.Append(",");
				}
				TokenWriterExtensions.WriteArgument(writer, formula, argument);
				flag = false;
			}
			writer.Append(")");
		}
		/// <summary>
		/// Like FunctionToken.WriteOperand, but with '@' every operator token is parenthesised
		/// whatever its precedence. A null or missing argument leaves an empty slot.
		/// </summary>
		private static void WriteArgument(FormulaWriter writer, ParsedFormula formula, FormulaToken token)
		{
			bool flag = token == null || token.IsMissing;
			if (!flag)
			{
				bool flag2 = token.IsImplicitIntersection && formula.IsInvalid && formula.Alignment == OutputFormat.Invalid;
				if (flag2)
				{
					writer.Append("@");
					bool flag3 = token is FunctionToken && (token as FunctionToken).HasOperator;
					if (flag3)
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
		}
	}
}
