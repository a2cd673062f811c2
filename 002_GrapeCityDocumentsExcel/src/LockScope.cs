/*
 * Sets the engine's worker flag and, when asked, enters a monitor on the engine's SyncRoot for the
 * scope's lifetime; the first Dispose or finalizer run exits that monitor if it was entered and
 * calls StopWorker.
 */
using System;
using System.Threading;

namespace GrapeCity.Documents.Excel;

internal sealed class LockScope : IDisposable
{
	private readonly CalcEngine3 engine;

	private bool disposed;

	private readonly bool lockTaken;

	public LockScope(CalcEngine3 engine, bool takeLock, bool enableWorker)
	{
		this.engine = engine;
		this.engine.SetWorkerEnabled(enableWorker);
		bool flag = takeLock;
		if (flag)
		{
			// lockTaken is set by reference, so Dispose exits only a monitor that was actually
			// entered.
			Monitor.Enter(this.engine.SyncRoot, ref this.lockTaken);
		}
	}

	public void Dispose()
	{
		this.Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// Later Dispose calls do nothing.
		if (!this.disposed)
		{
			if (this.lockTaken)
			{
				Monitor.Exit(engine.SyncRoot);
			}
			engine.StopWorker();
			this.disposed = true;
		}
	}

	~LockScope()
	{
		this.Dispose(disposing: false);
	}
}
