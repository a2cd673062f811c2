/*
 * Gathers content that is reported as not visible and deletes it in one pass when Snapshot runs,
 * so Attach itself never changes the document. IsEnabled always returns false.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class HiddenContentRemover : IContentLink
    {
        public bool IsEnabled
        {
            get
            {
                return false;
            }
        }

        public void Attach(ContentObject content, bool visible)
        {
            if (visible)
            {
                return;
            }

            ContentKind kind = content.Kind;
            if (kind == ContentKind.h)
            {
                return;
            }
            // Only kind p and kinds whose numeric value is 36 through 39 are queued; any other
            // hidden content stays in place.
            int value = (int)kind;
            if (kind == ContentKind.p || (value >= 36 && value <= 39))
            {
                this.contents.Add(content);
            }
        }

        public object Snapshot()
        {
            // Both lists are cleared after the deletes, so a second Snapshot with no new Attach
            // calls deletes nothing.
            foreach (ContentObject contentObject in this.contents)
            {
                contentObject.Delete();
            }
            this.contents.Clear();
            foreach (Run run in this.runs)
            {
                if (run.Font.Hidden)
                {
                    run.Delete();
                }
            }
            this.runs.Clear();
            return null;
        }

        private List<ContentObject> contents = new List<ContentObject>();

        private List<Run> runs = new List<Run>();
    }
}
