/*
 * Implements MAXIFS: argument one is the range to take the largest number from, and the rest are
 * range and criterion pairs, which CriteriaBuilder turns into parallel arrays for CriteriaMatcher.
 * Each position of the first criteria range is visited. The cell at that position in argument one
 * is compared only when every criterion matches there and the cell holds a number.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class MaxIfs : NumberFunction
    {
        public MaxIfs() : base(new string[] { "MAXIFS" })
        {
            RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
            RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value, ExpectedValueTypes.Element });
        }
        protected override double EvaluateNumber2(ICalcState pd, IEvaluationContext pe)
        {
            RangeReference ce = pe.GetValue(pd, 0);
            IEvaluationContext criteriaArgs = pe.Nest(1);
            RangeReference[] gjd = new RangeReference[criteriaArgs.Depth];
            for (int i = 0; i < criteriaArgs.Depth; i++)
            {
                var er = pd.Error;
                gjd[i] = criteriaArgs.GetValue(pd, i);
                var oi = pd.Error;
                if (i % 2 == 0)
                {
                    // Even positions are criteria ranges. Each must be a reference with the first
                    // argument's row and column counts, or the result is a Value error.
                    if (gjd[i] == null || gjd[i].Kind != OperandKind.Reference || gjd[i].RowCount != ce.RowCount || gjd[i].ColumnCount != ce.ColumnCount) { pd.Error = CalcError.Value; return 0.0; }
                }
                else
                {
                    if (gjd[i] == null) return 0.0;
                    // Push is called only when reading this criterion raised a new error, not one
                    // that was already present.
                    if (er == CalcError.None && er != oi) pd.Push();
                }
            }
            double max = double.NaN;
            if (pd.Error != CalcError.None) return 0.0;
            if (gjd.Length % 2 != 0) { pd.Error = CalcError.Value; return 0.0; }
            CriteriaBuilder.BuildCriteria(gjd, pd, out int cnt, out RangeReference[] rngCond, out CompareOperator[] tp, out object[] cond);

            RangeReference r = gjd[0];
            r.Prepare();
            while (r.IsEmpty())
            {
                var rix = r.LastArea; var riy = r.FirstRowIndex;
                bool qualify = true;
                for (int i = 0; i < cnt; i++)
                {
                    CalcValue kval = rngCond[i].GetCell(rix, riy);
                    if (!CriteriaMatcher.Matches(pe.Scope, kval, tp[i], cond[i], pe.Settings.hq)) { qualify = false; break; }
                }
                if (qualify)
                {
                    CalcValue value = ce.GetCell(rix, riy);
                    var t = value.RawKind;
                    // NaN means nothing has qualified yet: qualifying numbers 3, 7, 5 move max
                    // from NaN to 3 to 7, and 7 stays.
                    if ((double.IsNaN(max) && t == CellValueType2.Number) || (t == CellValueType2.Number && value.Number > max)) max = value.Number;
                }
            }
            // No qualifying number gives 0, not an error.
            if (double.IsNaN(max)) return 0.0;
            return max;
        }
    }
}
