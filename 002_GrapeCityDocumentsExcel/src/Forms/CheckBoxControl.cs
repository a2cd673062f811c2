/*
 * Implements a check box whose state lives in ControlModel.Parent.Frame and is mirrored into
 * Drawing.at.by as 0, 1 or 2 for unchecked, checked and mixed. When a linked cell is set, reading
 * Value first pulls the state from that cell and writing Value pushes it back, so on read the cell
 * wins over the stored state. Cell parsing and the link address go through ControlCellHelper, and
 * IsChecked simply forwards to Value.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class CheckBoxControl : TextControlBase<CheckBoxControl, ICheckBox>, ICheckBox
    {
        public bool Display3DShading
        {
            get
            {
                // True whenever Parent.Span is not 1; the setter passes linked as false, so the
                // inverse flag is mirrored into Drawing.at.bo.
                return ControlCellHelper.IsUnselected(ControlModel);
            }

            set
            {
                ControlCellHelper.ApplyStateFlag(ControlModel, value, false);
            }
        }

        public IRange LinkedCell
        {
            get
            {
                return ControlCellHelper.GetLinkedRange(ControlModel, Sheet);
            }

            set
            {
                ControlCellHelper.SetLinkedRange(ControlModel, value, Sheet.Worksheet);
            }
        }

        public bool? Value
        {
            get
            {
                // This read can change stored state: a linked cell holding a readable value
                // overwrites Frame before it is mapped.
                SyncFromLinkedCell();
                switch (ControlModel.Parent.Frame)
                {
                    case CheckState.Unchecked:
                        {
                            return false;
                        }

                    case CheckState.Checked:
                        {
                            return true;
                        }

                    default:
                        {
                            // Mixed, or any state other than the two above, reads as null.
                            return null;
                        }
                }
            }

            set
            {
                if (value == null)
                {
                    ControlModel.Parent.Frame = CheckState.Mixed;
                    ControlModel.Drawing.at.by = 2;
                }
                else if (value.Value)
                {
                    ControlModel.Parent.Frame = CheckState.Checked;
                    ControlModel.Drawing.at.by = 1;
                }
                else
                {
                    ControlModel.Parent.Frame = CheckState.Unchecked;
                    ControlModel.Drawing.at.by = 0;
                }

                // The model is updated first, then the linked cell; only the top-left cell is
                // written when the link spans several cells.
                WriteLinkedCell(value);
            }
        }

        private void WriteLinkedCell(bool? value)
        {
            IRange cell;
            cell = ControlCellHelper.GetSingleCell(ControlModel, Sheet);
            if (cell != null)
            {
                if (value == null)
                {
                    // A mixed state is written as #N/A, which TryGetBoolValue reads back as null,
                    // so the mixed state survives a round trip through the cell.
                    cell.Value = CalcError.NA;
                }
                else
                {
                    cell.Value = value;
                }
            }
        }

        private void SyncFromLinkedCell()
        {
            bool? state;
            // When there is no linked cell or its content can't be read, Frame keeps its stored
            // value.
            if (ControlCellHelper.TryGetBoolValue(ControlModel, Sheet, out state))
            {
                ControlModel.Parent.Frame = state == null ? CheckState.Mixed : state.Value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        public override FormControlType FormControlType
        {
            get
            {
                return FormControlType.CheckBox;
            }
        }

        public bool? IsChecked
        {
            get
            {
                return Value;
            }

            set
            {
                Value = value;
            }
        }

        public override ControlPeer CreateRenderer()
        {
            return new CheckBoxRenderer(Locale);
        }
    }
}
