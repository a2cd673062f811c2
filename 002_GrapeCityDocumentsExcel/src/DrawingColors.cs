using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The colour changes of a DrawingML colour (a:tint, a:lumMod ...), each kind in the order it comes; the colour classes below share them.</summary>
    internal abstract class ColorTransformLists
    {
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

    /// <summary>A DrawingML RgbColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class RgbColor : ColorTransformLists
    {
        public PercentageValue R { get; set; }

        public PercentageValue G { get; set; }

        public PercentageValue B { get; set; }
    }

    /// <summary>A DrawingML ExtendedColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class ExtendedColor : ColorTransformLists
    {
        public byte[] ValHex { get; set; }

        /// <summary>The red, green and blue bytes (ValHex) as the picture and form control readers name them.</summary>
        public byte[] bj { get => ValHex; set => ValHex = value; }

        /// <summary>The alpha changes (AlphaSequence) as the picture format's colour change names them.</summary>
        public List<FactorTransform> am
        {
            get => AlphaSequence;
            set
            {
                AlphaSequence.Clear();
                if (value != null)
                {
                    AlphaSequence.AddRange(value);
                }
            }
        }

        public string Ignorable { get; set; }

        public int LegacySpreadsheetColorIndex { get; set; }
    }

    /// <summary>A DrawingML HslColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class HslColor : ColorTransformLists
    {
        /// <summary>An empty colour model (the reader fills it).</summary>
        public HslColor()
        {
        }

        /// <summary>
        /// The colour on the 0..240 hue/luminance/saturation scale the cell renderer lightens
        /// and darkens on: l hue, k luminance, m saturation.
        /// </summary>
        public HslColor(ColorValue color)
        {
            const int max = 240;
            int r = color.R, g = color.G, b = color.B;
            int cMax = System.Math.Max(r, System.Math.Max(g, b));
            int cMin = System.Math.Min(r, System.Math.Min(g, b));
            k = ((cMax + cMin) * max + 255) / (2 * 255);
            if (cMax == cMin)
            {
                m = 0;
                l = max * 2 / 3;
                return;
            }
            int delta = cMax - cMin;
            if (k <= max / 2)
                m = (delta * max + (cMax + cMin) / 2) / (cMax + cMin);
            else
                m = (delta * max + (2 * 255 - cMax - cMin) / 2) / (2 * 255 - cMax - cMin);
            int rDelta = ((cMax - r) * (max / 6) + delta / 2) / delta;
            int gDelta = ((cMax - g) * (max / 6) + delta / 2) / delta;
            int bDelta = ((cMax - b) * (max / 6) + delta / 2) / delta;
            if (r == cMax)
                l = bDelta - gDelta;
            else if (g == cMax)
                l = max / 3 + rDelta - bDelta;
            else
                l = 2 * max / 3 + gDelta - rDelta;
            if (l < 0)
                l += max;
            if (l > max)
                l -= max;
        }

        /// <summary>Luminance, 0..240.</summary>
        public int k;

        /// <summary>Hue, 0..240.</summary>
        public int l;

        /// <summary>Saturation, 0..240.</summary>
        public int m;

        /// <summary>The opaque colour of a hue, luminance and saturation on the 0..240 scale (luminance clamped).</summary>
        public static ColorValue FromHls(int hue, int luminance, int saturation)
        {
            const int max = 240;
            luminance = System.Math.Max(0, System.Math.Min(max, luminance));
            saturation = System.Math.Max(0, System.Math.Min(max, saturation));
            hue = ((hue % max) + max) % max;
            if (saturation == 0)
            {
                int grey = luminance * 255 / max;
                return ColorValue.FromArgb(255, grey, grey, grey);
            }
            double magic2 = luminance <= max / 2
                ? (luminance * (max + saturation) + max / 2) / (double)max
                : luminance + saturation - (luminance * saturation + max / 2) / (double)max;
            double magic1 = 2 * luminance - magic2;
            int Channel(double h)
            {
                if (h < 0) h += max;
                if (h > max) h -= max;
                double v;
                if (h < max / 6.0) v = magic1 + (magic2 - magic1) * h / (max / 6.0);
                else if (h < max / 2.0) v = magic2;
                else if (h < max * 2 / 3.0) v = magic1 + (magic2 - magic1) * (max * 2 / 3.0 - h) / (max / 6.0);
                else v = magic1;
                return (int)System.Math.Round(System.Math.Max(0, System.Math.Min(255, v * 255 / max)));
            }
            return ColorValue.FromArgb(255, Channel(hue + max / 3.0), Channel(hue), Channel(hue - max / 3.0));
        }

        public int Hue { get; set; }

        public PercentageValue Saturation { get; set; }

        public PercentageValue Luminance { get; set; }
    }

    /// <summary>A DrawingML SystemColor as the chart and drawing readers read it: its attributes and its colour changes (a:tint, a:lumMod ...) in the order they come.</summary>
    internal class SystemColor : ColorTransformLists
    {
        public SystemColorName Value { get; set; }

        public byte[] LastClr { get; set; }
    }
}
