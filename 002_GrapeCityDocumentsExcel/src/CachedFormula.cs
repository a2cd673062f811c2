namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A call of a function in a formula's operand tree: the function (a registered function,
    /// LAMBDA or LET), the operands of its arguments and the name it was called by. Evaluating it
    /// evaluates the function over those arguments.
    /// </summary>
    internal class CachedFormula : Operand
    {
        private IFunctionInvoker function;
        private ParamList arguments;
        private readonly string name;

        /// <summary>The array mode the call was written with (FunctionToken.ArrayMode; Formula2.CreateNode sets it).</summary>
        public ArrayKind ArrayMode;

        public CachedFormula(IFunctionInvoker function, ParamList arguments, string name)
        {
            this.function = function;
            this.arguments = arguments;
            this.name = name;
        }

        public IFunctionInvoker Function
        {
            get { return this.function; }
        }

        public override IFunctionInvoker Source
        {
            get { return this.function; }
            protected set { this.function = value; }
        }

        public override ParamList ArgList
        {
            get { return this.arguments; }
            set { this.arguments = value; }
        }

        /// <summary>The argument operands (the ArgList) under the name the lambda files give them.</summary>
        public ParamList Arguments
        {
            get { return this.arguments; }
            set { this.arguments = value; }
        }

        public override int ArgumentCount
        {
            get { return this.arguments == null ? 0 : this.arguments.Depth; }
        }

        public override string GetName()
        {
            if (this.name != null)
            {
                return this.name;
            }
            string[] names = this.function == null ? null : this.function.ParameterNames;
            return names != null && names.Length > 0 ? names[0] : null;
        }

        public override bool IsVolatile()
        {
            return this.function != null && this.function.IsVolatile2;
        }

        /// <summary>The function's result as a range or value; #NAME? when there is no function.</summary>
        public override RangeReference Resolve(ICalcState state)
        {
            if (this.function == null)
            {
                state.Error = CalcError.Name;
                return null;
            }
            return this.function.Evaluate2(state, this.arguments);
        }

        public override CalcValue ToCellValue(ICalcState state)
        {
            if (this.function == null)
            {
                state.Error = CalcError.Name;
                return default(CalcValue);
            }
            return this.function.Compute(state, this.arguments);
        }

        public override double ToNumber(ICalcState state)
        {
            if (this.function == null)
            {
                state.Error = CalcError.Name;
                return 0.0;
            }
            return this.function.EvaluateNumber(state, this.arguments);
        }

        public override string ToText(ICalcState state)
        {
            if (this.function == null)
            {
                state.Error = CalcError.Name;
                return string.Empty;
            }
            return this.function.EvaluateText(state, this.arguments);
        }

        public override bool ToLogical(ICalcState state)
        {
            if (this.function == null)
            {
                state.Error = CalcError.Name;
                return false;
            }
            return this.function.EvaluateBool(state, this.arguments);
        }
    }
}
