namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A name in a compiled formula (Formula2.CreateNode makes one for each IndexedToken): it stands
    /// for the formula's name entry (CalcEntry), which Formula2.ResolveName binds to a range or to
    /// the name's formula. A LET or LAMBDA variable of that name comes first; a name bound to a range
    /// gives the range (a sheet that is gone: #REF!), a name bound to a formula evaluates it, once per
    /// request: the result is kept in the request's precedent tree (CalcRequest/CalcNode, as the
    /// other version's NameReference kept it in its EvalState/FormulaNode2) and read again from
    /// there, and a node still waiting on an asynchronous result marks its ancestors waiting. An
    /// unresolved name gives #NAME?.
    /// </summary>
    internal class NameOperand : Operand
    {
        private readonly CalcEntry entry;

        public NameOperand(CalcEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>The name (LetFunction and LambdaFunction read their parameters' names by it).</summary>
        public string Name => this.entry.Name;

        /// <summary>The name was written with its prefix (_xlpm. for a LAMBDA parameter).</summary>
        public bool IsHidden => this.entry.HasPrefix;

        public override bool IsVolatile() => this.entry.BoundFormula != null && this.entry.BoundFormula.IsVolatile;

        public override string GetName() => this.entry.Name;

        public override RangeReference Resolve(ICalcState a)
        {
            if (a.HasVariable(this.entry.Name))
            {
                return a.GetVariable(this.entry.Name);
            }
            if (this.entry.Reference != null)
            {
                return new ReferenceOperand(this.entry.Reference).Resolve(a);
            }
            if (this.entry.BoundFormula == null)
            {
                a.Error = CalcError.Name;
                CellRange4 unresolved = new CellRange4(a.Options, true);
                unresolved.OnSetError(CalcError.Name);
                return unresolved;
            }
            CalcRequest request = a.Result as CalcRequest;
            if (request == null)
            {
                return this.entry.BoundFormula.EvaluateRecursive(a);
            }
            CalcNode parent = request.Dependent;
            CalcNode node = parent != null ? parent.FindChild(this) : request.Precedent;
            if (node != null && node.Expression != this)
            {
                node = null;
            }
            if (node != null)
            {
                if (node.IsValid)
                {
                    a.Error = node.Error;
                    return node.Value;
                }
                if (node.state == CalcState2.Wait)
                {
                    for (CalcNode ancestor = node.Parent; ancestor != null; ancestor = ancestor.Parent)
                    {
                        ancestor.state = CalcState2.Wait;
                    }
                    return this.entry.BoundFormula.EvaluateRecursive(a);
                }
            }
            else
            {
                node = new CalcNode(request) { Expression = this };
                if (parent != null)
                {
                    parent.AddChild(node);
                }
                else
                {
                    request.Precedent = node;
                }
            }
            request.Dependent = node;
            try
            {
                RangeReference result = this.entry.BoundFormula.EvaluateRecursive(a);
                // Only a node still open takes the result; one moved to Wait meanwhile stays so.
                if (node.state == CalcState2.None || node.state == CalcState2.Dirty)
                {
                    node.Value = result;
                    node.Error = a.Error;
                    node.state = CalcState2.Valid;
                }
                return result;
            }
            finally
            {
                request.Dependent = parent;
            }
        }

        public override CalcValue ToCellValue(ICalcState a) => this.Resolve(a).Evaluate(a);

        public override double ToNumber(ICalcState a) => this.Resolve(a).EvaluateNumber(a);

        public override string ToText(ICalcState a) => this.Resolve(a).EvaluateText(a);

        public override bool ToLogical(ICalcState a) => this.Resolve(a).EvaluateLogical(a);
    }

    /// <summary>
    /// A cell or range reference in a compiled formula's tree (Formula2.ConvertToken): only the
    /// index (SlotIndex) of the reference in the formula's snapshot (snapshot.values), where the workbook
    /// resolved it; CreateNode makes a ReferenceOperand over that slot. The compiled tree is
    /// evaluated, never written back as the formula's text (that comes from the parsed tree), so
    /// the token writes the slot it stands for.
    /// </summary>
    internal class ReferenceSlotToken : FormulaOperandBase
    {
        /// <summary>The index of the reference in the snapshot's values.</summary>
        public int SlotIndex;

        public ReferenceSlotToken(int index, ValueTypes valueType) : base(0, 0)
        {
            this.SlotIndex = index;
            this.ValueType = valueType;
        }

        public override FormulaToken Clone() => new ReferenceSlotToken(this.SlotIndex, this.ValueType);

        public override void Write(FormulaWriter writer, ParsedFormula formula)
        {
            writer.Append("$" + this.SlotIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
