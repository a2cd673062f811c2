/*
 * Holds the cache entry, paragraph layout and, when built from a run, that run, for a field being
 * laid out. The run constructor takes the paragraph from the run itself.
 */
namespace GrapeCity.Documents.Fields
{
    ///<exclude/>
    internal class FieldLayoutContext : ParagraphElement, IFieldContext
    {
        private readonly CacheEntry host;
        private readonly RunLayout source;
        private readonly ParagraphLayout context;

        internal FieldLayoutContext(CacheEntry host, RunLayout source)
        {
            this.host = host;
            this.source = source;
            this.context = source.Paragraph;
        }

        /// <summary>
        /// Source stays null with this constructor, so consumers get only the paragraph.
        /// </summary>
        internal FieldLayoutContext(CacheEntry host, ParagraphLayout context)
        {
            this.host = host;
            this.context = context;
        }

        public CacheEntry Host => this.host;

        public ParagraphLayout Context => this.context;

        public RunLayout Source => this.source;
    }
}
