/*
 * Carries one form control's settings as nullable ints, strings and other values, plus two lists.
 * Clone gives the copy its own Items and Values lists, so list edits on either side stay separate.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
    internal partial class FormControlState
    {
        public FormControlKind LayoutOptions { get; set; }

        public int? Row { get; set; }

        public int? Column { get; set; }

        public int? Span { get; set; }

        public CheckState Frame { get; set; }

        public int? Index { get; set; }

        public string Label { get; set; }

        public int? Color { get; set; }

        public int? Weight { get; set; }

        public int? Scale { get; set; }

        public int? Offset { get; set; }

        public int? Angle { get; set; }

        public int? Opacity { get; set; }

        public string Title { get; set; }

        public int? Priority { get; set; }

        public int? Order { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Starts empty and has a private setter, so only this class can swap the list.
        /// </summary>
        public List<int> Values { get; private set; } = new List<int>();

        public ListSelectionMode Anchor { get; set; }

        public List<FormItemText> Items { get; private set; } = new List<FormItemText>();

        public FormControlState Clone()
        {
            var item = (FormControlState)MemberwiseClone();
            // Each FormItemText is cloned, so with two items the copy holds two new objects with
            // the same Text. Values.ToList copies the ints, so adding to the clone's Values leaves
            // the source's list unchanged.
            item.Items = Items.Select(text => text.Clone()).ToList();
            item.Values = Values.ToList();
            return item;
        }
    }
}
