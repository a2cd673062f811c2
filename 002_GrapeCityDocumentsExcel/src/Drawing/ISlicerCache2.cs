namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A workbook's slicer cache as the workbook's cache list and the slicer shapes reach it
    /// (SlicerCache3 is the one kind): its name and the name of the field or column it slices, the
    /// slicers on it, the index of its source, its cached items, whether it is detached from its
    /// source, and a copy of it for another workbook. The slicer shape code names the same
    /// members pw (name), px (source name), py (slicers), pz (source index), ahs (detached) and
    /// aht (copy).
    /// </summary>
    internal interface ISlicerCache2
    {
        string Name { get; set; }

        string SourceName { get; set; }

        SlicerList SlicerItemReferences { get; }

        int SourceIndex { get; set; }

        ISlicerItemSource CachedItems { get; }

        bool IsDetached();

        ISlicerCache2 CloneForWorkbook(IWorkbook2 workbook);

        string pw
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        string px
        {
            get { return this.SourceName; }
        }

        SlicerList py
        {
            get { return this.SlicerItemReferences; }
        }

        int pz
        {
            get { return this.SourceIndex; }
            set { this.SourceIndex = value; }
        }

        bool ahs()
        {
            return this.IsDetached();
        }

        ISlicerCache2 aht(IWorkbook2 workbook)
        {
            return this.CloneForWorkbook(workbook);
        }
    }
}
