/*
 * Stores the descriptive and state properties of one drawing shape on a worksheet and implements
 * IShape2 through plain field-backed accessors. Visible, Locked, Printable and Selectable start
 * true; every other field starts at its type default. The owning sheet is fixed by the constructor
 * and replaced only in a copy made by CloneForSheet. Attach adds this instance to a list reached
 * through the anchor, and it doesn't touch Sheet.
 */
using System;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal class ShapeItem : IShape2
    {
        private string name;
        private string alternativeText;
        private string tag;
        private string label;
        /// <summary>
        /// These four flags start true, so a new shape is shown, locked, printed and selectable
        /// until a caller turns them off.
        /// </summary>
        private bool visible = true;
        private bool locked = true;
        private bool printable = true;
        private bool selectable = true;
        private int id;
        private int zIndex;
        private DateTime? lastModified;
        private string comment;
        private string formula;
        private Worksheet3 sheet;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        public string AlternativeText
        {
            get
            {
                return this.alternativeText;
            }
            set
            {
                this.alternativeText = value;
            }
        }
        public string Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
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
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }
        public bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                this.locked = value;
            }
        }
        public bool Printable
        {
            get
            {
                return this.printable;
            }
            set
            {
                this.printable = value;
            }
        }
        public bool Selectable
        {
            get
            {
                return this.selectable;
            }
            set
            {
                this.selectable = value;
            }
        }
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        public int ZIndex
        {
            get
            {
                return this.zIndex;
            }
            set
            {
                this.zIndex = value;
            }
        }
        public DateTime? LastModified
        {
            get
            {
                return this.lastModified;
            }
            set
            {
                this.lastModified = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }

        public string Formula
        {
            get
            {
                return this.formula;
            }
            set
            {
                this.formula = value;
            }
        }
        /// <summary>
        /// Read-only: only the constructor and CloneForSheet set this field.
        /// </summary>
        public Worksheet3 Sheet
        {
            get
            {
                return this.sheet;
            }
        }

        public ShapeItem(Worksheet3 sheet)
        {
            // The sheet is stored as given, with no null check.
            this.sheet = sheet;
        }
        public IShape2 CloneForSheet(IDrawingAnchor anchor)
        {
            // Every field is copied as is, Id included, so the clone shares the original's Id
            // unless the caller assigns a new one; only the sheet is replaced.
            ShapeItem copy = (ShapeItem)this.MemberwiseClone();
            // If the anchor isn't a Worksheet3, the clone's Sheet is null.
            copy.sheet = (object)anchor as Worksheet3;
            return copy;
        }
        /// <summary>
        /// Attaching leaves Sheet as it is, so the list the shape joins and the sheet it reports
        /// are set independently.
        /// </summary>
        public void Attach(IDrawingAnchor anchor)
        {
            // The shape is added to the slicer and timeline shapes of the anchor's lf.
            anchor.lf.qj.Add(this);
        }
    }
}
