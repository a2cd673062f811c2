/*
 * Builds the JSON for sparkline values and resolves the cell data they draw on.
 * SparklineExValueItem and CascadeSparklineExValue each wrap a name and a payload and emit an
 * object with name, value and typeName keys, with the payload's own JObject nested under value;
 * ToJsonString flattens that to compact text. SparklineImage derives from the payload type that
 * SparklineExValueItem carries and writes only the fields that are set. ExcelReferenceHelper is a
 * set of static steps for references: find the sheet model, evaluate a cell's formula, expand the
 * result into a cell list, fill empty entries with a given string, pick out a lone cell, or render
 * the formula as text.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    ///迷你图组件JSON的实现类
    /// </summary>
    internal class SparklineExValueItem : SparklineExValueBase
    {
        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private SparklineImageBase value;

        /// <summary>
        /// 迷你图信息
        /// </summary>
        public SparklineImageBase Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="image"></param>
        public SparklineExValueItem(string name, SparklineImageBase image)
        {
            // Neither argument is checked; a null image is accepted because ToJson guards Value
            // with a null-conditional call.
            Value = image;
            Name = name;
        }

        /// <summary>
        /// 返回迷你类型
        /// </summary>
        public static string TypeName
        {
            get
            {
                // CascadeSparklineExValue.TypeName returns the same string, so both wrappers carry
                // the same typeName key.
                return "SparklineExValue";
            }
        }


        /// <summary>
        /// 获得图表的 JSON 对象
        /// </summary>
        public JObject ToJson()
        {
            // When Value is null, the null-conditional call yields null and the value key holds no
            // object, instead of the call throwing.
            JObject jObject = new JObject
            {
                ["name"] = Name,
                ["value"] = Value?.ToJson(),
                ["typeName"] = TypeName
            };
            return jObject;
        }

        /// <summary>
        /// 获得迷你图的 JSON 字符串
        /// </summary>
        public string ToJsonString()
        {
            // Formatting.None gives the compact form with no indentation or line breaks.
            return ToJson().ToString(Formatting.None);
        }
    }

    /// <summary>
    /// JSON 级联迷你图
    /// </summary>
    internal class CascadeSparklineExValue : SparklineExValueBase
    {
        private const string SparklineExValueTypeName = "SparklineExValue";

        private string name;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private CascadeSparkline value;

        /// <summary>
        /// 级联迷你图信息
        /// </summary>
        public CascadeSparkline Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// 构造函数，默认名称初始化为"CASCADESPARKLINE"
        /// </summary>
        public CascadeSparklineExValue(CascadeSparkline sparkline)
        {
            // Value must stay non-null, because ToJson calls Value.ToJsonObject without a check.
            Value = sparkline;
            // The name is fixed here; callers that want another name must set Name after
            // construction.
            Name = "CASCADESPARKLINE";
        }

        /// <summary>
        /// 返回迷你类型
        /// </summary>
        public string TypeName
        {
            get
            {
                return SparklineExValueTypeName;
            }
        }

        /// <summary>
        /// 获得级联迷你图的 JSON 对象
        /// </summary>
        public JObject ToJson()
        {
            JObject jObject = new JObject
            {
                ["name"] = Name,
                ["value"] = Value.ToJsonObject(),
                ["typeName"] = TypeName
            };
            return jObject;
        }

        /// <summary>
        /// 获得级联迷你图的 JSON 字符串
        /// </summary>
        public string ToJsonString()
        {
            return ToJson().ToString(Formatting.None);
        }

    }

    /// <summary>
    /// JSON 迷你图的实现类
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    internal class SparklineImage : SparklineImageBase
    {
        /// <summary>
        /// 迷你图对象自身的url
        /// </summary>
        private string url;
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        ///图片的base64数据 
        /// </summary>
        private string imageBase64Data;
        public string ImageBase64Data
        {
            get { return imageBase64Data; }
            set { imageBase64Data = value; }
        }

        /// <summary>
        /// 绘制参考系类型
        /// </summary>
        private int drawType;
        public int DrawType
        {
            get { return drawType; }
            set { drawType = value; }
        }

        /// <summary>
        /// 像素值的高
        /// </summary>
        private double? height;
        public double? Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// 像素值的宽
        /// </summary>
        private double? width;
        public double? Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// 图片描述
        /// </summary>
        private string altText;
        public string AltText
        {
            get { return altText; }
            set { altText = value; }
        }

        /// <summary>
        /// 除去上限的高度
        /// </summary>
        private int? clipY;
        public int? ClipY
        {
            get { return clipY; }
            set { clipY = value; }
        }

        /// <summary>
        /// 除去左限的距离
        /// </summary>
        private int? clipX;
        public int? ClipX
        {
            get { return clipX; }
            set { clipX = value; }
        }

        /// <summary>
        /// 每幅宽度
        /// </summary>
        private int? clipWidth;
        public int? ClipWidth
        {
            get { return clipWidth; }
            set { clipWidth = value; }
        }

        /// <summary>
        ///每幅高度
        /// </summary>
        private int? clipHeight;
        public int? ClipHeight
        {
            get { return clipHeight; }
            set { clipHeight = value; }
        }

        /// <summary>
        ///垂直排列方式
        /// </summary>
        private int? vAlign;
        public int? VAlign
        {
            get { return vAlign; }
            set { vAlign = value; }
        }

        /// <summary>
        ///水平排列方式
        /// </summary>
        private int? hAlign;
        public int? HAlign
        {
            get { return hAlign; }
            set { hAlign = value; }
        }

        /// <summary>
        /// 图片的唯一Id
        /// </summary>
        private string imageId;
        public string ImageId
        {
            get { return imageId; }
            set { imageId = value; }
        }

        private string src;
        public string Src
        {
            get { return src; }
            set { src = value; }
        }

        /// <summary>
        /// 获得JSON对象
        /// </summary>
        public JObject ToJson()
        {
            // The JsonObject attribute on this class only matters when Json.NET serializes the
            // object itself. Here the JObject is built by hand, and each key is added only when
            // its own check passes, in the order of the statements below.
            JObject jObject = new JObject();


            // If both are set, the output carries only imageId, which is added at the end.
            if (ImageBase64Data != null && ImageId == null)
            {
                //只有当没有上传图片id时才传入图片的base64串
                jObject["imageBase64Data"] = ImageBase64Data;
            }

            if (Url != null)
            {
                jObject["url"] = Url;
            }

            if (Src != null)
            {
                jObject["src"] = Src;
            }

            // -1 is the value that keeps drawType out; since the field starts at 0, a new instance
            // writes drawType 0 unless DrawType is set to -1 first.
            if (DrawType != -1)
            {
                jObject["drawType"] = DrawType;
            }

            // The nullable size, clip and alignment values are written only when they hold a
            // value, so an explicit 0 is written but an unset value is not.
            if (Height.HasValue)
            {
                jObject["height"] = Height;
            }

            if (Width.HasValue)
            {
                jObject["width"] = Width;
            }

            if (AltText != null)
            {
                jObject["altText"] = AltText;
            }

            if (ClipY.HasValue)
            {
                jObject["clipY"] = ClipY;
            }

            if (ClipX.HasValue)
            {
                jObject["clipX"] = ClipX;
            }

            if (ClipWidth.HasValue)
            {
                jObject["clipWidth"] = ClipWidth;
            }

            if (ClipHeight.HasValue)
            {
                jObject["clipHeight"] = ClipHeight;
            }

            if (VAlign.HasValue)
            {
                jObject["vAlign"] = VAlign;
            }

            if (HAlign.HasValue)
            {
                jObject["hAlign"] = HAlign;
            }

            if (ImageId != null)
            {
                jObject["imageId"] = ImageId;
            }

            return jObject;
        }
    }

    /// <summary>
    /// 迷你图引用解析类
    /// </summary>
    internal static class ExcelReferenceHelper
    {
        /// <summary>
        /// 获取工作表
        /// </summary>
        internal static Worksheet2 GetReference(IWorksheet2 worksheet)
        {
            // Returns null when there is no sheet, and also when the sheet is not a sheet model
            // (Worksheet2), because the as cast gives null.
            if (worksheet == null)
            {
                return null;
            }

            return worksheet as Worksheet2;
        }

        /// <summary>
        /// 返回公式引用的计算结果
        /// </summary>
        internal static CalcReferenceResult GetCalcResult(CellItem item, Worksheet2 sheet, int row, int column)
        {
            // A null item, a null formula and an error formula all return null before any
            // evaluation.
            if (item == null ||
                item.Formula == null)
            {
                return null;
            }
            if (item.Formula.IsError)
            {
                return null;
            }

            // The cast assumes every non-error formula here is a FormulaTarget; any other type
            // throws InvalidCastException.
            var formula = (FormulaTarget)item.Formula;
            bool flag;
            // The item's own sheet takes precedence; the passed sheet is used only when the item
            // names none.
            Worksheet2 targetSheet = item.Sheet ?? sheet;

            var result = formula.Compiled.g(targetSheet, row, column, CellRange.jar, out flag, false, null);
            return result;
        }

        /// <summary>
        /// 返回单元格列表
        /// </summary>
        internal static System.Collections.Generic.List<CellResult> ToCellList(CalcReferenceResult result)
        {
            // A result that is null, not of kind Reference, or has a null jc is turned into a
            // one-element list holding a default CellResult whose iwg is CellResultKind.Error.
            // That way the failure shows up as an error entry rather than as a null list.
            if (result == null || result.ix != ResultKind.Reference || result.jc == null)
            {
                CellResult errorCell;
                errorCell = default(CellResult);
                errorCell.iwg = CellResultKind.Error;
                return new System.Collections.Generic.List<CellResult>()
                {
                    errorCell
                };
            }

            // ToList builds a new list, so later changes to it, such as those made by
            // FillEmptyText, do not alter result.jc.
            return System.Linq.Enumerable.ToList(result.jc);
        }

        /// <summary>
        /// 为空文本填充默认值
        /// </summary>
        internal static System.Collections.Generic.List<CellResult> FillEmptyText(List<CellResult> cells, string text)
        {
            // A null list is passed back as null; an empty list comes back unchanged.
            if (cells == null)
            {
                return null;
            }
            for (int i = 0; i < cells.Count; i++)
            {
                // The element is read into a local, changed, then stored back at index i, so the
                // new value lands in the list even when the indexer hands out a copy.
                var cell = cells[i];
                if (string.IsNullOrEmpty(cell.iwe))
                {
                    cell.iwe = text;
                    cells[i] = cell;
                }
            }

            return cells;
        }

        /// <summary>
        /// 尝试获取唯一的单元格
        /// </summary>
        internal static bool TryGetSingleCell(IEnumerable<CellResult> cells, out CellResult cell)
        {
            // cell is set to default first so the out parameter is assigned on every return,
            // including the failing ones.
            cell = default(CellResult);
            if (cells == null)
            {
                return false;
            }

            List<CellResult> list = System.Linq.Enumerable.ToList(cells);
            // Exactly one element is required: an empty sequence and one with two or more both
            // return false and leave cell at default.
            if (list.Count != 1)
            {
                return false;
            }
            cell = list[0];
            return true;
        }

        /// <summary>
        /// 获取公式文本
        /// </summary>
        internal static string GetText(CellItem item, Worksheet2 sheet, int row, int column)
        {
            // Unlike GetCalcResult, a missing item or formula gives an empty string here, not
            // null.
            if (item == null ||
                item.Formula == null)
            {
                return string.Empty;
            }

            Worksheet2 targetSheet;
            // An error formula is rendered through its own ToText without the FormulaTarget cast,
            // so it still produces text. Both branches pass the same arguments and fall back from
            // the item's sheet to the given one.
            if (item.Formula.IsError)
            {
                Worksheet2 ownerSheet = item.Sheet ?? sheet;
                return item.Formula.ToText(ownerSheet, row, column, false, TextSourceKind.File, true, false, false, false);
            }

            FormulaTarget formula = (FormulaTarget)item.Formula;
            targetSheet = item.Sheet ?? sheet;
            return formula.ToText(targetSheet, row, column, false, TextSourceKind.File, true, false, false, false);
        }
    }
}
