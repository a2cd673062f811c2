/*
 * Builds the on-screen visual trees for form controls: a text-only button, two check box variants,
 * a drop-down and a combo box. Each view's constructor calls CreateVisual once. That call
 * assembles the element tree and keeps the pieces it will update in fields, and Root hands the top
 * element to the shared cnl base. On refresh, each view runs the base step first, then copies
 * Text, Value, SelectedItem, or Items and SelectedIndex from ev into those stored elements.
 * CheckBoxFormView alone splits the work in two: UpdateFromValue records a state, and
 * ApplyVisualState turns that state into the visibility of its marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// Shows ev's Text in one text element inside a single container. Nothing is drawn per state,
    /// so ResetVisualState stays empty.
    /// </summary>
    internal class ButtonFormView : cnl<GrapeCity.Documents.Excel.Forms.IButton>
    {
        public ButtonFormView(GrapeCity.Documents.Excel.Forms.IButton control, RectF bounds, ICellRenderer renderer, PageSettings pageSettings, CellFontInfo font) : base(control, bounds, renderer, pageSettings, font)
        {
            // CreateVisual runs in the constructor so that text and container exist before Root or
            // ApplyValues read them.
            this.CreateVisual();
        }

        private void CreateVisual()
        {
            // The text element gets centered values for both alignments, the Wrap setting, and a
            // uniform 4.0 for ad, so the caption sits in the middle of the button area.
            this.text = new cku.hxn(this.et, this.eu)
            {
                d = ColorValue.w,
                af = cku.HorizontalAlignment.Center,
                ae = cku.VerticalAlignment.Center,
                e = cku.TextWrapping.Wrap,
                ad = new cku.a(4.0)
            };
            // The container holds only the text element and is the element Root returns.
            this.container = new cku.hxr
            {
                a = this.text
            };
        }

        protected override cku.hxd Root => this.container;

        protected override void ResetVisualState()
        {
        }

        protected override void ApplyValues()
        {
            base.ApplyValues();
            // Runs after the base step so the caption always shows ev's current Text.
            this.text.c = this.ev.Text;
        }

        private cku.hxr container;

        private cku.hxn text;
    }

    /// <summary>
    /// Draws a check box from primitives: a box holding a bordered square, a check-mark path, and a
    /// smaller square for the indeterminate state, with the caption beside it. Which mark shows
    /// depends on the three-way Value.
    /// </summary>
    internal class CheckBoxFormView : cnl<GrapeCity.Documents.Excel.Forms.ICheckBox>
    {
        public CheckBoxFormView(GrapeCity.Documents.Excel.Forms.ICheckBox control, RectF bounds, ICellRenderer renderer, PageSettings pageSettings, CellFontInfo font) : base(control, bounds, renderer, pageSettings, font)
        {
            this.CreateVisual();
        }

        private void CreateVisual()
        {
            // Two entries go into grid.a, cku.hxg.e then cku.hxg.f. The caption is later given
            // index 1 through hxh.c, which leaves the box at the first index.
            this.grid = new cku.hxh();
            this.grid.a.Add(cku.hxg.e);
            this.grid.a.Add(cku.hxg.f);
            // t and u are both 14.0, so the box is square. ad gets 6.0 and 4.0 in its first and
            // third positions and zero in the other two.
            this.box = new cku.hxe
            {
                t = 14.0,
                u = 14.0,
                ae = cku.VerticalAlignment.Center,
                ad = new cku.a(6.0, 0.0, 4.0, 0.0)
            };
            ((cku.hxe)this.grid).a.Add(this.box);
            // strokeColor and fillColor are readonly field initializers, so they are already set
            // when the constructor body calls CreateVisual.
            this.border = new cku.u
            {
                b = this.strokeColor,
                a = this.fillColor
            };
            this.box.a.Add(this.border);
            // The three points (0,2), (2,5) and (5,0) form a short stroke down and a longer stroke
            // up inside a 5-unit span, centered in the box.
            this.checkMark = new cku.y
            {
                b = this.strokeColor,
                c = new Point2D[]
                {
                    new Point2D(0.0, 2.0),
                    new Point2D(2.0, 5.0),
                    new Point2D(5.0, 0.0)
                },
                af = cku.HorizontalAlignment.Center,
                ae = cku.VerticalAlignment.Center
            };
            this.box.a.Add(this.checkMark);
            // Here a receives strokeColor, while the border above gives a fillColor. t and u are
            // both 7.0, half of the box's 14.0.
            this.mixMark = new cku.u
            {
                a = this.strokeColor,
                u = 7.0,
                t = 7.0,
                af = cku.HorizontalAlignment.Center,
                ae = cku.VerticalAlignment.Center
            };
            // Both marks stay in the tree permanently. ApplyVisualState only toggles their
            // visibility, so no update adds or removes children.
            this.box.a.Add(this.mixMark);
            this.text = new cku.hxn(this.et, this.eu)
            {
                ae = cku.VerticalAlignment.Center,
                e = cku.TextWrapping.Wrap
            };
            // Index 1 places the caption after the box, matching the two entries added to grid.a.
            cku.hxh.c(this.text, 1);
            ((cku.hxe)this.grid).a.Add(this.text);
        }

        protected override cku.hxd Root => this.grid;

        /// <summary>
        /// Maps the nullable Value to a state: true gives Checked, false gives Unchecked, null
        /// gives Mix. The caption is refreshed first in every case.
        /// </summary>
        protected override void UpdateFromValue()
        {
            base.UpdateFromValue();
            this.text.c = this.ev.Text;
            bool? value = this.ev.Value;
            if (value.HasValue)
            {
                if (value.GetValueOrDefault())
                {
                    this.visualState = CheckState.Checked;
                    return;
                }

                this.visualState = CheckState.Unchecked;
                return;
            }

            this.visualState = CheckState.Mix;
        }

        /// <summary>
        /// Expects visualState to hold one of the three states assigned by UpdateFromValue. The
        /// field's zero default, CheckedAndMix, and any other value fall through to the throw.
        /// </summary>
        protected override void ApplyVisualState()
        {
            switch (this.visualState)
            {
                // Unchecked collapses both marks, leaving only the bordered square.
                case CheckState.Unchecked:
                    this.mixMark.s = cku.Visibility.Collapsed;
                    this.checkMark.s = cku.Visibility.Collapsed;
                    return;
                case CheckState.Checked:
                    this.mixMark.s = cku.Visibility.Collapsed;
                    this.checkMark.s = cku.Visibility.Visible;
                    return;
                case CheckState.Mix:
                    this.mixMark.s = cku.Visibility.Visible;
                    this.checkMark.s = cku.Visibility.Collapsed;
                    return;
                default:
                    throw new InvalidOperationException("_visualState=" + this.visualState.ToString());
            }
        }

        private cku.hxh grid;

        private cku.hxe box;

        private cku.u border;

        private cku.y checkMark;

        private cku.u mixMark;

        private cku.hxn text;

        /// <summary>
        /// Holds CheckedAndMix, the zero value, until UpdateFromValue assigns it.
        /// </summary>
        private CheckState visualState;

        /// <summary>
        /// strokeColor is shared by the border's b, the check path and the mix square. fillColor is
        /// used only by the border.
        /// </summary>
        private readonly ColorValue strokeColor = ColorValue.w;

        private readonly ColorValue fillColor = ColorValue.ey;

        private enum CheckState
        {
            CheckedAndMix = 0,
            Unchecked = 1,
            Checked = 2,
            Mix = 3
        }
    }

    /// <summary>
    /// A check box that delegates drawing to a CheckBoxControl shape placed in a cku.s view box.
    /// The caption sits beside it in the same two-entry arrangement as CheckBoxFormView.
    /// </summary>
    internal class SimpleCheckBoxView : cnl<GrapeCity.Documents.Excel.Forms.ICheckBox>
    {
        public SimpleCheckBoxView(GrapeCity.Documents.Excel.Forms.ICheckBox control, RectF bounds, ICellRenderer renderer, PageSettings pageSettings, CellFontInfo font) : base(control, bounds, renderer, pageSettings, font)
        {
            this.CreateVisual();
        }

        private void CreateVisual()
        {
            this.layout = new cku.hxh();
            this.layout.a.Add(cku.hxg.e);
            this.layout.a.Add(cku.hxg.f);
            this.viewBox = new cku.s
            {
                ae = cku.VerticalAlignment.Center,
                u = 14.0,
                t = 14.0,
                ad = new cku.a(6.0, 0.0, 4.0, 0.0)
            };
            // The shape gets the CheckBox field kind and bvp.Check, and cnm.c is applied before it
            // is placed. The same object is kept in checkBox so later updates reach the drawn
            // shape.
            CheckBoxControl checkBoxShape = new CheckBoxControl
            {
                ba = FormFieldKind.CheckBox,
                bh = bvp.Check
            };
            cnm.c(checkBoxShape);
            this.viewBox.a = checkBoxShape;
            this.checkBox = checkBoxShape;
            ((cku.hxe)this.layout).a.Add(this.viewBox);
            this.text = new cku.hxn(this.et, this.eu)
            {
                ae = cku.VerticalAlignment.Center,
                e = cku.TextWrapping.Wrap
            };
            cku.hxh.c(this.text, 1);
            ((cku.hxe)this.layout).a.Add(this.text);
        }

        protected override cku.hxd Root => this.layout;

        protected override void UpdateFromValue()
        {
            base.UpdateFromValue();
            // GetValueOrDefault turns a null Value into false, so unlike CheckBoxFormView this
            // view has no indeterminate look. al and am both receive the same flag.
            this.checkBox.al = this.ev.Value.GetValueOrDefault();
            this.checkBox.am = this.ev.Value.GetValueOrDefault();
            // cnm.b runs after both flags are set, receiving the shape and ev.
            cnm.b(this.checkBox, this.ev);
            this.text.c = this.ev.Text;
        }

        /// <summary>
        /// Empty because the checked state lives on the shape itself.
        /// </summary>
        protected override void ApplyVisualState()
        {
        }

        private cku.hxh layout;

        private cku.s viewBox;

        private cku.hxn text;

        private CheckBoxControl checkBox;
    }

    /// <summary>
    /// Drop-down view: a frame holding the selected item's text and a bordered button area with an
    /// arrow, plus an overlay element on the root.
    /// </summary>
    internal class DropDownFormView : cnl<GrapeCity.Documents.Excel.Forms.IDropDown>
    {
        public DropDownFormView(GrapeCity.Documents.Excel.Forms.IDropDown control, RectF bounds, ICellRenderer renderer, PageSettings pageSettings, CellFontInfo font) : base(control, bounds, renderer, pageSettings, font)
        {
            this.CreateVisual();
        }

        private void CreateVisual()
        {
            // root ends up with two children in order: the frame, then the overlay.
            this.root = new cku.hxe();
            cku.hxh frameGrid = new cku.hxh();
            ((cku.hxe)frameGrid).b = FrameBackground;
            frameGrid.ad = new cku.a(1.0, 1.0, 0.0, 0.0);
            this.frame = frameGrid;
            // The frame's entries are added f then e, the reverse of the check boxes. The text
            // takes the default index and the button border is put at index 1.
            this.frame.a.Add(cku.hxg.f);
            this.frame.a.Add(cku.hxg.e);
            this.root.a.Add(this.frame);
            this.text = new cku.hxn(this.et, this.eu)
            {
                ad = new cku.a(4.0, 4.0, 4.0, 4.0),
                ae = cku.VerticalAlignment.Center
            };
            ((cku.hxe)this.frame).a.Add(this.text);
            // Three entries are added: f, a Star entry weighted 2.0, and f. The arrow is placed at
            // index 1, the weighted middle one.
            this.buttonGrid = new cku.hxh();
            this.buttonGrid.a.Add(cku.hxg.f);
            this.buttonGrid.a.Add(new cku.hxg(cku.GridUnitType.Star, 2.0));
            this.buttonGrid.a.Add(cku.hxg.f);
            // The arrow uses ColorValue.w for a and false for b, and is centered vertically.
            this.arrow = new cku.v
            {
                a = ColorValue.w,
                ae = cku.VerticalAlignment.Center,
                b = false
            };
            cku.hxh.c(this.arrow, 1);
            ((cku.hxe)this.buttonGrid).a.Add(this.arrow);
            // buttonBorder takes buttonGrid as its single child through hxp's a, then goes to
            // index 1 of the frame.
            cku.hxs buttonBorder = new cku.hxs();
            ((cku.hxp<cku.hxd>)buttonBorder).a = this.buttonGrid;
            this.border = buttonBorder;
            cku.hxh.c(this.border, 1);
            ((cku.hxe)this.frame).a.Add(this.border);
            // The overlay uses OverlayColor for b and is added after the frame, so it is last in
            // root.
            this.overlay = new cku.u
            {
                b = OverlayColor
            };
            this.root.a.Add(this.overlay);
        }

        protected override cku.hxd Root => this.root;

        protected override void UpdateFromValue()
        {
            // A null SelectedItem clears the text to an empty string instead of leaving the
            // previous caption. Otherwise the item's Value is shown.
            base.UpdateFromValue();
            GrapeCity.Documents.Excel.Forms.DropDownItem selectedItem = this.ev.SelectedItem;
            if (selectedItem == null)
            {
                this.text.c = string.Empty;
                return;
            }

            this.text.c = selectedItem.Value;
        }

        protected override void ApplyVisualState()
        {
        }

        private cku.hxe root;

        private cku.hxh frame;

        private cku.hxs border;

        private cku.hxh buttonGrid;

        private cku.v arrow;

        private cku.hxn text;

        private cku.u overlay;

        private static readonly ColorValue OverlayColor = ColorValue.c(8488591);

        private static readonly ColorValue FrameBackground = ColorValue.ey;
    }

    /// <summary>
    /// Combo box view that hands drawing to a ListBoxControl of kind ComboBox inside a view box.
    /// Each update copies all item values and the selected index.
    /// </summary>
    internal class ComboBoxFormView : cnl<GrapeCity.Documents.Excel.Forms.IDropDown>
    {
        public ComboBoxFormView(GrapeCity.Documents.Excel.Forms.IDropDown control, RectF bounds, ICellRenderer renderer, PageSettings pageSettings, CellFontInfo font) : base(control, bounds, renderer, pageSettings, font)
        {
            this.CreateVisual();
        }

        private void CreateVisual()
        {
            this.comboBox = new ListBoxControl
            {
                ba = FormFieldKind.ComboBox
            };
            // cnm.c is applied once, at creation, before viewBox wraps the control.
            cnm.c(this.comboBox);
            this.viewBox = new cku.s
            {
                a = this.comboBox
            };
        }

        protected override cku.hxd Root => this.viewBox;

        protected override void UpdateFromValue()
        {
            base.UpdateFromValue();
            // Every update projects each item's Value into a new array, so the list is rebuilt
            // rather than patched. An empty Items gives an empty array.
            this.comboBox.al = (from item in this.ev.Items
                                select item.Value).ToArray();
            // SelectedIndex is passed through as is; nothing here checks it against the array
            // length.
            this.comboBox.dd = this.ev.SelectedIndex;
            // cnm.b runs last, after the list and the index are in place.
            cnm.b(this.comboBox, this.ev);
        }

        protected override void ApplyVisualState()
        {
        }

        private cku.s viewBox;

        private ListBoxControl comboBox;
    }
}
