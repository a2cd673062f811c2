/*
 * An operand for a defined name in a formula, whose value, number, text and logical conversions
 * all go through Resolve first. Resolve first links this operand's dependents to the name's
 * precedent. When the context holds an EvalState, it finds this operand's FormulaNode2 in the
 * precedent tree: it reuses a valid cached range, passes a Wait state up to the ancestors, or
 * evaluates through Eval. Otherwise it evaluates the name directly, and sets #REF! on a non-error
 * result if linking failed.
 */
namespace GrapeCity.Documents.Excel
{
	internal class NameReference : Operand
	{
		private readonly DefinedName2 _linkRange;

		public override bool IsVolatile() => _linkRange.IsVolatile;

		public NameReference(DefinedName2 sheetLink)
		{
			this._linkRange = sheetLink;
		}


		/// <summary>
		/// A null overridePrecedents means no node exists yet, so one is created as a child of
		/// formulaPrecedentMode or, with no parent, as the tree root; CurPrecedent is reset to
		/// formulaPrecedentMode at the end so the caller's position in the tree is kept.
		/// </summary>
		private CalcReferenceResult Eval(CalcContext2 evalContext, EvalState evalState, FormulaNode2 formulaPrecedentMode, FormulaNode2 overridePrecedents)
		{
			if (overridePrecedents == null)
			{
				overridePrecedents = new FormulaNode2(evalState);
				overridePrecedents.Formula = this;
				if (formulaPrecedentMode != null)
				{
					formulaPrecedentMode.AddChild(overridePrecedents);
				}
				else
				{
					evalState.PrecedentRoot = overridePrecedents;
				}
			}

			evalState.CurPrecedent = overridePrecedents;

			CalcReferenceResult result = null;

			if (this._linkRange.Target != null)
			{
				NameTarget currentCell = evalState.CurrentCell;
				System.Collections.Generic.Dictionary<string, NameTarget> d;
				if (!evalState.TargetsByCell.TryGetValue(currentCell, out d))
				{
					d = new System.Collections.Generic.Dictionary<string, NameTarget>();
					evalState.TargetsByCell.Add(currentCell, d);
				}

				// Only the first target seen for a name under a given cell is recorded; later ones
				// are ignored.
				if (!d.ContainsKey(this.Name))
				{
					d.Add(this.Name, _linkRange.Target);
				}

				// CurrentCell is switched to the name's target for the evaluation and then
				// restored, so the outer cell context is unchanged.
				evalState.CurrentCell = _linkRange.Target;
				result = _linkRange.Eval(evalContext);
				evalState.CurrentCell = currentCell;
			}
			else
			{
				result = _linkRange.Eval(evalContext);
			}

			// The result is stored only while the node is still Pending; if evaluation moved it to
			// another state, such as Wait, that state is kept.
			if (overridePrecedents.State == CalcStatus.Pending)
			{
				overridePrecedents.Range = result;
				overridePrecedents.Error = evalContext.Error;
				overridePrecedents.State = CalcStatus.Valid;
			}

			evalState.CurPrecedent = formulaPrecedentMode;
			return result;
		}

		/// <summary>
		/// Returns true when there are no dependents or the dependents were linked; returns false
		/// only when the target is still null after a stub precedent is added. The cache key is the
		/// name upper-cased with the workbook's parsing culture.
		/// </summary>
		private bool CheckPrecedent(CalcContext2 evalBu)
		{
			if (Dependents.Count > 0)
			{
				if (this._linkRange.Target == null)
				{
					CalcReferenceResult formulaResult = evalBu.GetCachedValue(this.Name.ToUpper(evalBu.CalcContext.Workbook.ParsingCI));

					if (formulaResult != null)
					{
						if (formulaResult.IsStubResult)
						{
							FormulaDecoder.AppendNoDup<Dependency>(formulaResult.Precedent.Dependents, Dependents);
						}
						else
						{
							this._linkRange.SdoPrecedant(formulaResult);
						}

						return true;
					}

					this.AsStubFormula().AddPrecedent(this._linkRange, null);
				}

				if (this._linkRange.Target != null)
				{
					FormulaDecoder.AppendNoDup<Dependency>(this._linkRange.Target.Context.Dependents, Dependents);
					return true;
				}

				return false;
			}

			return true;
		}

		public override CalcReferenceResult Resolve(CalcContext2 evalContext)
		{
			bool prepDepdValue = CheckPrecedent(evalContext);
			EvalState ptgcalc2 = evalContext.LastContext as EvalState;

			CalcReferenceResult result;
			if (ptgcalc2 != null)
			{
				FormulaNode2 precedentItem = ptgcalc2.CurPrecedent;
				FormulaNode2 overridePrecedents = null;
				if (precedentItem != null)
				{
					overridePrecedents = precedentItem.FindChild(this);
				}
				else
				{
					overridePrecedents = ptgcalc2.PrecedentRoot;
				}

				if (overridePrecedents != null)
				{
					if (overridePrecedents.IsValid)
					{
						evalContext.Error = overridePrecedents.Error;
						return CachedFormula.ConvertResult<CalcReferenceResult>(overridePrecedents.Range, evalContext);
					}

					if (overridePrecedents.State == CalcStatus.Wait)
					{
						// A waiting node marks every ancestor Wait, then control falls through to
						// the direct evaluation below.
						for (FormulaNode2 precedent = overridePrecedents.Parent; precedent != null; precedent = precedent.Parent)
						{
							precedent.State = CalcStatus.Wait;
						}
					}
					else
					{
						return this.Eval(evalContext, ptgcalc2, precedentItem, overridePrecedents);
					}
				}
				else
				{
					return this.Eval(evalContext, ptgcalc2, precedentItem, overridePrecedents);
				}
			}

			result = _linkRange.Eval(evalContext);

			// #REF! is set only when linking failed and neither the result nor the context already
			// carries an error.
			if (!prepDepdValue && result.ValueType != CellValueType.Error && evalContext.Error == default)
			{
				result.SetError(CalcError.Ref);
			}

			return result;
		}

		public override CalcValue2 ToCellValue(CalcContext2 evalContext)
		{
			return Resolve(evalContext).Evaluate(evalContext);
		}

		public override double ToNumber(CalcContext2 evalContext)
		{
			return this.Resolve(evalContext).EvaluateNumber(evalContext);
		}

		public override string ToText(CalcContext2 evalContext)
		{
			return this.Resolve(evalContext).EvaluateText(evalContext);
		}

		public override bool ToLogical(CalcContext2 evalContext)
		{
			return this.Resolve(evalContext).EvaluateLogical(evalContext);
		}

		public string Name => _linkRange.Name;
		public bool IsHidden => _linkRange.IsHidden;
	}
}
