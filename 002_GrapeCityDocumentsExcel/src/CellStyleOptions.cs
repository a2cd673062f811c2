/*
 * Holds per-cell display options such as ellipsis, tips, tab stops, buttons, drop-downs,
 * watermark, padding, decorations, masks, background image and formats, and records in a
 * CellDisplayOptions bit set which of them count as set. Compact derives those bits from the
 * current values. Add merges another instance by the bits, either overriding this instance's
 * values or only filling the gaps. StyleReference.ResolveInherited walks a named style's
 * basedOnName chain through a dictionary and folds each base's format, number format and options
 * into its own. ResolvedStyle bundles a resolved format, number format and options with an owning
 * range so they can be compared by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    #region element diff

    /// <summary>
    /// One bit per option of CellStyleOptions, combined with | and tested with &amp;; All is -1, so
    /// every bit is set, including bits that have no named member.
    /// </summary>
    [Flags]
    internal enum CellDisplayOptions
    {
        None = 0,
        ShowEllipsis = 1,
        ShowTip = 2,
        TabStop = 8,
        CellButtons = 16,
        DropDowns = 32,
        AllowEditInCell = 64,
        WaterMark = 128,
        LableData = 256,
        Decoration = 512,
        BackgroundImage = 1024,
        ImageLayout = 2048,
        CellPadding = 4096,
        Mask = 8192,
        FormatString = 16384,
        CustomFormatter = 32768,
        All = -1
    }
    #endregion //element diff

    /// <summary>
    /// Option values are plain fields, and Flags says which of them count when merging. A new
    /// instance or a copy from Clone has Flags None until Compact, a merge or a caller sets it, and
    /// Add ignores an argument whose Flags is None.
    /// </summary>
    internal class CellStyleOptions : ICloneable, IRangeSet<CellStyleOptions>, IEquatable<CellStyleOptions>
    {
        /// <summary>
        /// showEllipsis defaults to false, while showTip, tabStop and allowEditInCell below default
        /// to true; this is why Compact sets the AllowEditInCell bit only for false.
        /// </summary>
        private bool showEllipsis;                     /// <summary>
        /// 获得Cell Button集合
        /// </summary>
        private List<GrapeCity.Documents.Excel.AutoIo.Styles.CellButton> cellButtons;

        /// <summary>
        /// 获得DropDowns集合
        /// </summary>
        private List<GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown> dropDowns;

        /// <summary>
        /// 获取或设置CellStyle的水印属性
        /// </summary>
        private string waterMark;

        /// <summary>
        /// 获取或设置单元格Padding
        /// </summary>
        private string cellPadding;

        /// <summary>
        /// 水印(光标到单元格上时显示的内容)相关的LableData属性
        /// </summary>
        private GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.LabelOptions labelData;

        private GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.IWorksheetStyleData customFormatter;

        /// <summary>
        /// Starts as an empty list rather than null, so Compact sets the Decoration bit on a fresh
        /// instance unless a caller assigns null.
        /// </summary>
        private List<GrapeCity.Documents.Excel.AutoIo.Styles.BorderSource> decorations = new List<GrapeCity.Documents.Excel.AutoIo.Styles.BorderSource>();

        private List<GrapeCity.Documents.Excel.AutoIo.Styles.BorderStyleEntry> masks;

        /// <summary>
        /// 获取或设置BackgroundImage属性设置
        /// </summary>
        private BackgroundImage backgroundImage;

        /// <summary>
        /// 图片的展现形式
        /// 平铺，拉伸，放大，缩小...
        /// </summary>
        private BackgroundImageLayout imageLayout;

        /// <summary>
        /// None of the option setters change this; only the Flags setter, Clear, Normalize,
        /// Compact, Remove and the two Apply methods do.
        /// </summary>
        private CellDisplayOptions flags = CellDisplayOptions.None;

        private FormatOptions format;

        /// <summary>
        /// 获取或设置CustomFormat
        /// </summary>
        public GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.IWorksheetStyleData CustomFormatter
        {
            get { return customFormatter; }
            set { customFormatter = value; }
        }

        public List<GrapeCity.Documents.Excel.AutoIo.Styles.BorderSource> Decorations
        {
            get { return decorations; }
            set { decorations = value; }
        }

        public List<GrapeCity.Documents.Excel.AutoIo.Styles.BorderStyleEntry> Masks
        {
            get { return masks; }
            set { masks = value; }
        }
        /// <summary>
        /// 获取或设置单元格的图片布局
        /// </summary>
        public BackgroundImageLayout ImageLayout
        {
            get { return imageLayout; }
            set { imageLayout = value; }
        }
        /// <summary>
        /// 当用户使用该CellType的时候是否需要可以看到ellipsis
        /// 即ValueTooLongMark设置的三个小点...
        /// </summary>
        public bool ShowEllipsis { get => showEllipsis; set => showEllipsis = value; }        /// <summary>
                                                                 /// 是否展示tips
                                                                 /// </summary>
        public bool ShowTip { get => showTip; set => showTip = value; }
        private bool showTip = true;

        /// <summary>
        /// 定义单元格焦点是否可以通过TAB键获取
        /// </summary>
        public bool TabStop { get => tabStop; set => tabStop = value; }
        private bool tabStop = true;

        /// <summary>
        /// Equals(object) ignores Flags, but the typed Equals compares Flags before anything else.
        /// </summary>
        public CellDisplayOptions Flags { get => flags; set => flags = value; }

        public List<GrapeCity.Documents.Excel.AutoIo.Styles.CellButton> CellButtons
        {
            get { return this.cellButtons; }
            set { this.cellButtons = value; }
        }
        public List<GrapeCity.Documents.Excel.AutoIo.Styles.CellDropDown> DropDowns 
        {
            get { return this.dropDowns; }
            set { this.dropDowns = value; }
        }
        public string WaterMark 
        {
            get { return waterMark; }
            set { waterMark = value; }
        }
        public string CellPadding 
        {
            get { return cellPadding; }
            set { cellPadding = value; }
        }
        public GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.LabelOptions LabelData 
        {
            get { return labelData; }
            set { labelData = value; }
        }

        internal BackgroundImage BackgroundImage
        {
            get { return backgroundImage; }
            set { backgroundImage = value; }
        }
        /// <summary>
        /// 是否允许直接在单元格中编辑值
        /// </summary>
        public bool AllowEditInCell
        {
            get => allowEditInCell; set => allowEditInCell = value;
        }
        private bool allowEditInCell = true;

        public FormatOptions Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Copies the values but not Flags, so the copy starts with Flags None. Call Compact before
        /// merging a copy. ShowTip and TabStop are copied as well. The background image and the
        /// custom formatter are shared, not copied.
        /// </summary>
        public object Clone()
        {
            CellStyleOptions element = new CellStyleOptions();
            element.showEllipsis = showEllipsis;
            element.showTip = showTip;
            element.tabStop = tabStop;
            if (this.cellButtons != null)
                element.cellButtons = this.cellButtons.ConvertAll(item => item.Clone());
            if (this.dropDowns != null)
                element.dropDowns = this.dropDowns.ConvertAll(item => item.Clone());
            if (Decorations != null)
                element.Decorations = Decorations.ConvertAll(item => item.Clone());    
            if (Masks != null)
                element.Masks = Masks.ConvertAll(item => item.Clone());
            // An empty watermark or padding stays null in the copy, so Compact on the copy leaves
            // WaterMark or CellPadding clear even though Compact on the source would set it for
            // the empty string.
            if (!string.IsNullOrEmpty(waterMark))
                element.waterMark = waterMark;
            if (!string.IsNullOrEmpty(cellPadding))
                element.cellPadding = cellPadding;
            if (labelData != null)
                element.labelData = labelData.Clone();

            if (backgroundImage != null)
                element.backgroundImage = backgroundImage;
            element.imageLayout = imageLayout;
            element.AllowEditInCell = this.AllowEditInCell;
            if (this.Format != null)
            {
                element.Format = (FormatOptions)this.Format.Clone();
            }
            element.CustomFormatter = CustomFormatter;
            return element;
        }
        /// <summary>
        /// Compares option values only; Flags is not part of this comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is CellStyleOptions))
            {
                return false;
            }
            var element = (CellStyleOptions)obj;

            if (ShowEllipsis != element.ShowEllipsis || ShowTip != element.ShowTip)
            {
                return false;
            }

            // Passes when both references are equal, both null included; if this side is null and
            // the other is not it fails, otherwise this value's Equals decides. The same pattern
            // is used for padding, watermark, label data and format below.
            if (CustomFormatter != element.CustomFormatter && (CustomFormatter == null || !CustomFormatter.Equals(element.CustomFormatter)))
            {
                return false;
            }
            if (TabStop != element.TabStop || !SequenceComparer.AreEqualList(this.CellButtons, element.CellButtons) || !SequenceComparer.AreEqualList(this.DropDowns, element.DropDowns))
            {
                return false;
            }
            if (CellPadding != element.CellPadding && (CellPadding == null || !CellPadding.Equals(element.CellPadding)))
            {
                return false;
            }
            if (WaterMark != element.WaterMark && (WaterMark == null || !WaterMark.Equals(element.WaterMark)))
            {
                return false;
            }
            if (LabelData != element.LabelData && (LabelData == null || !LabelData.Equals(element.LabelData)))
            {
                return false;
            }
            // object.Equals is true for two nulls and otherwise calls the first argument's Equals.
            if (!object.Equals(backgroundImage, element.backgroundImage)
                || !SequenceComparer.AreEqualList(Decorations, element.Decorations)
                || !SequenceComparer.AreEqualList(Masks, element.Masks)
                || imageLayout != element.imageLayout
                || AllowEditInCell != element.AllowEditInCell)
            {
                return false;
            }
            if (Format != element.Format && (Format == null || !Format.Equals(element.Format)))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Mixes the values Equals(object) looks at and leaves Flags out; lists add only their
        /// count, with -1 for null so a null list and an empty one differ. Example: ShowEllipsis
        /// false then ShowTip true give 17*31+0 = 527, then 527*31+1 = 16338. Overflow wraps in the
        /// default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + (ShowEllipsis ? 1 : 0);
            hash = hash * 31 + (ShowTip ? 1 : 0);
            hash = hash * 31 + (TabStop ? 1 : 0);
            hash = hash * 31 + (AllowEditInCell ? 1 : 0);

            hash = hash * 31 + (CellButtons == null ? -1 : CellButtons.Count);
            hash = hash * 31 + (DropDowns == null ? -1 : DropDowns.Count);
            hash = hash * 31 + (LabelData == null ? 0 : LabelData.GetHashCode());
            hash = hash * 31 + (WaterMark == null ? 0 : WaterMark.GetHashCode());
            hash = hash * 31 + (CellPadding == null ? 0 : CellPadding.GetHashCode());
            hash = hash * 31 + (Decorations == null ? -1 : Decorations.Count);
            hash = hash * 31 + (Masks == null ? -1 : Masks.Count);
            hash = hash * 31 + (backgroundImage == null ? 0 : backgroundImage.GetHashCode());
            hash = hash * 31 + (imageLayout.GetHashCode());


            hash = hash * 31 + (Format == null ? 0 : Format.GetHashCode());
            hash = hash * 31 + (CustomFormatter == null ? 0 : CustomFormatter.GetHashCode());


            return hash;
        }
        /// <summary>
        /// 设置属性值为默认值
        /// </summary>
        public void Clear()
        {
            // Only Flags is reset; the option values stay, so a later Compact rebuilds the bits
            // from them.
            Flags = CellDisplayOptions.None;
        }

        /// <summary>
        /// 设置属性值为有效值
        /// </summary>
        public void Normalize()
        {
            // With Flags All, ApplyFallback copies nothing from another instance, and when this
            // instance is the argument to ApplyOverride every option is copied.
            Flags = CellDisplayOptions.All;

        }

        /// <summary>
        /// 判断CellElement是否为有效
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // True only when Flags is exactly All, as left by Normalize or by merging an instance
            // whose Flags is All; Compact alone never produces All because it sets only named
            // bits.
            return Flags == CellDisplayOptions.All;
        }

        /// <summary>
        /// 使用参数对象对CellStyle的进行属性值进行重写(除未被赋值的属性项)
        /// </summary>
        /// <param name="other"></param>
        /// <param name="calculateDiff"></param>
        public void Add(CellStyleOptions other, bool calculateDiff = true)
        {
            // A null argument or one with Flags None changes nothing, so after Clone both sides
            // need Compact first. With calculateDiff true, options the argument sets overwrite
            // this one's; with false, only options this instance does not set are taken.
            if (other != null && other.Flags != CellDisplayOptions.None)
            {
                if (calculateDiff)
                {
                    ApplyOverride(other);
                    return;
                }
                ApplyFallback(other);
            }
        }

        /// <summary>
        /// Rebuilds Flags from the values: ShowEllipsis, ShowTip and TabStop always count,
        /// reference options count when non-null, ImageLayout when not None, and FormatString when
        /// Format has a non-null f. Example: padding set, AllowEditInCell true, Decorations the
        /// initial empty list and everything else null or None gives 1+2+8+512+4096 = 4619.
        /// </summary>
        public void Compact()
        {
            Flags = CellDisplayOptions.None;
            //这些属性默认应该包含进来，因为是默认显示的
            Flags |= CellDisplayOptions.ShowEllipsis;
            Flags |= CellDisplayOptions.ShowTip;
            Flags |= CellDisplayOptions.TabStop;

            if(this.cellButtons != null)
            {
                Flags |= CellDisplayOptions.CellButtons;
            }
            if (this.dropDowns != null)
            {
                Flags |= CellDisplayOptions.DropDowns;
            }

            if (cellPadding != null)
            {
                Flags |= CellDisplayOptions.CellPadding;
            }

            // The bit marks a departure from the default true; with true the bit stays clear, so a
            // later ApplyFallback takes the other instance's value.
            if (!this.AllowEditInCell)
            {
                Flags |= CellDisplayOptions.AllowEditInCell;
            }

            if (waterMark != null)
            {
                Flags |= CellDisplayOptions.WaterMark;
            }

            if (labelData != null)
            {
                Flags |= CellDisplayOptions.LableData;
            }


            if (Decorations != null)
            {
                Flags |= CellDisplayOptions.Decoration;
            }

            if (backgroundImage != null)
            {
                Flags |= CellDisplayOptions.BackgroundImage;
            }

            if (Masks != null)
            {
                Flags |= CellDisplayOptions.Mask;
            }

            // None counts as unset, in the same way a null reference does above.
            if (imageLayout != BackgroundImageLayout.None)
            {
                Flags |= CellDisplayOptions.ImageLayout;
            }

            if (this.Format?.f != null)
            {
                Flags |= CellDisplayOptions.FormatString;
            }

            if (CustomFormatter != null)
            {
                Flags |= CellDisplayOptions.CustomFormatter;
            }
        }

        /// <summary>
        /// Only recomputes Flags through Compact; no option values are removed.
        /// </summary>
        public void Trim()
        {
            this.Compact();
        }

        /// <summary>Whether other sets no option that this does not set to the same value.</summary>
        public bool Contains(CellStyleOptions other)
        {
            // Equals here binds to the typed overload, which needs identical Flags and equal
            // values. So apart from a null argument, which gives true, the result is true only for
            // an instance with the same Flags and equal values.
            return other == null || ((Flags & other.Flags) == other.Flags && Equals(other));
        }

        /// <summary>Unsets the options other sets when they are the same here; true when any was.</summary>
        public bool Remove(CellStyleOptions other)
        {
            // Also binds to the typed Equals, so Flags must already be identical; a successful
            // call therefore leaves Flags None while every value stays.
            if (other == null || (Flags & other.Flags) == CellDisplayOptions.None || !Equals(other))
                return false;
            Flags &= ~other.Flags;
            return true;
        }

        /// <summary>
        /// 判断当前对象是否等于参数对象
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(CellStyleOptions other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Flags != other.Flags)
            {
                return false;
            }

            return this.Equals((object)other);
        }

        /// <summary>
        /// For each bit the argument sets, takes its value, even null or false, and then adds its
        /// bits. Lists, label data, image and formatter are assigned by reference. Example: this
        /// has padding "1", other has Flags CellPadding and padding "2"; padding becomes "2" and
        /// this gains the CellPadding bit.
        /// </summary>
        public void ApplyOverride(CellStyleOptions other)
        {
            if ((other.Flags & CellDisplayOptions.CellPadding) == CellDisplayOptions.CellPadding)
            {
                this.CellPadding = other.CellPadding;
            }

            if ((other.Flags & CellDisplayOptions.ShowEllipsis) == CellDisplayOptions.ShowEllipsis)
            {
                this.ShowEllipsis = other.ShowEllipsis;
            }

            if ((other.Flags & CellDisplayOptions.AllowEditInCell) == CellDisplayOptions.AllowEditInCell)
            {
                this.AllowEditInCell = other.AllowEditInCell;
            }

            if ((other.Flags & CellDisplayOptions.ShowTip) == CellDisplayOptions.ShowTip)
            {
                this.ShowTip = other.ShowTip;
            }

            if ((other.Flags & CellDisplayOptions.LableData) == CellDisplayOptions.LableData)
            {
                this.LabelData = other.LabelData;
            }

            if ((other.Flags & CellDisplayOptions.CellButtons) == CellDisplayOptions.CellButtons)
            {
                this.CellButtons = other.CellButtons; ;
            }

            if ((other.Flags & CellDisplayOptions.TabStop) == CellDisplayOptions.TabStop)
            {
                this.TabStop = other.TabStop;
            }

            if ((other.Flags & CellDisplayOptions.DropDowns) == CellDisplayOptions.DropDowns)
            {
                this.DropDowns = other.DropDowns;
            }

            if ((other.Flags & CellDisplayOptions.WaterMark) == CellDisplayOptions.WaterMark)
            {
                this.WaterMark = other.WaterMark;
            }

            if ((other.Flags & CellDisplayOptions.Decoration) == CellDisplayOptions.Decoration)
            {
                this.Decorations = other.Decorations;
            }

            if ((other.Flags & CellDisplayOptions.BackgroundImage) == CellDisplayOptions.BackgroundImage)
            {
                this.backgroundImage = other.backgroundImage;
            }

            if ((other.Flags & CellDisplayOptions.Mask) == CellDisplayOptions.Mask)
            {
                this.Masks = other.Masks;
            }

            // Format gets a clone instead of other's reference; a null Format gives null through
            // ?. and the cast.
            if ((other.Flags & CellDisplayOptions.FormatString) == CellDisplayOptions.FormatString)
            {
                this.Format = (FormatOptions)other.Format?.Clone();
            }

            if ((other.Flags & CellDisplayOptions.CustomFormatter) == CellDisplayOptions.CustomFormatter)
            {
                this.CustomFormatter = other.CustomFormatter;
            }

            // Bits only accumulate; bits this instance already had stay set even when the argument
            // lacks them.
            this.Flags |= other.Flags;
        }

        /// <summary>
        /// Mirror of ApplyOverride that tests this instance's bits: every option this instance does
        /// not set is copied from the argument whether or not the argument sets it, so it may
        /// become null or false. Example: this has Flags CellPadding with padding "1", other has
        /// padding "2" and watermark "w"; padding stays "1" and watermark becomes "w".
        /// </summary>
        public void ApplyFallback(CellStyleOptions other)
        {
            if ((this.Flags & CellDisplayOptions.CellPadding) != CellDisplayOptions.CellPadding)
            {
                this.CellPadding = other.CellPadding;
            }

            if ((this.Flags & CellDisplayOptions.ShowEllipsis) != CellDisplayOptions.ShowEllipsis)
            {
                this.ShowEllipsis = other.ShowEllipsis;
            }

            if ((this.Flags & CellDisplayOptions.AllowEditInCell) != CellDisplayOptions.AllowEditInCell)
            {
                this.AllowEditInCell = other.AllowEditInCell;
            }

            if ((this.Flags & CellDisplayOptions.ShowTip) != CellDisplayOptions.ShowTip)
            {
                this.ShowTip = other.ShowTip;
            }

            if ((this.Flags & CellDisplayOptions.LableData) != CellDisplayOptions.LableData)
            {
                this.LabelData = other.LabelData;
            }

            if ((this.Flags & CellDisplayOptions.CellButtons) != CellDisplayOptions.CellButtons)
            {
                this.CellButtons = other.CellButtons; ;
            }

            if ((this.Flags & CellDisplayOptions.TabStop) != CellDisplayOptions.TabStop)
            {
                this.TabStop = other.TabStop;
            }

            if ((this.Flags & CellDisplayOptions.DropDowns) != CellDisplayOptions.DropDowns)
            {
                this.DropDowns = other.DropDowns;
            }

            if ((this.Flags & CellDisplayOptions.WaterMark) != CellDisplayOptions.WaterMark)
            {
                this.WaterMark = other.WaterMark;
            }

            if ((this.Flags & CellDisplayOptions.Decoration) != CellDisplayOptions.Decoration)
            {
                this.Decorations = other.Decorations;
            }

            if ((this.Flags & CellDisplayOptions.BackgroundImage) != CellDisplayOptions.BackgroundImage)
            {
                this.backgroundImage = other.backgroundImage;
            }

            if ((this.Flags & CellDisplayOptions.Mask) != CellDisplayOptions.Mask)
            {
                this.Masks = other.Masks;
            }

            if ((this.Flags & CellDisplayOptions.FormatString) != CellDisplayOptions.FormatString)
            {
                this.Format = (FormatOptions)other.Format?.Clone();
            }

            if ((this.Flags & CellDisplayOptions.CustomFormatter) != CellDisplayOptions.CustomFormatter)
            {
                this.CustomFormatter = other.CustomFormatter;
            }

            this.Flags |= other.Flags;
        }
    }

    /// <summary>
    /// TableStyle的元素信息
    /// </summary>
    internal partial class StyleReference
    {
        /// <summary>
        /// CollectBaseStyles follows a base only when its kind is StyleTargets.NameStyle.
        /// </summary>
        public StyleTargets kind;
        public CellFormat4 style;

        /// <summary>
        /// 要引用的名称表样式的名称
        /// </summary>
        public string name;

        /// <summary>
        /// 要引用的名称表样式的再引用的名称
        /// </summary>
        public string basedOnName;
        public GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle numberFormat;
        public object tag;
        /// <summary>
        /// Options merged with the bases' options in ResolveInherited; stays null when neither this
        /// style nor any base has options.
        /// </summary>
        public CellStyleOptions data;

        /// <summary>
        /// Compares every field with the default comparers. Because CellStyleOptions implements
        /// IEquatable, data goes through the typed Equals, so its Flags must match too.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is StyleReference other &&
                   this.kind == other.kind &&
                   System.Collections.Generic.EqualityComparer<CellFormat4>.Default.Equals(this.style, other.style) &&
                   this.name == other.name &&
                   this.basedOnName == other.basedOnName &&
                   System.Collections.Generic.EqualityComparer<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle>.Default.Equals(this.numberFormat, other.numberFormat) &&
                   System.Collections.Generic.EqualityComparer<object>.Default.Equals(this.tag, other.tag) &&
                   System.Collections.Generic.EqualityComparer<CellStyleOptions>.Default.Equals(this.data, other.data);
        }

        /// <summary>
        /// Folds the same seven fields with multiply-and-add in a fixed order; null fields
        /// contribute 0 through the default comparer.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 167886438;
            hashCode = hashCode * -1521134295 + this.kind.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<CellFormat4>.Default.GetHashCode(this.style);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.name);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.basedOnName);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle>.Default.GetHashCode(this.numberFormat);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<object>.Default.GetHashCode(this.tag);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<CellStyleOptions>.Default.GetHashCode(this.data);
            return hashCode;
        }

        /// <summary>
        ///  注意底层递归引用的TableStyle未处理，需要目前在加工前做一个处理
        /// </summary>
        /// <param name="styles"></param>
        /// <returns></returns>
        public CellFormat4 ResolveInherited(System.Collections.Generic.Dictionary<string, StyleReference> styles)
        {
            // Null means basedOnName is empty or names this style itself. An empty dictionary,
            // when the base is missing, not a NameStyle or already visited, makes the loop do
            // nothing; Trim still runs either way.
            System.Collections.Generic.Dictionary<string, StyleReference> val = CollectBaseStyles(styles);
            if (val != null)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, StyleReference> kvp in val)
                {
                    this.style.Add(kvp.Value.style, false);
                    // Taken from the first base in the dictionary's enumeration that has one;
                    // later bases do not replace it.
                    if (this.numberFormat == null)
                    {
                        this.numberFormat = kvp.Value.numberFormat;
                    }
                    // With no options yet, a clone of the base's options is taken; that clone has
                    // Flags None, and the next base's iteration compacts it before merging.
                    if (this.data == null)
                    {
                        this.data = (CellStyleOptions)kvp.Value.data?.Clone();
                    }
                    else
                    {
                        // Both sides are compacted because Add ignores an argument with Flags None
                        // and ApplyFallback reads this side's bits. Compact always sets at least
                        // three bits, so Add then runs. Compacting the base also changes the Flags
                        // of that shared object in the styles dictionary.
                        this.data.Compact();
                        kvp.Value.data?.Compact();
                        this.data.Add(kvp.Value.data, false);
                    }
                }
            }
            this.style.Trim();
            return this.style;
        }

        private System.Collections.Generic.Dictionary<string, StyleReference> CollectBaseStyles(System.Collections.Generic.Dictionary<string, StyleReference> styles)
        {
            // The visited set starts with this style's own name, so a chain that leads back to it
            // stops there.
            return CollectBaseStyles(styles, new System.Collections.Generic.HashSet<string> { name });
        }

        private System.Collections.Generic.Dictionary<string, StyleReference> CollectBaseStyles(System.Collections.Generic.Dictionary<string, StyleReference> styles, System.Collections.Generic.HashSet<string> visited)
        {
            // A missing base or a self-reference gives null, not an empty dictionary.
            if (string.IsNullOrEmpty(basedOnName) || (basedOnName == name))
            {
                return null;
            }
            System.Collections.Generic.Dictionary<string, StyleReference> collection = new System.Collections.Generic.Dictionary<string, StyleReference>();
            StyleReference item;
            // If the lookup fails, the kind is not NameStyle or the name was already visited, the
            // empty collection is returned. Example: with A based on B and B based on C, the
            // result for A holds B and then C.
            if (styles.TryGetValue(basedOnName, out item) && item.kind == StyleTargets.NameStyle && visited.Add(item.name))
            {
                collection.Add(item.name, item);
                // The visited set ends the walk when a name repeats, as in a cycle such as A to B
                // to A.
                if (collection.Count <= 64 && !string.IsNullOrEmpty(item.basedOnName))
                {
                    System.Collections.Generic.Dictionary<string, StyleReference> val = item.CollectBaseStyles(styles, visited);
                    if (val != null)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, StyleReference> kvp in val)
                        {
                            // Deeper bases are added after the nearer one under their own names;
                            // visited keeps those keys unique.
                            collection.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            return collection;
        }
    }

    /// <summary>
    /// cell上的内参值
    /// </summary>
    internal class ResolvedStyle
    {
        /// <summary>
        /// Must be set before Equals or GetHashCode is called, since both call its methods
        /// directly.
        /// </summary>
        private CellRange5 owner;
        private CellFormat4 style;

        /// <summary>
        /// 对应于nameStyle中一个nameStyle的一个值，比如TextBox元素
        /// </summary>
        private GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle numberFormat;
        private CellStyleOptions data;
        private bool isDefault;

        internal CellFormat4 Style
        {
            get => style; set => style = value;
        }

        internal GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle NumberFormat
        {
            get => numberFormat; set => numberFormat = value;
        }

        internal CellStyleOptions Data
        {
            get => data; set => data = value;
        }

        internal CellRange5 Owner
        {
            get => owner; set => owner = value;
        }

        internal bool IsDefault
        {
            get => isDefault; set => isDefault = value;
        }

        /// <summary>
        /// Value equality over all five properties. Data goes through the default comparer, which
        /// uses CellStyleOptions' typed Equals, so Flags must match as well.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ResolvedStyle))
            {
                return false;
            }
            var o = obj as ResolvedStyle;
            return this.Owner.Equals(o.Owner)
                   && this.IsDefault == o.IsDefault
                   && System.Collections.Generic.EqualityComparer<CellFormat4>.Default.Equals(this.Style, o.Style)
                   && System.Collections.Generic.EqualityComparer<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle>.Default.Equals(this.NumberFormat, o.NumberFormat)
                   && System.Collections.Generic.EqualityComparer<CellStyleOptions>.Default.Equals(this.Data, o.Data);
        }

        /// <summary>
        /// Hashes the same five properties as Equals; null Style, NumberFormat or Data contribute 0
        /// through the default comparer.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 167886438;
            hashCode = hashCode * -1521134295 + this.Owner.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsDefault.GetHashCode();
            hashCode = hashCode * -1521134295 +


                System.Collections.Generic.EqualityComparer<CellFormat4>
                .Default.GetHashCode(this.Style);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle>
                .Default.GetHashCode(this.NumberFormat);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<CellStyleOptions>
                .Default.GetHashCode(this.Data);
            return hashCode;
        }
    }
}
