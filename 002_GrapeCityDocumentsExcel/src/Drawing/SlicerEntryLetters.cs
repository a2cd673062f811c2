namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The letters the slicer shapes (SlicerShape) read a sheet's slicer by; each stands on the
    /// slicer (Slicer3, the one kind of IDrawingSlicer) under its full name.
    /// </summary>
    internal static class SlicerEntryLetters
    {
        extension(IDrawingSlicer slicer)
        {
            /// <summary>The name of the workbook slicer cache the slicer shows (CacheName).</summary>
            public string qb
            {
                get => ((Slicer3)slicer).CacheName;
                set => ((Slicer3)slicer).CacheName = value;
            }

            /// <summary>The name of the slicer's style (StyleName).</summary>
            public string qc
            {
                get => ((Slicer3)slicer).StyleName;
                set => ((Slicer3)slicer).StyleName = value;
            }

            /// <summary>Takes the slicer off the sheet whose shape was deleted (RemoveFromSheet).</summary>
            public void ahx(IDrawingHost sheet) => slicer.RemoveFromSheet((IDrawingAnchor)sheet);
        }
    }
}
