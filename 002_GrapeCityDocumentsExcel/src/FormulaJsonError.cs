/*
 * A serializable, immutable error record for a formula that holds the base message plus worksheet
 * name, row, column and formula text, all set once by the internal constructor.
 */
using System;

namespace GrapeCity.Documents.Excel;

[Serializable]
public sealed class FormulaJsonError : JsonError
{
	public string WorksheetName { get; private set; }

	public int Row { get; private set; }

	public int Column { get; private set; }

	public string Formula { get; private set; }

	internal FormulaJsonError(string message, string worksheetName, int row, int column, string formula)
		: base(message)
	{
		WorksheetName = worksheetName;
		Row = row;
		Column = column;
		Formula = formula;
	}
}
