/*
 * An enumerable collection of arv items whose indexer turns any object key into another collection
 * of arv.
 */
using System.Collections;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal interface IKeyedCollection<T> : IEnumerable<T>, IEnumerable where T : arv
    {
        IKeyedCollection<arv> this[object key] { get; }
    }
}
