namespace GrapeCity.Documents.Pdf.Structure
{
    public partial class StructTreeRoot : IStructItemsHost
    {
        /// <summary>The ID tree of the structure (IDTree): the elements by their identifiers.</summary>
        internal StructIdTree IDTree => _IDTree;
    }
}
