/*
 * Wraps a NumberFormatInfo as an IFormatProvider and exposes its separators and currency settings
 * as read-write properties that write straight into the wrapped object. Create returns one cached
 * provider per NumberFormatInfo, so providers obtained for the same info share state. Clone gives
 * an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal class NumberFormatProvider : IFormatProvider
	{
		/// <summary>
		/// The info is not copied on construction, so setters change the caller's NumberFormatInfo.
		/// A read-only info makes them throw InvalidOperationException.
		/// </summary>
		private NumberFormatInfo _nfi;

		public NumberFormatProvider(NumberFormatInfo nfi)
		{
			_nfi = nfi;
		}

		public string DecimalSeparator
		{
			get { return _nfi.NumberDecimalSeparator; }
			set { _nfi.NumberDecimalSeparator = value; }
		}

		public string CurrencySymbol
		{
			get { return _nfi.CurrencySymbol; }
			set { _nfi.CurrencySymbol = value; }
		}

		public int CurrencyDecimalDigits
		{
			get { return _nfi.CurrencyDecimalDigits; }
			set { _nfi.CurrencyDecimalDigits = value; }
		}

		public string CurrencyDecimalSeparator
		{
			get { return _nfi.CurrencyDecimalSeparator; }
			set { _nfi.CurrencyDecimalSeparator = value; }
		}

		public string PercentGroupSeparator
		{
			get { return _nfi.PercentGroupSeparator; }
			set { _nfi.PercentGroupSeparator = value; }
		}

		public string PercentDecimalSeparator
		{
			get { return _nfi.PercentDecimalSeparator; }
			set { _nfi.PercentDecimalSeparator = value; }
		}

		public string NumberGroupSeparator
		{
			get { return _nfi.NumberGroupSeparator; }
			set { _nfi.NumberGroupSeparator = value; }
		}

		public string CurrencyGroupSeparator
		{
			get { return _nfi.CurrencyGroupSeparator; }
			set { _nfi.CurrencyGroupSeparator = value; }
		}

		/// <summary>
		/// Replacing the wrapped info does not update the Create cache, which stays keyed by the
		/// info passed at creation.
		/// </summary>
		public NumberFormatInfo NumberFormat { get => _nfi; set => _nfi = value; }

		public NumberFormatProvider Clone()
		{
			// NumberFormatInfo.Clone returns a writable copy even from a read-only source, so the
			// clone's setters work.
			return new NumberFormatProvider((NumberFormatInfo)_nfi.Clone());
		}

		/// <summary>
		/// Entries are never removed, so every info passed to Create stays referenced for the life
		/// of the process.
		/// </summary>
		static readonly Dictionary<NumberFormatInfo, NumberFormatProvider> CachedInstances = new Dictionary<NumberFormatInfo, NumberFormatProvider>();

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static NumberFormatProvider Create(NumberFormatInfo nfi)
		{
			NumberFormatProvider nfex = null;
			if (!CachedInstances.TryGetValue(nfi, out nfex))
			{
				nfex = new NumberFormatProvider(nfi);
				CachedInstances.Add(nfi, nfex);
			}
			return nfex;
		}

		public object GetFormat(Type formatType)
		{
			// Delegates to NumberFormatInfo.GetFormat, which returns the info itself for a
			// NumberFormatInfo request and null for other types.
			return _nfi.GetFormat(formatType);
		}
	}
}
