/*
 * Groups a marker format, an offset and a scale. ConnectorSettings holds two of these, and Clone
 * gives each copy its own three parts.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class TransformSettings
    {
        private MarkerFormat marker;
        private OffsetValue offset;
        private ScaleValue scale;

        public TransformSettings Clone()
        {
            // Each part is cloned only when it is set, and a null part stays null. The three part
            // Clones are MemberwiseClone copies, which are complete because MarkerFormat has no
            // fields and the other two wrap one double each.
            TransformSettings result = (TransformSettings)this.MemberwiseClone();
            if (this.marker != null)
            {
                result.marker = this.marker.Clone();
            }

            if (this.offset != null)
            {
                result.offset = this.offset.Clone();
            }

            if (this.scale != null)
            {
                result.scale = this.scale.Clone();
            }

            return result;
        }

        public MarkerFormat Marker
        {
            get
            {
                return this.marker;
            }

            set
            {
                this.marker = value;
            }
        }

        public OffsetValue Offset
        {
            get
            {
                return this.offset;
            }

            set
            {
                this.offset = value;
            }
        }

        public ScaleValue Scale
        {
            get
            {
                return this.scale;
            }

            set
            {
                this.scale = value;
            }
        }
    }
}
