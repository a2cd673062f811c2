/*
 * Extends IPropertyReader with a generic read that reports a default value, its source node and a
 * sibling hit, plus a range getter.
 */
namespace GrapeCity.Documents.Fields
{
    internal interface IPropertyRangeReader : IPropertyReader
    {
        bool ReadValue<T>(string key, T value, out T defaultValue, out IFormattingSource defaultNodeGetter, ref int siblingHit);

        ParagraphStyleData GetRange();
    }
}
