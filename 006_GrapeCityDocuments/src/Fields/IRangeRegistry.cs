/*
 * Registration contract that takes IRangeItem instances one at a time or as pairs.
 */
namespace GrapeCity.Documents.Fields
{
    internal interface IRangeRegistry
    {
        void Register(IRangeItem item);
        void RegisterPair(IRangeItem item, IRangeItem secondary);
    }
}
