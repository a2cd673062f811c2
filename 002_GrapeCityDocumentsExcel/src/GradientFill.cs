/*
 * Describes a gradient fill as a PropertyBag record: an owned list of GradientStop2 stops, plus
 * left, right, top, bottom and degree values stored as doubles. Each property reads and writes its
 * static key through GetValue and SetValue. The constructor sets ReplaceOnMerge to true, as
 * FillRecord's does.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class GradientFill : StyleRecordBase
    {
        /// <summary>
        /// The stops key is defined with null rather than an empty list, so code that reads Stops
        /// should be ready for null before iterating.
        /// </summary>
        public static readonly PropertyKey StopsProperty = PropertyKey.Define("Stops", null, typeof(OwnedList<GradientStop2>), typeof(GradientFill));
        /// <summary>
        /// The four edge values and Degree are independent doubles; this class does not tie any of
        /// them to the others.
        /// </summary>
        public static readonly PropertyKey LeftProperty = PropertyKey.Define("Left", 0, typeof(double), typeof(GradientFill));
        public static readonly PropertyKey RightProperty = PropertyKey.Define("Right", 0, typeof(double), typeof(GradientFill));
        public static readonly PropertyKey TopProperty = PropertyKey.Define("Top", 0, typeof(double), typeof(GradientFill));
        public static readonly PropertyKey BottomProperty = PropertyKey.Define("Bottom", 0, typeof(double), typeof(GradientFill));
        public static readonly PropertyKey DegreeProperty = PropertyKey.Define("Degree", 0, typeof(double), typeof(GradientFill));
        public OwnedList<GradientStop2> Stops
        {
            get { return GetValue<OwnedList<GradientStop2>>(StopsProperty); }
            set { SetValue(StopsProperty, value); }
        }
        public double Left
        {
            get { return GetValue<double>(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }
        public double Right
        {
            get { return GetValue<double>(RightProperty); }
            set { SetValue(RightProperty, value); }
        }
        public double Top
        {
            get { return GetValue<double>(TopProperty); }
            set { SetValue(TopProperty, value); }
        }
        public double Bottom
        {
            get { return GetValue<double>(BottomProperty); }
            set { SetValue(BottomProperty, value); }
        }
        public double Degree
        {
            get { return GetValue<double>(DegreeProperty); }
            set { SetValue(DegreeProperty, value); }
        }
        /// <summary>
        /// Replaces (rather than merges into) the fill it is applied over, the same as FillRecord.
        /// </summary>
        public GradientFill()
        {
            ReplaceOnMerge = true;
        }
    }
}
