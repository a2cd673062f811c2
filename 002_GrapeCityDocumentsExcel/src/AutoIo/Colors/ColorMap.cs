/*
 * Defines colour and fill model types as property bags. ThemeColorSet is the only type with logic:
 * it fronts three private backing objects and creates each one on the first write to any property
 * that maps onto it. Reads use null-conditional access, so reading before any write returns null
 * without allocating. ColorScheme groups ThemeColorSet entries, and GradientStop2 with its
 * ColorTransform is the stop type shared by every stop list here.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Colors
{
  internal class ColorScheme
  {
    /// <summary>
    /// Nullable, so a scheme with no index can be told apart from index 0.
    /// </summary>
    public int? Index { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public IReadOnlyList<ThemeColorSet> Entries { get; set; }
  }

  #region color fill

  internal class ColorGradient
  {
    public string Kind { get; set; }
    public ElementModelAlt StartColor { get; set; }
    public ElementModelAlt MidColor { get; set; }
    public ElementModelAlt EndColor { get; set; }
    public IReadOnlyList<GradientStop2> Stops { get; set; }
  }

  internal class NamedColor
  {
    public string Name { get; set; }
    public ElementModelAlt Color { get; set; }
  }

  internal class SchemeColor
  {
    public string Scheme { get; set; }
    public ElementModel Value { get; set; }
  }

  internal class GradientStop2
  {
    public string Name { get; set; }
    public ColorTransform Transform { get; set; }
  }

  internal class ColorDefinition
  {
    public string Name { get; set; }
    public string Code { get; set; }
    public IReadOnlyList<GradientStop2> Components { get; set; }
  }

  internal class ColorFill
  {
    public string Kind { get; set; }
    public ElementModel Primary { get; set; }
    public ElementModelAlt Secondary { get; set; }
    public ElementModelAlt Tertiary { get; set; }
    public IReadOnlyList<GradientStop2> Stops { get; set; }
  }

  internal class ColorMix
  {
    public string Red { get; set; }
    public string Green { get; set; }
    public string Blue { get; set; }
    public IReadOnlyList<GradientStop2> Swatches { get; set; }
  }

  internal class ColorBlend
  {
    public string Source { get; set; }
    public string Target { get; set; }
    public IReadOnlyList<GradientStop2> Steps { get; set; }
  }

  internal class ColorShade
  {
    public string Base { get; set; }
    public string Overlay { get; set; }
    public IReadOnlyList<GradientStop2> Tones { get; set; }
  }

  /// <summary>
  /// Nine of its properties are views onto private objects: three map onto one ColorGradient, three
  /// onto one ColorFill, and Pattern onto a ColorMix. Properties sharing a backing object share its
  /// lifetime, so writing one makes that object exist while its siblings still read null.
  /// </summary>
  internal class ThemeColorSet
  {
    private ColorGradient _gradient;
    private ColorFill _fill;
    private ColorMix _mix;

    public ElementModelAlt PrimaryColor
    {
      get
      {
        return _gradient?.StartColor;
      }
      // Assigning null still allocates the gradient on the first write, so the getter returns null
      // afterwards even though _gradient is no longer null.
      set
      {
        if (_gradient == null)
          _gradient = new ColorGradient();
        _gradient.StartColor = value;
      }
    }

    public ElementModelAlt SecondaryColor
    {
      get
      {
        return _gradient?.MidColor;
      }
      set
      {
        if (_gradient == null)
          _gradient = new ColorGradient();
        _gradient.MidColor = value;
      }
    }

    public ElementModelAlt TertiaryColor
    {
      get
      {
        return _gradient?.EndColor;
      }
      set
      {
        if (_gradient == null)
          _gradient = new ColorGradient();
        _gradient.EndColor = value;
      }
    }

    /// <summary>
    /// Unlike its two siblings this is an ElementModel rather than an ElementModelAlt, matching the
    /// differing types of ColorFill.Primary and ColorFill.Secondary.
    /// </summary>
    public ElementModel AltColor
    {
      get
      {
        return _fill?.Primary;
      }
      set
      {
        if (_fill == null)
          _fill = new ColorFill();
        _fill.Primary = value;
      }
    }

    public ElementModelAlt AltSecondaryColor
    {
      get
      {
        return _fill?.Secondary;
      }
      set
      {
        if (_fill == null)
          _fill = new ColorFill();
        _fill.Secondary = value;
      }
    }

    public ElementModelAlt AltTertiaryColor
    {
      get
      {
        return _fill?.Tertiary;
      }
      set
      {
        if (_fill == null)
          _fill = new ColorFill();
        _fill.Tertiary = value;
      }
    }

    /// <summary>
    /// Reads and writes the Blue member of the backing ColorMix, so a ColorMix's Blue and this
    /// Pattern are the same stored value.
    /// </summary>
    public string Pattern
    {
      get
      {
        return _mix?.Blue;
      }
      set
      {
        if (_mix == null)
          _mix = new ColorMix();
        _mix.Blue = value;
      }
    }

    /// <summary>
    /// Plain auto-properties stored on the set itself, independent of the three backing objects.
    /// </summary>
    public IReadOnlyList<GradientStop2> Gradients { get; set; }
    public string Theme { get; set; }
    public string Variant { get; set; }
  }

  internal class ColorTransform
  {
    /// <summary>
    /// All three are nullable, so an unset amount or offset reads as null rather than 0.
    /// </summary>
    public double? Amount { get; set; }
    public string Method { get; set; }
    public long? Offset { get; set; }
  }
  #endregion
}
