/*
 * Describes one drawing element on top of BarSeriesModel: text style, location, frame, connector,
 * data points, group, axis, shape properties, label items, paragraphs, data labels, hyperlink,
 * title and several scalar flags. CloneElement builds a deep copy. It starts from base.Clone(),
 * then replaces each non-null object field except title and the label string with that field's own
 * clone, and rebuilds the three lists item by item. As a result, edits to the copy's nested
 * objects do not reach the source. DrawingNode, DrawingLine and DrawingPicture return this same
 * copy through their own CloneElement, each cast to its type.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class DrawingElement : BarSeriesModel
    {
        private SeriesText style;
        private PictureShapeProperties location;
        private ChartFrame frame;
        private ConnectorSettings connector;
        private List<DataPoint> seriesItems;
        private ShapeGroup group;
        private DataId axis;
        private ShapeProperties shapeProperties;
        private List<DataLabelItem> labelItems;
        private List<ParagraphItem> paragraphs;
        private ChartExType title;
        private bool isHidden;
        private uint? identifier;

        private bool isLocked;

        private string label;

        private uint? order;

        private bool isSelected;

        private DataLabelBlock dataLabels;

        private ActionLink hyperlink;

        /// <summary>
        /// The three lists start empty, not null, so items can be added without a check. The other
        /// object fields stay null until they are assigned.
        /// </summary>
        public DrawingElement()
        {
            paragraphs = new List<ParagraphItem>();
            labelItems = new List<DataLabelItem>();
            seriesItems = new List<DataPoint>();
            isHidden = false;
        }

        public DrawingElement CloneElement()
        {
            // base.Clone() must return an object whose runtime type is DrawingElement or a
            // subclass, or this cast throws InvalidCastException. The subclasses' CloneElement
            // casts rely on that same runtime type.
            var result = (DrawingElement)base.Clone();
            // Every nested object is cloned only when present. A null field is skipped and left as
            // base.Clone() produced it.
            if (style != null)
            {
                result.style = style.Clone();
            }

            if (location != null)
            {
                result.location = location.Clone();
            }

            if (frame != null)
            {
                result.frame = frame.Clone();
            }

            if (connector != null)
            {
                result.connector = connector.Clone();
            }

            if (seriesItems != null)
            {
                // A new list of cloned points, so adding, removing or editing points on the copy
                // leaves the source list unchanged.
                result.seriesItems = new List<DataPoint>();
                foreach (var v in seriesItems)
                {
                    result.seriesItems.Add(v.Clone());
                }
            }

            if (group != null)
            {
                // ShapeGroup.Clone also clones its member shapes, index values and path.
                result.group = group.Clone();
            }

            if (axis != null)
            {
                result.axis = axis.Clone();
            }

            if (shapeProperties != null)
            {
                // ShapeProperties.Clone copies its nine settings and its paragraph list.
                result.shapeProperties = shapeProperties.Clone();
            }

            if (labelItems != null)
            {
                result.labelItems = new List<DataLabelItem>();
                foreach (var v in labelItems)
                {
                    result.labelItems.Add(v.Clone());
                }
            }

            if (paragraphs != null)
            {
                result.paragraphs = new List<ParagraphItem>();
                foreach (var v in paragraphs)
                {
                    result.paragraphs.Add(v.Clone());
                }
            }

            if (dataLabels != null)
            {
                // DataLabelBlock.Clone rebuilds its three color and pair lists with cloned items.
                result.dataLabels = dataLabels.Clone();
            }

            if (hyperlink != null)
            {
                // ActionLink holds only two strings, so its shallow Clone gives a separate link.
                result.hyperlink = hyperlink.Clone();
            }
            // title, label, identifier, order and the bool flags are not touched here, so they
            // keep whatever base.Clone() gave the copy.
            return result;
        }

        public SeriesText Style
        {
            get
            {
                return style;
            }

            set
            {
                style = value;
            }
        }

        public PictureShapeProperties Location
        {
            get
            {
                return location;
            }

            set
            {
                location = value;
            }
        }

        public ChartFrame Frame
        {
            get
            {
                return frame;
            }

            set
            {
                frame = value;
            }
        }

        public ConnectorSettings Connector
        {
            get
            {
                return connector;
            }

            set
            {
                connector = value;
            }
        }

        /// <summary>
        /// The setter takes the caller's list itself rather than a copy. Setting null is allowed,
        /// and CloneElement then skips the list.
        /// </summary>
        public List<DataPoint> SeriesItems
        {
            get
            {
                return seriesItems;
            }

            set
            {
                seriesItems = value;
            }
        }

        public ShapeGroup Group
        {
            get
            {
                return group;
            }

            set
            {
                group = value;
            }
        }

        public DataId Axis
        {
            get
            {
                return axis;
            }

            set
            {
                axis = value;
            }
        }

        public ShapeProperties ShapeProperties
        {
            get
            {
                return shapeProperties;
            }

            set
            {
                shapeProperties = value;
            }
        }

        public List<DataLabelItem> LabelItems
        {
            get
            {
                return labelItems;
            }

            set
            {
                labelItems = value;
            }
        }

        public List<ParagraphItem> Paragraphs
        {
            get
            {
                return paragraphs;
            }

            set
            {
                paragraphs = value;
            }
        }

        /// <summary>
        /// Not cloned by CloneElement, unlike the other object fields.
        /// </summary>
        public ChartExType Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }

            set
            {
                isHidden = value;
            }
        }

        /// <summary>
        /// Nullable: a null identifier is kept as null and is never filled in here.
        /// </summary>
        public uint? Identifier
        {
            get
            {
                return this.identifier;
            }

            set
            {
                this.identifier = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }

            set
            {
                this.isLocked = value;
            }
        }

        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                this.label = value;
            }
        }

        public uint? Order
        {
            get
            {
                return this.order;
            }

            set
            {
                this.order = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                this.isSelected = value;
            }
        }

        public DataLabelBlock DataLabels
        {
            get
            {
                return this.dataLabels;
            }

            set
            {
                this.dataLabels = value;
            }
        }

        public ActionLink Hyperlink
        {
            get
            {
                return hyperlink;
            }

            set
            {
                hyperlink = value;
            }
        }
    }
}
