/*
 * Gives typed access to a cell's alignment settings, which are stored in a PropertyBag. Each
 * static key is registered under AlignmentProperties together with its default value. Each
 * property reads through GetValue, which returns the key's default until a value is set. Each
 * property writes through SetValue, which clears the cached JSON of this bag and of its enclosing
 * bags. Only values that have been set appear in the serialized JSON; defaults do not.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class AlignmentProperties : PropertyBag
  {
    /// <summary>
    /// The keys are defined once, when the type's static fields initialize. Defining a second key
    /// for the same owner type whose name matches one of these, ignoring case, makes Dictionary.Add
    /// throw.
    /// </summary>
    public static readonly PropertyKey HorizontalAlignmentKey = PropertyKey.Define("HAlignment", HorizontalAlignment.General, typeof (HorizontalAlignment), typeof (AlignmentProperties));
    public static readonly PropertyKey VerticalAlignmentKey = PropertyKey.Define("VAlignment", VerticalAlignment.Bottom, typeof (VerticalAlignment), typeof (AlignmentProperties));
    public static readonly PropertyKey IndentKey = PropertyKey.Define("Indent", 0, typeof (int), typeof (AlignmentProperties));
    public static readonly PropertyKey WrapTextKey = PropertyKey.Define("WrapText", false, typeof (bool), typeof (AlignmentProperties));
    public static readonly PropertyKey ShrinkToFitKey = PropertyKey.Define("ShrinkToFit", false, typeof (bool), typeof (AlignmentProperties));
    /// <summary>
    /// The default is the double 0.0 rather than the int 0 because GetValue&lt;double&gt; unboxes
    /// and needs the exact type. Any value stored under this key directly through SetValue must
    /// also be a double.
    /// </summary>
    public static readonly PropertyKey TextRotationKey = PropertyKey.Define("TextRotation", 0.0, typeof (double), typeof (AlignmentProperties));
    public static readonly PropertyKey ReadingOrderKey = PropertyKey.Define("ReadingOrder", ReadingOrder.Context, typeof (ReadingOrder), typeof (AlignmentProperties));
    public static readonly PropertyKey JustifyLastLineKey = PropertyKey.Define("JustifyLastLine", false, typeof (bool), typeof (AlignmentProperties));
    public static readonly PropertyKey RelativeIndentKey = PropertyKey.Define("RelativeIndent", 0, typeof (int), typeof (AlignmentProperties));
    /// <summary>
    /// Declared new, so it hides PropertyBag.Properties only for references typed
    /// AlignmentProperties; code holding the object as a PropertyBag still gets the base
    /// dictionary. The same holds for HasProperties, ReplaceOnMerge and Json below, which read and
    /// write VerticalAlignmentKey, IndentKey and WrapTextKey.
    /// </summary>
    public new HorizontalAlignment Properties
    {
      get
      {
        return this.GetValue<HorizontalAlignment>(AlignmentProperties.HorizontalAlignmentKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.HorizontalAlignmentKey, (object) value);
      }
    }

    public new VerticalAlignment HasProperties
    {
      get
      {
        return this.GetValue<VerticalAlignment>(AlignmentProperties.VerticalAlignmentKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.VerticalAlignmentKey, (object) value);
      }
    }

    public new int ReplaceOnMerge
    {
      get
      {
        return this.GetValue<int>(AlignmentProperties.IndentKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.IndentKey, (object) value);
      }
    }

    public new bool Json
    {
      get
      {
        return this.GetValue<bool>(AlignmentProperties.WrapTextKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.WrapTextKey, (object) value);
      }
    }

    public bool ShrinkToFit
    {
      get
      {
        return this.GetValue<bool>(AlignmentProperties.ShrinkToFitKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.ShrinkToFitKey, (object) value);
      }
    }

    public double TextRotation
    {
      get
      {
        return this.GetValue<double>(AlignmentProperties.TextRotationKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.TextRotationKey, (object) value);
      }
    }

    public ReadingOrder ReadingOrder
    {
      get
      {
        return this.GetValue<ReadingOrder>(AlignmentProperties.ReadingOrderKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.ReadingOrderKey, (object) value);
      }
    }

    public bool JustifyLastLine
    {
      get
      {
        return this.GetValue<bool>(AlignmentProperties.JustifyLastLineKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.JustifyLastLineKey, (object) value);
      }
    }

    public int RelativeIndent
    {
      get
      {
        return this.GetValue<int>(AlignmentProperties.RelativeIndentKey);
      }
      set
      {
        this.SetValue(AlignmentProperties.RelativeIndentKey, (object) value);
      }
    }
  }
}
