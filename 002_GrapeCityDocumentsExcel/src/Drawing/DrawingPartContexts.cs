using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The drawing contexts of a workbook being saved, one for each sheet that has drawings, by the
    /// sheet's id (d), made when first asked for (a); they share one shape id generator, so the ids
    /// given out stay unique within each sheet's drawing part.
    /// </summary>
    internal class DrawingPart2
    {
        private readonly ShapeIdGenerator ids = new ShapeIdGenerator();

        /// <summary>The contexts made so far, by sheet id.</summary>
        public Dictionary<int, DrawingContext> Contexts = new Dictionary<int, DrawingContext>();

        /// <summary>The context of the sheet with the given id (made and kept when it is new).</summary>
        public DrawingContext GetContext(int sheetId)
        {
            DrawingContext context;
            if (!this.Contexts.TryGetValue(sheetId, out context))
            {
                context = new DrawingContext(sheetId, this.ids);
                this.Contexts.Add(sheetId, context);
            }
            return context;
        }
    }

    /// <summary>
    /// What the drawing part writer needs of the sheet whose drawing it writes: the sheet (j, its
    /// id in c) and the generator of the ids of the shapes it makes up as it writes (o).
    /// </summary>
    internal class DrawingContext
    {
        /// <summary>the sheet</summary>
        public DrawingSheetKey j;
        /// <summary>the shape id generator</summary>
        public ShapeIdGenerator o;

        public DrawingContext(int sheetId, ShapeIdGenerator ids)
        {
            this.j = new DrawingSheetKey(sheetId);
            this.o = ids;
        }

        public DrawingSheetKey Worksheet
        {
            get { return this.j; }
        }

        public ShapeIdGenerator ShapeIdGenerator
        {
            get { return this.o; }
        }
    }

    /// <summary>A sheet as its drawing context names it: its id (c, Index).</summary>
    internal class DrawingSheetKey
    {
        public int c;

        public DrawingSheetKey(int id)
        {
            this.c = id;
        }

        public int Index
        {
            get { return this.c; }
        }
    }

    /// <summary>
    /// Gives out the ids of the shapes the drawing part writer makes up (a slicer's or timeline's
    /// graphic frame), one sequence a sheet: 1025, 1026 ... as the ids of a drawing's own shapes
    /// are numbered in blocks of 1024 after the first, clear of the small ids the shapes read from
    /// the file keep.
    /// </summary>
    internal class ShapeIdGenerator
    {
        private const int FirstId = 1025;
        private readonly Dictionary<int, int> next = new Dictionary<int, int>();

        /// <summary>The next id for the sheet.</summary>
        public int NextId(int sheet)
        {
            int id;
            if (!this.next.TryGetValue(sheet, out id))
            {
                id = FirstId;
            }
            this.next[sheet] = id + 1;
            return id;
        }

        public int GetNextId(int sheet)
        {
            return this.NextId(sheet);
        }
    }
}
