/*
 * Escape mode options, an invoker delegate over params arguments, and container kind flags.
 */
using System;


namespace GrapeCity.Documents.Excel
{
    internal enum StringEscapeMode
    {
        Default,



        EscapeNonAscii,



        EscapeHtml,
    }


    internal delegate object VariadicInvoker<T>(params object[] args);


    /// <summary>
    /// All is Objects | Arrays, which is 3; Auto is its own bit, 4, and lies outside All.
    /// </summary>
    [Flags]
    internal enum ContainerKinds
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = Objects | Arrays,
        Auto = 4,
    }
}
