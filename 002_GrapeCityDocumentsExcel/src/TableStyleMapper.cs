/*
 * Converts table style element identifiers between the TableStylePart enum and the
 * TableStyleElementType enum, one static switch per direction. Most cases pair names that differ
 * only in the capital first letter, so the two switches mirror each other. The exceptions are the
 * timeline elements, which gain a Timeline prefix on the TableStyleElementType side, and two
 * grand-total TableStyleElementType values that share a TableStylePart with another value. Neither
 * method throws: a value without a case falls to the whole-table default, so an unmapped element
 * silently becomes the whole-table style.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds no state; both methods are static and depend only on their argument.
    /// </summary>
    internal class TableStyleMapper
    {
        /// <summary>
        /// The result is preset to WholeTable and overwritten only by a matching case. Any
        /// TableStylePart value that no case lists, including an enum value cast from an
        /// out-of-range integer, therefore returns WholeTable instead of throwing.
        /// </summary>
        internal static TableStyleElementType ToStyleElementType(TableStylePart elementType)
        {
            TableStyleElementType ret = TableStyleElementType.WholeTable;
            switch (elementType)
            {
                // Listed explicitly although it yields the same value as the preset default;
                // removing it would not change the result.
                case TableStylePart.wholeTable:
                    ret = TableStyleElementType.WholeTable;
                    break;
                // The reverse method also sends GrandTotalRow to totalRow, so totalRow always
                // comes back here as TotalRow, never as GrandTotalRow.
                case TableStylePart.headerRow:
                    ret = TableStyleElementType.HeaderRow;
                    break;
                case TableStylePart.totalRow:
                    ret = TableStyleElementType.TotalRow;
                    break;
                // lastColumn comes back as LastColumn even when the reverse method produced it
                // from GrandTotalColumn.
                case TableStylePart.firstColumn:
                    ret = TableStyleElementType.FirstColumn;
                    break;
                case TableStylePart.lastColumn:
                    ret = TableStyleElementType.LastColumn;
                    break;
                // The four stripe values form first and second pairs for rows and for columns;
                // each keeps its position, so firstRowStripe never becomes a second stripe.
                case TableStylePart.firstRowStripe:
                    ret = TableStyleElementType.FirstRowStripe;
                    break;
                case TableStylePart.secondRowStripe:
                    ret = TableStyleElementType.SecondRowStripe;
                    break;
                case TableStylePart.firstColumnStripe:
                    ret = TableStyleElementType.FirstColumnStripe;
                    break;
                case TableStylePart.secondColumnStripe:
                    ret = TableStyleElementType.SecondColumnStripe;
                    break;
                // Corner cells of the header and total rows; first and last stay distinct in both
                // directions.
                case TableStylePart.firstHeaderCell:
                    ret = TableStyleElementType.FirstHeaderCell;
                    break;
                case TableStylePart.lastHeaderCell:
                    ret = TableStyleElementType.LastHeaderCell;
                    break;
                case TableStylePart.firstTotalCell:
                    ret = TableStyleElementType.FirstTotalCell;
                    break;
                case TableStylePart.lastTotalCell:
                    ret = TableStyleElementType.LastTotalCell;
                    break;
                // Subtotal columns and rows each come in three levels, first to third, and the
                // level carries over unchanged, e.g. secondSubtotalRow gives SecondSubtotalRow.
                case TableStylePart.firstSubtotalColumn:
                    ret = TableStyleElementType.FirstSubtotalColumn;
                    break;
                case TableStylePart.secondSubtotalColumn:
                    ret = TableStyleElementType.SecondSubtotalColumn;
                    break;
                case TableStylePart.thirdSubtotalColumn:
                    ret = TableStyleElementType.ThirdSubtotalColumn;
                    break;
                case TableStylePart.firstSubtotalRow:
                    ret = TableStyleElementType.FirstSubtotalRow;
                    break;
                case TableStylePart.secondSubtotalRow:
                    ret = TableStyleElementType.SecondSubtotalRow;
                    break;
                case TableStylePart.thirdSubtotalRow:
                    ret = TableStyleElementType.ThirdSubtotalRow;
                    break;
                // blankRow maps name for name, differing only by its capital letter.
                case TableStylePart.blankRow:
                    ret = TableStyleElementType.BlankRow;
                    break;
                // Subheading levels for columns and rows follow the same first-to-third numbering
                // as the subtotals above.
                case TableStylePart.firstColumnSubheading:
                    ret = TableStyleElementType.FirstColumnSubheading;
                    break;
                case TableStylePart.secondColumnSubheading:
                    ret = TableStyleElementType.SecondColumnSubheading;
                    break;
                case TableStylePart.thirdColumnSubheading:
                    ret = TableStyleElementType.ThirdColumnSubheading;
                    break;
                case TableStylePart.firstRowSubheading:
                    ret = TableStyleElementType.FirstRowSubheading;
                    break;
                case TableStylePart.secondRowSubheading:
                    ret = TableStyleElementType.SecondRowSubheading;
                    break;
                case TableStylePart.thirdRowSubheading:
                    ret = TableStyleElementType.ThirdRowSubheading;
                    break;
                // Page field labels and values map one to one.
                case TableStylePart.pageFieldLabels:
                    ret = TableStyleElementType.PageFieldLabels;
                    break;
                case TableStylePart.pageFieldValues:
                    ret = TableStyleElementType.PageFieldValues;
                    break;
                // Item states combine selected or unselected with data or no data, and both
                // qualifiers keep the same order on both sides.
                case TableStylePart.unselectedItemWithData:
                    ret = TableStyleElementType.UnselectedItemWithData;
                    break;
                case TableStylePart.unselectedItemWithNoData:
                    ret = TableStyleElementType.UnselectedItemWithNoData;
                    break;
                case TableStylePart.selectedItemWithData:
                    ret = TableStyleElementType.SelectedItemWithData;
                    break;
                case TableStylePart.selectedItemWithNoData:
                    ret = TableStyleElementType.SelectedItemWithNoData;
                    break;
                // Hovered states keep the same selected and data combinations, e.g.
                // hoveredSelectedItemWithNoData gives HoveredSelectedItemWithNoData.
                case TableStylePart.hoveredUnselectedItemWithData:
                    ret = TableStyleElementType.HoveredUnselectedItemWithData;
                    break;
                case TableStylePart.hoveredSelectedItemWithData:
                    ret = TableStyleElementType.HoveredSelectedItemWithData;
                    break;
                case TableStylePart.hoveredUnselectedItemWithNoData:
                    ret = TableStyleElementType.HoveredUnselectedItemWithNoData;
                    break;
                case TableStylePart.hoveredSelectedItemWithNoData:
                    ret = TableStyleElementType.HoveredSelectedItemWithNoData;
                    break;
                // From here the names no longer match plainly. Each timeline element gains a
                // Timeline prefix on the TableStyleElementType side, so searching both enums for
                // the same name misses these cases.
                case TableStylePart.selectionLabel:
                    ret = TableStyleElementType.TimelineSelectionLabel;
                    break;
                case TableStylePart.timeLevel:
                    ret = TableStyleElementType.TimelineTimeLevel;
                    break;
                // The period labels also change from singular Label to plural Labels while keeping
                // their number, so periodLabel2 gives TimelinePeriodLabels2.
                case TableStylePart.periodLabel1:
                    ret = TableStyleElementType.TimelinePeriodLabels1;
                    break;
                case TableStylePart.periodLabel2:
                    ret = TableStyleElementType.TimelinePeriodLabels2;
                    break;
                // The three time block values stay distinct, e.g. unselectedTimeBlock gives
                // TimelineUnselectedTimeBlock, not the selected form.
                case TableStylePart.selectedTimeBlock:
                    ret = TableStyleElementType.TimelineSelectedTimeBlock;
                    break;
                case TableStylePart.unselectedTimeBlock:
                    ret = TableStyleElementType.TimelineUnselectedTimeBlock;
                    break;
                case TableStylePart.selectedTimeBlockSpace:
                    ret = TableStyleElementType.TimelineSelectedTimeBlockSpace;
                    break;
                // Unlisted values leave ret at WholeTable, so the method never signals an unknown
                // element.
                default: break;
            }
            return ret;
        }

        /// <summary>
        /// Reverses ToStyleElementType, with the result preset to wholeTable for unlisted values.
        /// It is not an exact inverse: GrandTotalRow and GrandTotalColumn share a TableStylePart
        /// with another value, so converting back through ToStyleElementType loses the grand-total
        /// distinction.
        /// </summary>
        internal static TableStylePart ToTableElementKind(TableStyleElementType elementType)
        {
            TableStylePart ret = TableStylePart.wholeTable;
            switch (elementType)
            {
                case TableStyleElementType.WholeTable:
                    ret = TableStylePart.wholeTable;
                    break;
                case TableStyleElementType.HeaderRow:
                    ret = TableStylePart.headerRow;
                    break;
                // GrandTotalRow has no TableStylePart of its own and is folded into totalRow, the
                // same target as TotalRow; e.g. GrandTotalRow becomes totalRow, which
                // ToStyleElementType turns into TotalRow.
                case TableStyleElementType.TotalRow:
                case TableStyleElementType.GrandTotalRow:
                    ret = TableStylePart.totalRow;
                    break;
                case TableStyleElementType.FirstColumn:
                    ret = TableStylePart.firstColumn;
                    break;
                // GrandTotalColumn likewise shares lastColumn with LastColumn, and it comes back
                // as LastColumn.
                case TableStyleElementType.LastColumn:
                case TableStyleElementType.GrandTotalColumn:
                    ret = TableStylePart.lastColumn;
                    break;
                // The stripe cases mirror the forward method exactly, so these values survive a
                // round trip unchanged.
                case TableStyleElementType.FirstRowStripe:
                    ret = TableStylePart.firstRowStripe;
                    break;
                case TableStyleElementType.SecondRowStripe:
                    ret = TableStylePart.secondRowStripe;
                    break;
                case TableStyleElementType.FirstColumnStripe:
                    ret = TableStylePart.firstColumnStripe;
                    break;
                case TableStyleElementType.SecondColumnStripe:
                    ret = TableStylePart.secondColumnStripe;
                    break;
                // Header and total corner cells reverse their forward cases one for one.
                case TableStyleElementType.FirstHeaderCell:
                    ret = TableStylePart.firstHeaderCell;
                    break;
                case TableStyleElementType.LastHeaderCell:
                    ret = TableStylePart.lastHeaderCell;
                    break;
                case TableStyleElementType.FirstTotalCell:
                    ret = TableStylePart.firstTotalCell;
                    break;
                case TableStyleElementType.LastTotalCell:
                    ret = TableStylePart.lastTotalCell;
                    break;
                // The three subtotal column and row levels reverse with their level number
                // unchanged.
                case TableStyleElementType.FirstSubtotalColumn:
                    ret = TableStylePart.firstSubtotalColumn;
                    break;
                case TableStyleElementType.SecondSubtotalColumn:
                    ret = TableStylePart.secondSubtotalColumn;
                    break;
                case TableStyleElementType.ThirdSubtotalColumn:
                    ret = TableStylePart.thirdSubtotalColumn;
                    break;
                case TableStyleElementType.FirstSubtotalRow:
                    ret = TableStylePart.firstSubtotalRow;
                    break;
                case TableStyleElementType.SecondSubtotalRow:
                    ret = TableStylePart.secondSubtotalRow;
                    break;
                case TableStyleElementType.ThirdSubtotalRow:
                    ret = TableStylePart.thirdSubtotalRow;
                    break;
                // blankRow and the subheading levels below reverse their forward cases directly.
                case TableStyleElementType.BlankRow:
                    ret = TableStylePart.blankRow;
                    break;
                case TableStyleElementType.FirstColumnSubheading:
                    ret = TableStylePart.firstColumnSubheading;
                    break;
                case TableStyleElementType.SecondColumnSubheading:
                    ret = TableStylePart.secondColumnSubheading;
                    break;
                case TableStyleElementType.ThirdColumnSubheading:
                    ret = TableStylePart.thirdColumnSubheading;
                    break;
                case TableStyleElementType.FirstRowSubheading:
                    ret = TableStylePart.firstRowSubheading;
                    break;
                case TableStyleElementType.SecondRowSubheading:
                    ret = TableStylePart.secondRowSubheading;
                    break;
                case TableStyleElementType.ThirdRowSubheading:
                    ret = TableStylePart.thirdRowSubheading;
                    break;
                // Page field and item-state values reverse their forward cases. Renaming one of
                // them needs the matching edit in both switches, or the value falls back to the
                // whole-table default in one direction.
                case TableStyleElementType.PageFieldLabels:
                    ret = TableStylePart.pageFieldLabels;
                    break;
                case TableStyleElementType.PageFieldValues:
                    ret = TableStylePart.pageFieldValues;
                    break;
                case TableStyleElementType.UnselectedItemWithData:
                    ret = TableStylePart.unselectedItemWithData;
                    break;
                case TableStyleElementType.UnselectedItemWithNoData:
                    ret = TableStylePart.unselectedItemWithNoData;
                    break;
                case TableStyleElementType.SelectedItemWithData:
                    ret = TableStylePart.selectedItemWithData;
                    break;
                case TableStyleElementType.SelectedItemWithNoData:
                    ret = TableStylePart.selectedItemWithNoData;
                    break;
                case TableStyleElementType.HoveredUnselectedItemWithData:
                    ret = TableStylePart.hoveredUnselectedItemWithData;
                    break;
                case TableStyleElementType.HoveredSelectedItemWithData:
                    ret = TableStylePart.hoveredSelectedItemWithData;
                    break;
                case TableStyleElementType.HoveredUnselectedItemWithNoData:
                    ret = TableStylePart.hoveredUnselectedItemWithNoData;
                    break;
                case TableStyleElementType.HoveredSelectedItemWithNoData:
                    ret = TableStylePart.hoveredSelectedItemWithNoData;
                    break;
                // The timeline values drop their Timeline prefix again and the period labels
                // return to singular, e.g. TimelinePeriodLabels1 gives periodLabel1.
                case TableStyleElementType.TimelineSelectionLabel:
                    ret = TableStylePart.selectionLabel;
                    break;
                case TableStyleElementType.TimelineTimeLevel:
                    ret = TableStylePart.timeLevel;
                    break;
                case TableStyleElementType.TimelinePeriodLabels1:
                    ret = TableStylePart.periodLabel1;
                    break;
                case TableStyleElementType.TimelinePeriodLabels2:
                    ret = TableStylePart.periodLabel2;
                    break;
                case TableStyleElementType.TimelineSelectedTimeBlock:
                    ret = TableStylePart.selectedTimeBlock;
                    break;
                case TableStyleElementType.TimelineUnselectedTimeBlock:
                    ret = TableStylePart.unselectedTimeBlock;
                    break;
                case TableStyleElementType.TimelineSelectedTimeBlockSpace:
                    ret = TableStylePart.selectedTimeBlockSpace;
                    break;
                // Any value without a case above yields wholeTable.
                default: break;
            }
            return ret;
        }
    }
}
