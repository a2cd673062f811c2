/*
 * Pairs the BlockKind enum (Inline = 0, Block = 1) with a contract that exposes it.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum BlockKind
    {
        Inline,
        Block,
    }

    internal interface IKindOwner
    {
        BlockKind Kind { get; }
    }
}
