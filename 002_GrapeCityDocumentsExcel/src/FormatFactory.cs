namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A recogniser of one shape of parsed number format code that a fast formatter serves: it
    /// gives that formatter for a tree of its shape, or null so that the next recogniser (and
    /// last the general formatter) can try.
    /// </summary>
    internal abstract class FormatFactory
    {
        internal abstract IFormatter TryCreate(FormatSyntaxTree a, FormatContext b);
    }
}
