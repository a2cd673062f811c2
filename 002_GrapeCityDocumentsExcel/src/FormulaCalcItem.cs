/*
 * Adapts one formula evaluation, described by a CalcRequest and its scope formula, to the
 * calculation interface that the scheduler drives. Its state comes from the request's precedent
 * node, and its change notification is stored as the request's callback.
 */
using System;
namespace GrapeCity.Documents.Excel {
	internal class FormulaCalcItem : IChartHost {
		private readonly bool isArray;
		private CalcRequest request;
		private Formula2 scope;
		public StackPosition Data {
			get {
				// When the cell no longer holds a formula, a default position is returned; its
				// empty source makes the scheduler drop this item.
				if (this.Request.Sheet.GetShapeAt(this.Request.Row, this.Request.Column) != ValueFlags.Formula) {
					return (default (StackPosition));
				}
				return (this.Request.Sheet.GetCell(this.Request.Row, this.Request.Column));
			}
		}
		public CalcRequest Request {
			get {
				return (this.request);
			}
			set {
				this.request = value;
			}
		}
		public Formula2 Scope {
			get {
				return (this.scope);
			}
			set {
				this.scope = value;
			}
		}
		public CalcState2 Layout {
			get {
				// Request.Precedent must be set before this is read.
				return (this.Request.Precedent.state);
			}
		}
		public Action Changed {
			get {
				return (this.Request.Callback);
			}
			set {
				this.Request.Callback = value;
			}
		}
		/// <summary>
		/// Only an idle item starts evaluation here; the value that evaluation returns is discarded
		/// and is read later through GetState.
		/// </summary>
		public void Refresh() {
			if (Layout != CalcState2.None) {
				return;
			}
			if (this.isArray) {
				this.Scope.Evaluate(this.Request.Sheet, this.Request.Row, this.Request.Column, this.Request.Range, out bool arrayFlag, false, this.Request);
			} else {
				this.Scope.EvaluateValue(this.Request.Sheet, this.Request.Row, this.Request.Column, this.Request.Range, out bool valueFlag, false, this.Request);
			}
		}
		public object GetState() {
			if (this.isArray) {
				CellGrid3 grid;
				grid = ArrayResultFixer.ResolveUserDefinedFunctions((this.Scope.Evaluate(this.Request.Sheet, this.Request.Row, this.Request.Column, this.Request.Range, out bool arrayFlag, false, this.Request)).qh(0, PoolMode.None), this.Request.Sheet, false);
				// A dynamic formula returns the whole grid; otherwise only the grid's top-left
				// value is kept.
				if (this.Scope.IsDynamic) {
					return (grid);
				}
				return (grid[0, 0]);
			}
			return (this.Scope.EvaluateValue(this.Request.Sheet, this.Request.Row, this.Request.Column, this.Request.Range, out bool valueFlag, false, this.Request));
		}
		public FormulaCalcItem(CalcRequest request, Formula2 scope, bool isArray) {
			this.Request = request;
			this.Scope = scope;
			this.isArray = isArray;
		}
	}
}
