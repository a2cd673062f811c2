/*
 * Wraps a delegate so it can be called with indexer syntax, where wrapper[x] returns Func(x); a
 * default instance holds no delegate.
 */
using System;
namespace GrapeCity.Documents.Excel
{
	internal struct FuncWrapper<TArg, TResult>
	{
		private System.Func<TArg, TResult> _func;

		public FuncWrapper(System.Func<TArg, TResult> func)
		{
			this._func = func;
		}

		public System.Func<TArg, TResult> Func
		{
			get
			{
				return this._func;
			}
			private set
			{
				this._func = value;
			}
		}

		public TResult this[TArg index]
		{
			get
			{
				return this.Func(index);
			}
		}
	}
}
