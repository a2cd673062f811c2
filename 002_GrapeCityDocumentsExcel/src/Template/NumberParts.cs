/*
 * Flags for the parts of a number, Integer, Dot, Decimal and Exponent, combined by bitwise OR.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    [Flags]
    internal enum NumberFlags
    {
        None = 0,
        Integer = 0x01,
        Dot = 0x02,
        Decimal = 0x04,
        Exponent = 0x08
    }
}
