using System;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// Flags of a TextToken in line building. b marks a leading token (a list label, a drop cap)
    /// that is laid out as its own group: TextLine leaves it out of the line's top and bottom, and
    /// LineBuilder/LogicalStructureBuilder place the leading run of such tokens before the rest.
    /// </summary>
    [Flags]
    internal enum TokenFlags
    {
        b = 1,
    }
}
