/*
 * Checks how the sheet view state picks a cell's style: a cell entry wins over its row, a row over
 * its column, and a column over the sheet default. A second case shows that complemented style ids
 * are stored unchanged.
 */
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Model
{
    public class SheetViewStateTests
    {
        [Fact]
        public void CellThenRowThenColumnThenDefault()
        {
            SheetViewState state = new DefaultSheetViewState();
            Assert.Equal(-1, state.DefaultStyleIndex);
            state.DefaultStyleIndex = 0;
            // Trace: style 7 goes to three columns starting at index 2, so columns 2, 3 and 4 all
            // resolve to 7.
            state.SetColumnStyle(2, 7, 3);          // columns C:E
            state.SetRowStyle(4, 5);             // row 5
            state.SetCellStyle(4, 3, 9);          // D5
            state.SetColumnCount(10);

            Assert.Equal(10, state.ColumnCount);
            Assert.Equal(9, state.GetEffectiveStyle(4, 3));
            // Column 0 has no style, so row 4's style 5 decides; column 5 lies past C:E, so the
            // default 0 is all that is left.
            Assert.Equal(5, state.GetEffectiveStyle(4, 0));
            Assert.Equal(7, state.GetEffectiveStyle(0, 4));
            Assert.Equal(0, state.GetEffectiveStyle(0, 5));
            Assert.True(state.TryGetColumnStyle(2, out int c) && c == 7);
            Assert.False(state.TryGetRowStyle(3, out _));
            Assert.Equal(1, state.CellStyleCount);
        }

        [Fact]
        public void ComplementedIdsAreKeptAsGiven()
        {
            SheetViewState state = new DefaultSheetViewState();
            // ~0 is -1, the same value the state reports as "no default", yet it is kept as a real
            // cell entry.
            state.SetCellStyle(0, 0, ~0);
            Assert.True(state.TryGetCellStyle(0, 0, out int s));
            Assert.Equal(-1, s);
        }
    }
}
