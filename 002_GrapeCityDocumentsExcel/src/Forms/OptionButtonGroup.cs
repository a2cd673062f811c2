/*
 * One set of mutually exclusive option buttons. The buttons are kept in a list ordered like their
 * controls, alongside a set that rejects duplicates. SelectedIndex caches the zero-based checked
 * position, with -1 meaning none. The group's linked cell is stored on a single primary button,
 * the one whose Sheet flag is true, and holds SelectedIndex + 1. SetButtonChecked,
 * FindCheckedIndex and SyncFromCell keep the cache, the button states and the cell in step.
 * InsertButton and RemoveButton move the primary flag and the cell link when membership changes.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class OptionButtonGroup
    {
        private readonly List<OptionButtonControl> buttons = new List<OptionButtonControl>();
        /// <summary>
        /// The set gives constant-time duplicate checks and is the source of Count; the list gives
        /// order and positions.
        /// </summary>
        private readonly HashSet<OptionButtonControl> buttonSet = new HashSet<OptionButtonControl>();
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get => selectedIndex;
            private set => selectedIndex = value;
        }

        public IRange LinkedCell
        {
            get
            {
                OptionButtonControl first = GetPrimaryButton();
                // An empty group has no linked cell.
                if (first == null) return null;

                return ControlCellHelper.GetLinkedRange(first.ControlModel, ((ControlBase)first).Sheet);
            }
            set
            {
                OptionButtonControl first = GetPrimaryButton();
                // Setting a link on an empty group throws, because there is no button to hold it.
                if (first == null ) throw new InvalidOperationException("Internal Error: Unable to set LinkedCell property when there's no first button.");
                ControlCellHelper.SetLinkedRange(first.ControlModel, value, ((ControlBase)first).Sheet.Worksheet);
            }
        }

        public int Count => buttonSet.Count;

        public IReadOnlyList<OptionButtonControl> Buttons => buttons;

        public int IndexOf(OptionButtonControl optionButton)
        {
            return buttons.IndexOf(optionButton);
        }

        /// <summary>
        /// Checking a button unchecks every other button and selects its position. For example,
        /// with [A, B, C] and B checked, SetButtonChecked(C, true) leaves only C checked and sets
        /// SelectedIndex to 2. Unchecking leaves the other buttons untouched and selects the first
        /// checked button it reaches.
        /// </summary>
        public void SetButtonChecked(OptionButtonControl clicked, bool check)
        {
            SelectedIndex = -1;
            for (int i = 0; i < buttons.Count; ++i)
            {
                var btn = buttons[i];
                bool wasChecked;
                if (btn == clicked)
                {
                    wasChecked = check;
                    btn.Checked = check;
                }
                else
                {
                    wasChecked = btn.Checked;
                    if (check)
                    {
                        wasChecked = false;
                        btn.Checked = false;
                    }
                }

                if (wasChecked)
                {
                    this.SelectedIndex = i;
                    // When unchecking, the loop stops at the first checked button, because that
                    // button is the new selection.
                    if (!check) break;
                }
            }
        }

        /// <summary>
        /// The lowest checked position wins; with no checked button the result is -1.
        /// </summary>
        public void FindCheckedIndex()
        {
            for (int i = 0; i < buttons.Count; ++i)
            {
                var btn = buttons[i];
                if (btn.Checked)
                {
                    SelectedIndex = i;
                    return;
                }
            }

            SelectedIndex = -1;
        }

        public void SyncFromCell()
        {
            OptionButtonControl optionButton = GetPrimaryButton();
            if (optionButton == null)
            {
                return;
            }

            // A cell value of 2 selects position 1. With an empty cell the cached index is kept
            // and simply reapplied to the buttons.
            int? linkedValue = ControlCellHelper.GetIntValue(optionButton.ControlModel, ((ControlBase)optionButton).Sheet);
            if (linkedValue.HasValue)
            {
                SelectedIndex = linkedValue.Value - 1;
            }

            ApplyCachedSelection();
        }

        private void ApplyCachedSelection()
        {
            // Write cache values back to the option buttons
            for (int i = 0; i < buttons.Count; ++i)
            {
                // Exactly the button at SelectedIndex ends up checked. An out-of-range index such
                // as -1 leaves every button unchecked.
                buttons[i].Checked = SelectedIndex == i;
            }
        }

        public void Add(OptionButtonControl optionButton, bool updateCellBindingProperties)
        {
            // A button that is already in the group is ignored. New buttons are appended at the
            // end, unlike InsertButton.
            if (!buttonSet.Add(optionButton))
            {
                return;
            }

            buttons.Add(optionButton);
            if (updateCellBindingProperties)
            {
                UpdateCellBinding(optionButton, null, -1, null);
            }
        }

        public void InsertButton(int index, OptionButtonControl optionButton, Func<OptionButtonControl, int> oldIndexRetrieverCallback, int oldIndexValue)
        {
            if (!buttonSet.Add(optionButton))
                return;

            // The primary is captured before insertion, so the comparison below uses the group's
            // existing primary.
            OptionButtonControl first = GetPrimaryButton();

            buttons.Insert(index, optionButton);

            UpdateCellBinding(optionButton, oldIndexRetrieverCallback, oldIndexValue, first);
        }

        /// <summary>
        /// The first member of a group becomes its primary. When an old-index callback is given,
        /// the inserted button takes over the primary flag and cell link if its old control index
        /// is below the primary's. For example, with the primary at control index 5 and the new
        /// button at 2, the new button takes over. Otherwise a button that arrives already flagged
        /// as primary gives up its flag and link.
        /// </summary>
        private void UpdateCellBinding(OptionButtonControl optionButton, Func<OptionButtonControl, int> oldIndexCallback, int oldIndexValue, OptionButtonControl first)
        {
            if (Count == 1)
            {
                optionButton.Sheet = true;
            }
            else if (oldIndexCallback != null)
            {
                // IMPORTANT: fetch first LinkedCell BEFORE moving optionButton in groups
                IRange linkedCell = ControlCellHelper.GetLinkedRange(first.ControlModel, ((ControlBase)first).Sheet);
                int oldOtherIndex = oldIndexCallback(first);
                // The callback returns the primary's control index, and oldIndexValue is the
                // inserted button's control index before the move.
                bool movedPreviouslySelectedToAfterFirst = oldIndexValue < oldOtherIndex;
                bool wasFirst = optionButton.Sheet;
                IRange linkedCell2 = wasFirst && movedPreviouslySelectedToAfterFirst
                    ? ControlCellHelper.GetLinkedRange(optionButton.ControlModel, ((ControlBase)optionButton).Sheet) ?? linkedCell
                    : linkedCell;

                if (movedPreviouslySelectedToAfterFirst)
                {
                    // swap the cell link
                    if (wasFirst)
                    {
                        first.Sheet = false;
                        ControlCellHelper.SetLinkedRange(first.ControlModel, null, null);
                        ControlCellHelper.SetLinkedRange(optionButton.ControlModel, linkedCell2, ((ControlBase)optionButton).Sheet.Worksheet);
                    }
                    else
                    {
                        first.Sheet = false;
                        ControlCellHelper.SetLinkedRange(first.ControlModel, null, null);
                        optionButton.Sheet = true;
                        ControlCellHelper.SetLinkedRange(optionButton.ControlModel, linkedCell2, ((ControlBase)optionButton).Sheet.Worksheet);
                    }
                }
                else
                {
                    if (wasFirst)
                    {
                        optionButton.Sheet = false;
                        ControlCellHelper.SetLinkedRange(optionButton.ControlModel, null, null);
                    }
                }
            }

            // A checked newcomer is unchecked when the group already has a selection, so at most
            // one stays checked. Otherwise its position becomes the selection and is written to
            // the cell.
            if (optionButton.Checked)
            {
                if (SelectedIndex >= 0)
                {
                    optionButton.Checked = false;
                    return;
                }

                // recalculate the selected index
                FindCheckedIndex();
                WriteLinkedCellValue();
            }
        }

        public void WriteLinkedCellValue()
        {
            // this triggers an immediate write to the first button's linked cell, if the linked cell was already set on it.
            // otherwise, has no effect.
            ControlCellHelper.SetCellValue(LinkedCell, SelectedIndex + 1);
        }

        public void RemoveButton(OptionButtonControl optionButton)
        {
            if (buttonSet.Remove(optionButton))
            {
                buttons.Remove(optionButton);

                // FIRST button was removed.
                // put first tag on next item so it gets the cell link.
                if (optionButton.Sheet && buttons.Count > 0)
                {
                    // The removed primary's link is read before the handover, then moved onto the
                    // button now at position 0.
                    SetSelectedButton(buttons[0], ControlCellHelper.GetLinkedRange(optionButton.ControlModel, ((ControlBase)optionButton).Sheet));
                }

                if (buttons.Count > 0)
                {
                    // Both the selection and the cell are recomputed, because the removed button
                    // may have been the checked one or may have shifted later positions.
                    FindCheckedIndex();
                    WriteLinkedCellValue();
                }
            }
        }

        public void SetSelectedButton(OptionButtonControl firstButton, IRange cellLink)
        {
            // set exactly 1 button to be first using internal OOXML flags and put the linked cell on it
            for (int i = 0; i < buttons.Count; i++)
            {
                var optionButton = buttons[i];
                // A firstButton that is not in this group leaves no button flagged and clears
                // every link.
                optionButton.Sheet = ReferenceEquals(firstButton, optionButton);

                // write all other linked cells to nothing
                if (optionButton.Sheet)
                {
                    ControlCellHelper.SetLinkedRange(optionButton.ControlModel, cellLink, ((ControlBase)optionButton).Sheet.Worksheet);
                }
                else
                {
                    ControlCellHelper.SetLinkedRange(optionButton.ControlModel, null, ((ControlBase)optionButton).Sheet.Worksheet);
                }
            }
        }

        public OptionButtonControl GetPrimaryButton()
        {
            if (buttons.Count == 0) return null;
            // The fallbacks are tried in order: the button flagged as primary, then any button
            // with a linked range, then the first button.
            OptionButtonControl first = buttons.FirstOrDefault(button =>
            {
                return button.Sheet;
            }) ?? buttons.FirstOrDefault(button =>
            {
                return ControlCellHelper.GetLinkedRange(button.ControlModel, ((ControlBase)button).Sheet) != null;
            }) ?? buttons.FirstOrDefault();
            return first;
        }
    }
}
