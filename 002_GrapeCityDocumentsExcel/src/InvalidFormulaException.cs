/*
 * Exception subclass that adds nothing but a constructor taking a message.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    public class InvalidFormulaException : Exception
    {
        public InvalidFormulaException(string message) : base(message)
        {
        }
    }
}
