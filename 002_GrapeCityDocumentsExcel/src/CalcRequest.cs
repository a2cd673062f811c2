/*
 * Carries the inputs of one formula evaluation: the sheet and cell, a range, the precedent and
 * dependent calc nodes, a scope formula and a completion callback. The callback slot also serves
 * as the change notification that a scheduler attaches through a calculation item.
 */
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel {
	internal class CalcRequest {
		private IWorksheet3 sheet;
		private int row;
		private int column;
		private CellRange5 range;
		private CalcNode precedent;
		private CalcNode dependent;
		private Formula2 scope;
		private System.Action callback;
		public IWorksheet3 Sheet {
			get {
				return (this.sheet);
			}
			set {
				this.sheet = value;
			}
		}
		public int Row {
			get {
				return (this.row);
			}
			set {
				this.row = value;
			}
		}
		public int Column {
			get {
				return (this.column);
			}
			set {
				this.column = value;
			}
		}
		public CellRange5 Range {
			get {
				return (this.range);
			}
			set {
				this.range = value;
			}
		}
		public CalcNode Precedent {
			get {
				return (this.precedent);
			}
			set {
				this.precedent = value;
			}
		}
		public CalcNode Dependent {
			get {
				return (this.dependent);
			}
			set {
				this.dependent = value;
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
		public System.Action Callback {
			get {
				return (this.callback);
			}
			set {
				this.callback = value;
			}
		}
		/// <summary>
		/// False when no precedent node is set, and also when one is set but reports itself not
		/// valid.
		/// </summary>
		public bool HasPrecedent {
			get {
				return (Precedent != null && Precedent.IsValid);
			}
		}
		public Dictionary<Formula2, Dictionary<string, Formula2>> scopeMap = new Dictionary<Formula2, Dictionary<string, Formula2>>();
		public CalcRequest(IWorksheet3 sheet, int row, int column, CellRange5 range) {
			this.Sheet = sheet;
			this.Row = row;
			this.Column = column;
			this.Range = range;
		}
		/// <summary>
		/// Does nothing when no callback is attached, so it can be called before any scheduler
		/// registers one.
		/// </summary>
		internal void InvokeCallback() {
			if (Callback != null) {
				Callback();
			}
		}
	}
}
