using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A template that cannot be processed: its syntax (an expression, a filter, a range reference)
    /// is wrong or its parts do not fit together. The message says what and where.
    /// </summary>
    internal class InvalidTemplateException : Exception
    {
        public InvalidTemplateException(string message)
            : base(message)
        {
        }
    }
}
