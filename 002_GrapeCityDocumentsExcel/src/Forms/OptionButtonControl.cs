/*
 * Option button control. Its checked state lives in its own model (Frame and by), while the
 * group-wide behaviour comes from the OptionButtonGroup that the sheet's layout manager returns
 * for it. Reading Value first syncs the group from its linked cell. Writing Value goes through the
 * group, so the other buttons get unchecked and the cell receives the one-based position. The bool
 * property named Sheet hides the base Sheet and marks the group's primary button, which is the one
 * that holds the cell link. MoveTo takes the button out of its group, repositions it and then
 * assigns it to a group again by position.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="IOptionButton"/> for form controls.
    /// </summary>
    internal class OptionButtonControl : TextControlBase<OptionButtonControl, IOptionButton>, IOptionButton
    {
        /// <summary>
        /// Holds the box the layout manager has assigned this button to; null means the button is
        /// in the default group.
        /// </summary>
        private IGroupBox groupBox;

        /// <inheritdoc />
        public bool Display3DShading
        {
            get => ControlCellHelper.IsUnselected(ControlModel);
            set => ControlCellHelper.ApplyStateFlag(ControlModel, value, false);
        }

        /// <inheritdoc/>
        public IRange LinkedCell
        {
            // Asking for the group creates an empty one if the manager has none for this button's
            // box yet.
            get => base.Sheet.LayoutManager.GetOrCreateGroup(this).LinkedCell;
            set
            {
                OptionButtonGroup bindings = base.Sheet.LayoutManager.GetOrCreateGroup(this);
                bindings.LinkedCell = value;
                // The current selection is written into the new cell straight away.
                bindings.WriteLinkedCellValue();
            }
        }

        /// <inheritdoc/>
        public int GroupPosition => base.Sheet.LayoutManager.GetOrCreateGroup(this).IndexOf(this) + 1;

        /// <inheritdoc/>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public bool Value
        {
            get
            {
                // Syncing first makes a value typed into the linked cell show up before the cached
                // Frame state is read.
                base.Sheet.LayoutManager.GetOrCreateGroup(this).SyncFromCell();
                return this.Checked;
            }
            set => ApplyValue(value);
        }

        /// <summary>
        /// Gets or sets the cached checked state of this button.
        /// </summary>
        public bool Checked
        {
            get
            {
                // Any Frame other than Checked reads as false, including mixed values.
                switch (ControlModel.Parent.Frame)
                {
                    case CheckState.Unchecked: return false;
                    case CheckState.Checked: return true;
                    default: return false;
                }
            }
            set
            {
                if (value)
                {
                    // Frame and by are always written as a pair (1 or 0) so the model and the
                    // drawing state agree.
                    ControlModel.Parent.Frame = CheckState.Checked;
                    ControlModel.Drawing.at.by = 1;
                }
                else
                {
                    ControlModel.Parent.Frame = CheckState.Unchecked;
                    ControlModel.Drawing.at.by = 0;
                }
            }
        }

        private void ApplyValue(bool value)
        {
            OptionButtonGroup bindings = base.Sheet.LayoutManager.GetOrCreateGroup(this);
            bindings.SetButtonChecked(this, value);
            IRange cellLink = bindings.LinkedCell;
            if (cellLink == null)
            {
                // Without a linked cell the change stays in the buttons' own state.
                return;
            }

            int option = bindings.SelectedIndex;
            // The cell gets the one-based position. For example, a group whose third button is
            // checked writes 3, and a group with none checked writes 0.
            cellLink.Value = option + 1d;
        }

        /// <inheritdoc/>
        public override FormControlType FormControlType => FormControlType.OptionButton;

        /// <inheritdoc/>
        public new bool Sheet
        {
            get => ControlModel.Drawing.at.bz;
            set
            {
                // The primary flag is mirrored into the model's Column as 1 or null.
                ControlModel.Parent.Column = value ? 1 : null;
                ControlModel.Drawing.at.bz = value;
            }
        }

        #region Extended APIs

        /// <inheritdoc/>
        public bool IsChecked
        {
            // Routes through Value, so reads sync from the cell and writes update the group and
            // the cell.
            get => Value;
            set => Value = value;
        }

        /// <inheritdoc/>
        public IGroupBox GroupBox { get => groupBox; set => groupBox = value; }

        /// <inheritdoc />
        protected override OptionButtonControl MoveTo(double left, double top)
        {
            // The button must leave its group before moving, so the group it is removed from is
            // looked up from its current box.
            base.Sheet.LayoutManager.UnassignFromGroup(this);
            OptionButtonControl result = base.MoveTo(left, top);
            base.Sheet.MoveToEnd(this);
            // Regrouping runs after MoveToEnd with reset, so the insertion index comes from the
            // control's collection position after that call.
            base.Sheet.LayoutManager.AssignToGroup(this, true, reset: true);
            return result;
        }

        /// <inheritdoc/>
        public override ControlPeer CreateRenderer() => new OptionButtonPeer(Locale);

        #endregion
    }
}
