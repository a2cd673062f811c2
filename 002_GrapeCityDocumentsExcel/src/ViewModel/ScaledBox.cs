#pragma warning disable CS0659
#pragma warning disable CS0661

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The default value has all coordinates and Order at zero.
    /// </summary>
    internal struct ScaledBox
    {
        public double Left;
        public double Top;
        public double Right;
        public int Order;
    }
}
