/*
 * Holds two TransformSettings, a SizeSettings and an integer kind for a connector, and makes deep
 * copies through Clone. DrawingElement.CloneElement calls that Clone for its Connector.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ConnectorSettings
    {
        private TransformSettings transform;
        private SizeSettings size;
        private TransformSettings secondaryTransform;
        private int kind;

        public ConnectorSettings()
        {
            // A new instance starts with kind 2 rather than the int default of 0. Clone keeps
            // whatever kind the source has.
            this.kind = 2;
        }

        public ConnectorSettings Clone()
        {
            // MemberwiseClone copies kind. Each non-null object field is then replaced by its own
            // clone, so the offsets, scales and markers inside are not shared with the source.
            var result = (ConnectorSettings)this.MemberwiseClone();
            if (this.transform != null)
            {
                result.transform = this.transform.Clone();
            }

            if (this.size != null)
            {
                result.size = this.size.Clone();
            }

            if (this.secondaryTransform != null)
            {
                result.secondaryTransform = this.secondaryTransform.Clone();
            }
            return result;
        }

        public TransformSettings Transform
        {
            get
            {
                return this.transform;
            }

            set
            {
                this.transform = value;
            }
        }

        public SizeSettings Size
        {
            get
            {
                return this.size;
            }

            set
            {
                this.size = value;
            }
        }

        public TransformSettings SecondaryTransform
        {
            get
            {
                return this.secondaryTransform;
            }

            set
            {
                this.secondaryTransform = value;
            }
        }

        public int Kind
        {
            get
            {
                return this.kind;
            }

            set
            {
                this.kind = value;
            }
        }
    }
}
