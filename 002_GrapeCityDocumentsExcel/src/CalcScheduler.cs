/*
 * Runs pending asynchronous formula calculations in the background and writes their results into
 * the cells that wait for them. Add puts each calculation in a slot list that is indexed per sheet
 * by cell. Schedule starts ProcessCalculations on a single-thread task scheduler unless a run is
 * already active or the scheduler is suspended. A calculation's change callback asks for another
 * pass. A binary semaphore is held from the first scheduled run until a pass ends with every slot
 * empty, and WaitForIdle blocks on it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace GrapeCity.Documents.Excel {
	internal class CalcScheduler {
		private readonly FeatureBuilder engine;
		private volatile bool rerunRequested;
		private volatile bool running;
		private volatile bool resetRequested;
		/// <summary>
		/// Nesting counter: Schedule does nothing while it is above zero, and only the Resume that
		/// brings it back to zero schedules, and then only if some slot is still occupied.
		/// </summary>
		private int suspendCount;
		/// <summary>
		/// Set by Suspend or MarkPending, including from another thread during a run; it stops the
		/// current pass at its next slot and ends the run instead of repeating it.
		/// </summary>
		private volatile bool isPending;
		private volatile Thread workerThread;
		private volatile bool waitingForIdle;
		public IWorksheet3 Sheet;
		public CalcOperand Batch;
		private System.Threading.Tasks.TaskScheduler scheduler;
		private volatile bool semaphoreHeld;
		public TaskScheduler Scheduler {
			get {
				return (this.scheduler);
			}
			private set {
				this.scheduler = value;
			}
		}
		public Thread WorkerThread {
			get {
				return (this.workerThread);
			}
			set {
				this.workerThread = value;
			}
		}
		public bool IsPending {
			get {
				return (this.isPending);
			}
			set {
				this.isPending = value;
			}
		}
		/// <summary>
		/// Removed entries are set to null rather than taken out of the list, so the slot indices
		/// stored in indexMap stay valid; Add reuses the null slots.
		/// </summary>
		private readonly IList<IChartHost> calculations = new List<IChartHost>();
		private readonly Dictionary<IWorksheet3, RangeMap<int>> indexMap = new Dictionary<IWorksheet3, RangeMap<int>> ();
		private Semaphore semaphore = new Semaphore(1, 1);
		public CalcScheduler(FeatureBuilder engine) {
			this.engine = engine;
			this.Scheduler = (new SingleThreadTaskScheduler(engine));
		}
		public void Suspend(bool reset) {
			this.resetRequested = reset;
			this.isPending = true;
			Interlocked.Increment(ref this.suspendCount);
		}
		public void Resume() {
			if (Interlocked.Decrement(ref this.suspendCount) == 0 && !this.IsIdle()) {
				this.Schedule();
			}
		}
		public void MarkPending() {
			this.isPending = true;
		}
		public void ProcessCalculations() {
			this.WorkerThread = Thread.CurrentThread;
			try {
				do {
					this.rerunRequested = false;
					if (this.resetRequested) {
						this.resetRequested = false;
						this.CancelAll();
					}
					lock (engine.SchedulerLock) {
						this.isPending = false;
						for (int index = 0; index < this.calculations.Count; index++) {
							if (this.IsPending) {
								break;
							}
							IChartHost calculation = this.calculations[index];
							if (calculation == null || calculation.Layout == CalcState2.Wait) {
								continue;
							}
							StackPosition position = calculation.Data;
							// For a formula item an empty source means the cell no longer holds a
							// formula, so the slot is freed without writing anything.
							if (position.Source == (null)) {
								this.RemoveAt(index);
								continue;
							}
							CellValue3 value = position.Source.GetStyle(position.Column, position.Offset);
							// A cell that has left the AsyncWait state no longer expects this
							// result, so the result is discarded.
							if (value.State != CalcState.AsyncWait) {
								this.RemoveAt(index);
								continue;
							}
							// An idle calculation is started first; if it then waits, its change
							// callback will request another pass later.
							if (calculation.Layout == CalcState2.None) {
								calculation.Refresh();
								if (calculation.Layout == CalcState2.Wait) {
									continue;
								}
							}
							// A single value is written into the cell; a grid result is applied
							// starting at the cell's position. In both cases the cell is marked
							// Valid.
							object result = calculations[index].GetState();
							if (result is CalcValue) {
								((CalcValue) result).WriteValueWith(ref value, position.Source.Workbook.cx, position.Source.Workbook.da);
								value.State = CalcState.Valid;
								position.Source.SetStyle(position.Column, position.Offset, value);
							} else if (result is CellGrid3 grid) {
								value.State = CalcState.Valid;
								position.Source.ApplyStyle(position.Line, position.Column, position.Offset, value, grid);
							}
							this.RemoveAt(index);
							Dictionary<IWorksheet3, CalcOperand> changed = new Dictionary<IWorksheet3, CalcOperand>();
							CalcOperand ranges = new CalcOperand();
							ranges.o(new CellRange5(position.Line, position.Column, 1, 1));
							changed.Add (position.Source, ranges);
							this.engine.ai(changed, null, true, true);
						}
					}
					if (this.resetRequested) {
						this.resetRequested = false;
						this.CancelAll();
					}
					// Dirty cells are recalculated only when a caller is blocked in WaitForIdle
					// and no further pass is due.
					if (!this.rerunRequested && !this.isPending && this.waitingForIdle) {
						this.RecalculateDirty();
					}
				} while (this.rerunRequested && !this.isPending);
			} finally {
				this.WorkerThread = (null);
				this.running = false;
			}
			// If any slot is still occupied the semaphore stays held, so WaitForIdle keeps
			// blocking until a later run empties the list.
			if (this.IsIdle() && this.semaphoreHeld) {
				semaphore.Release();
				this.semaphoreHeld = false;
			}
		}
		/// <summary>
		/// Detaches every callback, turns cells still in AsyncWait back to Dirty so they are
		/// recalculated normally, and empties both the list and the index.
		/// </summary>
		private void CancelAll() {
			foreach(IChartHost calculation in calculations) {
				if (calculation != null) {
					calculation.Changed = (null);
					if (calculation.Data.Source == null) {
						continue;
					}
					CellValue3 value = calculation.Data.Source.GetStyle(calculation.Data.Column, calculation.Data.Offset);
					if (value.State == CalcState.AsyncWait) {
						value.State = CalcState.Dirty;
						calculation.Data.Source.SetStyle(calculation.Data.Column, calculation.Data.Offset, value);
					}
				}
			}
			this.calculations.Clear ();
			this.indexMap.Clear ();
		}
		private bool IsIdle() {
			foreach(IChartHost calculation in calculations) {
				if (calculation != null) {
					return (false);
				}
			}
			return (true);
		}
		public void RecalculateDirty() {
			if (this.Sheet != null) {
				(this.Sheet.dl as WorkbookContext3).r(this.Batch, true, true);
			} else {
				this.engine.at(true, true);
			}
		}
		/// <summary>
		/// Clears the cell's entry in the sheet's index map and may drop that map, then detaches
		/// the callback and nulls the slot.
		/// </summary>
		private void RemoveAt(int index) {
			StackPosition position = this.calculations[index].Data;
			RangeMap<int> map;
			if (position.Source != null && this.indexMap.TryGetValue(position.Source, out map)) {
				map.ak(new CellRange5(position.Line, position.Column, 1, 1));
				if (map.l) {
					this.indexMap.Remove(position.Source);
				}
			}
			this.calculations[index].Changed = (null);
			this.calculations[index] = (null);
		}
		/// <summary>
		/// A calculation for a cell that already has a slot replaces the old one in place.
		/// Otherwise it takes the first null slot or is appended, so with slots [A, null, C] a new
		/// cell goes to index 1. Data.Source must not be null, because it is used as a dictionary
		/// key.
		/// </summary>
		public void Add(IChartHost calculation) {
			calculation.Changed = this.OnCalculationChanged;
			int slot = -1;
			RangeMap<int> map;
			if (indexMap.TryGetValue(calculation.Data.Source, out map)) {
				slot = map.c(calculation.Data.Line, calculation.Data.Column);
				if (slot >= 0) {
					this.calculations[slot].Changed = (null);
					this.calculations[slot] = calculation;
					this.Schedule();
					return;
				}
			}
			for(int index = 0; index < this.calculations.Count; index++) {
				if (this.calculations[index] == null) {
					this.calculations[index] = calculation;
					slot = index;
					break;
				}
			}
			if (slot < 0) {
				this.calculations.Add (calculation);
				slot = this.calculations.Count - 1;
			}
			if (!indexMap.TryGetValue(calculation.Data.Source, out map)) {
				map = new RangeMap<int>(-1, true);
				this.indexMap.Add (calculation.Data.Source, map);
			}
			map.aa(calculation.Data.Line, calculation.Data.Column, slot);
			this.Schedule();
		}
		private void OnCalculationChanged() {
			this.rerunRequested = true;
			this.Schedule();
		}
		public void Schedule() {
			if (this.running || this.suspendCount > 0) {
				return;
			}
			lock (this.calculations) {
				if (this.running) {
					return;
				}
				this.running = true;
				if (!this.semaphoreHeld) {
					this.semaphore.WaitOne();
					this.semaphoreHeld = true;
				}
				Task.Factory.StartNew(this.ProcessCalculations, CancellationToken.None, TaskCreationOptions.None, this.Scheduler);
			}
		}
		public void WaitForIdle() {
			waitingForIdle = true;
			// Blocks until the semaphore is free, which happens once a run ends with every slot
			// empty, then returns it at once so the next Schedule can take it.
			semaphore.WaitOne();
			semaphore.Release();
			waitingForIdle = false;
		}
	}
}
