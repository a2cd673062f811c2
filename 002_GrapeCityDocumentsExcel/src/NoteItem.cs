using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The attachments of one sheet's notes as the package writer collects them: the folder the
    /// sheet's attachments are written under (Folder), the attachments in order (Attachments) and their data by
    /// name (Data).
    /// </summary>
    internal class NoteItem
    {
        public NoteItem(string folder, List<AttachmentEntry> attachments, IDictionary<string, AttachmentData2> data)
        {
            Folder = folder;
            Attachments = attachments;
            Data = data ?? new Dictionary<string, AttachmentData2>();
        }

        public string Folder { get; }

        public List<AttachmentEntry> Attachments { get; }

        public IDictionary<string, AttachmentData2> Data { get; }
    }
}
