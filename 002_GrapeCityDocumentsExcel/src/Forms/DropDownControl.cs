/*
 * Drop-down form control that adds a visible-line count to the shared selector behaviour. The
 * count is stored in two places: the parent model's Order and the drawing state's bj.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// An implementation of <see cref="IDropDown"/> for form controls.
    /// </summary>
    internal class DropDownControl : SelectorControlBase<DropDownControl, IDropDown, DropDownItem>, IDropDown
    {
        /// <inheritdoc/>
        public int DropDownLines
        {
            // An unset Order reads as 8 lines.
            get => ControlModel.Parent.Order ?? 8;
            set
            {
                // Accepted values run from 0 to 30000 inclusive; anything else throws before
                // either store changes.
                if (value < 0 || value > 30000)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Both stores are written so the model and the drawing state report the same
                // count.
                ControlModel.Parent.Order = value;
                ControlModel.Drawing.at.bj = value;
            }
        }

        /// <inheritdoc/>
        public override FormControlType FormControlType => FormControlType.DropDown;

        /// <inheritdoc/>
        public override ControlPeer CreateRenderer() => new DropDownPeer(Locale);
    }
}
