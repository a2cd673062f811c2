using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The connector settings of a connector shape (ConnectorShape.ConnectorFormat): its kind (i:
    /// straight, elbow, curve) and the shapes and connection sites its ends are glued to, as read
    /// from and written to the connector's connection properties (LoadFromModel loads them, ToModel builds them).
    /// </summary>
    internal class ConnectorFormat : IConnectorFormat
    {
        private readonly IDrawingAnchor sheet;
        private readonly ConnectorShape connector;

        public ConnectorFormat(IDrawingAnchor sheet, ConnectorShape connector)
        {
            this.sheet = sheet;
            this.connector = connector;
        }

        /// <summary>The kind of connector.</summary>
        public ConnectorType Kind;

        /// <summary>The shape (id) and connection site the connector starts at, or null.</summary>
        public ShapeIdReference BeginConnection { get; set; }

        /// <summary>The shape (id) and connection site the connector ends at, or null.</summary>
        public ShapeIdReference EndConnection { get; set; }

        /// <summary>The sheet the connector stands on.</summary>
        public IDrawingAnchor Sheet
        {
            get { return this.sheet; }
        }

        /// <summary>The connector shape these settings belong to.</summary>
        public ConnectorShape Connector
        {
            get { return this.connector; }
        }

        /// <summary>Takes the connections of a connector's connection properties (none when null).</summary>
        public void LoadFromModel(ConnectorProperties properties, ICultureProvider context)
        {
            this.BeginConnection = Copy(properties?.StartConnection);
            this.EndConnection = Copy(properties?.EndConnection);
        }

        /// <summary>
        /// The connection properties to write: the connections of these settings (copies when
        /// reuse is off, so the model written does not share them).
        /// </summary>
        public ConnectorProperties ToModel(ICultureProvider context, bool reuse = true)
        {
            return new ConnectorProperties()
            {
                StartConnection = reuse ? this.BeginConnection : Copy(this.BeginConnection),
                EndConnection = reuse ? this.EndConnection : Copy(this.EndConnection)
            };
        }

        private static ShapeIdReference Copy(ShapeIdReference reference)
        {
            return reference == null ? null : new ShapeIdReference() { Id = reference.Id, Index = reference.Index };
        }
    }
}
