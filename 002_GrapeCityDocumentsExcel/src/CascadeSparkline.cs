/*
 * Keeps the settings of a cascade sparkline, created from a point array and a pointer index, and
 * turns them into a Json.NET JObject through ToJson. Every field is set through a plain property
 * with no checks, so ToJson alone decides what reaches the JSON. Arrays are left out when null and
 * strings when null or empty. The nullable bounds are left out when unset, while pointIndex,
 * vertical and sparkLineExType are always written.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 级联迷你图的 Info 实现类
    /// </summary>
    internal class CascadeSparkline : SparklineBase
    {
        /// <summary>
        /// Starts as an empty array rather than null, but the constructor overwrites it with
        /// whatever array the caller passes, null included.
        /// </summary>
        private double[] points = Array.Empty<double>();

        /// <summary>
        /// 数据点
        /// </summary>
        public double[] Points
        {
            get { return points; }
            set { points = value; }
        }

        private double pointIndex;

        /// <summary>
        /// 指针索引
        /// </summary>
        public double PointIndex
        {
            get { return pointIndex; }
            set { pointIndex = value; }
        }

        private string[] labels = Array.Empty<string>();

        /// <summary>
        /// 标签
        /// </summary>
        public string[] Labels
        {
            get { return labels; }
            set { labels = value; }
        }

        /// <summary>
        /// 最小值
        /// </summary>
        private double? minimum;

        public double? Minimum
        {
            get { return minimum; }
            set { minimum = value; }
        }

        private double? maximum;

        /// <summary>
        /// 最大值
        /// </summary>
        public double? Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        private string colorPositive = "#8CBF64";

        /// <summary>
        /// 正色
        /// </summary>
        public string ColorPositive
        {
            get { return colorPositive; }
            set { colorPositive = value; }
        }

        private string colorNegative = "#D6604D";

        /// <summary>
        /// 负色
        /// </summary>
        public string ColorNegative
        {
            get { return colorNegative; }
            set { colorNegative = value; }
        }

        private bool vertical = false;


        /// <summary>
        /// 是否垂直
        /// </summary>
        public bool Vertical
        {
            get { return vertical; }
            set { vertical = value; }
        }

        /// <summary>
        /// 范围
        /// </summary>
        private string[] itemTypeRange = Array.Empty<string>();

        public string[] ItemTypeRange
        {
            get { return itemTypeRange; }
            set { itemTypeRange = value; }
        }

        /// <summary>
        /// Has no initial value, so colorTotal stays out of the JSON until a non-empty value is
        /// set; the other two colors start with fixed strings and are therefore written unless
        /// cleared.
        /// </summary>
        private string colorTotal;

        /// <summary>
        /// 总计颜色
        /// </summary>
        public string ColorTotal
        {
            get { return colorTotal; }
            set { colorTotal = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="points"></param>
        /// <param name="pointIndex"></param>
        public CascadeSparkline(double[] points, double pointIndex) : base(SparklineType.CASCADESPARKLINE)
        {
            this.points = points;
            this.pointIndex = pointIndex;
        }

        /// <summary>
        /// 获得JSON对象
        /// </summary>
        public JObject ToJson()
        {
            // Example: new CascadeSparkline(new[] { 1.0, 2.0 }, 0) with nothing else set gives
            // points [1.0, 2.0], pointIndex 0, labels [], colorPositive, colorNegative, vertical
            // false, itemTypeRange [] and sparkLineExType, but no minimum, maximum or colorTotal.
            JObject jObject = new JObject();

            if (Points != null)
            {
                // An empty array still produces an empty JSON array; only a null array drops the
                // key.
                jObject["points"] = new JArray(Points);
            }
            jObject["pointIndex"] = PointIndex;
            if (Labels != null)
            {
                jObject["labels"] = new JArray(Labels);
            }
            if (Minimum.HasValue)
            {
                jObject["minimum"] = Minimum.Value;
            }
            if (Maximum.HasValue)
            {
                jObject["maximum"] = Maximum.Value;
            }
            if (!String.IsNullOrEmpty(ColorPositive))
            {
                jObject["colorPositive"] = ColorPositive;
            }
            if (!String.IsNullOrEmpty(ColorNegative))
            {
                jObject["colorNegative"] = ColorNegative;
            }
            jObject["vertical"] = Vertical;
            if (ItemTypeRange != null)
            {
                jObject["itemTypeRange"] = new JArray(ItemTypeRange);
            }
            if (!String.IsNullOrEmpty(ColorTotal))
            {
                jObject["colorTotal"] = ColorTotal;
            }
            // The value comes from the base class and is cast to int, so it is written as a
            // number.
            jObject["sparkLineExType"] = (int)base.c;
            return jObject;
        }
    }
}
