using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of the exceptions the spreadsheet engine throws for its own errors (bad formulas,
    /// calculation faults), so callers can catch them apart from system exceptions.
    /// </summary>
    public class ExcelBaseException : Exception
    {
        public ExcelBaseException()
        {
        }

        public ExcelBaseException(string message)
            : base(message)
        {
        }

        public ExcelBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Where an engine error arose: the text of the place the formula was being built at, which
    /// the exception keeps as its key.
    /// </summary>
    internal sealed class ErrorSource
    {
        public ErrorSource(string context)
        {
            Context = context;
        }

        public string Context { get; }
    }
}
