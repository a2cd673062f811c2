/*
 * Bit flags with the same names and values as ValueKindFlags; SingleReference is 96, and with
 * ReferenceCollection at 128 they make Reference 224.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    [Flags]
    internal enum ValueTypeFlags
    {
        None = 0,

        Number = 1,
        Text = 2,
        Logical = 4,
        Error = 8,

        Element = Number | Text | Logical | Error,
        Array = 16,

        CellReference = 32,
        RangeReference = 64,
        SingleReference = CellReference | RangeReference,
        ReferenceCollection = 128,
        Reference = SingleReference | ReferenceCollection,

        /// <summary>
        /// All eight low bits are set, so Value equals 255.
        /// </summary>
        Value = Element | Array | Reference
    }
}
