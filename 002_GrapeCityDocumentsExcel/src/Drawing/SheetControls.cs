using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// An mc:AlternateContent of a sheet part: the content for readers that know the namespace
    /// its Choice requires (e, "x14"; f) and the fallback for the others (g).
    /// </summary>
    internal class AlternateContent<T>
    {
        public AlternateContent()
        {
        }

        public AlternateContent(string requires, T choice, T fallback)
        {
            e = requires;
            f = choice;
            g = fallback;
        }

        public string e;

        public T f;

        public T g;
    }

    /// <summary>
    /// A sheet's x14:controls: its controls, each in its own AlternateContent, and what else the
    /// element held (kept as read; none from the JSON sheet part).
    /// </summary>
    internal class SheetControlsElement
    {
        public SheetControlsElement(List<AlternateContent<ControlElement>> controls, object others)
        {
            Controls = controls ?? new List<AlternateContent<ControlElement>>();
            Others = others;
        }

        public List<AlternateContent<ControlElement>> Controls { get; }

        public object Others { get; }
    }

    /// <summary>
    /// The form controls of a sheet (Worksheet2.Extents.cb): the x14:controls element in its
    /// AlternateContent (c). Enumerating gives each control: its Choice content, or its fallback
    /// when it has no Choice.
    /// </summary>
    internal class SheetControlList : IEnumerable<ControlElement>
    {
        public AlternateContent<SheetControlsElement> c;

        public IEnumerator<ControlElement> GetEnumerator()
        {
            SheetControlsElement controls = c?.f ?? c?.g;
            if (controls == null)
            {
                yield break;
            }
            foreach (AlternateContent<ControlElement> control in controls.Controls)
            {
                ControlElement item = control?.f ?? control?.g;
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
    /// relationship id of its control properties part (g), its name (h), its properties (i),
    /// and whether its shape was found among the sheet's drawings (j).
    /// </summary>
    internal class ControlElement
    {
        public int f = -1;

        public string g;

        public string h;

        public ControlPropertiesElement i;

        public bool j;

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
        public ControlElement Clone()
        {
            ControlElement copy = (ControlElement)MemberwiseClone();
            copy.i = i?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A form control's properties (x14:controlPr): the flags its element gives (l locked, p
    /// default size, m print, q disabled, r recalculate always; 1 or 0, unset when left out, as
    /// BoolAttribute.j reads them), the cell
    /// it is linked to (s), the relationship id of its picture (t) and the picture's bytes once
    /// read (v), and where it is anchored (u).
    /// </summary>
    internal class ControlPropertiesElement
    {
        public int? l;

        public int? m;

        public int? p;

        public int? q;

        public int? r;

        public string s;

        public string t;

        public esv u;

        public byte[] v;

        public ControlPropertiesElement Clone()
        {
            ControlPropertiesElement copy = (ControlPropertiesElement)MemberwiseClone();
            copy.u = u?.Clone();
            return copy;
        }
    }
}
