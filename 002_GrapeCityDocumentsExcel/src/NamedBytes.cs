namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A named block of binary data.
    /// </summary>
    internal class NamedBytes
    {
        /// <summary>
        /// Both members stay null until set; nothing ties the name to the data.
        /// </summary>
        private string _name;
        private byte[] _data;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public byte[] Data
        {
            get => _data;
            set => _data = value;
        }
    }
}
