/*
 * Translates between enum values and the PDF objects that stand for them, in both directions,
 * through two dictionaries filled once at construction. Reading an unknown object falls back to
 * DefaultValue, and writing refuses that default.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
	// The enum <-> PDF object map of enum entries, used by TransitionEffect and others.
	internal class EnumPdfMap<TEnum> where TEnum : struct
	{
		/// <summary>
		/// Null means no default: an unknown object then reads as default(TEnum) in ToValue and as
		/// null in ToValueOrDefault.
		/// </summary>
		public readonly TEnum? DefaultValue;

		public readonly Dictionary<TEnum, IPdfObject> ObjectsByValue = new Dictionary<TEnum, IPdfObject>();

		public readonly Dictionary<IPdfObject, TEnum> ValuesByObject = new Dictionary<IPdfObject, TEnum>();

		public EnumPdfMap(TEnum? defaultValue)
		{
			this.DefaultValue = defaultValue;
			foreach (TEnum value in (TEnum[])Enum.GetValues(typeof(TEnum)))
			{
				// Each member maps to a PDF name spelled as the member, for example a member Split
				// gives the name Split.
				PdfName pdfName = new PdfName(value.ToString());
				this.ObjectsByValue.Add(value, pdfName);
				this.ValuesByObject.Add(pdfName, value);
			}
		}

		public EnumPdfMap(TEnum? defaultValue, params Tuple<TEnum, IPdfObject>[] pairs)
		{
			this.DefaultValue = defaultValue;
			foreach (Tuple<TEnum, IPdfObject> tuple in pairs)
			{
				// A repeated value or object in pairs makes Add throw.
				this.ObjectsByValue.Add(tuple.Item1, tuple.Item2);
				this.ValuesByObject.Add(tuple.Item2, tuple.Item1);
			}
		}

		public TEnum ToValue(IPdfObject obj)
		{
			TEnum result;
			if (this.ValuesByObject.TryGetValue(obj, out result))
			{
				return result;
			}
			if (this.DefaultValue != null)
			{
				return this.DefaultValue.Value;
			}
			return default(TEnum);
		}

		public TEnum? ToValueOrDefault(IPdfObject obj)
		{
			TEnum value;
			if (this.ValuesByObject.TryGetValue(obj, out value))
			{
				return new TEnum?(value);
			}
			return this.DefaultValue;
		}

		public IPdfObject ToPdfObject(TEnum value)
		{
			// The default is stored by leaving the entry out, as SetEnum does, so asking for its
			// object is an error.
			if (this.DefaultValue != null && value.Equals(this.DefaultValue))
			{
				throw new ArgumentException();
			}
			IPdfObject result;
			if (this.ObjectsByValue.TryGetValue(value, out result))
			{
				return result;
			}
			return null;
		}
	}
}
