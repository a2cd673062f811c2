/*
 * Holds a LumMod and a LumOff color modifier. DataLabelBlock.BuildLabelPairs creates one per
 * repeating color group, taking the first modifier of each kind, and either one may be null.
 */
#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class LuminanceModifier
    {
        private ColorModifierModel lumMod;
        private ColorModifierModel lumOff;

        public LuminanceModifier Clone()
        {
            // Each modifier that is present is cloned, so the copy and the source never share a
            // ColorModifierModel.
            LuminanceModifier result = (LuminanceModifier)this.MemberwiseClone();
            if (this.lumMod != null)
            {
                result.lumMod = this.lumMod.Clone();
            }
            if (this.lumOff != null)
            {
                result.lumOff = this.lumOff.Clone();
            }
            return result;
        }

        public ColorModifierModel LumMod
        {
            get
            {
                return this.lumMod;
            }

            set
            {
                this.lumMod = value;
            }
        }

        public ColorModifierModel LumOff
        {
            get
            {
                return this.lumOff;
            }

            set
            {
                this.lumOff = value;
            }
        }
    }
}
