/*
 * Describes one shape with a text body, a location, a second TextBody named transform, flags, a
 * name, paragraphs, an index, protection and a read-only flag. Clone gives the copy its own text
 * bodies, location, flags and paragraph list. Name, index and isReadOnly are copied as values, and
 * protection comes over through MemberwiseClone with no Clone call of its own. ShapeGroup.Clone
 * uses this method to copy each member shape.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class ShapeDefinition
    {
        private TextBody textBody;
        private PictureShapeProperties location;
        private TextBody transform;
        private ShapeFlags flags;
        private string name;
        private List<ParagraphItem> paragraphs;
        private uint index;
        private ShapeProtection protection;
        private bool isReadOnly;

        public ShapeDefinition()
        {
            // Only paragraphs is created up front. The other object fields stay null until
            // assigned, and Clone skips them while they are null.
            paragraphs = new List<ParagraphItem>();
        }

        public ShapeDefinition Clone()
        {
            // MemberwiseClone first copies every field, so the copy briefly shares all nested
            // objects with the source. The steps below then swap those objects for clones.
            var result = (ShapeDefinition)MemberwiseClone();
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
                // transform is a TextBody like textBody, and it is cloned the same way,
                // independently of textBody.
                result.transform = transform.Clone();
            }

            if (flags != null)
            {
                result.flags = flags.Clone();
            }
            if (paragraphs != null)
            {
                // Each paragraph is cloned into a fresh list, so three source paragraphs give
                // three new ParagraphItem objects. A paragraphs field set to null stays null.
                result.paragraphs = new List<ParagraphItem>();
                foreach (var v in paragraphs)
                {
                    result.paragraphs.Add(v.Clone());
                }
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

        public uint Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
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
