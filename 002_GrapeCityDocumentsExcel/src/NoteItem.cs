using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The attachments of one sheet's notes as the package writer collects them: the folder the
    /// sheet's attachments are written under (d), the attachments in order (e) and their data by
    /// name (f).
    /// </summary>
    internal class NoteItem
    {
        public NoteItem(string folder, List<AttachmentEntry> attachments, IDictionary<string, AttachmentData2> data)
        {
            d = folder;
            e = attachments;
            f = data ?? new Dictionary<string, AttachmentData2>();
        }

        public string d { get; }

        public List<AttachmentEntry> e { get; }

        public IDictionary<string, AttachmentData2> f { get; }
    }
}
