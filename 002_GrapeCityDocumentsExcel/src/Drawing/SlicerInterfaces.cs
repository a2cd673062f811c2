namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A slicer of a worksheet as the drawing model handles it: its name (qd), a copy for
    /// another sheet, and its removal from a sheet.
    /// </summary>
    internal interface IDrawingSlicer
    {
        string qd { get; set; }

        IDrawingSlicer CloneForSheet(IDrawingAnchor anchor);

        void RemoveFromSheet(IDrawingAnchor anchor);
    }
}

namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.Drawing;

    /// <summary>
    /// The slicers of a sheet or cache as the drawing model adds and removes them.
    /// </summary>
    internal interface ISlicerItemSource
    {
        int Count { get; }

        void Add(IDrawingSlicer slicer);

        IDrawingSlicer Add(string name, string caption, string cacheName);

        bool Remove(IDrawingSlicer slicer);
    }

    /// <summary>
    /// What a slicer is connected to (its public wrapper): told to drop its shape when the slicer
    /// leaves its list.
    /// </summary>
    internal interface ISlicerHost
    {
        void DetachShape();
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A list of slicer caches of a workbook: count, add, remove and look up by name.
    /// </summary>
    internal interface ISlicerCacheList : System.Collections.Generic.IEnumerable<DrawingObject>
    {
        int Count { get; }

        /// <summary>The cache of a name (its qf); null when there is none.</summary>
        DrawingObject this[string name] { get; }

        void Add(DrawingObject item);

        bool Contains(string name);

        bool Remove(DrawingObject item);
    }

    /// <summary>
    /// The timeline slicer caches of a workbook (qe) and the removal of the cache a deleted
    /// timeline shape no longer needs.
    /// </summary>
    internal interface ITimelineCacheList
    {
        ISlicerCacheList qe { get; }

        void RemoveCache(IShape2 shape);

        /// <summary>A free name for a new timeline cache of the source (SlicerCacheCollection3.BuildName).</summary>
        string ahy(ISlicerCacheList caches, string name, string sourceName);
    }
}
