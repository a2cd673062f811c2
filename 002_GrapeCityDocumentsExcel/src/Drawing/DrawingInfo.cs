/*
 * Mutable holder for a drawing's nullable id, row and column, its name, a ControlAnchor placement
 * and a raw byte payload; no setter checks its value.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
    internal class DrawingInfo
    {
        private int? id;

        private string name;

        private int? row;

        private int? column;

        private ControlAnchor placement;

        /// <summary>
        /// The array reference itself is stored and returned, so every holder of it sees the same
        /// bytes.
        /// </summary>
        private byte[] payload;

        public int? Id { get => id; set => id = value; }

        public string Name { get => name; set => name = value; }

        public int? Row { get => row; set => row = value; }

        public int? Column { get => column; set => column = value; }

        public ControlAnchor Placement { get => placement; set => placement = value; }

        public byte[] Payload { get => payload; set => payload = value; }
    }
}
