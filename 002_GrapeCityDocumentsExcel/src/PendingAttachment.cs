namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell's attachment read from sheet data (its "d" property): the cell and the id of the
    /// attached data, kept until the sheet's attachments are read and can be bound to it.
    /// </summary>
    internal class PendingAttachment
    {
        public PendingAttachment(IntPoint cell, string id)
        {
            Cell = cell;
            Id = id;
        }

        public IntPoint Cell { get; }

        public string Id { get; }
    }
}
