/*
 * Group box form control with a shading flag. Moving it removes it from the sheet's option-button
 * layout manager and registers it again. This lets buttons be regrouped against the box's new
 * bounds.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="IGroupBox"/>.
    /// </summary>
    internal class GroupBoxControl : TextControlBase<GroupBoxControl, IGroupBox>, IGroupBox
    {
        /// <inheritdoc />
        public bool Display3DShading
        {
            get => ControlCellHelper.IsUnselected(ControlModel);
            set => ControlCellHelper.ApplyStateFlag(ControlModel, value, false);
        }

        /// <inheritdoc/>
        public override FormControlType FormControlType => FormControlType.GroupBox;

        /// <inheritdoc/>
        protected override GroupBoxControl MoveTo(double left, double top)
        {
            // Removing the box first sends its buttons back through position-based assignment.
            // That must happen while the box is still registered at its old bounds.
            base.Sheet.LayoutManager.RemoveGroupBox(this);
            GroupBoxControl result = base.MoveTo(left, top);
            // The box is added back with reset after the move, so it only claims ungrouped
            // default-group buttons that lie fully inside its new rectangle.
            base.Sheet.LayoutManager.AddGroupBox(this, true);
            return result;
        }

        /// <inheritdoc/>
        public override ControlPeer CreateRenderer() => new GroupBoxPeer(Locale);
    }
}
