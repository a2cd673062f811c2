/*
 * Declares small helper contracts and the worksheet row and column limits.
 */
namespace GrapeCity.Documents.Excel
{
    internal interface IChildProvider
    {
        IObjectProperties GetChild();
    }

    internal interface IObjectProperties
    {
        object Value1 { get; }

        object Value2 { get; }

        object Value3 { get; }

        object Value4 { get; }

        object Value5 { get; }

        object Value6 { get; }

        object Value7 { get; }

        object Value8 { get; }
    }

    /// <summary>
    /// out T makes the interface covariant, so an ICopyable&lt;Derived&gt; can be used where an
    /// ICopyable&lt;Base&gt; is expected.
    /// </summary>
    internal interface ICopyable<out T>
    {
        T Clone();
    }

    internal interface IItemCollection
    {
        SheetBase Item { get; }

        int Count { get; }

        int IndexOf(SheetBase item);

        /// <summary>
        /// IndexerName renames the indexer away from its default metadata name Item, which would
        /// clash with the Item property declared above.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        SheetBase this[int index] { get; }
    }

    internal static class LimitConstants
    {
        /// <summary>
        /// 1,048,576 = 2^20 rows and 16,384 = 2^14 columns, the grid size of an .xlsx worksheet.
        /// </summary>
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
    }
}
