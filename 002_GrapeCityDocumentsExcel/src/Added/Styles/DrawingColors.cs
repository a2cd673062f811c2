using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>A DrawingML RgbColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class RgbColor
    {
        public PercentageValue R { get; set; }

        public PercentageValue G { get; set; }

        public PercentageValue B { get; set; }

        /// <summary>a:tint</summary>
        public List<FactorTransform> TintSequence { get; } = new List<FactorTransform>();

        /// <summary>a:shade</summary>
        public List<FactorTransform> ShadeSequence { get; } = new List<FactorTransform>();

        /// <summary>a:comp</summary>
        public List<ComposeTransform> CompSequence { get; } = new List<ComposeTransform>();

        /// <summary>a:inv</summary>
        public List<InverseTransform> InvSequence { get; } = new List<InverseTransform>();

        /// <summary>a:gray</summary>
        public List<GrayscaleTransform> GraySequence { get; } = new List<GrayscaleTransform>();

        /// <summary>a:alpha</summary>
        public List<FactorTransform> AlphaSequence { get; } = new List<FactorTransform>();

        /// <summary>a:alphaMod</summary>
        public List<ModulateTransform> AlphaModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:alphaOff</summary>
        public List<OffsetTransform> AlphaOffSequence { get; } = new List<OffsetTransform>();

        /// <summary>a:hue</summary>
        public List<HueValue> HueSequence { get; } = new List<HueValue>();

        /// <summary>a:hueMod</summary>
        public List<ModulateTransform> HueModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:hueOff</summary>
        public List<HueOffsetValue> HueOffSequence { get; } = new List<HueOffsetValue>();

        /// <summary>a:sat</summary>
        public List<PercentageTransform> SatSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satMod</summary>
        public List<PercentageTransform> SatModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satOff</summary>
        public List<PercentageTransform> SatOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lum</summary>
        public List<PercentageTransform> LumSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumMod</summary>
        public List<PercentageTransform> LumModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumOff</summary>
        public List<PercentageTransform> LumOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:red</summary>
        public List<PercentageTransform> RedSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redMod</summary>
        public List<PercentageTransform> RedModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redOff</summary>
        public List<PercentageTransform> RedOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:green</summary>
        public List<PercentageTransform> GreenSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenMod</summary>
        public List<PercentageTransform> GreenModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenOff</summary>
        public List<PercentageTransform> GreenOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blue</summary>
        public List<PercentageTransform> BlueSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueMod</summary>
        public List<PercentageTransform> BlueModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueOff</summary>
        public List<PercentageTransform> BlueOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:gamma</summary>
        public List<GammaTransform> GammaSequence { get; } = new List<GammaTransform>();

        /// <summary>a:invGamma</summary>
        public List<CustomColorTransform> InvGammaSequence { get; } = new List<CustomColorTransform>();

    }

    /// <summary>A DrawingML ExtendedColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class ExtendedColor
    {
        public byte[] ValHex { get; set; }

        public string Ignorable { get; set; }

        public int LegacySpreadsheetColorIndex { get; set; }

        /// <summary>a:tint</summary>
        public List<FactorTransform> TintSequence { get; } = new List<FactorTransform>();

        /// <summary>a:shade</summary>
        public List<FactorTransform> ShadeSequence { get; } = new List<FactorTransform>();

        /// <summary>a:comp</summary>
        public List<ComposeTransform> CompSequence { get; } = new List<ComposeTransform>();

        /// <summary>a:inv</summary>
        public List<InverseTransform> InvSequence { get; } = new List<InverseTransform>();

        /// <summary>a:gray</summary>
        public List<GrayscaleTransform> GraySequence { get; } = new List<GrayscaleTransform>();

        /// <summary>a:alpha</summary>
        public List<FactorTransform> AlphaSequence { get; } = new List<FactorTransform>();

        /// <summary>a:alphaMod</summary>
        public List<ModulateTransform> AlphaModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:alphaOff</summary>
        public List<OffsetTransform> AlphaOffSequence { get; } = new List<OffsetTransform>();

        /// <summary>a:hue</summary>
        public List<HueValue> HueSequence { get; } = new List<HueValue>();

        /// <summary>a:hueMod</summary>
        public List<ModulateTransform> HueModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:hueOff</summary>
        public List<HueOffsetValue> HueOffSequence { get; } = new List<HueOffsetValue>();

        /// <summary>a:sat</summary>
        public List<PercentageTransform> SatSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satMod</summary>
        public List<PercentageTransform> SatModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satOff</summary>
        public List<PercentageTransform> SatOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lum</summary>
        public List<PercentageTransform> LumSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumMod</summary>
        public List<PercentageTransform> LumModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumOff</summary>
        public List<PercentageTransform> LumOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:red</summary>
        public List<PercentageTransform> RedSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redMod</summary>
        public List<PercentageTransform> RedModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redOff</summary>
        public List<PercentageTransform> RedOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:green</summary>
        public List<PercentageTransform> GreenSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenMod</summary>
        public List<PercentageTransform> GreenModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenOff</summary>
        public List<PercentageTransform> GreenOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blue</summary>
        public List<PercentageTransform> BlueSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueMod</summary>
        public List<PercentageTransform> BlueModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueOff</summary>
        public List<PercentageTransform> BlueOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:gamma</summary>
        public List<GammaTransform> GammaSequence { get; } = new List<GammaTransform>();

        /// <summary>a:invGamma</summary>
        public List<CustomColorTransform> InvGammaSequence { get; } = new List<CustomColorTransform>();

    }

    /// <summary>A DrawingML HslColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class HslColor
    {
        public int Hue { get; set; }

        public PercentageValue Saturation { get; set; }

        public PercentageValue Luminance { get; set; }

        /// <summary>a:tint</summary>
        public List<FactorTransform> TintSequence { get; } = new List<FactorTransform>();

        /// <summary>a:shade</summary>
        public List<FactorTransform> ShadeSequence { get; } = new List<FactorTransform>();

        /// <summary>a:comp</summary>
        public List<ComposeTransform> CompSequence { get; } = new List<ComposeTransform>();

        /// <summary>a:inv</summary>
        public List<InverseTransform> InvSequence { get; } = new List<InverseTransform>();

        /// <summary>a:gray</summary>
        public List<GrayscaleTransform> GraySequence { get; } = new List<GrayscaleTransform>();

        /// <summary>a:alpha</summary>
        public List<FactorTransform> AlphaSequence { get; } = new List<FactorTransform>();

        /// <summary>a:alphaMod</summary>
        public List<ModulateTransform> AlphaModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:alphaOff</summary>
        public List<OffsetTransform> AlphaOffSequence { get; } = new List<OffsetTransform>();

        /// <summary>a:hue</summary>
        public List<HueValue> HueSequence { get; } = new List<HueValue>();

        /// <summary>a:hueMod</summary>
        public List<ModulateTransform> HueModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:hueOff</summary>
        public List<HueOffsetValue> HueOffSequence { get; } = new List<HueOffsetValue>();

        /// <summary>a:sat</summary>
        public List<PercentageTransform> SatSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satMod</summary>
        public List<PercentageTransform> SatModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satOff</summary>
        public List<PercentageTransform> SatOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lum</summary>
        public List<PercentageTransform> LumSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumMod</summary>
        public List<PercentageTransform> LumModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumOff</summary>
        public List<PercentageTransform> LumOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:red</summary>
        public List<PercentageTransform> RedSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redMod</summary>
        public List<PercentageTransform> RedModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redOff</summary>
        public List<PercentageTransform> RedOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:green</summary>
        public List<PercentageTransform> GreenSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenMod</summary>
        public List<PercentageTransform> GreenModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenOff</summary>
        public List<PercentageTransform> GreenOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blue</summary>
        public List<PercentageTransform> BlueSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueMod</summary>
        public List<PercentageTransform> BlueModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueOff</summary>
        public List<PercentageTransform> BlueOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:gamma</summary>
        public List<GammaTransform> GammaSequence { get; } = new List<GammaTransform>();

        /// <summary>a:invGamma</summary>
        public List<CustomColorTransform> InvGammaSequence { get; } = new List<CustomColorTransform>();

    }

    /// <summary>A DrawingML SystemColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class SystemColor
    {
        public SystemColorName Value { get; set; }

        public byte[] LastClr { get; set; }

        /// <summary>a:tint</summary>
        public List<FactorTransform> TintSequence { get; } = new List<FactorTransform>();

        /// <summary>a:shade</summary>
        public List<FactorTransform> ShadeSequence { get; } = new List<FactorTransform>();

        /// <summary>a:comp</summary>
        public List<ComposeTransform> CompSequence { get; } = new List<ComposeTransform>();

        /// <summary>a:inv</summary>
        public List<InverseTransform> InvSequence { get; } = new List<InverseTransform>();

        /// <summary>a:gray</summary>
        public List<GrayscaleTransform> GraySequence { get; } = new List<GrayscaleTransform>();

        /// <summary>a:alpha</summary>
        public List<FactorTransform> AlphaSequence { get; } = new List<FactorTransform>();

        /// <summary>a:alphaMod</summary>
        public List<ModulateTransform> AlphaModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:alphaOff</summary>
        public List<OffsetTransform> AlphaOffSequence { get; } = new List<OffsetTransform>();

        /// <summary>a:hue</summary>
        public List<HueValue> HueSequence { get; } = new List<HueValue>();

        /// <summary>a:hueMod</summary>
        public List<ModulateTransform> HueModSequence { get; } = new List<ModulateTransform>();

        /// <summary>a:hueOff</summary>
        public List<HueOffsetValue> HueOffSequence { get; } = new List<HueOffsetValue>();

        /// <summary>a:sat</summary>
        public List<PercentageTransform> SatSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satMod</summary>
        public List<PercentageTransform> SatModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:satOff</summary>
        public List<PercentageTransform> SatOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lum</summary>
        public List<PercentageTransform> LumSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumMod</summary>
        public List<PercentageTransform> LumModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:lumOff</summary>
        public List<PercentageTransform> LumOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:red</summary>
        public List<PercentageTransform> RedSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redMod</summary>
        public List<PercentageTransform> RedModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:redOff</summary>
        public List<PercentageTransform> RedOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:green</summary>
        public List<PercentageTransform> GreenSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenMod</summary>
        public List<PercentageTransform> GreenModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:greenOff</summary>
        public List<PercentageTransform> GreenOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blue</summary>
        public List<PercentageTransform> BlueSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueMod</summary>
        public List<PercentageTransform> BlueModSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:blueOff</summary>
        public List<PercentageTransform> BlueOffSequence { get; } = new List<PercentageTransform>();

        /// <summary>a:gamma</summary>
        public List<GammaTransform> GammaSequence { get; } = new List<GammaTransform>();

        /// <summary>a:invGamma</summary>
        public List<CustomColorTransform> InvGammaSequence { get; } = new List<CustomColorTransform>();

    }
}
