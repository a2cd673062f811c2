/*
 * Contract for anything that exposes a numeric ID together with a Body.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal interface IBodyHolder
    {
        long ID { get; }

        Body Body { get; }
    }
}
