#pragma warning disable CS0659
#pragma warning disable CS0661

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The default value has X and Y at 0.0 and Index at 0.
    /// </summary>
    internal struct PositionedIndex
    {
        public double X;
        public double Y;
        public int Index;
    }
}
