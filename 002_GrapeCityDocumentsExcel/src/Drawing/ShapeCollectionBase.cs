namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What a sheet's drawing is built of: a shape, or the item list of a group shape. A shape stands
    /// in a group (a, its parent group; null for a shape of the sheet itself); a group's item list
    /// stands in no group of its own.
    /// </summary>
    internal abstract class ShapeCollectionBase : ChartBase
    {
        /// <summary>The group this stands in, or null.</summary>
        public virtual ShapeCollectionBase OwnerGroup
        {
            get { return null; }
        }
    }
}
