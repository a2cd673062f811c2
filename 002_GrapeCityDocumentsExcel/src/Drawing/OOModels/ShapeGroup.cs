/*
 * Describes a group of shapes with its own text body, location, a second TextBody named transform,
 * flags, name, member shapes, index values, path, protection and read-only flag. Clone deep-copies
 * the text bodies, location, flags, path and both lists item by item. protection and the scalar
 * fields come over through MemberwiseClone. DrawingElement.CloneElement calls this Clone for its
 * Group.
 */
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ShapeGroup
    {
        private TextBody textBody;
        private PictureShapeProperties location;
        private TextBody transform;
        private ShapeFlags flags;
        private string name;
        private List<ShapeDefinition> shapes;
        private List<IndexValue> indices;
        private ExtensionModel path;
        private ShapeProtection protection;
        private bool isReadOnly;

        public ShapeGroup()
        {
            // Both lists begin empty, so shapes and indices can be appended right away.
            indices = new List<IndexValue>();
            shapes = new List<ShapeDefinition>();
        }

        public ShapeGroup Clone()
        {
            // MemberwiseClone carries over name, isReadOnly and protection. The reference fields
            // below are then replaced with clones when they are non-null.
            var result = (ShapeGroup)MemberwiseClone();
            if (textBody != null)
            {
                result.textBody = textBody.Clone();
            }

            if (location != null)
            {
                result.location = location.Clone();
            }

            if (transform != null)
            {
                result.transform = transform.Clone();
            }

            if (flags != null)
            {
                result.flags = flags.Clone();
            }

            if (shapes != null)
            {
                // Each ShapeDefinition.Clone in turn copies its text bodies, flags and paragraphs.
                // A group of three shapes therefore gives three fully separate shapes in the copy.
                result.shapes = new List<ShapeDefinition>();
                foreach (var v in shapes)
                {
                    result.shapes.Add(v.Clone());
                }
            }

            if (indices != null)
            {
                // IndexValue wraps a single uint, so each cloned entry is independent of its
                // source entry.
                result.indices = new List<IndexValue>();
                foreach (var v in indices)
                {
                    result.indices.Add(v.Clone());
                }
            }

            if (path != null)
            {
                // Unlike ShapeDefinition, a group also carries an ExtensionModel path, which is
                // copied here through its own Clone.
                result.path = path.Clone();
            }

            return result;
        }

        public TextBody TextBody
        {
            get
            {
                return textBody;
            }

            set
            {
                textBody = value;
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

        public TextBody Transform
        {
            get
            {
                return transform;
            }

            set
            {
                transform = value;
            }
        }

        public ShapeFlags Flags
        {
            get
            {
                return flags;
            }

            set
            {
                flags = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The setter bypasses the empty default list. Null is accepted, and Clone then leaves it
        /// null.
        /// </summary>
        public List<ShapeDefinition> Shapes
        {
            get
            {
                return shapes;
            }

            set
            {
                shapes = value;
            }
        }

        public List<IndexValue> Indices
        {
            get
            {
                return indices;
            }

            set
            {
                indices = value;
            }
        }

        public ExtensionModel Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }

        public ShapeProtection Protection
        {
            get
            {
                return protection;
            }

            set
            {
                protection = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }

            set
            {
                isReadOnly = value;
            }
        }
    }
}
