/*
 * Implements ISFORMULA. The argument must be a reference; it is shifted against the current
 * sheet's name, and the answer is whether the target sheet's GetShapeAt at the first cell's start
 * row and column equals ValueFlags.Formula.
 */
using GrapeCity.Documents.Excel.Functions;
using System.Linq;
namespace GrapeCity.Documents.Excel {
    /// <summary>ISFORMULA関数</summary>
    internal class IsFormulaFunction : LogicalFunction {
        public IsFormulaFunction() : base(new string[] { "ISFORMULA" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        public override bool EvaluateBool(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            // A constant or computed value gives the Value error, and a reference with zero areas
            // gives Null.
            if (range.Kind != OperandKind.Reference) {
                state.Error = CalcError.Value;
                return false;
            }
            if (range.AreaCount == 0) {
                state.Error = CalcError.Null;
                return false;
            }
            CalcError error = CalcError.None;
            // Only the first shifted cell is examined; an error from shifting is copied to state.
            var cell = range.ShiftReferences(state.Sheet.Name, ref error).First();
            if (error != CalcError.None) {
                state.Error = error;
                return false;
            }
            IWorkbookModel2 workbook = state.Sheet.Workbook;
            var sheet = workbook.Sheets[cell.SheetName];
            return sheet.GetShapeAt(cell.StartRow, cell.StartColumn) == ValueFlags.Formula;
        }
    }
}
