using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// An mc:AlternateContent of a sheet part: the content for readers that know the namespace
    /// its Choice requires (Requires, "x14"; Choice) and the fallback for the others (Fallback).
    /// </summary>
    internal class AlternateContent<T>
    {
        public AlternateContent()
        {
        }

        public AlternateContent(string requires, T choice, T fallback)
        {
            Requires = requires;
            Choice = choice;
            Fallback = fallback;
        }

        public string Requires;

        public T Choice;

        public T Fallback;
    }

    /// <summary>
    /// A sheet's x14:controls: its controls, each in its own AlternateContent, and what else the
    /// element held (kept as read; none from the JSON sheet part).
    /// </summary>
    internal class SheetControlsElement
    {
        public SheetControlsElement(List<AlternateContent<SheetControl>> controls, object others)
        {
            Controls = controls ?? new List<AlternateContent<SheetControl>>();
            Others = others;
        }

        public List<AlternateContent<SheetControl>> Controls { get; }

        public object Others { get; }
    }

    /// <summary>
    /// The form controls of a sheet (Worksheet2.Extents.cb): the x14:controls element in its
    /// AlternateContent (Content). Enumerating gives each control: its Choice content, or its fallback
    /// when it has no Choice.
    /// </summary>
    internal class SheetControlList : IEnumerable<SheetControl>
    {
        public AlternateContent<SheetControlsElement> Content;

        public IEnumerator<SheetControl> GetEnumerator()
        {
            SheetControlsElement controls = Content?.Choice ?? Content?.Fallback;
            if (controls == null)
            {
                yield break;
            }
            foreach (AlternateContent<SheetControl> control in controls.Controls)
            {
                SheetControl item = control?.Choice ?? control?.Fallback;
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A form control of a sheet (x14:control): the id of its shape (f, -1 for none), the
    /// relationship id of its control properties part, its name (h), its properties, and whether
    /// its shape was found among the sheet's drawings.
    /// </summary>
    internal class SheetControl
    {
        public int f = -1;

        public string RelationshipId;

        public string h;

        public SheetControlProperties Properties;

        public bool ShapeFound;

        public int ShapeId
        {
            get { return f; }
            set { f = value; }
        }

        public string Name
        {
            get { return h; }
            set { h = value; }
        }

        /// <summary>
        /// A copy with its own properties, so renaming or moving the copy leaves this one.
        /// </summary>
        public SheetControl Clone()
        {
            SheetControl copy = (SheetControl)MemberwiseClone();
            copy.Properties = Properties?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A form control's properties (x14:controlPr): the flags its element gives (locked, default
    /// size, print, disabled, recalculate always; 1 or 0, unset when left out, as
    /// BoolAttribute.j reads them), the cell
    /// it is linked to, the relationship id of its picture and the picture's bytes once
    /// read, and where it is anchored.
    /// </summary>
    internal class SheetControlProperties
    {
        public int? Locked;

        public int? Print;

        public int? DefaultSize;

        public int? Disabled;

        public int? RecalcAlways;

        public string LinkedCell;

        public string PictureRelationshipId;

        public ControlAnchor Anchor;

        public byte[] PictureData;

        public SheetControlProperties Clone()
        {
            SheetControlProperties copy = (SheetControlProperties)MemberwiseClone();
            copy.Anchor = Anchor?.Clone();
            return copy;
        }
    }
}
