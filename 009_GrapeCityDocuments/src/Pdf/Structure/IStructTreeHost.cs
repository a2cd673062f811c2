namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// An owner of structure tree items (the structure tree root, a structure element): gives the
    /// root of the tree the items belong to.
    /// </summary>
    internal interface IStructTreeHost
    {
        StructTreeRoot GetStructureRoot();
    }
}
