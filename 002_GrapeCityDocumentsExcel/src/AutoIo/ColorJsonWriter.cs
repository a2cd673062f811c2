/*
 * Serializes color model objects to JSON through a Newtonsoft JsonWriter. Each writer emits
 * exactly one value: JSON null for a null input, otherwise an object holding only its non-null
 * members, under short names such as n_, val and c_ that recur across types. String members pass
 * through GenericParser<string, string, ColorConverter>.b.azq first. WriteColorReference leads to
 * WriteThemeColorSetList and WriteThemeColorSet, which call the ElementModel writers and
 * WriteGradientStopList, reaching WriteGradientStop and WriteColorTransform. Callers must place
 * the writer where a value is legal, such as after a property name or inside an array.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
  using System;
  using Newtonsoft.Json;
  using GrapeCity.Documents.Excel.AutoIo;
  using GrapeCity.Documents.Excel.AutoIo.Colors;
  internal partial class ColorJsonWriter
  {
    /// <summary>
    /// Writes a ColorScheme object, with Description under n_, Name under meth, Index only when it
    /// has a value, and Entries as a nested array of theme color sets; with only Index set, the
    /// output is an object whose single property is id.
    /// </summary>
    public static void WriteColorReference(JsonWriter jsonWriter, ColorScheme value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Description != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Description)); }
      if (value.Name != null)
      { jsonWriter.WritePropertyName(@"meth"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Name)); }
      if (value.Index.HasValue)
      { jsonWriter.WritePropertyName(@"id"); jsonWriter.WriteValue(value.Index); }
      // An empty Entries list is still written, as c_ paired with []; only a null list leaves the
      // property out.
      if (value.Entries != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteThemeColorSetList(jsonWriter, value.Entries); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ColorGradient object: Kind as n_, the three colors as r, g and b through
    /// WriteElementModelAlt, and Stops as a c_ array.
    /// </summary>
    private static void WriteColorGradient(JsonWriter jsonWriter, ColorGradient value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Kind != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Kind)); }
      // A non-null color that has neither c nor d set still emits its property name, paired with
      // JSON null.
      if (value.StartColor != null)
      { jsonWriter.WritePropertyName(@"r"); WriteElementModelAlt(jsonWriter, value.StartColor); }
      if (value.MidColor != null)
      { jsonWriter.WritePropertyName(@"g"); WriteElementModelAlt(jsonWriter, value.MidColor); }
      if (value.EndColor != null)
      { jsonWriter.WritePropertyName(@"b"); WriteElementModelAlt(jsonWriter, value.EndColor); }
      if (value.Stops != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Stops); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a NamedColor as an object, with Name under n_ and Color, through
    /// WriteElementModelAlt, under val.
    /// </summary>
    private static void WriteNamedColor(JsonWriter jsonWriter, NamedColor value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Name != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Name)); }
      if (value.Color != null)
      { jsonWriter.WritePropertyName(@"val"); WriteElementModelAlt(jsonWriter, value.Color); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Lays out a SchemeColor like WriteNamedColor, but its val goes through WriteElementModel
    /// instead of the Alt variant.
    /// </summary>
    private static void WriteSchemeColor(JsonWriter jsonWriter, SchemeColor value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Scheme != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Scheme)); }
      if (value.Value != null)
      { jsonWriter.WritePropertyName(@"val"); WriteElementModel(jsonWriter, value.Value); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes one gradient stop; its val holds the bare scalar that WriteColorTransform picks, not
    /// a nested object.
    /// </summary>
    private static void WriteGradientStop(JsonWriter jsonWriter, GradientStop2 value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Name != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Name)); }
      if (value.Transform != null)
      { jsonWriter.WritePropertyName(@"val"); WriteColorTransform(jsonWriter, value.Transform); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ColorDefinition, with Name and Code as strings under n_ and val and Components as a
    /// c_ array of gradient stops.
    /// </summary>
    private static void WriteColorDefinition(JsonWriter jsonWriter, ColorDefinition value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Name != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Name)); }
      if (value.Code != null)
      { jsonWriter.WritePropertyName(@"val"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Code)); }
      if (value.Components != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Components); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ColorFill: Primary goes through WriteElementModel under hue, while Secondary and
    /// Tertiary go through WriteElementModelAlt under sat and lum; Stops become a c_ array.
    /// </summary>
    private static void WriteColorFill(JsonWriter jsonWriter, ColorFill value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Kind != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Kind)); }
      if (value.Primary != null)
      { jsonWriter.WritePropertyName(@"hue"); WriteElementModel(jsonWriter, value.Primary); }
      if (value.Secondary != null)
      { jsonWriter.WritePropertyName(@"sat"); WriteElementModelAlt(jsonWriter, value.Secondary); }
      if (value.Tertiary != null)
      { jsonWriter.WritePropertyName(@"lum"); WriteElementModelAlt(jsonWriter, value.Tertiary); }
      if (value.Stops != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Stops); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ColorMix: Red, Green and Blue are strings stored under n_, val and lastClr, and
    /// Swatches go under c_.
    /// </summary>
    private static void WriteColorMix(JsonWriter jsonWriter, ColorMix value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Red != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Red)); }
      if (value.Green != null)
      { jsonWriter.WritePropertyName(@"val"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Green)); }
      if (value.Blue != null)
      { jsonWriter.WritePropertyName(@"lastClr"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Blue)); }
      if (value.Swatches != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Swatches); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ColorBlend, with Source and Target as strings under n_ and val and Steps as a c_
    /// array.
    /// </summary>
    private static void WriteColorBlend(JsonWriter jsonWriter, ColorBlend value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Source != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Source)); }
      if (value.Target != null)
      { jsonWriter.WritePropertyName(@"val"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Target)); }
      if (value.Steps != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Steps); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Gives a ColorShade the same layout as WriteColorBlend: Base under n_, Overlay under val,
    /// Tones under c_.
    /// </summary>
    private static void WriteColorShade(JsonWriter jsonWriter, ColorShade value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.Base != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Base)); }
      if (value.Overlay != null)
      { jsonWriter.WritePropertyName(@"val"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Overlay)); }
      if (value.Tones != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Tones); }
      jsonWriter.WriteEndObject();
    }

    /// <summary>
    /// Writes a ThemeColorSet with up to ten properties in a fixed order, so n_, val and c_ follow
    /// the color and lastClr entries in the output. PrimaryColor, SecondaryColor and TertiaryColor
    /// go under r, g and b; AltColor uses WriteElementModel under hue, while the other two Alt
    /// colors use WriteElementModelAlt under sat and lum.
    /// </summary>
    private static void WriteThemeColorSet(JsonWriter jsonWriter, ThemeColorSet value)
    {
      if (value == null) { jsonWriter.WriteNull(); return; }

      jsonWriter.WriteStartObject();
      if (value.PrimaryColor != null)
      { jsonWriter.WritePropertyName(@"r"); WriteElementModelAlt(jsonWriter, value.PrimaryColor); }
      if (value.SecondaryColor != null)
      { jsonWriter.WritePropertyName(@"g"); WriteElementModelAlt(jsonWriter, value.SecondaryColor); }
      if (value.TertiaryColor != null)
      { jsonWriter.WritePropertyName(@"b"); WriteElementModelAlt(jsonWriter, value.TertiaryColor); }
      if (value.AltColor != null)
      { jsonWriter.WritePropertyName(@"hue"); WriteElementModel(jsonWriter, value.AltColor); }
      if (value.AltSecondaryColor != null)
      { jsonWriter.WritePropertyName(@"sat"); WriteElementModelAlt(jsonWriter, value.AltSecondaryColor); }
      if (value.AltTertiaryColor != null)
      { jsonWriter.WritePropertyName(@"lum"); WriteElementModelAlt(jsonWriter, value.AltTertiaryColor); }
      if (value.Pattern != null)
      { jsonWriter.WritePropertyName(@"lastClr"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Pattern)); }
      if (value.Theme != null)
      { jsonWriter.WritePropertyName(@"n_"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Theme)); }
      if (value.Variant != null)
      { jsonWriter.WritePropertyName(@"val"); jsonWriter.WriteValue(GenericParser<string, string, ColorConverter>.b.azq(value.Variant)); }
      // Gradients is written last, so c_ always closes the object whenever the list is non-null,
      // even when it is empty.
      if (value.Gradients != null)
      { jsonWriter.WritePropertyName(@"c_"); WriteGradientStopList(jsonWriter, value.Gradients); }
      jsonWriter.WriteEndObject();
    }
  }
}
