/*
 * Two export parts are defined here. ExtLstWriter writes an "extLst" structure through a
 * JsonWriterBase, with objects keyed "n_" for the element name and "c_" for the child array. It
 * lists a slicerCaches entry for each item in pv and a timelineCacheRefs entry for each item in
 * qe, each tagged with a relationship id. PivotCachesWriter builds its child list once, in its
 * constructor, from the caches to save.
 */
using System;
using System.IO.Packaging;
namespace GrapeCity.Documents.Excel
{
    // Slicer
    internal class ExtLstWriter : ExportPart, IIndexable
    {
        private SpreadsheetDocument document;
        private WorkbookExportContext context;

        public int Index { get; set; }

        public ExtLstWriter(SpreadsheetDocument document, WorkbookExportContext context) : base("extLst")
        {
            this.document = document;
            this.context = context;
        }
        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            {
                // When both collections are empty, only an empty array is written under the
                // property.
                if (document.Charts.pv.Count > 0 || document.Pictures.qe.Count > 0)
                {
                    writer.BeginObject();
                    writer.WriteStringProperty("n_", "ext");
                    writer.WritePropertyName2("c_");
                    writer.BeginArray();
                    {
                        // All pv entries come before all qe entries, so slicer ids are always
                        // lower than timeline ids.
                        foreach (var i in document.Charts.pv)
                        {
                            writer.BeginObject();
                            writer.WriteStringProperty("n_", "x15:slicerCaches");
                            writer.WritePropertyName2("c_");
                            writer.BeginArray();
                            {
                                writer.BeginObject();
                                writer.WriteStringProperty("n_", "x14:slicerCache");
                                // Index is post-incremented and shared by both loops, so ids run
                                // in sequence. For example, with Index at 3, two pv items and one
                                // qe item, the ids are rId3, rId4 and rId5, and Index ends at 6. A
                                // later call continues from 6.
                                writer.WriteStringProperty("r:id", "rId" + this.Index++);
                                writer.EndObject();
                                // The inner array must close before the enclosing object, or the
                                // nesting breaks.
                                writer.EndArray();
                            }
                            writer.EndObject();
                        }
                        foreach (var k in document.Pictures.qe)
                        {
                            writer.BeginObject();
                            writer.WriteStringProperty("n_", "x15:timelineCacheRefs");
                            writer.WritePropertyName2("c_");
                            writer.BeginArray();
                            {
                                writer.BeginObject();
                                writer.WriteStringProperty("n_", "x14:timelineCacheRef");
                                writer.WriteStringProperty("r:id", "rId" + this.Index++);
                                writer.EndObject();
                                writer.EndArray();
                            }
                            writer.EndObject();
                        }
                    }
                    writer.EndArray();
                    writer.EndObject();
                }
                writer.EndArray();
            }
        }
    }

    // PivotCache
    internal class PivotCachesWriter : ExportPart, IIndexable
    {
        public int Index { get; set; }
        public PivotCachesWriter(GrapeCity.Documents.Excel.PivotCacheSet cacheSet) : base("pivotCaches")
        {
            var i = 0;
            foreach (var s in cacheSet.CachesToSave)
            {
                if (s.lof)
                {
                    // i advances only for caches whose lof is set, so the numbers stay dense. For
                    // flags true, false, true, the writers get 0 and 1.
                    base.nq.Add(new PivotCacheWriter(i++));
                }
            }
        }
    }
}
