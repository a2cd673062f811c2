using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's "attachments" object in its JSON: the files attached to its cells, by id
    /// (Properties, d: each an AttachmentData2 with its content type, name and content as a data
    /// URL), and, while a sheet is written, the id each cell with an attachment is written with
    /// (f). c collects them from the sheet's cells; Apply (ApplyTo) puts them back on the cells
    /// that named them while the sheet was read. Where the package keeps the files as entries of
    /// their own (files given), the object keeps only their names and types and the bytes travel
    /// in the entries; else the content stays in the data URL.
    /// </summary>
    internal class JObjectNode
    {
        private static readonly IReadOnlyDictionary<IntPoint, string> NoCells = new Dictionary<IntPoint, string>();

        private readonly Dictionary<IntPoint, string> cellIds = new Dictionary<IntPoint, string>();

        public Dictionary<string, AttachmentData2> Properties { get; } = new Dictionary<string, AttachmentData2>();

        public IDictionary<string, AttachmentData2> d => Properties;

        /// <summary>
        /// The id of each cell's attachment, for the cell writer.
        /// </summary>
        public IReadOnlyDictionary<IntPoint, string> f => cellIds;

        /// <summary>
        /// No cell has an attachment (a header sheet is written with none).
        /// </summary>
        public static IReadOnlyDictionary<IntPoint, string> e => NoCells;

        /// <summary>
        /// Collects the attachments of the sheet's cells: one id for each distinct attachment,
        /// shared by the cells that hold it; with files given, each file's bytes are added there
        /// under its name.
        /// </summary>
        public void CollectAttachments(SheetShiftBase<AlignmentRecord> cells, List<AttachmentEntry> files)
        {
            CellGrid2<AlignmentRecord> grid = cells.e;
            foreach (KeyValuePair<int, CalcOperand> entry in grid.Model.ay())
            {
                AttachmentData2 record = entry.Key < 0 ? null : grid.GetValue(entry.Key);
                if (record == null)
                {
                    continue;
                }
                string id = (Properties.Count + 1).ToString(CultureInfo.InvariantCulture);
                AttachmentData2 data = record;
                if (files != null)
                {
                    files.Add(new AttachmentEntry(record.Name, Decode(record.DataUrl)));
                    data = new AttachmentData2 { Type = record.Type, Name = record.Name };
                }
                Properties[id] = data;
                foreach (CellRange5 range in entry.Value.ac())
                {
                    for (int row = range.Row; row < range.Row + range.RowCount; row++)
                    {
                        for (int column = range.Column; column < range.Column + range.ColumnCount; column++)
                        {
                            cellIds[new IntPoint(row, column)] = id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the attachments on the cells that named them (their ids, read with the cells);
        /// an id the object does not hold leaves its cell without one. A file kept as an entry of
        /// its own comes back into the data URL.
        /// </summary>
        public void Apply(SheetShiftBase<AlignmentRecord> cells, List<PendingAttachment> pending, Dictionary<string, byte[]> files)
        {
            if (pending == null)
            {
                return;
            }
            foreach (PendingAttachment item in pending)
            {
                AttachmentData2 data;
                if (item.Id == null || !Properties.TryGetValue(item.Id, out data) || data == null)
                {
                    continue;
                }
                AttachmentData2 record = new AttachmentData2 { Type = data.Type, Name = data.Name, DataUrl = data.DataUrl };
                byte[] bytes;
                if (record.DataUrl == null && files != null && record.Name != null && files.TryGetValue(record.Name, out bytes))
                {
                    record.DataUrl = "data:" + (record.Type ?? "application/octet-stream") + ";base64," + Convert.ToBase64String(bytes);
                }
                cells.e.Add(new CellRange5(item.Cell.X, item.Cell.Y, 1, 1), record);
            }
        }

        public void ApplyTo(SheetShiftBase<AlignmentRecord> cells, List<PendingAttachment> pending, Dictionary<string, byte[]> files)
        {
            Apply(cells, pending, files);
        }

        /// <summary>
        /// The bytes a data URL holds (base64 after its comma); none for no URL.
        /// </summary>
        private static byte[] Decode(string dataUrl)
        {
            if (string.IsNullOrEmpty(dataUrl))
            {
                return Array.Empty<byte>();
            }
            int comma = dataUrl.IndexOf(',');
            return Convert.FromBase64String(comma < 0 ? dataUrl : dataUrl.Substring(comma + 1));
        }
    }
}
