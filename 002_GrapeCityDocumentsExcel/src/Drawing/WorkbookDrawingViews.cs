// A note of a cell as the comment shapes and the shape list name it (CellComment: Location,
// Range, Anchors, Author, Clone, Detach) is the classic comment the sheet's note list holds
// (LegacyComment: the cell, the author, the runs, the shape options).
global using CellComment = GrapeCity.Documents.Excel.LegacyComment;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The workbook as its drawings reach it (SpreadsheetDocument is the one kind): the slicer
    /// caches (kf) and timeline caches (kg), the sheets that hold drawings, a slicer or shape found
    /// by name, the culture and the measurer of text the chart layout uses.
    /// </summary>
    internal interface IDrawingWorkbook : ICultureProvider
    {
        ISlicerCacheNameMap kf { get; }

        ITimelineCacheList kg { get; }

        IEnumerable<IDrawingAnchor> Worksheets { get; }

        /// <summary>The slicer of a name on any cache of the workbook; null when there is none.</summary>
        IDrawingSlicer auq(string slicerName);

        /// <summary>The shape of a name on the workbook's drawings; null when there is none.</summary>
        IShape2 aur(string shapeName);

        /// <summary>The text measurer the chart layout sizes its labels with (the PDF one).</summary>
        object TextMeasurer
        {
            get { return SharedPdfTextMeasurer.Instance; }
        }
    }

    /// <summary>
    /// The workbook's slicer caches (SlicerCacheStore is the one kind): the cache list (pv), a
    /// free cache name for a source (CreateCacheName), and the release of a slicer's cache when the slicer
    /// leaves its sheet (RemoveSlicer).
    /// </summary>
    internal partial interface ISlicerCacheNameMap
    {
        SlicerCacheCollection2 pv { get; }

        string CreateCacheName(SlicerCacheListBase caches, string sourceName, string name);

        void RemoveSlicer(Slicer3 slicer);
    }

    /// <summary>
    /// What a sheet gives its drawings under po; a worksheet has none (Worksheet2 throws on it).
    /// No member of it is read.
    /// </summary>
    internal interface eyo
    {
    }

    /// <summary>
    /// A sheet's classic comments (notes) as its drawings and templates add to them
    /// (Worksheet2.Comments): a note added to the list, and the notes in row and column order
    /// (a comment shape looks up the note of its cell among them).
    /// </summary>
    internal interface ILegacyCommentList : System.Collections.IEnumerable
    {
        void Add(LegacyComment comment);
    }

    /// <summary>
    /// What a sheet gives its drawings under Range (Worksheet2.Range, a SheetRangeProvider made once per sheet
    /// and dropped from sheet copies): a cell by row and column, as a shape's corners and a chart
    /// series' hidden rows and columns read it.
    /// </summary>
    internal interface IDrawingRangeProvider
    {
        IDrawingRange this[int row, int column] { get; }
    }

    /// <summary>
    /// A note of a comment list as the drawing side holds it (DS.Documents.Excel.Core.cs's
    /// Comment2 is the one kind): a copy of it (cb).
    /// </summary>
    internal interface IComment2
    {
        IComment2 cb();
    }
}

namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.Drawing;

    /// <summary>
    /// The workbook's slicer caches (SpreadsheetDocument.Charts): the list of caches, their names,
    /// and dropping a cache once no slicer uses it.
    /// </summary>
    internal partial class SlicerCacheStore : ISlicerCacheNameMap
    {
        private readonly SpreadsheetDocument document;
        private readonly SlicerCacheCollection2 caches = new SlicerCacheCollection2();

        public SlicerCacheStore(SpreadsheetDocument document)
        {
            this.document = document;
        }

        /// <summary>The workbook the slicer caches belong to.</summary>
        public SpreadsheetDocument Workbook => this.document;

        public SlicerCacheCollection2 pv
        {
            get { return this.caches; }
        }

        /// <summary>
        /// A name for a new cache of the source: the name given, else "Slicer_" and the source
        /// name (with a number added while a cache has it already).
        /// </summary>
        public string CreateCacheName(SlicerCacheListBase list, string sourceName, string name)
        {
            return SlicerNameGenerator.CreateSlicerName((SlicerCacheCollection2)list, sourceName, name);
        }

        /// <summary>
        /// The slicer leaves its cache; the cache goes when no slicer is left on it.
        /// </summary>
        public void RemoveSlicer(Slicer3 slicer)
        {
            if (slicer == null)
            {
                return;
            }
            for (int i = 0; i < this.caches.Count; i++)
            {
                ISlicerCache2 cache = this.caches[i];
                SlicerList slicers = cache.py;
                if (slicers == null || !slicers.Contains(slicer))
                {
                    continue;
                }
                slicers.Remove(slicer);
                if (slicers.Count == 0)
                {
                    this.caches.RemoveAt(i);
                }
                return;
            }
        }
    }

    /// <summary>
    /// A sheet's range provider as its drawings hold it (Worksheet2.Range): it stands for the sheet
    /// it was made for.
    /// </summary>
    internal class SheetRangeProvider : IDrawingRangeProvider
    {
        private readonly Worksheet2 sheet;

        public SheetRangeProvider(Worksheet2 sheet)
        {
            this.sheet = sheet;
        }

        public Worksheet2 Sheet
        {
            get { return this.sheet; }
        }

        public IDrawingRange this[int row, int column]
        {
            get { return new SheetCellRange(this.sheet, row, column, SheetCellRange.Extent.Cell); }
        }
    }

    internal partial class SpreadsheetDocument
    {
        ISlicerCacheNameMap IDrawingWorkbook.kf
        {
            get { return this.Charts; }
        }

        ITimelineCacheList IDrawingWorkbook.kg
        {
            get { return this.Pictures; }
        }
    }
}
