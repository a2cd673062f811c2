/*
 * Evaluates the spreadsheet LET function, whose operands are name/value pairs followed by a body
 * expression. Each evaluation entry point binds every pair into a fresh name-to-result map held by
 * the context. It then evaluates the body in the requested form and calls context.rk() before
 * returning.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class LetFunction : LocalizedTag
    {
        Operand body;
        readonly ExpressionOptions options;
        public override bool IsDeterministic => false;

        public LetFunction(ExpressionOptions calcInfo) : base("LET")
        {
            gy = LookupResultMode.CalclateAsArrayInArrayFormula;
            gx = true;
            options = calcInfo;
        }

        public override bool EvaluateBool(CalcContext2 context, Dependency opeList)
        {
            BindVariables(context, opeList);
            var ret = body.ToLogical(context);
            context.rk();
            return ret;
        }

        public override string EvaluateText(CalcContext2 context, Dependency opeList)
        {
            BindVariables(context, opeList);
            var ret = body.ToText(context);
            context.rk();
            return ret;
        }

        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency opeList)
        {
            BindVariables(context, opeList);
            CalcReferenceResult ret = body.Resolve(context);
            context.rk();
            return ret;
        }

        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency opeList)
        {
            BindVariables(context, opeList);
            var ret = body.ToCellValue(context);
            context.rk();
            return ret;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency opeList)
        {
            BindVariables(context, opeList);
            var ret = body.ToNumber(context);
            context.rk();
            return ret;
        }

        /// <summary>
        /// Reassigns the body field on every call, so the instance keeps state from its most recent
        /// evaluation.
        /// </summary>
        void BindVariables(CalcContext2 context, Dependency opeList)
        {
            var variables = new Dictionary<string, CalcReferenceResult>();
            var opes = new List<Operand>((opeList as ArgumentList2).d);
            body = opes[opes.Count - 1];
            body.Context = options;
            // The dictionary is handed over while still empty; pairs added below go into that same
            // object.
            context.rj(variables);
            // Example: LET(x,1,y,x+1,y*2) has 5 operands; the body is index 4 and the loop visits
            // i=0 and i=2, stopping before the body.
            for (int i = 0; i < opes.Count - 2; i += 2)
            {
                // Each name operand must be a name (NameOperand).
                var s = ((opes[i] as NameOperand).Name);
                var v = opes[i + 1];
                CalcReferenceResult value;
                if (v == null)
                {
                    value = new CalcResultCell(context.jr, true);
                    value.qv(); // setting missing value
                }
                else
                {
                    value = v.Resolve(context);
                }
                // When context.jz is non-default after resolving, the resolved value is discarded
                // for a new cell built from jz, and ri() is called.
                if (context.jz != default)
                {
                    value = new CalcResultCell(context.jr, true);
                    value.qz(context.jz);
                    context.ri();
                }

                // Names are stored upper-cased, so x and X share a key; Dictionary.Add throws if a
                // name appears twice.
                variables.Add(s.ToUpper(context.jq.Workbook.Styles), value);
            }
        }
    }
}
