using System;

namespace GrapeCity.Documents.Excel
{
	internal class ExcelException : ExcelBaseException
	{
		/// <summary>
		/// Only the three-argument constructor sets this; instances from the other constructors
		/// return null from GetKey.
		/// </summary>
		private readonly string _formula;

		/// <summary>
		/// Gets the text the error refers to.
		/// </summary>
		public string GetKey()
		{
			return _formula;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExcelException" /> class.
		/// </summary>
		public ExcelException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExcelException" /> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		public ExcelException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExcelException" /> class.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The inner exception.</param>
		public ExcelException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the ExcelException class with the specified text, error message and innerException.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="formula">The text the error refers to.</param>
		/// <param name="innerException">The inner exception.</param>
		public ExcelException(string message, string formula, Exception innerException)
			: base(message, innerException)
		{
			_formula = formula;
		}

		/// <summary>
		/// The error source's Context becomes both the key and the location text in the message.
		/// </summary>
		internal static ExcelException FromSource(ErrorSource errorSource, string message, Exception innerException)
		{
			return Create(errorSource.Context, message, innerException);
		}

		internal static ExcelException Create(string formulaBuildLocation, string message, Exception innerException)
		{
			// The caller's message is replaced by the formatted description, so the exception text
			// is never the bare message given.
			message = ErrorFormatter.GetFormulaErrorMessage(null, formulaBuildLocation, message);
			// The key keeps the raw location text, not the formatted message, so GetKey returns
			// what the caller passed in.
			return new ExcelException(message, formulaBuildLocation, innerException);
		}
	}
}
