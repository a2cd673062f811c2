using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// List of anchor points. The list starts empty.
    /// </summary>
    internal class AnchorPointList
    {
        private List<AnchorPoint> points;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnchorPointList" /> class.
        /// </summary>
        public AnchorPointList()
        {
            this.points = new List<AnchorPoint>();
        }

        public List<AnchorPoint> Points { get => this.points; set => this.points = value; }
    }
}
