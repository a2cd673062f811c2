/*
 * A serializable, immutable error record that holds the base message plus a worksheet name, a
 * range text and the error content, all set once by the internal constructor.
 */
using System;

namespace GrapeCity.Documents.Excel;

[Serializable]
public sealed class DataValidationJsonError : JsonError
{
	public string WorksheetName { get; private set; }

	public string Range { get; private set; }

	public string ErrorContent { get; private set; }

	internal DataValidationJsonError(string message, string worksheetName, string range, string errContent)
		: base(message)
	{
		WorksheetName = worksheetName;
		Range = range;
		ErrorContent = errContent;
	}
}
