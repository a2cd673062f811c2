using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class LocalizedMessages
    {
        /// <summary>
        /// Texts of the formula syntax tree (Expressions) and the serial date converter that the message
        /// table has no entry for.
        /// </summary>
        private static readonly ResourceStore expressionMessages = new ResourceStore(new ResourceEntry[]
        {
            new ResourceEntry("Expression_ArrayZeroBased", new Dictionary<string, string> { { "en", "The lower bounds of the array elements should be zero." } }),
            new ResourceEntry("Expression_EmptyNodeAsArguments", new Dictionary<string, string> { { "en", "An empty node cannot be an operand." } }),
            new ResourceEntry("Expression_MismatchOperands", new Dictionary<string, string> { { "en", "The operator {0} needs {1} operands but has {2}." } }),
            new ResourceEntry("Expression_InvalidNumber", new Dictionary<string, string> { { "en", "The number {0} is not a finite number." } }),
            new ResourceEntry("Date_OleDateOutOfRange", new Dictionary<string, string> { { "en", "The date is before the first date a serial date number can hold." } }),
        });

        public static string ArrayElementsShouldBeZeroBaseIndex => expressionMessages.GetString("Expression_ArrayZeroBased");

        /// <summary>The table's "The array can't be empty."</summary>
        public static string ArrayElementsShouldNotBeEmpty => resourceLookup.GetString("Exception_ArrayEmpty");

        /// <summary>The table's "Array element can't be null."</summary>
        public static string ArrayElementValueShoudNotBeNull => resourceLookup.GetString("Exception_ElementNull");

        /// <summary>The table's element type message; {0} is the type's name.</summary>
        public static string ArrayElementValueNotSupport => resourceLookup.GetString("Exception_ElementTypeError");

        public static string Expression_EmptyNodeAsArguments => expressionMessages.GetString("Expression_EmptyNodeAsArguments");

        /// <summary>{0} is the operator, {1} the operands it needs, {2} the operands it has.</summary>
        public static string Expression_MismatchOperands => expressionMessages.GetString("Expression_MismatchOperands");

        /// <summary>The table's "Invalid calculation error value detected."</summary>
        public static string InvalidErrorValue => resourceLookup.GetString("Exception_InvalidCalcError");

        /// <summary>{0} is the number.</summary>
        public static string InvalidNumberValue => expressionMessages.GetString("Expression_InvalidNumber");

        /// <summary>The serial date converter's message for a date it cannot turn into a serial number.</summary>
        public static string OleDateOutOfRangeText => expressionMessages.GetString("Date_OleDateOutOfRange");
    }
}
