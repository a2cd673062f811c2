/*
 * Chooses how a string is emitted; String is 0, the default.
 */
using System;


namespace GrapeCity.Documents.Excel
{
    internal enum StringEmitMode
    {
        String,



        Symbol,



        DefaultValue,
    }
}
