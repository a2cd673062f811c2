using System;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// The cell type of a cell (its "cellType" JSON object): the kind (bh, typeName: CheckBox,
    /// ComboBox, HyperLink, Button, RadioButtonList, ...) and the options of that kind, each under
    /// the JSON name the style serializer writes it with. A value left null is not set.
    /// </summary>
    internal class CellStyle : IEquatable<CellStyle>
    {
        /// <summary>"marginTop"</summary>
        public double? s;

        /// <summary>"marginRight"</summary>
        public double? t;

        /// <summary>"marginBottom"</summary>
        public double? u;

        /// <summary>"marginLeft"</summary>
        public double? v;

        /// <summary>"buttonBackColor"</summary>
        public string w;

        /// <summary>"padding"</summary>
        public string x;

        /// <summary>"selectedBackColor"</summary>
        public string y;

        /// <summary>"selectedForeColor"</summary>
        public string z;

        /// <summary>"selectionMode"</summary>
        public int? aa;

        /// <summary>"caption"</summary>
        public CaptionInfo ab;

        /// <summary>"textTrue"</summary>
        public string ac;

        /// <summary>"textIndeterminate"</summary>
        public string ad;

        /// <summary>"textFalse"</summary>
        public string ae;

        /// <summary>"isThreeState"</summary>
        public bool? af;

        /// <summary>"mode"</summary>
        public string ag;

        /// <summary>"hitTestMode"</summary>
        public string ah;

        /// <summary>"textEditable"</summary>
        public bool? ai;

        /// <summary>"editorValueType"</summary>
        public int? aj;

        /// <summary>"itemHeight"</summary>
        public int? ak;

        /// <summary>"editable"</summary>
        public bool? al;

        /// <summary>"maxDropDownItems"</summary>
        public int? am;

        /// <summary>"linkColor"</summary>
        public string an;

        /// <summary>"visitedLinkColor"</summary>
        public string ao;

        /// <summary>"linkToolTip"</summary>
        public string ap;

        /// <summary>"target"</summary>
        public int? aq;

        /// <summary>"link"</summary>
        public string ar;

        /// <summary>"activeOnClick"</summary>
        public bool? @as;

        /// <summary>"layout"</summary>
        public CellTypeLayout at;

        /// <summary>"resolver"</summary>
        public CellTypeBody au;

        /// <summary>"editorType"</summary>
        public int? aw;

        /// <summary>"format"</summary>
        public string ax;

        /// <summary>"boxSize": a size in pixels or "auto".</summary>
        public BoxSizeInfo ay;

        /// <summary>"direction"</summary>
        public int? az;

        /// <summary>The cell type's other options, kept as the JSON they were read from (a JSON cell type).</summary>
        public Newtonsoft.Json.Linq.JObject ch;

        /// <summary>"isFlowLayout"</summary>
        public bool? ba;

        /// <summary>"itemSpacing"</summary>
        public CellTypeSpacing bc;

        /// <summary>"maxColumnCount"</summary>
        public double? bd;

        /// <summary>"maxRowCount"</summary>
        public double? be;

        /// <summary>"text"</summary>
        public string bf;

        /// <summary>"textAlign"</summary>
        public int? bg;

        /// <summary>"typeName"</summary>
        public string bh;

        /// <summary>"allowFloat"</summary>
        public bool? bk;

        /// <summary>"forStartDate"</summary>
        public bool? bj;

        /// <summary>"leftTextStyle"</summary>
        public TextStyle bl;

        /// <summary>"topTextStyle"</summary>
        public TextStyle bm;

        /// <summary>"rightTextStyle"</summary>
        public TextStyle bn;

        /// <summary>"bottomTextStyle"</summary>
        public TextStyle bo;

        /// <summary>"insideTextStyle"</summary>
        public TextStyle bp;

        /// <summary>"showDefaultTips"</summary>
        public bool? bq;

        /// <summary>"allowMoveOrResizeTask"</summary>
        public bool? br;

        /// <summary>"allowLinkTask"</summary>
        public bool? bs;

        /// <summary>"allowChangeProgress"</summary>
        public bool? bt;

        /// <summary>"allowDragNewTask"</summary>
        public bool? bu;

        /// <summary>"backColor"</summary>
        public string bv;

        /// <summary>"topTierTextStyle"</summary>
        public TextStyle bw;

        /// <summary>"middleTierTextStyle"</summary>
        public TextStyle bx;

        /// <summary>"bottomTierTextStyle"</summary>
        public TextStyle by;

        /// <summary>"allowDragScroll"</summary>
        public bool? bz;

        /// <summary>"maxSize"</summary>
        public int? ca;

        /// <summary>"accept"</summary>
        public string cb;

        /// <summary>"isPreviewEnabled"</summary>
        public bool? cc;

        /// <summary>"isDownloadEnabled"</summary>
        public bool? cd;

        /// <summary>"isClearEnabled"</summary>
        public bool? ce;

        /// <summary>"valuePath"</summary>
        public string cf;

        /// <summary>whether "valuePath" is written even when unset (as an explicit null)</summary>
        public bool cg;

        /// <summary>"resolvor" (the older spelling of resolver)</summary>
        public CellTypeBody av;

        /// <summary>"items": the entries of a combo box or list</summary>
        public System.Collections.Generic.IReadOnlyList<ValueEntry> bb;

        /// <summary>whether the check box is drawn checked in its three-state cycle</summary>
        public bool bi;

        /// <summary>The check boxes or radio buttons of a list cell type (text and value each), in order.</summary>
        public System.Collections.Generic.List<SelectFieldItem> SelectItems;

        /// <summary>The entries of a combo box cell type (texts, or text and value items), in order.</summary>
        public System.Collections.Generic.List<object> ComboItems;

        /// <summary>The check box or radio button items, kept by the style (made empty on first use).</summary>
        public System.Collections.Generic.IList<SelectFieldItem> b()
        {
            return SelectItems ??= new System.Collections.Generic.List<SelectFieldItem>();
        }

        /// <summary>The combo box items, kept by the style (made empty on first use).</summary>
        public System.Collections.Generic.IList<object> c()
        {
            return ComboItems ??= new System.Collections.Generic.List<object>();
        }

        public string TypeName
        {
            get => bh;
            set => bh = value;
        }

        public CellStyle Clone()
        {
            return (CellStyle)MemberwiseClone();
        }

        /// <summary>Equal kind and options, field by field.</summary>
        public bool Equals(CellStyle other)
        {
            if (other == null)
                return false;
            foreach (var field in typeof(CellStyle).GetFields())
            {
                if (!Equals(field.GetValue(this), field.GetValue(other)))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CellStyle);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(bh);
            hash.Add(ag);
            hash.Add(ac);
            hash.Add(ae);
            return hash.ToHashCode();
        }
    }
}
