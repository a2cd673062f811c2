using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of <see cref="IPivotTable"/>s. 
    /// </summary>
    public interface IPivotTables : IEnumerable<IPivotTable>
    {
        /// <summary>
        /// Gets the number of objects rendering the collection. 
        /// </summary>
        int Count { get;}

        /// <summary>
        /// Creates a PivotTable and adds it to the PivotTables collection. 
        /// </summary>
        /// <param name="PivotCache">Specifies a <see cref="IPivotCache"/> object on which the PivotTable will be based.</param>
        /// <param name="TableDestination">Specifies an <see cref="IRange"/> where the PivotTable will built.</param>
        /// <param name="TableName">The <see cref="string"/> representing the name of the PivotTable.</param>
        IPivotTable Add(IPivotCache PivotCache, IRange TableDestination, string TableName = null);

        /// <summary>
        /// Gets PivotTable specified by an index. 
        /// </summary>
        /// <param name="index">The index of the specific PivotTable object.</param>
        IPivotTable this[int index] { get;}

        /// <summary>
        /// Gets a worksheet PivotTable in the PivotTables collection.
        /// </summary>
        /// <param name="name">The name of the PivotTable.</param>
        IPivotTable this[string name] { get;}
    }
}
