using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The data of an extended (chartex) chart (cx:chartData): one data item per series data
    /// block, each with its numeric and string dimensions.
    /// </summary>
    internal class ChartDataModel
    {
        public List<ChartDataItemModel> e = new List<ChartDataItemModel>();

        public List<ChartDataItemModel> Items
        {
            get { return this.e; }
            set { this.e = value; }
        }

        /// <summary>A copy with its own list of data items; the items are shared.</summary>
        public ChartDataModel Clone()
        {
            var copy = (ChartDataModel)this.MemberwiseClone();
            if (this.e != null)
            {
                copy.e = new List<ChartDataItemModel>(this.e);
            }
            return copy;
        }
    }

    /// <summary>One data block (cx:data): its id and its numeric and string dimensions.</summary>
    internal class ChartDataItemModel
    {
        public List<NumericDimension> e;
        public List<DimensionModel> f;
        /// <summary>id, which the series' data id refers to.</summary>
        public uint h;

        public List<NumericDimension> NumericDimensions
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public List<DimensionModel> StringDimensions
        {
            get { return this.f; }
            set { this.f = value; }
        }

        public uint Id
        {
            get { return this.h; }
            set { this.h = value; }
        }
    }

    /// <summary>
    /// A string dimension (cx:strDim): its kind, the formula of its cells, the levels of cached
    /// values and the formula of its name.
    /// </summary>
    internal class DimensionModel
    {
        /// <summary>f: the cells' formula.</summary>
        public FormulaReference e;
        /// <summary>nf: the name's formula.</summary>
        public FormulaReference f;
        public List<DimensionLevelModel> g;
        public LevelType h;

        public FormulaReference Formula
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public LevelType Type
        {
            get { return this.h; }
            set { this.h = value; }
        }
    }
}
