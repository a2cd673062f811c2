namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A colour change by a percentage (sat, lum, red... and their Mod/Off forms): its value in thousandths of a percent (Value, also b).</summary>
    internal class PercentageTransform
    {
        public int b;

        public int Value
        {
            get { return this.b; }
            set { this.b = value; }
        }
    }

    /// <summary>A colour change by a factor (tint, shade, alpha): its percentage (Value, also b).</summary>
    internal class FactorTransform
    {
        public PercentageValue b;

        public PercentageValue Value
        {
            get { return this.b; }
            set { this.b = value; }
        }
    }

    /// <summary>A colour change that multiplies a component (alphaMod, hueMod): its percentage (Value).</summary>
    internal class ModulateTransform
    {
        public PercentageValue Value { get; set; }
    }

    /// <summary>A colour change that adds to a component (alphaOff): its percentage (Value).</summary>
    internal class OffsetTransform
    {
        public PercentageValue Value { get; set; }
    }

    /// <summary>A hue (in 60000ths of a degree).</summary>
    internal class HueValue
    {
        public int Value { get; set; }
    }

    /// <summary>A hue offset (in 60000ths of a degree).</summary>
    internal class HueOffsetValue
    {
        public int Value { get; set; }
    }

    /// <summary>The complement of a colour (comp).</summary>
    internal class ComposeTransform
    {
    }

    /// <summary>The inverse of a colour (inv).</summary>
    internal class InverseTransform
    {
    }

    /// <summary>The gray of a colour (gray).</summary>
    internal class GrayscaleTransform
    {
    }

    /// <summary>The gamma of a colour (gamma).</summary>
    internal class GammaTransform
    {
    }

    /// <summary>The inverse gamma of a colour (invGamma).</summary>
    internal class CustomColorTransform
    {
    }
}
