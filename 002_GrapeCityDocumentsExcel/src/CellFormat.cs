/*
 * Holds a cell's formatting as a property bag. Each public property is a typed wrapper that reads
 * through GetValue<T> and writes through SetValue using its own static PropertyKey, so the values
 * are kept by the inherited PropertyBag members and this class has no instance fields. All keys
 * are created in the static constructor, which the runtime runs before the first access to any
 * static member or instance, so every getter and setter sees an initialized key. Nested parts such
 * as Fill and NumberFormat are themselves PropertyBag subclasses, each stored as a single value
 * under one key.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class CellFormat : PropertyBag
  {
    /// <summary>
    /// Every key here is readonly with no initializer and is assigned exactly once in the static
    /// constructor below. That constructor assigns them in a different order from these
    /// declarations, which is harmless because all assignments finish before any key can be read.
    /// </summary>
    public static readonly PropertyKey FontProperty;
    public static readonly PropertyKey FillProperty;
    public static readonly PropertyKey BorderProperty;
    public static readonly PropertyKey NumberFormatProperty;
    public static readonly PropertyKey AlignmentProperty;
    public static readonly PropertyKey LockedProperty;
    public static readonly PropertyKey HiddenProperty;
    public static readonly PropertyKey AllowEditInCellProperty;
    public static readonly PropertyKey QuotePrefixProperty;
    public static readonly PropertyKey CellTypeProperty;
    public static readonly PropertyKey ShowEllipsisProperty;
    public static readonly PropertyKey ShowTipProperty;
    public static readonly PropertyKey TabStopProperty;
    public static readonly PropertyKey CellButtonsProperty;
    public static readonly PropertyKey DropDownsProperty;
    public static readonly PropertyKey WatermarkProperty;
    public static readonly PropertyKey CellPaddingProperty;
    public static readonly PropertyKey LabelOptionsProperty;
    public static readonly PropertyKey DecorationProperty;
    public static readonly PropertyKey MaskProperty;
    public static readonly PropertyKey BackgroundImageLayoutProperty;
    public static readonly PropertyKey BackgroundImageProperty;
    public static readonly PropertyKey XfIdProperty;
    public static readonly PropertyKey FormatStringProperty;

    public BindingModel Font
    {
      // Reference-typed properties like this one have keys whose Define call passes null as the
      // default, and the getter's type argument matches the type given to Define.
      get => this.GetValue<BindingModel>(CellFormat.FontProperty);
      // The (object) cast in every setter boxes value-type arguments such as bool, int and the
      // BackgroundImageLayout enum before they reach SetValue.
      set => this.SetValue(CellFormat.FontProperty, (object) value);
    }

    public FillStyle Fill
    {
      get => this.GetValue<FillStyle>(CellFormat.FillProperty);
      set => this.SetValue(CellFormat.FillProperty, (object) value);
    }

    public GradientModel Border
    {
      get => this.GetValue<GradientModel>(CellFormat.BorderProperty);
      set => this.SetValue(CellFormat.BorderProperty, (object) value);
    }

    public NumberFormatStyle NumberFormat
    {
      get => this.GetValue<NumberFormatStyle>(CellFormat.NumberFormatProperty);
      set => this.SetValue(CellFormat.NumberFormatProperty, (object) value);
    }

    public StyleOptions Alignment
    {
      get => this.GetValue<StyleOptions>(CellFormat.AlignmentProperty);
      set => this.SetValue(CellFormat.AlignmentProperty, (object) value);
    }

    public bool Locked
    {
      // Bool getters unbox through GetValue<bool>. Locked, Hidden, QuotePrefix, ShowEllipsis,
      // ShowTip and TabStop all have keys defined with false.
      get => this.GetValue<bool>(CellFormat.LockedProperty);
      set => this.SetValue(CellFormat.LockedProperty, (object) value);
    }

    public bool Hidden
    {
      get => this.GetValue<bool>(CellFormat.HiddenProperty);
      set => this.SetValue(CellFormat.HiddenProperty, (object) value);
    }

    public bool AllowEditInCell
    {
      // This is the only bool key whose Define call passes true rather than false.
      get => this.GetValue<bool>(CellFormat.AllowEditInCellProperty);
      set => this.SetValue(CellFormat.AllowEditInCellProperty, (object) value);
    }

    public bool QuotePrefix
    {
      get => this.GetValue<bool>(CellFormat.QuotePrefixProperty);
      set => this.SetValue(CellFormat.QuotePrefixProperty, (object) value);
    }

    public CellStyle CellType
    {
      get => this.GetValue<CellStyle>(CellFormat.CellTypeProperty);
      set => this.SetValue(CellFormat.CellTypeProperty, (object) value);
    }

    public bool ShowEllipsis
    {
      get => this.GetValue<bool>(CellFormat.ShowEllipsisProperty);
      set => this.SetValue(CellFormat.ShowEllipsisProperty, (object) value);
    }

    public bool ShowTip
    {
      get => this.GetValue<bool>(CellFormat.ShowTipProperty);
      set => this.SetValue(CellFormat.ShowTipProperty, (object) value);
    }

    public bool TabStop
    {
      get => this.GetValue<bool>(CellFormat.TabStopProperty);
      set => this.SetValue(CellFormat.TabStopProperty, (object) value);
    }

    /// <summary>
    /// The property shares its name with its enum type. Its key's Define call passes
    /// BackgroundImageLayout.None, boxed, as the default.
    /// </summary>
    public BackgroundImageLayout BackgroundImageLayout
    {
      get => this.GetValue<BackgroundImageLayout>(CellFormat.BackgroundImageLayoutProperty);
      set => this.SetValue(CellFormat.BackgroundImageLayoutProperty, (object) value);
    }

    public BackgroundImage BackgroundImage
    {
      get => this.GetValue<BackgroundImage>(CellFormat.BackgroundImageProperty);
      set => this.SetValue(CellFormat.BackgroundImageProperty, (object) value);
    }

    /// <summary>
    /// Watermark and CellPadding are plain strings, and their keys' Define calls pass null.
    /// </summary>
    public string Watermark
    {
      get => this.GetValue<string>(CellFormat.WatermarkProperty);
      set => this.SetValue(CellFormat.WatermarkProperty, (object) value);
    }

    public string CellPadding
    {
      get => this.GetValue<string>(CellFormat.CellPaddingProperty);
      set => this.SetValue(CellFormat.CellPaddingProperty, (object) value);
    }

    public AutoIo.WorksheetStyles.LabelOptions LabelOptions
    {
      get => this.GetValue<AutoIo.WorksheetStyles.LabelOptions>(CellFormat.LabelOptionsProperty);
      set => this.SetValue(CellFormat.LabelOptionsProperty, (object) value);
    }

    /// <summary>
    /// CellButtons and DropDowns have the same value type, IReadOnlyList&lt;ButtonCellType2&gt;,
    /// but use separate keys, so writing one leaves the other unchanged.
    /// </summary>
    public IReadOnlyList<ButtonCellType2> CellButtons
    {
      get => this.GetValue<IReadOnlyList<ButtonCellType2>>(CellFormat.CellButtonsProperty);
      set => this.SetValue(CellFormat.CellButtonsProperty, (object) value);
    }

    public IReadOnlyList<ButtonCellType2> DropDowns
    {
      get => this.GetValue<IReadOnlyList<ButtonCellType2>>(CellFormat.DropDownsProperty);
      set => this.SetValue(CellFormat.DropDownsProperty, (object) value);
    }

    /// <summary>
    /// Decoration and Mask are both BorderItem values held under two distinct keys.
    /// </summary>
    public BorderItem Decoration
    {
      get => this.GetValue<BorderItem>(CellFormat.DecorationProperty);
      set => this.SetValue(CellFormat.DecorationProperty, (object) value);
    }

    public BorderItem Mask
    {
      get => this.GetValue<BorderItem>(CellFormat.MaskProperty);
      set => this.SetValue(CellFormat.MaskProperty, (object) value);
    }

    /// <summary>
    /// XfId is the only int property on this class, and its key's Define call passes -1 rather than
    /// 0.
    /// </summary>
    public int XfId
    {
      get => this.GetValue<int>(CellFormat.XfIdProperty);
      set => this.SetValue(CellFormat.XfIdProperty, (object) value);
    }

    public string FormatString
    {
      get => this.GetValue<string>(CellFormat.FormatStringProperty);
      set => this.SetValue(CellFormat.FormatStringProperty, (object) value);
    }

    /// <summary>
    /// Each Define call takes the property name, a default value passed as object, the value type,
    /// and CellFormat as the owning type. Changing a type here without changing the matching
    /// property's GetValue&lt;T&gt; type argument would leave the two out of step.
    /// </summary>
    static CellFormat()
    {
      CellFormat.FontProperty = PropertyKey.Define(nameof (Font), (object) null, typeof (BindingModel), typeof (CellFormat));
      CellFormat.FillProperty = PropertyKey.Define(nameof (Fill), (object) null, typeof (FillStyle), typeof (CellFormat));
      CellFormat.BorderProperty = PropertyKey.Define(nameof (Border), (object) null, typeof (GradientModel), typeof (CellFormat));
      CellFormat.NumberFormatProperty = PropertyKey.Define(nameof (NumberFormat), (object) null, typeof (NumberFormatStyle), typeof (CellFormat));
      CellFormat.AlignmentProperty = PropertyKey.Define(nameof (Alignment), (object) null, typeof (StyleOptions), typeof (CellFormat));
      // Boxed false matches typeof(bool), the same type the getter unboxes to.
      CellFormat.LockedProperty = PropertyKey.Define(nameof (Locked), (object) false, typeof (bool), typeof (CellFormat));
      CellFormat.HiddenProperty = PropertyKey.Define(nameof (Hidden), (object) false, typeof (bool), typeof (CellFormat));
      // For example, a new CellFormat differs from the bool pattern only here: this key's Define
      // call passes true.
      CellFormat.AllowEditInCellProperty = PropertyKey.Define(nameof (AllowEditInCell), (object) true, typeof (bool), typeof (CellFormat));
      CellFormat.QuotePrefixProperty = PropertyKey.Define(nameof (QuotePrefix), (object) false, typeof (bool), typeof (CellFormat));
      CellFormat.CellTypeProperty = PropertyKey.Define(nameof (CellType), (object) null, typeof (CellStyle), typeof (CellFormat));
      CellFormat.ShowEllipsisProperty = PropertyKey.Define(nameof (ShowEllipsis), (object) false, typeof (bool), typeof (CellFormat));
      CellFormat.ShowTipProperty = PropertyKey.Define(nameof (ShowTip), (object) false, typeof (bool), typeof (CellFormat));
      CellFormat.TabStopProperty = PropertyKey.Define(nameof (TabStop), (object) false, typeof (bool), typeof (CellFormat));
      CellFormat.CellPaddingProperty = PropertyKey.Define(nameof (CellPadding), (object) null, typeof (string), typeof (CellFormat));
      CellFormat.LabelOptionsProperty = PropertyKey.Define(nameof (LabelOptions), (object) null, typeof (AutoIo.WorksheetStyles.LabelOptions), typeof (CellFormat));
      CellFormat.DecorationProperty = PropertyKey.Define(nameof (Decoration), (object) null, typeof (BorderItem), typeof (CellFormat));
      CellFormat.MaskProperty = PropertyKey.Define(nameof (Mask), (object) null, typeof (BorderItem), typeof (CellFormat));
      // The default is an enum member, boxed, unlike the null defaults given to the
      // reference-typed keys.
      CellFormat.BackgroundImageLayoutProperty = PropertyKey.Define(nameof (BackgroundImageLayout), (object) BackgroundImageLayout.None, typeof (BackgroundImageLayout), typeof (CellFormat));
      CellFormat.BackgroundImageProperty = PropertyKey.Define(nameof (BackgroundImage), (object) null, typeof (BackgroundImage), typeof (CellFormat));
      // The literal "Watermark" is the same string nameof(Watermark) would produce, so this key is
      // named the same way as the others.
      CellFormat.WatermarkProperty = PropertyKey.Define("Watermark", (object) null, typeof (string), typeof (CellFormat));
      // CellButtons and DropDowns register identical value types, and only their names tell the
      // two keys apart.
      CellFormat.CellButtonsProperty = PropertyKey.Define(nameof (CellButtons), (object) null, typeof (IReadOnlyList<ButtonCellType2>), typeof (CellFormat));
      CellFormat.DropDownsProperty = PropertyKey.Define(nameof (DropDowns), (object) null, typeof (IReadOnlyList<ButtonCellType2>), typeof (CellFormat));
      // The default -1 is boxed as an int, matching typeof(int) and the getter's GetValue<int>.
      CellFormat.XfIdProperty = PropertyKey.Define(nameof (XfId), (object) -1, typeof (int), typeof (CellFormat));
      CellFormat.FormatStringProperty = PropertyKey.Define(nameof (FormatString), (object) null, typeof (string), typeof (CellFormat));
    }
  }
}
