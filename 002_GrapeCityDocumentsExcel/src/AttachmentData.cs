/*
 * Holds one attached file: its name, raw bytes and kind, plus a header block, a footer block and a
 * gradient style, each created together with the instance.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Attached file data.
    /// </summary>
    internal class AttachmentData
    {
        private string _fileName;
        private byte[] _content;
        private AttachmentKind _kind;

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public byte[] Content
        {
            get => _content;
            set => _content = value;
        }

        public AttachmentKind Kind
        {
            get => _kind;
            set => _kind = value;
        }

        public NamedBytes Header => _header;

        public NamedBytes Footer => _footer;

        public GradientFill2 Style => _style;

        /// <summary>
        /// These three getter-only objects are never replaced and never null, so callers change
        /// them in place rather than assigning new ones.
        /// </summary>
        private readonly GradientFill2 _style = new GradientFill2();
        private readonly NamedBytes _header = new NamedBytes();
        private readonly NamedBytes _footer = new NamedBytes();
    }
}
