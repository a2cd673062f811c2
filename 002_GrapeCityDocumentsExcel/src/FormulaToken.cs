/*
 * Base node of a parsed formula tree. Each token keeps its source span, type flags, and two lazily
 * created child lists: arguments and array rows. Subclasses supply Clone, which copies their own
 * fields, and Write, which renders the token back to formula text. Duplicate builds on Clone by
 * copying the shared flags and, when asked, recursively copying arguments. IsArrayLike decides
 * from ValueType whether the token yields an array.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal abstract partial class FormulaToken
	{
		/// <summary>
		/// Positions are kept as short; the constructor narrows the int arguments with a cast.
		/// </summary>
		private short startPosition;
		private short endPosition;
		private bool isMissing;
		protected List<FormulaToken> argumentList;
		protected List<FormulaToken> arrayRowList;
		private bool needsPrefix;
		public short StartPosition
		{
			get
			{
				return this.startPosition;
			}
			set
			{
				this.startPosition = value;
			}
		}
		public short EndPosition
		{
			get
			{
				return this.endPosition;
			}
			set
			{
				this.endPosition = value;
			}
		}
		public bool IsMissing
		{
			get
			{
				return this.isMissing;
			}
			set
			{
				this.isMissing = value;
			}
		}
		/// <summary>
		/// Reading Arguments creates an empty list on first access, so callers never get null, but
		/// the first read allocates.
		/// </summary>
		public List<FormulaToken> Arguments
		{
			get
			{
				bool flag = this.argumentList == null;
				if (flag)
				{
					this.argumentList = new List<FormulaToken>();
				}
				return this.argumentList;
			}
		}
		/// <summary>
		/// Like Arguments, the getter replaces a null list, including one assigned through the
		/// setter, with a fresh empty list.
		/// </summary>
		public List<FormulaToken> ArrayRows
		{
			get
			{
				bool flag = this.arrayRowList == null;
				if (flag)
				{
					this.arrayRowList = new List<FormulaToken>();
				}
				return this.arrayRowList;
			}
			set
			{
				this.arrayRowList = value;
			}
		}
		public bool NeedsPrefix
		{
			get
			{
				return this.needsPrefix;
			}
			set
			{
				this.needsPrefix = value;
			}
		}
		private ValueTypes valueType;
		public virtual ValueTypes ValueType
		{
			get
			{
				return this.valueType;
			}
			set
			{
				this.valueType = value;
			}
		}
		private ValueTypes resultType;
		public virtual ValueTypes ResultType
		{
			get
			{
				return this.resultType;
			}
			set
			{
				this.resultType = value;
			}
		}
		private bool isVolatile;
		public virtual bool IsVolatile
		{
			get
			{
				return this.isVolatile;
			}
			set
			{
				this.isVolatile = value;
			}
		}
		private bool isDynamic;
		public virtual bool IsDynamic
		{
			get
			{
				return this.isDynamic;
			}
			set
			{
				this.isDynamic = value;
			}
		}
		private bool isSingleCell;
		public bool IsSingleCell
		{
			get
			{
				return this.isSingleCell;
			}
			set
			{
				this.isSingleCell = value;
			}
		}
		private bool isImplicitIntersection;
		public bool IsImplicitIntersection
		{
			get
			{
				return this.isImplicitIntersection;
			}
			set
			{
				this.isImplicitIntersection = value;
			}
		}
		public abstract FormulaToken Clone();
		public abstract void Write(FormulaWriter writer, ParsedFormula formula);
		/// <summary>
		/// Single-cell tokens are excluded unless includeSingleCell is set. Otherwise an Array type
		/// always counts, while the RangeReference or ReferenceCollection bits count only with
		/// includeReferences; for example, RangeReference with includeReferences false gives false.
		/// </summary>
		public virtual bool IsArrayLike(bool includeReferences, bool includeSingleCell)
		{
			bool flag = !includeSingleCell && this.IsSingleCell;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				result = (this.ValueType == ValueTypes.Array || ((this.ValueType & (ValueTypes.RangeReference | ValueTypes.ReferenceCollection)) != 0 && includeReferences));
			}
			return result;
		}
		protected FormulaToken(int start, int end)
		{
			this.StartPosition = (short)start;
			this.EndPosition = (short)end;
		}
		/// <summary>
		/// Clone supplies a token with the subclass fields; the shared flags are copied here
		/// afterwards.
		/// </summary>
		public FormulaToken Duplicate(bool deep = true)
		{
			FormulaToken copy = this.Clone();
			// An ArgumentListNode keeps the ValueType, ResultType and IsVolatile that its own
			// Clone produced.
			bool flag = !(this is ArgumentListNode);
			if (flag)
			{
				copy.ValueType = this.ValueType;
				copy.ResultType = this.ResultType;
				copy.IsVolatile = this.IsVolatile;
			}
			copy.IsDynamic = this.IsDynamic;
			copy.IsSingleCell = this.IsSingleCell;
			copy.IsImplicitIntersection = this.IsImplicitIntersection;
			copy.IsMissing = this.IsMissing;
			// The row list is new, but the row tokens in it are the same objects, even on a deep
			// duplicate.
			copy.ArrayRows = new List<FormulaToken>(this.ArrayRows);
			// The shown Clone overrides copy no arguments, so with deep false their copies start
			// with an empty argument list. Null argument slots are kept as null so argument
			// positions stay aligned.
			bool flag2 = deep;
			if (flag2)
			{
				foreach (FormulaToken current in this.Arguments)
				{
					bool flag3 = current == null;
					if (flag3)
					{
						copy.Arguments.Add(null);
					}
					else
					{
						copy.Arguments.Add(current.Duplicate(true));
					}
				}
			}
			return copy;
		}
	}
}
