/*
 * Computes MINIFS, the smallest number in the first argument among positions where every range and
 * criterion pair that follows it matches. Criteria ranges are checked for shape as they are read,
 * and CriteriaBuilder splits the pairs into ranges, operators and values. The walk over the first
 * criteria range tests each position with CriteriaMatcher before reading the first argument's cell
 * there.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// <!-- English -->WorkBook formula - MINIFS<!-- /English -->
    /// </summary>
    internal class MinIfs : NumberFunction
    {
        public MinIfs() : base(new string[] { "MINIFS" })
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
                    // A criteria range that is missing, is not a reference, or is shaped
                    // differently from the first argument stops with a Value error.
                    if (gjd[i] == null || gjd[i].Kind != OperandKind.Reference || gjd[i].RowCount != ce.RowCount || gjd[i].ColumnCount != ce.ColumnCount) { pd.Error = CalcError.Value; return 0.0; }
                }
                else
                {
                    if (gjd[i] == null) return 0.0;
                    // The state's error before and after the read is compared, so Push is called
                    // only for an error this criterion introduced.
                    if (er == CalcError.None && er != oi) pd.Push();
                }
            }
            double min = double.NaN;
            if (pd.Error != CalcError.None) return 0.0;
            // Pairs are required; an odd count leaves a range without a criterion.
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
                    // Only Number cells count, and NaN stands for no candidate yet. Qualifying
                    // values 4, 2 and a text cell give min 4, then 2, and the text is skipped.
                    if ((double.IsNaN(min) && value.RawKind == CellValueType2.Number) || (value.RawKind == CellValueType2.Number && value.Number < min)) min = value.Number;
                }
            }
            if (double.IsNaN(min)) return 0.0;
            return min;
        }
    }
}
