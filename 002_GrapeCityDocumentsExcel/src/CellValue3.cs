/*
 * Packs a calculated cell value into a struct. One int of bit flags holds a 24-bit reference id
 * (bits 0-23), a 4-bit value kind (bits 24-27) and a 4-bit calculation state (bits 28-31).
 * numberValue carries the number, text index, logical, error code or user-defined index. An
 * optional CellValueHolder holds array results. Each Set method overwrites the payload and the
 * kind, and resets the state to Valid unless the cell is iterative, circular or waiting on async
 * work.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// This is a mutable struct, so setters change only the variable they are called on; calling
	/// one on a copy leaves the stored value unchanged.
	/// </summary>
	internal struct CellValue3
	{
		private int flags;
		public bool isVolatile;
		public double numberValue;
		public CellValueHolder holder;

		public CellInfo3 Owner
		{
			get { return holder?.Owner; }
		}

		public CellGrid3 Matrix
		{
			get
			{
				if (holder == null)
				{
					return null;
				}
				return holder.Matrix;
			}
			set
			{
				// Setting a matrix needs an existing holder (SetArray creates one first) and
				// rejects null. Assigning a matrix also resets the holder's IsCalculated to false.
				if (value == null)
				{
					throw new InvalidOperationException();
				}
				holder.Matrix = value;
				holder.IsCalculated = false;
			}
		}

		private void ClearMatrix()
		{
			if (holder != null)
			{
				holder.Matrix = null;
			}
		}

		public int ReferenceId
		{
			get
			{
				return flags & 0xFFFFFF;
			}
			set
			{
				// Keeps the top byte (kind and state) and replaces the low 24 bits: a value of
				// 0x1234567 stores 0x234567. Setting a reference id also drops any holder and
				// marks the kind Empty.
				flags = (int)(flags & 0xFF000000L) + (value & 0xFFFFFF);
				if (holder != null)
				{
					holder = null;
					ValueKind = CellValueType2.Empty;
				}
			}
		}

		public CalcState State
		{
			get
			{
				// A stored Valid or default state defers to the holder: a holder with IsCalculated
				// still true reports Dirty, otherwise Valid. Without a holder, the stored state is
				// returned as is.
				CalcState state = (CalcState)(flags >> 28);
				if (state == CalcState.Valid || state == default(CalcState))
				{
					if (holder != null)
					{
						if (holder.IsCalculated)
						{
							return CalcState.Dirty;
						}
						return CalcState.Valid;
					}
				}
				return state;
			}
			set
			{
				// Setting the default state sets the holder's IsCalculated to true, so the getter
				// reports Dirty until something clears the flag, as the Matrix setter does.
				if (value == default(CalcState) && holder != null)
				{
					holder.IsCalculated = true;
				}
				// & binds tighter than |, so bits 28-31 are cleared and the new state is ORed in
				// while the other 28 bits survive.
				flags = flags & 0x0FFFFFFF | (int)value << 28;
			}
		}

		public CellValueType2 ValueKind
		{
			get
			{
				return (CellValueType2)(flags >> 24 & 15);
			}
			set
			{
				int kind = (int)value;
				kind &= 15;
				// Only the low four bits of the kind are kept; they are shifted into bits 24-27.
				flags = flags & ~0x0F000000 | kind << 24;
			}
		}

		/// <summary>
		/// Reads numberValue as a user-defined index and returns the boolean that values holds at
		/// that index.
		/// </summary>
		public bool Matches(IIndexedValues values)
		{
			return values.GetBool(GetUserDefined());
		}

		public void SetEmpty()
		{
			numberValue = 0d;
			ClearMatrix();
			ValueKind = CellValueType2.Empty;
			// Iterative, circular and async-wait states are left untouched by a value change; any
			// other state becomes Valid.
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public void SetNumber(double value)
		{
			numberValue = value;
			ClearMatrix();
			ValueKind = CellValueType2.Number;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public void SetText(int textIndex)
		{
			numberValue = textIndex;
			ClearMatrix();
			ValueKind = CellValueType2.Text;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public void SetLogical(bool value)
		{
			numberValue = value ? 1 : 0;
			ClearMatrix();
			ValueKind = CellValueType2.Logical;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public void SetError(CalcError error)
		{
			// The error code goes into numberValue. When a holder exists, its matrix is replaced
			// by a 1x1 grid holding the error, so readers of the matrix see the error too.
			numberValue = (int)error;
			if (holder != null)
			{
				CellGrid3 grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
				CalcValue errorValue = default(CalcValue);
				errorValue.Error = error;
				grid[0, 0] = errorValue;
				holder.Matrix = grid;
			}
			ValueKind = CellValueType2.Error;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public void SetArray(CellGrid3 array)
		{
			// The holder is created on demand because the Matrix setter writes through it.
			if (holder == null)
			{
				holder = new CellValueHolder();
			}
			Matrix = array;
			numberValue = 0d;
			ValueKind = CellValueType2.Array;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public double GetNumber()
		{
			return numberValue;
		}

		public int GetText()
		{
			return (int)numberValue;
		}

		public bool GetLogical()
		{
			return numberValue != 0d;
		}

		public CalcError GetError()
		{
			return (CalcError)(int)numberValue;
		}

		/// <summary>
		/// Unlike the other setters, this one leaves any holder matrix in place.
		/// </summary>
		public void SetUserDefined(int index)
		{
			numberValue = index;
			ValueKind = CellValueType2.UserDefined;
			if (State != CalcState.Interative && State != CalcState.Circle && State != CalcState.AsyncWait)
			{
				State = CalcState.Valid;
			}
		}

		public int GetUserDefined()
		{
			return (int)numberValue;
		}

		/// <summary>
		/// The Empty and Array kinds fall through to a default CalcValue, so array contents are not
		/// carried over.
		/// </summary>
		public CalcValue ToCellData()
		{
			CalcValue result = default(CalcValue);
			switch (ValueKind)
			{
				case CellValueType2.Number:
					result.Number = GetNumber();
					break;
				case CellValueType2.Text:
					result.TextIndex = GetText();
					break;
				case CellValueType2.Logical:
					result.Logical = GetLogical();
					break;
				case CellValueType2.Error:
					result.Error = GetError();
					break;
				case CellValueType2.UserDefined:
					result.UserIndex = GetUserDefined();
					break;
			}
			return result;
		}
	}
}
