using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A workbook's list of slicer caches as the drawing side reaches it (the document's
    /// Charts.pv; SlicerCacheCollection2 is the one kind, which is the list itself): the number of
    /// caches, adding one, and whether a cache of a name is there.
    /// </summary>
    internal abstract class SlicerCacheListBase
    {
        private IList<ISlicerCache2> Items
        {
            get { return (IList<ISlicerCache2>)this; }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        public void Add(ISlicerCache2 cache)
        {
            this.Items.Add(cache);
        }

        /// <summary>Whether a cache has the name (compared as written).</summary>
        public bool Contains(string name)
        {
            foreach (ISlicerCache2 item in this.Items)
            {
                SlicerCache3 cache = item as SlicerCache3;
                if (cache != null && cache.Name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
