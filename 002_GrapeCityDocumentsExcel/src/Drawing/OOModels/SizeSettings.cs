/*
 * Combines an OffsetValue named width and a ScaleValue named height. ConnectorSettings holds one
 * and copies it through Clone.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class SizeSettings
    {
        private OffsetValue width;
        private ScaleValue height;

        public SizeSettings Clone()
        {
            // Both wrappers are cloned when present, so changing the copy's width or height leaves
            // the source unchanged. A missing one stays null.
            SizeSettings result = (SizeSettings)this.MemberwiseClone();
            if (this.width != null)
            {
                result.width = this.width.Clone();
            }

            if (this.height != null)
            {
                result.height = this.height.Clone();
            }

            return result;
        }

        public OffsetValue Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        public ScaleValue Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }
    }
}
