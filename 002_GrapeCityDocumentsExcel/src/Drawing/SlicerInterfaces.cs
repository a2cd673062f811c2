namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A slicer of a worksheet as the drawing model handles it: its name (qd), a copy for
    /// another sheet, and its removal from a sheet.
    /// </summary>
    internal interface etl
    {
        string qd { get; set; }

        etl CloneForSheet(IDrawingAnchor anchor);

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

        void Add(etl slicer);

        etl Add(string name, string caption, string cacheName);

        bool Remove(etl slicer);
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
    internal interface etp : System.Collections.Generic.IEnumerable<DrawingObject>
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
    internal interface etq
    {
        etp qe { get; }

        void RemoveCache(IShape2 shape);

        /// <summary>A free name for a new timeline cache of the source (SlicerCacheCollection3.BuildName).</summary>
        string ahy(etp caches, string name, string sourceName);
    }
}
