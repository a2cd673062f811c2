using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The peers of the form control kinds other than the spinner. Each builds a new control's
    /// parts as the spinner's peer (SpinnerControl) builds them: the same drawing shape, control part
    /// and legacy VML shape, made with the kind's own object type and names, and with the kind's
    /// own defaults in its control properties and in the VML client data in place of the
    /// spinner's range (which only the scroll bar keeps, with its own maximum).
    /// </summary>
    internal abstract class FormControlPeerBase : SpinnerControl
    {
        protected FormControlPeerBase(LocaleSettings locale) : base(locale)
        {
        }

        /// <summary>The kind of control the peer makes.</summary>
        protected abstract FormControlKind Kind { get; }

        /// <summary>The control properties of a new control of the kind (its kind only; the range kinds add their range).</summary>
        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            return new FormControlState()
            {
                LayoutOptions = this.Kind
            };
        }

        /// <summary>
        /// The VML shape as the spinner's peer builds it, with the client data's range cleared to
        /// the values a control without a range has (no width, no value, minimum and page, the
        /// default maximum 100 and step 1).
        /// </summary>
        public override VmlShape CreateVmlShapeModel(DrawingBounds bounds)
        {
            VmlShape shape = base.CreateVmlShapeModel(bounds);
            AnchorData data = shape.at;
            data.bq = null;
            data.bt = null;
            data.bu = null;
            data.br = null;
            data.bv = 100;
            data.bs = 1;
            return shape;
        }

        protected override string GetLocalizedName()
        {
            return this.GetDefaultName();
        }

        public override string GetDisplayName()
        {
            return this.GetDefaultName();
        }
    }

    /// <summary>The button's peer (objectType Button).</summary>
    internal class ButtonRenderer : FormControlPeerBase
    {
        public ButtonRenderer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.Button;

        public override string GetDefaultName() => "Button";

        protected override string GetObjectType() => "Button";
    }

    /// <summary>The check box's peer (objectType Checkbox), unchecked when made.</summary>
    internal class CheckBoxRenderer : FormControlPeerBase
    {
        public CheckBoxRenderer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.CheckBox;

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            FormControlState state = base.CreateControlProperties(bounds);
            state.Frame = CheckState.Unchecked;
            return state;
        }

        public override string GetDefaultName() => "Check Box";

        protected override string GetObjectType() => "Checkbox";
    }

    /// <summary>The option button's peer (objectType Radio), unchecked when made.</summary>
    internal class OptionButtonPeer : FormControlPeerBase
    {
        public OptionButtonPeer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.Radio;

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            FormControlState state = base.CreateControlProperties(bounds);
            state.Frame = CheckState.Unchecked;
            return state;
        }

        public override string GetDefaultName() => "Option Button";

        protected override string GetObjectType() => "Radio";
    }

    /// <summary>The group box's peer (objectType GBox).</summary>
    internal class GroupBoxPeer : FormControlPeerBase
    {
        public GroupBoxPeer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.GBox;

        public override string GetDefaultName() => "Group Box";

        protected override string GetObjectType() => "GBox";
    }

    /// <summary>The label's peer (objectType Label).</summary>
    internal class LabelPeer : FormControlPeerBase
    {
        public LabelPeer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.Label;

        public override string GetDefaultName() => "Label";

        protected override string GetObjectType() => "Label";
    }

    /// <summary>
    /// The scroll bar's peer (objectType Scroll): a range control like the spinner, from 0 to
    /// 100 by steps of 1 and pages of 10, at 0.
    /// </summary>
    internal class ScrollBarBuilder : FormControlPeerBase
    {
        public ScrollBarBuilder(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.Scroll;

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            FormControlState state = base.CreateControlProperties(bounds);
            state.Weight = 0;
            state.Color = 100;
            state.Scale = 1;
            state.Offset = 10;
            state.Angle = 0;
            return state;
        }

        public override VmlShape CreateVmlShapeModel(DrawingBounds bounds)
        {
            VmlShape shape = base.CreateVmlShapeModel(bounds);
            AnchorData data = shape.at;
            data.bt = 0;
            data.bu = 0;
            data.bv = 100;
            data.bs = 1;
            data.br = 10;
            return shape;
        }

        public override string GetDefaultName() => "Scroll Bar";

        protected override string GetObjectType() => "Scroll";
    }

    /// <summary>The drop-down's peer (objectType Drop), showing 8 lines when open.</summary>
    internal class DropDownPeer : FormControlPeerBase
    {
        public DropDownPeer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.Drop;

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            FormControlState state = base.CreateControlProperties(bounds);
            state.Order = 8;
            return state;
        }

        public override VmlShape CreateVmlShapeModel(DrawingBounds bounds)
        {
            VmlShape shape = base.CreateVmlShapeModel(bounds);
            shape.at.bj = 8;
            return shape;
        }

        public override string GetDefaultName() => "Drop Down";

        protected override string GetObjectType() => "Drop";
    }

    /// <summary>The list box's peer (objectType List), one item selected at a time.</summary>
    internal class ListBoxPeer : FormControlPeerBase
    {
        public ListBoxPeer(LocaleSettings locale) : base(locale)
        {
        }

        protected override FormControlKind Kind => FormControlKind.List;

        public override FormControlState CreateControlProperties(DrawingBounds bounds)
        {
            FormControlState state = base.CreateControlProperties(bounds);
            state.Anchor = ListSelectionMode.Single;
            return state;
        }

        public override string GetDefaultName() => "List Box";

        protected override string GetObjectType() => "List";
    }
}
