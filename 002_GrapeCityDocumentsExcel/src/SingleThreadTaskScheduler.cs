/*
 * Runs queued tasks one at a time on a single thread-pool worker, each inside the engine's
 * scheduler lock. QueueTask adds the task to a blocking queue and starts a worker only when none
 * is active. The worker exits after about a second with nothing queued, and a later QueueTask
 * starts a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace GrapeCity.Documents.Excel {
	internal class SingleThreadTaskScheduler : TaskScheduler, IDisposable {
		private int workerActive;
		private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private bool disposed;
		private FeatureBuilder engine;
		private int workerThreadId = -1;
		public SingleThreadTaskScheduler(FeatureBuilder engine) {
			this.engine = engine;
		}
		protected override void QueueTask(Task task) {
			ThrowIfDisposed();
			this.tasks.Add(task);
			this.EnsureWorker();
		}
		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
			ThrowIfDisposed();
			// A previously queued task is inlined; its queue entry is later skipped as already run.
			if (taskWasPreviouslyQueued) {
				return (this.ExecuteLocked(task));
			} else {
				// A task that was never queued is inlined only on the worker thread, which keeps
				// its execution off other threads.
				if (IsWorkerThread) {
					return (this.ExecuteLocked(task));
				}
				return (false);
			}
		}
		protected override IEnumerable<Task> GetScheduledTasks() {
			ThrowIfDisposed();
			Task[] scheduled = (this.tasks.ToArray());
			return (scheduled);
		}
		private bool IsWorkerThread {
			get {
				return (Environment.CurrentManagedThreadId == this.workerThreadId);
			}
		}
		private void EnsureWorker() {
			// The flag moves from 0 to 1 for only one caller, so at most one worker is started.
			if (Interlocked.CompareExchange(ref workerActive, 1, 0) == 0) {
				ThreadPool.QueueUserWorkItem(this.RunWorker);
			}
		}
		private void RunWorker(object state) {
			this.workerThreadId = Environment.CurrentManagedThreadId;
			try {
				while (!cancellation.IsCancellationRequested) {
					Task next;
					try {
						if (!tasks.TryTake(out next, 1000, cancellation.Token)) {
							if (tasks.Count == 0) {
								// Clearing the flag and then checking the queue again covers a
								// task added in between. Either this worker takes the flag back
								// and continues, or the QueueTask that saw the flag cleared has
								// already started another worker, and this one exits.
								Interlocked.Exchange(ref workerActive, 0);
								if (tasks.Count > 0 && Interlocked.Exchange(ref workerActive, 1) == 0) {
									continue;
								}
								return;
							} else {
								continue;
							}
						}
					} catch (OperationCanceledException) {
						return;
					}
					this.ExecuteLocked(next);
				}
			} finally {
				this.workerThreadId = -1;
			}
		}
		/// <summary>
		/// This is the same lock that ProcessCalculations takes; Monitor locks are reentrant, so
		/// that nested acquisition on the worker thread does not block.
		/// </summary>
		private bool ExecuteLocked(Task task) {
			lock (engine.SchedulerLock) {
				return (this.TryExecuteTask(task));
			}
		}
		private void ThrowIfDisposed() {
			if (disposed) {
				throw new ObjectDisposedException(GetType().Name);
			}
		}
		public void Dispose() {
			if (!disposed) {
				// Cancelling makes the worker's blocking take throw, which ends the worker loop.
				cancellation.Cancel();
				cancellation.Dispose();
				tasks.Dispose();
				this.disposed = true;
			}
		}
		public int PendingCount {
			get {
				return (tasks.Count);
			}
		}
	}
}
