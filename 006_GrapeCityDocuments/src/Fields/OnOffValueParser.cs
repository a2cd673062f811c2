/*
 * Reads an Open XML on/off value by its lowercased raw text: 0, false and off map to false, and 1,
 * true and on map to true. Any other text falls back to comparing the enum with On.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Fields
{
  internal static class OnOffValueParser
  {
    public static bool ParseOnOff(EnumValue<OnOffOnlyValues> value)
    {
      switch (value.InnerText.ToLower())
      {
        case "0":
        case "false":
        case "off":
          return false;
        case "1":
        case "true":
        case "on":
          return true;
        default:
          return value.Value == OnOffOnlyValues.On;
      }
    }
  }
}
