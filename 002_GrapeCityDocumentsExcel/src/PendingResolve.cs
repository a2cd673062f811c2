/*
 * Holds one deferred image resolution for ReferenceResolver: the sheet, the target id, and either
 * a key and text pair or a SparklineImage. FromSource tells FlushQueue which resolver to run.
 */
namespace GrapeCity.Documents.Excel
{
    internal sealed class PendingResolve
    {
        private readonly Worksheet2 sheet;

        private readonly int id;

        private readonly string key;

        private readonly string text;

        private readonly bool fromSource;

        private readonly SparklineImage source;

        internal PendingResolve(Worksheet2 sheet, int id, string key, string text)
        {
            this.sheet = sheet;
            this.id = id;
            this.key = key;
            this.text = text;
            this.fromSource = false;
            this.source = null;
        }

        /// <summary>
        /// Copies ImageId into key and AltText into text, and leaves both null when source is null.
        /// fromSource stays true either way, so FlushQueue still routes the item to ResolveStyle.
        /// </summary>
        internal PendingResolve(Worksheet2 sheet, int id, SparklineImage source)
        {
            this.sheet = sheet;
            this.id = id;
            this.source = source;
            this.key = source != null ? source.ImageId : null;
            this.text = source != null ? source.AltText : null;
            this.fromSource = true;
        }

        public Worksheet2 Sheet => this.sheet;

        public int Id => this.id;

        public string Key => this.key;

        public string Text => this.text;

        public bool FromSource => this.fromSource;

        public SparklineImage Source => this.source;
    }
}
