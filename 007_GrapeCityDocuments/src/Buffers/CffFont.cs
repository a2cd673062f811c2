/*
 * Reads a CFF2 font table from raw memory, turns glyph charstrings into outline commands, and
 * writes the table back out, optionally keeping only chosen glyphs. The constructor parses the
 * header, the top DICT, the global subroutines, the variation store, the CharString INDEX, the
 * font DICTs with their private DICTs and local subroutines, and then FDSelect. The variation
 * store must be read before the font DICTs, because blend operators in private DICTs need
 * regionCounts. CffCharString.GetOutlines runs the charstring interpreter lazily, with one
 * CharStringContext shared across all subroutine calls, and caches the result. WriteTable emits
 * the header and a top DICT holding fixed-width offset placeholders, then each structure in turn,
 * patching every placeholder with an offset from the table start once that structure's position is
 * known.
 */
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Buffers;

internal unsafe class CffFont : TagWriterBase
{
	/// <summary>
	/// DICT keys. ToOperandArray, WriteTopDict and WritePrivateDict walk entries by enum value, so
	/// this declaration order is the order entries are written. operatorCount is the number of
	/// names declared here.
	/// </summary>
	public enum DictOperator
	{
		FontMatrix,
		CharStringINDEXOffset,
		FontDICTINDEXOffset,
		FontDICTSelectOffset,
		VariationStoreOffset,
		PrivateDICTOffset,
		BlueValues,
		OtherBlues,
		FamilyBlues,
		FamilyOtherBlues,
		BlueScale,
		BlueShift,
		BlueFuzz,
		StdHW,
		StdVW,
		StemSnapH,
		StemSnapV,
		LanguageGroup,
		ExpansionFactor,
		LocalSubrINDEXOffset,
		vsindex,
		blend
	}

	/// <summary>
	/// One INDEX entry: a glyph program or a subroutine. ReadIndex builds charstrings, global
	/// subroutines and local subroutines all as this type, and subroutines run through Execute
	/// against the caller's context.
	/// </summary>
	public class CffCharString
	{
		internal enum CharStringOperator
		{
			HStem,
			VStem,
			RMoveTo,
			RLineTo,
			HLineTo,
			VLineTo,
			RRCurveTo,
			CallSubr,
			VStemHM,
			HintMask,
			CntrMask,
			RMoveToX,
			VMoveTo,
			HStemHM,
			VVCurveTo,
			HHCurveTo,
			HVCurveTo,
			HHCurveVariant,
			CallGlobalSubr,
			VHCurveTo,
			HVCurveVariant,
			FlexCurve,
			FlexHeight,
			FlexHorizontal,
			FlexVertical,
			SetWidth,
			Endchar
		}

		/// <summary>
		/// ArgumentCount is a minimum. Interpret throws when fewer operands are on the stack, and
		/// many operators consume more than this when more are present.
		/// </summary>
		internal class CharStringOperatorInfo
		{
			public CharStringOperator Operator;

			public int ArgumentCount;
		}

		/// <summary>
		/// State shared by one glyph's program and every subroutine it calls. Operand stack, pen
		/// position, hint count and depth all carry across calls, so a subroutine can leave
		/// operands for its caller.
		/// </summary>
		private class CharStringContext
		{
			public CharStringArgumentStack stack;

			public List<CharStringCommand> commands;

			public float currentX;

			public float currentY;

			public CffCharString[] localSubrs;

			public CffCharString[] globalSubrs;

			public ushort[] vsIndexMap;

			public int depth;

			public int vsIndex;

			public int hintCount;

			/// <summary>
			/// Picks the font DICT through fdSelect only when there are several, so fdSelect is
			/// never touched for single-DICT fonts.
			/// </summary>
			public CharStringContext(CffFont font, int glyphId)
			{
				stack = new CharStringArgumentStack(StackCapacity);
				commands = new List<CharStringCommand>();
				CffFontDict[] dicts = font.fontDicts;
				CffFontDict dict;
				if (dicts.Length == 1)
				{
					dict = dicts[0];
				}
				else
				{
					dict = dicts[font.fdSelect[glyphId]];
				}

				// The starting vsIndex comes from the private DICT's vsindex, or 0 when there is
				// none; the code 15 operator can replace it later.
				vsIndex = CffFont.GetVsIndex(dict.PrivateDictionary);
				// Null when the font has no variation store, in which case the code 16 operator
				// always throws.
				vsIndexMap = font.regionCounts;
				localSubrs = dict.LocalSubrs;
				globalSubrs = font.globalSubrs;
			}

			/// <summary>
			/// Commands store absolute coordinates taken from the current point, so callers update
			/// currentX/currentY before adding.
			/// </summary>
			public void AddMoveTo()
			{
				commands.Add(new MoveCommand(currentX, currentY));
			}

			public void AddLineTo()
			{
				commands.Add(new LineCommand(currentX, currentY));
			}

			/// <summary>
			/// The two control points are passed in, and the end point is the current point, which
			/// the caller has already moved.
			/// </summary>
			public void AddCurve(float x1, float y1, float x2, float y2)
			{
				commands.Add(new CubicCurveCommand(x1, y1, x2, y2, currentX, currentY));
			}
		}

		/// <summary>
		/// Execute throws once depth exceeds this, allowing at most 10 nested subroutine levels
		/// below the glyph program.
		/// </summary>
		private const int MaxSubrDepth = 10;

		private const int StackCapacity = 513;

		/// <summary>
		/// Indexed by one-byte operator codes 0 to 31. A null entry means Interpret clears the
		/// stack and continues.
		/// </summary>
		private static readonly CharStringOperatorInfo[] operators = new CharStringOperatorInfo[]
		{
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.HStem, ArgumentCount = 2 },
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.VStem, ArgumentCount = 2 },
			new CharStringOperatorInfo { Operator = CharStringOperator.RMoveTo, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.RLineTo, ArgumentCount = 2 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HLineTo, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.VLineTo, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.RRCurveTo, ArgumentCount = 6 },
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.CallSubr, ArgumentCount = 1 },
			null,
			null,
			null,
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.SetWidth, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.Endchar, ArgumentCount = 1 },
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.VStemHM, ArgumentCount = 2 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HintMask, ArgumentCount = 0 },
			new CharStringOperatorInfo { Operator = CharStringOperator.CntrMask, ArgumentCount = 0 },
			new CharStringOperatorInfo { Operator = CharStringOperator.RMoveToX, ArgumentCount = 2 },
			new CharStringOperatorInfo { Operator = CharStringOperator.VMoveTo, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HStemHM, ArgumentCount = 2 },
			new CharStringOperatorInfo { Operator = CharStringOperator.VVCurveTo, ArgumentCount = 8 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HHCurveTo, ArgumentCount = 8 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HVCurveTo, ArgumentCount = 4 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HHCurveVariant, ArgumentCount = 4 },
			null,
			new CharStringOperatorInfo { Operator = CharStringOperator.CallGlobalSubr, ArgumentCount = 1 },
			new CharStringOperatorInfo { Operator = CharStringOperator.VHCurveTo, ArgumentCount = 4 },
			new CharStringOperatorInfo { Operator = CharStringOperator.HVCurveVariant, ArgumentCount = 4 }
		};

		/// <summary>
		/// Indexed by the byte after escape byte 12, minus 34, so only escape codes 34 to 37 are
		/// recognized.
		/// </summary>
		private static readonly CharStringOperatorInfo[] escapedOperators = new CharStringOperatorInfo[]
		{
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexCurve, ArgumentCount = 7 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexHeight, ArgumentCount = 13 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexHorizontal, ArgumentCount = 9 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexVertical, ArgumentCount = 11 }
		};

		private readonly byte[] data;

		/// <summary>
		/// Cached result of GetOutlines; null until the first call or after ClearOutlines.
		/// </summary>
		private CharStringCommand[] outlines;

		private readonly int glyphId;

		/// <summary>
		/// The bounds stay 0 until GetOutlines produces a non-empty outline, because ComputeBounds
		/// is skipped for empty results.
		/// </summary>
		private float minX;

		private float minY;

		private float maxX;

		private float maxY;

		public byte[] Data => data;

		public float MinX
		{
			get
			{
				return minX;
			}
			private set
			{
				minX = value;
			}
		}

		public float MinY
		{
			get
			{
				return minY;
			}
			private set
			{
				minY = value;
			}
		}

		public float MaxX
		{
			get
			{
				return maxX;
			}
			private set
			{
				maxX = value;
			}
		}

		public float MaxY
		{
			get
			{
				return maxY;
			}
			private set
			{
				maxY = value;
			}
		}

		internal CffCharString(byte[] program, int glyphIndex)
		{
			data = program;
			glyphId = glyphIndex;
		}

		/// <summary>
		/// Double-checked locking on the font instance. The second read inside the lock stops two
		/// threads from both interpreting the same glyph, and the array is published only after its
		/// bounds are set.
		/// </summary>
		internal CharStringCommand[] GetOutlines(CffFont font)
		{
			CharStringCommand[] array = this.outlines;
			if (array == null)
			{
				lock (font)
				{
					array = this.outlines;
					if (array == null)
					{
						CharStringContext context = new CharStringContext(font, glyphId);
						Execute(context);
						array = context.commands.ToArray();
						if (array.Length > 0)
						{
							ComputeBounds(array);
						}

						this.outlines = array;
					}
				}
			}

			return array;
		}

		/// <summary>
		/// The next GetOutlines call interprets again. The bounds keep their old values until then.
		/// </summary>
		internal void ClearOutlines(CffFont font)
		{
			if (outlines != null)
			{
				lock (font)
				{
					outlines = null;
				}
			}
		}

		/// <summary>
		/// Bounds take only each command's EndX/EndY; control points passed to AddCurve play no
		/// part. The first command seeds min and max.
		/// </summary>
		private void ComputeBounds(CharStringCommand[] commands)
		{
			CharStringCommand command = commands[0];
			float num = command.EndX;
			float num2 = command.EndY;
			float num3 = num;
			float num4 = num2;
			for (int i = 1; i < commands.Length; i++)
			{
				command = commands[i];
				num = Math.Min(num, command.EndX);
				num3 = Math.Max(num3, command.EndX);
				num2 = Math.Min(num2, command.EndY);
				num4 = Math.Max(num4, command.EndY);
			}

			MinX = num;
			MaxX = num3;
			MinY = num2;
			MaxY = num4;
		}

		/// <summary>
		/// Pins the program bytes for pointer decoding. The depth test comes first, so an overly
		/// deep subroutine chain throws before any bytes are read.
		/// </summary>
		private void Execute(CharStringContext context)
		{
			if (context.depth > MaxSubrDepth)
			{
				FontValidator.ThrowSubroutinesTooDeep(MaxSubrDepth);
			}

			int num = data.Length;
			fixed (byte* ptr = data)
			{
				Interpret(context, ptr, ptr + num);
			}
		}

		/// <summary>
		/// Operand bytes push onto the shared stack and operator bytes dispatch on it. The loop
		/// ends when the pointer reaches the end of this program, which is also how a subroutine
		/// returns to its caller.
		/// </summary>
		private void Interpret(CharStringContext context, byte* p, byte* end)
		{
			CharStringArgumentStack stack = context.stack;
			while (p < end)
			{
				int num = *p;
				CharStringOperatorInfo info = null;
				// An escape operator takes two bytes. Unknown second bytes leave info null, which
				// clears the stack below.
				if (num == 12)
				{
					num = p[1];
					if (num >= 34 && num < 38)
					{
						info = escapedOperators[num - 34];
					}

					p += 2;
				}
				else
				{
					// Byte 28 is followed by a signed 16-bit big-endian integer, 3 bytes in all.
					if (num == 28)
					{
						stack.Push(new CffIntegerOperand(BigEndian.ReadBe16SignedAsInt32(p + 1)));
						p += 3;
						continue;
					}

					// Codes 0 to 31, other than 28, are operators, including the subroutine calls
					// at 10 and 29.
					if (num < 32)
					{
						info = operators[num];
						p++;
					}
					else
					{
						// Single-byte integers: byte 32 gives -107, 139 gives 0 and 246 gives 107.
						if (num < 247)
						{
							stack.Push(new CffIntegerOperand(num - 139));
							p++;
							continue;
						}

						// Two-byte positives: bytes 247,0 give 108, and 250,255 give 3*256+255+108
						// = 1131.
						if (num < 251)
						{
							stack.Push(new CffIntegerOperand((num - 247) * 256 + p[1] + 108));
							p += 2;
							continue;
						}

						// Two-byte negatives: bytes 251,0 give -108, and 254,255 give -1131.
						if (num < 255)
						{
							stack.Push(new CffIntegerOperand(-(num - 251) * 256 - p[1] - 108));
							p += 2;
							continue;
						}

						// Byte 255 is followed by a 16.16 fixed-point value, 5 bytes in all.
						stack.Push(new CffRealOperand(BigEndian.ReadFixed16Dot16(p + 1)));
						p += 5;
						continue;
					}
				}

				// Unrecognized operators discard all pending operands.
				if (info == null)
				{
					stack.Clear();
					continue;
				}

				// Enforces the minimum operand count from the table before any operands are
				// consumed.
				if (stack.Count < info.ArgumentCount)
				{
					FontValidator.ThrowCharStringOperandCount(info.Operator, info.ArgumentCount, stack.Count);
				}

				float x;
				float y;
				float x1;
				float y1;
				float x2;
				float y2;
				float startX;
				float startY;
				bool started;
				switch (info.Operator)
				{
					case CharStringOperator.HStem:
					case CharStringOperator.VStem:
					case CharStringOperator.VStemHM:
					case CharStringOperator.HStemHM:
						// Each operand pair counts as one stem hint; an odd leftover operand is
						// ignored by the shift. The count is needed later to size hint masks.
						context.hintCount += stack.Count >> 1;
						stack.Clear();
						break;
					case CharStringOperator.HintMask:
					case CharStringOperator.CntrMask:
						// Operands still pending before a mask count as extra stem pairs. The mask
						// then occupies one bit per hint, rounded up to bytes: 5 hints skip
						// (5+7)>>3 = 1 byte, and 9 hints skip 2.
						context.hintCount += stack.Count >> 1;
						p += (context.hintCount + 7 >> 3);
						stack.Clear();
						break;
					// Code 21: the top of the stack is the Y delta and the value below it the X
					// delta. Anything deeper is discarded.
					case CharStringOperator.RMoveToX:
						context.currentY += stack.PopFloat();
						context.currentX += stack.PopFloat();
						context.AddMoveTo();
						stack.Clear();
						break;
					// Code 4 moves only vertically, using the top operand.
					case CharStringOperator.RMoveTo:
						context.currentY += stack.PopFloat();
						context.AddMoveTo();
						stack.Clear();
						break;
					// Code 22 moves only horizontally, using the top operand.
					case CharStringOperator.VMoveTo:
						context.currentX += stack.PopFloat();
						context.AddMoveTo();
						stack.Clear();
						break;
					// Operands are consumed from the bottom in X,Y pairs, one line per pair, with
					// positions accumulating relative to the previous point.
					case CharStringOperator.RLineTo:
						while (stack.Count > 0)
						{
							context.currentX += stack.TakeBottom();
							context.currentY += stack.TakeBottom();
							context.AddLineTo();
						}

						break;
					// Code 6 alternates axes. With an odd count the first value is a lone
					// horizontal step, followed by vertical/horizontal pairs; with an even count
					// it runs horizontal/vertical pairs from the start.
					case CharStringOperator.HLineTo:
						if ((stack.Count & 1) != 0)
						{
							context.currentX += stack.TakeBottom();
							context.AddLineTo();
							while (stack.Count > 0)
							{
								context.currentY += stack.TakeBottom();
								context.AddLineTo();
								context.currentX += stack.TakeBottom();
								context.AddLineTo();
							}
						}
						else
						{
							while (stack.Count > 0)
							{
								context.currentX += stack.TakeBottom();
								context.AddLineTo();
								context.currentY += stack.TakeBottom();
								context.AddLineTo();
							}
						}

						break;
					// Code 7 mirrors code 6 but starts on the vertical axis.
					case CharStringOperator.VLineTo:
						if ((stack.Count & 1) != 0)
						{
							context.currentY += stack.TakeBottom();
							context.AddLineTo();
							while (stack.Count > 0)
							{
								context.currentX += stack.TakeBottom();
								context.AddLineTo();
								context.currentY += stack.TakeBottom();
								context.AddLineTo();
							}
						}
						else
						{
							while (stack.Count > 0)
							{
								context.currentY += stack.TakeBottom();
								context.AddLineTo();
								context.currentX += stack.TakeBottom();
								context.AddLineTo();
							}
						}

						break;
					case CharStringOperator.CallSubr:
					case CharStringOperator.CallGlobalSubr:
					{
						// Code 10 indexes the local subroutines of the glyph's font DICT and code
						// 29 the global ones. A missing INDEX throws.
						CffCharString[] array = ((info.Operator == CharStringOperator.CallSubr) ? context.localSubrs : context.globalSubrs);
						if (array == null)
						{
							FontValidator.ThrowNoSubroutines();
						}

						int num2 = array.Length;
						// The operand is biased by the INDEX size: fewer than 1240 entries use
						// 107, up to 33899 use 1131, and larger ones use 32768. With 500
						// subroutines, operand -107 selects index 0 and 392 selects 499.
						int num3 = ((num2 < 1240) ? 107 : ((num2 >= 33900) ? 32768 : 1131));
						int num4 = stack.PopInt() + num3;
						if (num4 < 0 || num4 >= num2)
						{
							FontValidator.ThrowSubroutineOutOfRange();
						}

						// Depth counts only active nested calls, so sibling calls at the same
						// level never accumulate toward the limit.
						context.depth++;
						array[num4].Execute(context);
						context.depth--;
						break;
					}
					// Six operands per curve: two control-point deltas and an end delta, each
					// relative to the previous point, so x and y accumulate through the whole run.
					case CharStringOperator.RRCurveTo:
						x = context.currentX;
						y = context.currentY;
						while (stack.Count > 0)
						{
							x1 = x += stack.TakeBottom();
							y1 = y += stack.TakeBottom();
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							context.currentX = x += stack.TakeBottom();
							context.currentY = y += stack.TakeBottom();
							context.AddCurve(x1, y1, x2, y2);
						}

						break;
					// Code 24 draws six-operand curves while more than two operands remain, then a
					// line with the final pair. For example, 8 operands give one curve followed by
					// one line.
					case CharStringOperator.VVCurveTo:
						x = context.currentX;
						y = context.currentY;
						while (stack.Count > 2)
						{
							x1 = x += stack.TakeBottom();
							y1 = y += stack.TakeBottom();
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							context.currentX = x += stack.TakeBottom();
							context.currentY = y += stack.TakeBottom();
							context.AddCurve(x1, y1, x2, y2);
						}

						context.currentX += stack.TakeBottom();
						context.currentY += stack.TakeBottom();
						context.AddLineTo();
						break;
					// Code 25 draws lines while more than six operands remain, then one curve from
					// the last six. For example, 8 operands give one line followed by one curve.
					case CharStringOperator.HHCurveTo:
						while (stack.Count > 6)
						{
							context.currentX += stack.TakeBottom();
							context.currentY += stack.TakeBottom();
							context.AddLineTo();
						}

						x = context.currentX;
						y = context.currentY;
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x + stack.TakeBottom();
						context.currentY = y + stack.TakeBottom();
						context.AddCurve(x1, y1, x2, y2);
						break;
					// Code 27 uses four operands per curve, with flat start and end tangents. An
					// odd count means the first value shifts the start point vertically before the
					// first curve.
					case CharStringOperator.HHCurveVariant:
						if ((stack.Count & 1) != 0)
						{
							context.currentY += stack.TakeBottom();
						}

						x = context.currentX;
						y = context.currentY;
						while (stack.Count > 0)
						{
							x1 = x += stack.TakeBottom();
							y1 = y;
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							context.currentX = x += stack.TakeBottom();
							context.currentY = y;
							context.AddCurve(x1, y1, x2, y2);
						}

						break;
					// Code 26 uses four operands per curve, with vertical start and end tangents.
					// An odd count means the first value shifts the start point horizontally
					// first.
					case CharStringOperator.HVCurveTo:
						if ((stack.Count & 1) != 0)
						{
							context.currentX += stack.TakeBottom();
						}

						x = context.currentX;
						y = context.currentY;
						while (stack.Count > 0)
						{
							x1 = x;
							y1 = y += stack.TakeBottom();
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							context.currentX = x;
							context.currentY = y += stack.TakeBottom();
							context.AddCurve(x1, y1, x2, y2);
						}

						break;
					// Code 31 alternates tangent directions, starting horizontal. The end of each
					// curve is held back until the next operands decide whether a trailing value
					// adjusts it.
					case CharStringOperator.HVCurveVariant:
						x = context.currentX;
						y = context.currentY;
						// Whether count/4 is odd picks the pattern. With 4 or 5 operands this
						// branch makes one curve, and a fifth value is added to the final X. With
						// 8 or 9 the else branch makes two curves, and a ninth value is added to
						// the final Y.
						if ((stack.Count >> 2 & 1) != 0)
						{
							x1 = x += stack.TakeBottom();
							y1 = y;
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							y += stack.TakeBottom();
							while (stack.Count >= 8)
							{
								context.currentX = x;
								context.currentY = y;
								context.AddCurve(x1, y1, x2, y2);
								x1 = x;
								y1 = y += stack.TakeBottom();
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								context.currentX = x += stack.TakeBottom();
								context.currentY = y;
								context.AddCurve(x1, y1, x2, y2);
								x1 = x += stack.TakeBottom();
								y1 = y;
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								y += stack.TakeBottom();
							}

							if (stack.Count > 0)
							{
								x += stack.TakeBottom();
							}

							context.currentX = x;
							context.currentY = y;
							context.AddCurve(x1, y1, x2, y2);
						}
						else
						{
							x1 = 0f;
							y1 = 0f;
							x2 = 0f;
							y2 = 0f;
							started = false;
							// Each iteration takes 8 operands: a horizontal-start curve that is
							// emitted at once, and a vertical-start curve whose end waits for the
							// next iteration or for the trailing value.
							while (stack.Count >= 8)
							{
								if (started)
								{
									context.currentX = x;
									context.currentY = y;
									context.AddCurve(x1, y1, x2, y2);
								}

								x1 = x += stack.TakeBottom();
								y1 = y;
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								context.currentX = x;
								context.currentY = y += stack.TakeBottom();
								context.AddCurve(x1, y1, x2, y2);
								x1 = x;
								y1 = y += stack.TakeBottom();
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								x += stack.TakeBottom();
								started = true;
							}

							if (stack.Count > 0)
							{
								y += stack.TakeBottom();
							}

							context.currentX = x;
							context.currentY = y;
							context.AddCurve(x1, y1, x2, y2);
						}

						stack.Clear();
						break;
					// Code 30 is the mirror of code 31, starting with a vertical tangent. A
					// trailing value lands on the final X in this branch and on the final Y in the
					// else branch.
					case CharStringOperator.VHCurveTo:
						x = context.currentX;
						y = context.currentY;
						if ((stack.Count >> 2 & 1) != 0)
						{
							x1 = x;
							y1 = y += stack.TakeBottom();
							x2 = x += stack.TakeBottom();
							y2 = y += stack.TakeBottom();
							x += stack.TakeBottom();
							while (stack.Count >= 8)
							{
								context.currentX = x;
								context.currentY = y;
								context.AddCurve(x1, y1, x2, y2);
								x1 = x += stack.TakeBottom();
								y1 = y;
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								context.currentX = x;
								context.currentY = y += stack.TakeBottom();
								context.AddCurve(x1, y1, x2, y2);
								x1 = x;
								y1 = y += stack.TakeBottom();
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								x += stack.TakeBottom();
							}

							if (stack.Count > 0)
							{
								y += stack.TakeBottom();
							}

							context.currentX = x;
							context.currentY = y;
							context.AddCurve(x1, y1, x2, y2);
						}
						else
						{
							x1 = 0f;
							y1 = 0f;
							x2 = 0f;
							y2 = 0f;
							started = false;
							while (stack.Count >= 8)
							{
								if (started)
								{
									context.currentX = x;
									context.currentY = y;
									context.AddCurve(x1, y1, x2, y2);
								}

								x1 = x;
								y1 = y += stack.TakeBottom();
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								context.currentX = x += stack.TakeBottom();
								context.currentY = y;
								context.AddCurve(x1, y1, x2, y2);
								x1 = x += stack.TakeBottom();
								y1 = y;
								x2 = x += stack.TakeBottom();
								y2 = y += stack.TakeBottom();
								y += stack.TakeBottom();
								started = true;
							}

							if (stack.Count > 0)
							{
								x += stack.TakeBottom();
							}

							context.currentX = x;
							context.currentY = y;
							context.AddCurve(x1, y1, x2, y2);
						}

						stack.Clear();
						break;
					// Escape 35: two full curves from twelve relative deltas. The thirteenth
					// operand is never read, and Clear drops it.
					case CharStringOperator.FlexHeight:
						x = context.currentX;
						y = context.currentY;
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = y += stack.TakeBottom();
						context.AddCurve(x1, y1, x2, y2);
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = y += stack.TakeBottom();
						context.AddCurve(x1, y1, x2, y2);
						stack.Clear();
						break;
					// Escape 34: the first curve rises by one Y delta. The second curve reuses
					// that height for its first control point and returns to the starting Y, so
					// only seven operands are needed.
					case CharStringOperator.FlexCurve:
						x = context.currentX;
						y = context.currentY;
						startY = y;
						x1 = x += stack.TakeBottom();
						y1 = y;
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = y;
						context.AddCurve(x1, y1, x2, y2);
						x1 = x += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = startY;
						context.AddCurve(x1, y, x2, startY);
						stack.Clear();
						break;
					// Escape 36: nine operands. The first curve carries two Y deltas, and the
					// second carries one before ending back at the starting Y.
					case CharStringOperator.FlexHorizontal:
						x = context.currentX;
						y = context.currentY;
						startY = y;
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = y;
						context.AddCurve(x1, y1, x2, y2);
						x1 = x += stack.TakeBottom();
						y1 = y;
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = startY;
						context.AddCurve(x1, y1, x2, y2);
						stack.Clear();
						break;
					// Escape 37: ten deltas define both curves, and the eleventh goes to the axis
					// that has moved further overall, while the other axis returns to its start.
					case CharStringOperator.FlexVertical:
						x = context.currentX;
						y = context.currentY;
						startX = x;
						startY = y;
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						context.currentX = x += stack.TakeBottom();
						context.currentY = y += stack.TakeBottom();
						context.AddCurve(x1, y1, x2, y2);
						x1 = x += stack.TakeBottom();
						y1 = y += stack.TakeBottom();
						x2 = x += stack.TakeBottom();
						y2 = y += stack.TakeBottom();
						// For example, if the first ten operands sum to dx 100 and dy 10, the last
						// operand is added to X and the end Y is reset to the starting Y.
						if (Math.Abs(x - startX) > Math.Abs(y - startY))
						{
							context.currentX = x += stack.TakeBottom();
							context.currentY = startY;
						}
						else
						{
							context.currentX = startX;
							context.currentY = y += stack.TakeBottom();
						}

						context.AddCurve(x1, y1, x2, y2);
						stack.Clear();
						break;
					// Code 15 pops an integer and stores it as the vsIndex that later code 16
					// operations use to look up their region count.
					case CharStringOperator.SetWidth:
						context.vsIndex = stack.Pop().IntValue;
						stack.Clear();
						break;
					// Code 16 pops a count n and discards n times the region count of the current
					// vsIndex operands, leaving the default values below them. With 3 regions and
					// stack [a b d1..d6 2], six deltas go and [a b] remains.
					case CharStringOperator.Endchar:
					{
						int regionCount = 0;
						if (context.vsIndexMap != null)
						{
							regionCount = context.vsIndexMap[context.vsIndex];
						}

						if (regionCount == 0)
						{
							FontValidator.ThrowNoVariationRegions();
						}

						int blendCount = stack.Pop().IntValue * regionCount;
						if (stack.Count < blendCount)
						{
							FontValidator.ThrowCharStringOperandCount(info.Operator, blendCount, stack.Count);
						}

						for (int i = 0; i < blendCount; i++)
						{
							stack.Pop();
						}

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// One font DICT with its private DICT and local subroutines. PrivateDictionary and LocalSubrs
	/// are null when the font DICT has no private DICT entry or its size is 0.
	/// </summary>
	public class CffFontDict
	{
		private readonly Dictionary<DictOperator, CffOperand[]> topDictionary;

		private readonly Dictionary<DictOperator, CffOperand[]> privateDictionary;

		private readonly CffCharString[] localSubrs;

		public Dictionary<DictOperator, CffOperand[]> TopDictionary => topDictionary;

		public Dictionary<DictOperator, CffOperand[]> PrivateDictionary => privateDictionary;

		public CffCharString[] LocalSubrs => localSubrs;

		internal CffFontDict(Dictionary<DictOperator, CffOperand[]> topDict, Dictionary<DictOperator, CffOperand[]> privateDict, CffCharString[] subrs)
		{
			topDictionary = topDict;
			privateDictionary = privateDict;
			localSubrs = subrs;
		}
	}

	/// <summary>
	/// Per-font-DICT write state used by WriteFontDicts.
	/// </summary>
	private class CffWriteSlot
	{
		/// <summary>
		/// Position of the 2-byte private DICT size placeholder inside the written font DICT.
		/// </summary>
		public int DataOffset;

		/// <summary>
		/// Position of the 4-byte private DICT offset placeholder, or -1 when the font DICT has no
		/// private DICT entry.
		/// </summary>
		public int SubrOffset;

		/// <summary>
		/// Whether the private DICT is emitted at all. It is true for every DICT without
		/// subsetting, and only for DICTs used by a kept glyph when subsetting.
		/// </summary>
		public bool HasPrivateDict;
	}

	/// <summary>
	/// Positions of the 4-byte offset placeholders in the written top DICT. WriteTopDict sets them
	/// to -1 first, and WriteTable skips each structure whose value is not positive.
	/// </summary>
	private class CffWriteContext
	{
		public CffWriteSlot[] slots;

		public int charStringOffset;

		public int varStoreOffset;

		public int fontDictOffset;

		public int fdSelectOffset;
	}

	/// <summary>
	/// ArgumentCount 0 means any number of operands is accepted.
	/// </summary>
	private class DictOperatorInfo
	{
		public DictOperator Operator;

		public int ArgumentCount;

		public DictOperatorInfo(DictOperator dictOperator, int argumentCount)
		{
			this.Operator = dictOperator;
			this.ArgumentCount = argumentCount;
		}
	}

	/// <summary>
	/// Indexed by one-byte DICT operator codes 0 to 24; null entries are codes ParseDict ignores.
	/// </summary>
	private static readonly DictOperatorInfo[] operatorInfos;

	/// <summary>
	/// Indexed by the byte that follows escape byte 12.
	/// </summary>
	private static readonly DictOperatorInfo[] escapedOperatorInfos;

	private static readonly int operatorCount;

	/// <summary>
	/// Exposed through DefaultOperands only; ParseDict does not fill missing entries from these
	/// values.
	/// </summary>
	private static readonly Dictionary<DictOperator, CffOperand[]> defaultOperands;

	/// <summary>
	/// Byte codes WriteOperator emits for each key; two-byte codes start with escape 12.
	/// </summary>
	private static readonly Dictionary<DictOperator, byte[]> operatorCodes;

	private readonly Dictionary<DictOperator, CffOperand[]> topDict;

	private readonly CffCharString[] globalSubrs;

	private readonly CffCharString[] charStrings;

	/// <summary>
	/// Raw copy of the variation store, written back unchanged by WriteTable.
	/// </summary>
	private readonly byte[] varStore;

	/// <summary>
	/// Region count per item-variation-data entry, indexed by vsindex. It is used by blend in DICTs
	/// and charstrings, and stays null without a variation store.
	/// </summary>
	private ushort[] regionCounts;

	private CffFontDict[] fontDicts;

	/// <summary>
	/// Font DICT index for each glyph ID; only read when there is more than one font DICT.
	/// </summary>
	private ushort[] fdSelect;

	/// <summary>
	/// Starts at 0.001 and is replaced by the first FontMatrix parsed. The top DICT is parsed
	/// first, so its matrix wins over any font DICT matrix.
	/// </summary>
	private float scale = 0.001f;

	private bool scaleRead;

	public float Scale => scale;

	public int GlyphCount => charStrings.Length;

	public CffCharString[] CharStrings => charStrings;

	public Dictionary<DictOperator, CffOperand[]> TopDict => topDict;

	public static Dictionary<DictOperator, CffOperand[]> DefaultOperands => defaultOperands;

	public CffCharString[] GlobalSubrs => globalSubrs;

	public CffCharString[] FirstLocalSubrs => fontDicts[0].LocalSubrs;

	public bool IsCidFont => fontDicts.Length > 1;

	public CffFontDict[] FontDicts => fontDicts;

	public ushort[] FdSelect => fdSelect;

	static CffFont()
	{
		operatorInfos = new DictOperatorInfo[25]
		{
			null,
			null,
			null,
			null,
			null,
			null,
			new DictOperatorInfo(DictOperator.BlueValues, 0),
			new DictOperatorInfo(DictOperator.OtherBlues, 0),
			new DictOperatorInfo(DictOperator.FamilyBlues, 0),
			new DictOperatorInfo(DictOperator.FamilyOtherBlues, 0),
			new DictOperatorInfo(DictOperator.StdHW, 1),
			new DictOperatorInfo(DictOperator.StdVW, 1),
			null,
			null,
			null,
			null,
			null,
			new DictOperatorInfo(DictOperator.CharStringINDEXOffset, 1),
			new DictOperatorInfo(DictOperator.PrivateDICTOffset, 2),
			new DictOperatorInfo(DictOperator.LocalSubrINDEXOffset, 1),
			null,
			null,
			new DictOperatorInfo(DictOperator.vsindex, 1),
			new DictOperatorInfo(DictOperator.blend, 1),
			new DictOperatorInfo(DictOperator.VariationStoreOffset, 1)
		};
		escapedOperatorInfos = new DictOperatorInfo[38]
		{
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			new DictOperatorInfo(DictOperator.FontMatrix, 6),
			null,
			new DictOperatorInfo(DictOperator.BlueScale, 1),
			new DictOperatorInfo(DictOperator.BlueShift, 1),
			new DictOperatorInfo(DictOperator.BlueFuzz, 1),
			new DictOperatorInfo(DictOperator.StemSnapH, 0),
			new DictOperatorInfo(DictOperator.StemSnapV, 0),
			null,
			null,
			null,
			new DictOperatorInfo(DictOperator.LanguageGroup, 1),
			new DictOperatorInfo(DictOperator.ExpansionFactor, 1),
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			null,
			new DictOperatorInfo(DictOperator.FontDICTINDEXOffset, 1),
			new DictOperatorInfo(DictOperator.FontDICTSelectOffset, 1)
		};
		// The number of enum names sets the length of the arrays ToOperandArray builds.
		operatorCount = Enum.GetNames(typeof(DictOperator)).Length;
		Dictionary<DictOperator, CffOperand[]> dictionary = new Dictionary<DictOperator, CffOperand[]>();
		dictionary.Add(DictOperator.FontMatrix, new CffOperand[6]
		{
			new CffRealOperand(0.001f),
			new CffIntegerOperand(0),
			new CffIntegerOperand(0),
			new CffRealOperand(0.001f),
			new CffIntegerOperand(0),
			new CffIntegerOperand(0)
		});
		dictionary.Add(DictOperator.BlueScale, new CffOperand[1]
		{
			new CffRealOperand(0.039625f)
		});
		dictionary.Add(DictOperator.BlueShift, new CffOperand[1]
		{
			new CffIntegerOperand(7)
		});
		dictionary.Add(DictOperator.BlueFuzz, new CffOperand[1]
		{
			new CffIntegerOperand(1)
		});
		dictionary.Add(DictOperator.LanguageGroup, new CffOperand[1]
		{
			new CffIntegerOperand(0)
		});
		dictionary.Add(DictOperator.ExpansionFactor, new CffOperand[1]
		{
			new CffRealOperand(0.06f)
		});
		dictionary.Add(DictOperator.vsindex, new CffOperand[1]
		{
			new CffIntegerOperand(0)
		});
		defaultOperands = dictionary;
		Dictionary<DictOperator, byte[]> dictionary2 = new Dictionary<DictOperator, byte[]>();
		dictionary2.Add(DictOperator.FontMatrix, new byte[2] { 12, 7 });
		dictionary2.Add(DictOperator.CharStringINDEXOffset, new byte[1] { 17 });
		dictionary2.Add(DictOperator.FontDICTINDEXOffset, new byte[2] { 12, 36 });
		dictionary2.Add(DictOperator.FontDICTSelectOffset, new byte[2] { 12, 37 });
		dictionary2.Add(DictOperator.VariationStoreOffset, new byte[1] { 24 });
		dictionary2.Add(DictOperator.PrivateDICTOffset, new byte[1] { 18 });
		dictionary2.Add(DictOperator.BlueValues, new byte[1] { 6 });
		dictionary2.Add(DictOperator.OtherBlues, new byte[1] { 7 });
		dictionary2.Add(DictOperator.FamilyBlues, new byte[1] { 8 });
		dictionary2.Add(DictOperator.FamilyOtherBlues, new byte[1] { 9 });
		dictionary2.Add(DictOperator.BlueScale, new byte[2] { 12, 9 });
		dictionary2.Add(DictOperator.BlueShift, new byte[2] { 12, 10 });
		dictionary2.Add(DictOperator.BlueFuzz, new byte[2] { 12, 11 });
		dictionary2.Add(DictOperator.StdHW, new byte[1] { 10 });
		dictionary2.Add(DictOperator.StdVW, new byte[1] { 11 });
		dictionary2.Add(DictOperator.StemSnapH, new byte[2] { 12, 12 });
		dictionary2.Add(DictOperator.StemSnapV, new byte[2] { 12, 13 });
		dictionary2.Add(DictOperator.LanguageGroup, new byte[2] { 12, 17 });
		dictionary2.Add(DictOperator.ExpansionFactor, new byte[2] { 12, 18 });
		dictionary2.Add(DictOperator.LocalSubrINDEXOffset, new byte[1] { 19 });
		dictionary2.Add(DictOperator.vsindex, new byte[1] { 22 });
		dictionary2.Add(DictOperator.blend, new byte[1] { 23 });
		operatorCodes = dictionary2;
	}

	internal CffFont(byte* tableData)
	{
		// Byte 2 of the header holds the header size, so the top DICT starts right after the
		// header.
		byte* ptr = tableData + tableData[2];
		// The top DICT length is a 2-byte big-endian value at header offset 3. The global
		// subroutine INDEX follows the top DICT directly.
		int num = BigEndian.ReadBe16AsInt32(tableData + 3);
		topDict = ParseDict(ptr, ptr + num);
		ptr += num;
		globalSubrs = ReadIndex(ptr);
		// Offsets stored in the top DICT are relative to the table start. The variation store is
		// read before the font DICTs so regionCounts is ready for blend in private DICTs.
		if (topDict.TryGetValue(DictOperator.VariationStoreOffset, out var value))
		{
			varStore = ReadVariationStore(tableData + value[0].IntValue);
		}

		if (topDict.TryGetValue(DictOperator.CharStringINDEXOffset, out value))
		{
			charStrings = ReadIndex(tableData + value[0].IntValue);
		}

		// A table without a CharString INDEX, or whose INDEX count is 0, is rejected here.
		if (charStrings == null)
		{
			FontValidator.ThrowNoCharStrings();
		}

		ReadFontDicts(tableData);
		if (fontDicts == null)
		{
			FontValidator.ThrowNoFontDicts();
		}

		// FDSelect is read only when there are several font DICTs; with one DICT every glyph uses
		// index 0.
		if (fontDicts.Length > 1)
		{
			ReadFdSelect(tableData);
		}
	}

	/// <summary>
	/// Appends the table at the writer's position and records its tag, offset and size in entries.
	/// When subsetGlyphs is given, glyphs outside it are written as empty entries, so glyph IDs
	/// keep their positions.
	/// </summary>
	internal void WriteTable(FontWriter writer, List<TableTagRecord> entries, HashSet<ushort> subsetGlyphs)
	{
		int start = writer.Position;
		TableTagRecord item = new TableTagRecord
		{
			Tag = TableTag.CFF2,
			Offset = start
		};
		CffCharString[] array = charStrings;
		int num = fontDicts.Length;
		CffWriteContext context = new CffWriteContext();
		CffWriteSlot[] array2 = (context.slots = new CffWriteSlot[num]);
		if (subsetGlyphs == null)
		{
			for (int i = 0; i < num; i++)
			{
				array2[i] = new CffWriteSlot
				{
					HasPrivateDict = true
				};
			}
		}
		else
		{
			for (int j = 0; j < num; j++)
			{
				array2[j] = new CffWriteSlot();
			}

			// For example, with 5 glyphs and subset {0,3}, entries 1, 2 and 4 stay null and
			// WriteIndex gives them zero length.
			int num2 = charStrings.Length;
			array = new CffCharString[num2];
			if (num == 1)
			{
				array2[0].HasPrivateDict = true;
				for (int k = 0; k < num2; k++)
				{
					if (subsetGlyphs.Contains((ushort)k))
					{
						array[k] = charStrings[k];
					}
				}
			}
			else
			{
				for (int l = 0; l < num2; l++)
				{
					if (subsetGlyphs.Contains((ushort)l))
					{
						array[l] = charStrings[l];
						// Marks the font DICT of each kept glyph so only those private DICTs and
						// local subroutines get written.
						array2[fdSelect[l]].HasPrivateDict = true;
					}
				}
			}
		}

		writer.WriteUInt24(131077);
		int end = writer.Position;
		// Reserves the 2-byte top DICT length. It is patched once WriteTopDict has finished and
		// the length, exp - end - 2, is known.
		writer.Position += 2;
		WriteTopDict(writer, context);
		int exp = writer.Position;
		writer.Position = end;
		writer.WriteUInt16FromInt(exp - end - 2);
		writer.Position = exp;
		// The global subroutines are written in full even when subsetting.
		WriteIndex(writer, globalSubrs);
		if (context.fdSelectOffset > 0)
		{
			WriteFdSelect(writer, context, start);
		}

		if (context.varStoreOffset > 0)
		{
			// Each section patches its top DICT placeholder with its own offset from the table
			// start, then continues writing at the end.
			int position = writer.Position;
			writer.Position = context.varStoreOffset;
			writer.WriteInt32(position - start);
			writer.Position = position;
			writer.WriteByteArray(varStore);
		}

		if (context.charStringOffset > 0)
		{
			int position2 = writer.Position;
			writer.Position = context.charStringOffset;
			writer.WriteInt32(position2 - start);
			writer.Position = position2;
			WriteIndex(writer, array);
		}

		if (context.fontDictOffset > 0)
		{
			WriteFontDicts(writer, context, start);
		}

		// The recorded size excludes the padding added afterwards.
		item.Size = writer.Position - start;
		entries.Add(item);
		writer.PadToWordBoundary();
	}

	/// <summary>
	/// Returns the store bytes together with their 2-byte length prefix, and fills regionCounts
	/// from each item-variation-data block. Sub-offsets are relative to the byte after the length
	/// prefix.
	/// </summary>
	private byte[] ReadVariationStore(byte* store)
	{
		int num = BigEndian.ReadBe16AsInt32(store);
		byte* ptr = store + 2;
		byte[] result = ByteArrayCopier.CopyFromPointer(store, num + 2);
		// The item-variation-data count sits 8 bytes into the store; its 32-bit offsets follow
		// from byte 10.
		int num2 = BigEndian.ReadBe16AsInt32(store + 8);
		store += 10;
		regionCounts = new ushort[num2];
		for (int i = 0; i < num2; i++)
		{
			int num3 = BigEndian.ReadBe32(store);
			// A zero offset leaves that vsindex with a region count of 0, which makes any blend
			// that uses it throw.
			if (num3 != 0)
			{
				byte* num4 = ptr + num3;
				// Reads the 2-byte value 4 bytes into the item-variation-data block as that
				// vsindex's region count.
				regionCounts[i] = BigEndian.ReadUShortBe(num4 + 4);
			}

			store += 4;
		}

		return result;
	}

	private void ReadFontDicts(byte* tableData)
	{
		// Leaving fontDicts null here makes the constructor throw.
		if (!topDict.TryGetValue(DictOperator.FontDICTINDEXOffset, out var value))
		{
			return;
		}

		byte* num = tableData + value[0].IntValue;
		int num2 = BigEndian.ReadBe32(num);
		if (num2 <= 0)
		{
			return;
		}

		CffFontDict[] array = (fontDicts = new CffFontDict[num2]);
		// ReadIndexOffsets moves num to the byte before the INDEX data, so num plus a 1-based
		// offset addresses the data.
		int[] array2 = ReadIndexOffsets(ref num, num2);
		for (int i = 0; i < num2; i++)
		{
			Dictionary<DictOperator, CffOperand[]> dictionary = ParseDict(num + array2[i], num + array2[i + 1]);
			Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]> tuple = ReadPrivateDict(tableData, dictionary);
			CffFontDict fontDict = ((tuple == null) ? new CffFontDict(dictionary, null, null) : new CffFontDict(dictionary, tuple.Item1, tuple.Item2));
			array[i] = fontDict;
		}
	}

	/// <summary>
	/// Writes the Font DICT INDEX. The DICT bodies are written first, behind room reserved for the
	/// largest header; the header is then written with the smallest offset size that fits, and the
	/// bodies are shifted back. Private DICTs are appended last and patched into each body.
	/// </summary>
	private void WriteFontDicts(FontWriter writer, CffWriteContext context, int tableStart)
	{
		CffWriteSlot[] array = context.slots;
		int position = writer.Position;
		writer.Position = context.fontDictOffset;
		writer.WriteInt32(position - tableStart);
		int num = fontDicts.Length;
		if (num == 0)
		{
			writer.Position = position;
			writer.WriteInt32(0);
			return;
		}

		int[] array2 = new int[num];
		// Worst-case header: a 4-byte count, 1 offSize byte and num+1 four-byte offsets, which is
		// 4*num+9 bytes. For 2 DICTs that is 17 bytes.
		int num2 = num * 4 + position + 9;
		writer.Position = num2;
		for (int i = 0; i < num; i++)
		{
			WriteFontDict(writer, array[i], fontDicts[i]);
			array2[i] = writer.Position;
		}

		writer.Position = position;
		writer.WriteInt32(num);
		int num3 = num2;
		// Total size of all DICT bodies; it picks the offset size. The first offset is always 1
		// and each later one is a body end plus 1.
		int num4 = array2[num - 1] - num2;
		if (num4 < 255)
		{
			// Actual header size with 1-byte offsets: 4+1+(num+1). For 2 DICTs that is 8, leaving
			// a gap of 9 bytes to close.
			num3 = num + position + 6;
			writer.WriteByte(1);
			writer.WriteByte(1);
			for (int j = 0; j < num; j++)
			{
				writer.WriteByteFromInt(array2[j] - num2 + 1);
			}
		}
		else if (num4 < 65535)
		{
			num3 = num * 2 + position + 7;
			writer.WriteByte(2);
			writer.WriteUInt16(1);
			for (int k = 0; k < num; k++)
			{
				writer.WriteUInt16FromInt(array2[k] - num2 + 1);
			}
		}
		else if (num4 < 16777215)
		{
			num3 = num * 3 + position + 8;
			writer.WriteByte(3);
			writer.WriteUInt24(1);
			for (int l = 0; l < num; l++)
			{
				writer.WriteUInt24(array2[l] - num2 + 1);
			}
		}
		else
		{
			writer.WriteByte(4);
			writer.WriteInt32(1);
			for (int m = 0; m < num; m++)
			{
				writer.WriteInt32(array2[m] - num2 + 1);
			}
		}

		// num5 is how far the bodies move back. The placeholder patches below subtract it, because
		// DataOffset and SubrOffset were recorded before the move.
		int num5 = num2 - num3;
		if (num5 > 0)
		{
			writer.MoveBytes(num3, num2);
		}

		// Private DICTs and their local subroutines go after everything written so far.
		writer.Position = writer.Length;
		for (int n = 0; n < num; n++)
		{
			CffFontDict fontDict = fontDicts[n];
			CffWriteSlot slot = array[n];
			if (slot.SubrOffset > 0)
			{
				int position2 = writer.Position;
				int c2 = 0;
				// A font DICT skipped by subsetting still has its placeholders patched, with size
				// 0 and the current position as its offset.
				if (slot.HasPrivateDict && fontDict.PrivateDictionary != null)
				{
					c2 = WritePrivateDict(writer, fontDict.PrivateDictionary, fontDict.LocalSubrs);
				}

				writer.Position = slot.DataOffset - num5;
				writer.WriteUInt16Truncated(c2);
				writer.Position = slot.SubrOffset - num5;
				writer.WriteInt32(position2 - tableStart);
				writer.Position = writer.Length;
			}
		}
	}

	/// <summary>
	/// Builds a font DICT index for every glyph from format 0 (one byte per glyph), format 3
	/// (ranges with 1-byte DICT indexes and 16-bit glyph starts) or format 4 (ranges with 16-bit
	/// indexes and 32-bit starts).
	/// </summary>
	private void ReadFdSelect(byte* tableData)
	{
		if (!topDict.TryGetValue(DictOperator.FontDICTSelectOffset, out var value))
		{
			return;
		}

		byte* ptr = tableData + value[0].IntValue;
		int num = *ptr;
		int num2 = charStrings.Length;
		ushort[] array = new ushort[num2];
		if (num == 0)
		{
			ptr++;
			for (int num5 = 0; num5 < num2; num5++)
			{
				array[num5] = ptr[num5];
			}
		}
		else if (num == 3)
		{
			// Format 3: the first range's start glyph is at byte 3. After skipping 5 bytes the
			// cursor sits on that range's DICT byte, and the next 2 bytes are the following
			// range's start, or the sentinel.
			int num7 = BigEndian.ReadBe16AsInt32(ptr + 3);
			int num6 = num7;
			ptr += 5;
			while (num7 < num2)
			{
				byte b2 = *ptr;
				num7 = BigEndian.ReadBe16AsInt32(ptr + 1);
				for (; num6 < num7; num6++)
				{
					array[num6] = b2;
				}

				ptr += 3;
			}
		}
		else if (num == 4)
		{
			// Format 4: the first start glyph is at byte 5. Each range is then a 2-byte DICT index
			// followed by the next 4-byte start.
			int num4 = BigEndian.ReadBe32(ptr + 5);
			int num3 = num4;
			ptr += 9;
			while (num4 < num2)
			{
				ushort num8 = BigEndian.ReadUShortBe(ptr);
				num4 = BigEndian.ReadBe32(ptr + 2);
				for (; num3 < num4; num3++)
				{
					array[num3] = num8;
				}

				ptr += 6;
			}
		}

		fdSelect = array;
	}

	/// <summary>
	/// Writes FDSelect and patches its top DICT offset. Format 4 is used above 256 font DICTs;
	/// otherwise format 3 is tried and replaced by format 0 when the ranges are not smaller.
	/// </summary>
	private void WriteFdSelect(FontWriter writer, CffWriteContext context, int tableStart)
	{
		int position = writer.Position;
		writer.Position = context.fdSelectOffset;
		writer.WriteInt32(position - tableStart);
		writer.Position = position;
		int num = fdSelect.Length;
		if (num == 0)
		{
			writer.WriteByte(0);
			return;
		}

		if (fontDicts.Length > 256)
		{
			writer.WriteByte(4);
			// Skips the 4-byte range count, which is patched once the ranges are counted. Every
			// change of DICT index starts a new range, and the glyph count ends the list.
			writer.Position += 4;
			int num2 = 1;
			ushort num3 = fdSelect[0];
			writer.WriteInt32(0);
			for (int i = 1; i < num; i++)
			{
				ushort num4 = fdSelect[i];
				if (num4 != num3)
				{
					writer.WriteUInt16(num3);
					writer.WriteInt32(i);
					num3 = num4;
					num2++;
				}
			}

			writer.WriteUInt16(num3);
			writer.WriteInt32(num);
			int position2 = writer.Position;
			writer.Position = position + 1;
			writer.WriteInt32(num2);
			writer.Position = position2;
			return;
		}

		writer.WriteByte(3);
		writer.Position += 2;
		ushort num5 = 1;
		byte b2 = (byte)fdSelect[0];
		writer.WriteUInt16(0);
		for (int j = 1; j < num; j++)
		{
			byte num6 = (byte)fdSelect[j];
			if (num6 != b2)
			{
				writer.WriteByte(b2);
				writer.WriteUInt16FromInt(j);
				b2 = num6;
				num5++;
			}
		}

		writer.WriteByte(b2);
		writer.WriteUInt16FromInt(num);
		int position3 = writer.Position;
		// Format 0 would take num+1 bytes. For 1000 glyphs all in DICT 0, format 3 takes 8 bytes
		// and is kept; for 4 glyphs with indexes 0,0,1,1, it takes 11 bytes against 5, so the code
		// rewrites the section as format 0.
		if (position3 - position <= num + 1)
		{
			writer.Position = position + 1;
			writer.WriteUInt16(num5);
			writer.Position = position3;
			return;
		}

		writer.Position = position;
		// Truncating the writer discards the format 3 bytes before format 0 is written in their
		// place.
		writer.Length = position;
		writer.WriteByte(0);
		for (int k = 0; k < num; k++)
		{
			writer.WriteByteFromInt(fdSelect[k]);
		}
	}

	/// <summary>
	/// The private DICT entry holds the size followed by the offset. A size of 0 yields null, like
	/// a missing entry. The local subroutine offset inside the private DICT is relative to the
	/// private DICT's start.
	/// </summary>
	private Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]> ReadPrivateDict(byte* tableData, Dictionary<DictOperator, CffOperand[]> fontDict)
	{
		if (!fontDict.TryGetValue(DictOperator.PrivateDICTOffset, out var value))
		{
			return null;
		}

		int m = value[0].IntValue;
		if (m == 0)
		{
			return null;
		}

		tableData += value[1].IntValue;
		Dictionary<DictOperator, CffOperand[]> item = ParseDict(tableData, tableData + m);
		CffCharString[] item2 = null;
		if (item.TryGetValue(DictOperator.LocalSubrINDEXOffset, out value))
		{
			item2 = ReadIndex(tableData + value[0].IntValue);
		}

		return new Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]>(item, item2);
	}

	/// <summary>
	/// Reads a 32-bit-count INDEX into CffCharString objects holding copied bytes, or returns null
	/// for a count of 0. Zero-length entries stay null in the array.
	/// </summary>
	private CffCharString[] ReadIndex(byte* indexData)
	{
		int num = BigEndian.ReadBe32(indexData);
		if (num == 0)
		{
			return null;
		}

		CffCharString[] array = new CffCharString[num];
		int[] array2 = ReadIndexOffsets(ref indexData, num);
		int num2 = array2[0];
		for (int i = 0; i < num; i++)
		{
			int num3 = num2;
			num2 = array2[i + 1];
			int num4 = num2 - num3;
			if (num4 > 0)
			{
				byte[] array3 = ByteArrayCopier.CopyFromPointer(indexData + num3, num4);
				array[i] = new CffCharString(array3, i);
			}
		}

		return array;
	}

	/// <summary>
	/// Writes a 32-bit-count INDEX. Null items become zero-length entries by repeating the previous
	/// offset, and offSize grows with the total data size. For lengths 3, null and 5, offSize is 1
	/// and the offsets are 1, 4, 4, 9.
	/// </summary>
	private static void WriteIndex(FontWriter writer, CffCharString[] items)
	{
		int num = ((items != null) ? items.Length : 0);
		writer.WriteInt32(num);
		if (num == 0)
		{
			return;
		}

		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			CffCharString charString = items[i];
			if (charString != null)
			{
				num2 += charString.Data.Length;
			}
		}

		if (num2 < 255)
		{
			writer.WriteByte(1);
			num2 = 1;
			for (int j = 0; j < num; j++)
			{
				writer.WriteByteFromInt(num2);
				CffCharString charString2 = items[j];
				if (charString2 != null)
				{
					num2 += charString2.Data.Length;
				}
			}

			writer.WriteByteFromInt(num2);
		}
		else if (num2 < 65535)
		{
			writer.WriteByte(2);
			num2 = 1;
			for (int k = 0; k < num; k++)
			{
				writer.WriteUInt16FromInt(num2);
				CffCharString charString3 = items[k];
				if (charString3 != null)
				{
					num2 += charString3.Data.Length;
				}
			}

			writer.WriteUInt16FromInt(num2);
		}
		else if (num2 < 16777215)
		{
			writer.WriteByte(3);
			num2 = 1;
			for (int l = 0; l < num; l++)
			{
				writer.WriteUInt24(num2);
				CffCharString charString4 = items[l];
				if (charString4 != null)
				{
					num2 += charString4.Data.Length;
				}
			}

			writer.WriteUInt24(num2);
		}
		else
		{
			writer.WriteByte(4);
			num2 = 1;
			for (int m = 0; m < num; m++)
			{
				writer.WriteInt32(num2);
				CffCharString charString5 = items[m];
				if (charString5 != null)
				{
					num2 += charString5.Data.Length;
				}
			}

			writer.WriteInt32(num2);
		}

		for (int n = 0; n < num; n++)
		{
			CffCharString charString6 = items[n];
			if (charString6 != null)
			{
				writer.WriteByteArray(charString6.Data);
			}
		}
	}

	/// <summary>
	/// Reads count+1 offsets of the offSize given at byte 4, starting at byte 5. The cursor is left
	/// on the byte before the data, because offsets are 1-based.
	/// </summary>
	private static int[] ReadIndexOffsets(ref byte* cursor, int count)
	{
		byte* ptr = cursor;
		int num = ptr[4];
		count++;
		int[] array = new int[count];
		ptr += 5;
		switch (num)
		{
			case 1:
			{
				for (int k = 0; k < count; k++)
				{
					array[k] = ptr[k];
				}

				ptr += count;
				break;
			}
			case 2:
			{
				for (int j = 0; j < count; j++)
				{
					array[j] = BigEndian.ReadBe16AsInt32(ptr);
					ptr += 2;
				}

				break;
			}
			case 3:
			{
				for (int i = 0; i < count; i++)
				{
					array[i] = BigEndian.ReadBe24(ptr);
					ptr += 3;
				}

				break;
			}
			case 4:
			{
				for (int num2 = 0; num2 < count; num2++)
				{
					array[num2] = BigEndian.ReadBe32(ptr);
					ptr += 4;
				}

				break;
			}
		}

		cursor = ptr - 1;
		return array;
	}

	/// <summary>
	/// Returns the vsindex operand of a DICT, or 0 when the DICT is null or has no vsindex.
	/// </summary>
	private static int GetVsIndex(Dictionary<DictOperator, CffOperand[]> dict)
	{
		if (dict != null && dict.TryGetValue(DictOperator.vsindex, out var value))
		{
			return value[0].IntValue;
		}

		return 0;
	}

	/// <summary>
	/// Decodes DICT bytes into operand lists keyed by operator. Operands collect until an operator
	/// byte stores them and clears the list. Unknown operators just clear it. A repeated key other
	/// than vsindex throws, because Dictionary.Add rejects duplicates.
	/// </summary>
	private Dictionary<DictOperator, CffOperand[]> ParseDict(byte* start, byte* end)
	{
		Dictionary<DictOperator, CffOperand[]> dictionary = new Dictionary<DictOperator, CffOperand[]>();
		List<CffOperand> list = new List<CffOperand>();
		while (start < end)
		{
			int num = *start;
			// Operand bytes 32 to 246 give -107 to 107, as in charstrings.
			if (num >= 32 && num <= 246)
			{
				list.Add(new CffIntegerOperand(num - 139));
				start++;
				continue;
			}

			// Bytes below 26 are operators; 28, 29 and 30 fall through to the operand branches
			// below.
			if (num < 26)
			{
				DictOperatorInfo info = null;
				if (num == 12)
				{
					num = start[1];
					if (num < 38)
					{
						info = escapedOperatorInfos[num];
					}

					start += 2;
				}
				else
				{
					info = operatorInfos[num];
					start++;
				}

				if (info != null)
				{
					DictOperator a2 = info.Operator;
					if (list.Count < info.ArgumentCount)
					{
						FontValidator.ThrowDictOperandCount(info.Operator, info.ArgumentCount, list.Count);
					}
					else if (a2 == DictOperator.vsindex)
					{
						dictionary[a2] = list.ToArray();
					}
					else if (a2 == DictOperator.FontMatrix)
					{
						dictionary.Add(a2, list.ToArray());
						// Only the first FontMatrix sets scale, from the absolute value of its
						// fourth element. An integer there counts in thousandths, so 1 becomes
						// 0.001, while a real 0.002 stays 0.002.
						if (!scaleRead)
						{
							CffOperand iq = list[3];
							scale = Math.Abs(iq.FloatValue);
							if (iq.IsInteger)
							{
								scale *= 0.001f;
							}

							scaleRead = true;
						}
					}
					else if (a2 != DictOperator.blend)
					{
						dictionary.Add(a2, list.ToArray());
					}
					else
					{
						// The blend count uses the region count of the vsindex already parsed into
						// this DICT, or of index 0 when there is none.
						int regionCount = 0;
						if (regionCounts != null)
						{
							regionCount = regionCounts[GetVsIndex(dictionary)];
						}

						if (regionCount == 0)
						{
							FontValidator.ThrowNoVariationRegions();
						}

						int num2 = list.Count - 1;
						int num3 = list[num2].IntValue * regionCount + 1;
						if (list.Count < num3)
						{
							FontValidator.ThrowDictOperandCount(info.Operator, num3, list.Count);
						}

						// Removes the n*regionCount deltas and the count itself but keeps the n
						// defaults, and skips the list clear so the next operator receives them.
						// With 2 regions and [50, 3, -4, 1], the list becomes [50].
						list.RemoveRange(list.Count - num3, num3);
						continue;
					}
				}

				list.Clear();
				continue;
			}

			if (num >= 247 && num <= 250)
			{
				list.Add(new CffIntegerOperand((num - 247) * 256 + start[1] + 108));
				start += 2;
				continue;
			}

			if (num >= 251 && num <= 254)
			{
				list.Add(new CffIntegerOperand(-(num - 251) * 256 - start[1] - 108));
				start += 2;
				continue;
			}

			// Byte 30 starts a nibble-encoded real; ReadReal advances the cursor itself.
			if (num == 30)
			{
				list.Add(ReadReal(ref start));
				continue;
			}

			if (num == 28)
			{
				list.Add(new CffIntegerOperand(BigEndian.ReadBe16SignedAsInt32(start + 1)));
				start += 3;
				continue;
			}

			// Bytes not handled above, such as 255, are skipped one at a time.
			if (num != 29)
			{
				start++;
				continue;
			}

			// Byte 29 is followed by a 32-bit big-endian integer, 5 bytes in all.
			list.Add(new CffIntegerOperand(BigEndian.ReadBe32(start + 1)));
			start += 5;
		}

		return dictionary;
	}

	/// <summary>
	/// Parses nibbles after byte 30 until nibble 15: digits, 10 for the decimal point, 11 for a
	/// positive exponent, 12 for a negative exponent, and 14 for a leading minus. The encoded
	/// bytes, including the 30 prefix, are kept so WriteOperands can reproduce them exactly. Bytes
	/// 30, 0x2A, 0x5F read as 2.5.
	/// </summary>
	private static CffRealOperand ReadReal(ref byte* cursor)
	{
		double num = 0.0;
		double num2 = 0.1;
		int num3 = 0;
		int num4 = 0;
		byte* ptr = cursor + 1;
		// num5 tracks the phase: 0 before any digit, 1 in the integer part and 2 after the point
		// or exponent. num3 holds the exponent sign.
		int num5 = 0;
		int num6 = 0;
		int num7 = 0;
		bool flag = true;
		bool flag2 = false;
		do
		{
			// Each byte supplies two nibbles, high nibble first; the pointer advances only when a
			// new byte is loaded.
			if (flag)
			{
				num6 = *ptr;
				num7 = num6 >> 4;
				flag = false;
				ptr++;
			}
			else
			{
				num7 = num6 & 0xF;
				flag = true;
			}

			if (num7 <= 9)
			{
				if (num5 < 2)
				{
					num = num * 10.0 + (double)num7;
					num5 = 1;
				}
				else if (num3 == 0)
				{
					num += num2 * (double)num7;
					num2 *= 0.1;
				}
				else
				{
					num4 = num4 * 10 + num7;
				}
			}
			else if (num5 == 0 && num7 == 14)
			{
				flag2 = true;
				num5 = 1;
			}
			else if (num5 < 2 && num7 == 10)
			{
				num5 = 2;
			}
			else if (num3 == 0)
			{
				if (num7 == 11)
				{
					num3 = 1;
					num5 = 2;
				}
				else if (num7 == 12)
				{
					num3 = -1;
					num5 = 2;
				}
			}
		}
		while (num7 != 15);
		if (flag2)
		{
			num = 0.0 - num;
		}

		if (num3 != 0)
		{
			// For example, digits 1.2 with exponent nibble 11 and exponent digits 3 give 1.2 *
			// 10^3 = 1200.
			num *= Math.Pow(10.0, num4 * num3);
		}

		// After the loop, ptr is past the byte that held the terminating nibble, so the copy
		// covers the whole encoding.
		int num8 = (int)(ptr - cursor);
		byte[] array = ByteArrayCopier.CopyFromPointer(cursor, num8);
		cursor = ptr;
		return new CffEncodedRealOperand((float)num, array);
	}

	/// <summary>
	/// Writes top DICT entries in enum order. The four section offsets are written as fixed 5-byte
	/// placeholders and their positions recorded in context, so the DICT's length does not change
	/// when they are patched.
	/// </summary>
	private void WriteTopDict(FontWriter writer, CffWriteContext context)
	{
		CffOperand[][] operands = ToOperandArray(topDict);
		context.charStringOffset = -1;
		context.varStoreOffset = -1;
		context.fontDictOffset = -1;
		context.fdSelectOffset = -1;
		for (int i = 0; i < operands.Length; i++)
		{
			CffOperand[] array = operands[i];
			if (array == null)
			{
				continue;
			}

			DictOperator dictOperator = (DictOperator)i;
			switch (dictOperator)
			{
				case DictOperator.VariationStoreOffset:
					context.varStoreOffset = WriteInt32Placeholder(writer);
					WriteOperator(writer, dictOperator);
					continue;
				case DictOperator.CharStringINDEXOffset:
					context.charStringOffset = WriteInt32Placeholder(writer);
					WriteOperator(writer, dictOperator);
					continue;
				case DictOperator.FontDICTINDEXOffset:
					context.fontDictOffset = WriteInt32Placeholder(writer);
					WriteOperator(writer, dictOperator);
					continue;
				case DictOperator.FontDICTSelectOffset:
					// FDSelect is written only when there are several font DICTs, leaving
					// fdSelectOffset at -1 otherwise.
					if (fontDicts.Length <= 1)
					{
						continue;
					}

					context.fdSelectOffset = WriteInt32Placeholder(writer);
					WriteOperator(writer, dictOperator);
					continue;
			}

			WriteOperands(writer, array);
			WriteOperator(writer, dictOperator);
		}
	}

	/// <summary>
	/// Writes only the private DICT entry, as a 2-byte size and a 4-byte offset placeholder, and
	/// the FontMatrix. Other font DICT entries are not carried over.
	/// </summary>
	private void WriteFontDict(FontWriter writer, CffWriteSlot slot, CffFontDict fontDict)
	{
		slot.SubrOffset = -1;
		if (fontDict.TopDictionary.TryGetValue(DictOperator.PrivateDICTOffset, out var value))
		{
			slot.DataOffset = WriteInt16Placeholder(writer);
			slot.SubrOffset = WriteInt32Placeholder(writer);
			WriteOperator(writer, DictOperator.PrivateDICTOffset);
		}

		if (fontDict.TopDictionary.TryGetValue(DictOperator.FontMatrix, out value))
		{
			WriteOperands(writer, value);
			WriteOperator(writer, DictOperator.FontMatrix);
		}
	}

	/// <summary>
	/// Writes a private DICT and returns its size, excluding the local subroutines that follow it.
	/// The local subroutine offset is patched to that size, since the subroutines start right after
	/// the DICT.
	/// </summary>
	private int WritePrivateDict(FontWriter writer, Dictionary<DictOperator, CffOperand[]> privateDict, CffCharString[] subrs)
	{
		int position = writer.Position;
		CffOperand[][] array = ToOperandArray(privateDict);
		int num = -1;
		for (int i = 0; i < array.Length; i++)
		{
			CffOperand[] array2 = array[i];
			if (array2 != null)
			{
				DictOperator dictOperator = (DictOperator)i;
				if (dictOperator == DictOperator.LocalSubrINDEXOffset)
				{
					num = WriteInt16Placeholder(writer);
					WriteOperator(writer, dictOperator);
				}
				else
				{
					WriteOperands(writer, array2);
					WriteOperator(writer, dictOperator);
				}
			}
		}

		int position2 = writer.Position;
		// Only a DICT that had a local subroutine entry gets its subroutines written.
		if (num > 0)
		{
			writer.Position = num;
			writer.WriteUInt16Truncated(position2 - position);
			writer.Position = position2;
			WriteIndex(writer, subrs);
		}

		return position2 - position;
	}

	/// <summary>
	/// Builds an array indexed by enum value, with null for absent keys, so callers can write
	/// entries in a fixed order.
	/// </summary>
	private static CffOperand[][] ToOperandArray(Dictionary<DictOperator, CffOperand[]> dict)
	{
		CffOperand[][] array = new CffOperand[operatorCount][];
		for (int i = 0; i < operatorCount; i++)
		{
			if (dict.TryGetValue((DictOperator)i, out var value))
			{
				array[i] = value;
			}
		}

		return array;
	}

	/// <summary>
	/// Byte 28 with a 16-bit -1 keeps a fixed 3-byte width. The returned position is that of the
	/// two value bytes, which are later patched in place.
	/// </summary>
	private static int WriteInt16Placeholder(FontWriter writer)
	{
		writer.WriteByte(28);
		writer.WriteInt16(-1);
		return writer.Position - 2;
	}

	/// <summary>
	/// Byte 29 with a 32-bit -1 keeps a fixed 5-byte width. The returned position is that of the
	/// four value bytes.
	/// </summary>
	private static int WriteInt32Placeholder(FontWriter writer)
	{
		writer.WriteByte(29);
		writer.WriteInt32(-1);
		return writer.Position - 4;
	}

	private static void WriteOperands(FontWriter writer, CffOperand[] operands)
	{
		for (int i = 0; i < operands.Length; i++)
		{
			CffOperand iq = operands[i];
			// Reals are written back from their stored encoding. A real without one throws, since
			// no encoder exists here.
			CffRealOperand @is = iq as CffRealOperand;
			if (@is != null)
			{
				CffEncodedRealOperand it = @is as CffEncodedRealOperand;
				if (it == null)
				{
					FontValidator.ThrowDictOperandType();
				}

				writer.WriteByteArray(it.Encoded);
				continue;
			}

			int m = iq.IntValue;
			// Integers use the shortest form ParseDict decodes: -107..107 take one byte, 108..1131
			// and -1131..-108 take two, 16-bit values take three with byte 28, and the rest take
			// five with byte 29.
			if (m < 108 && m >= -107)
			{
				writer.WriteByteFromInt(m + 139);
				continue;
			}

			if (m < 1132 && m >= 108)
			{
				// For example, 500 becomes 392, giving lead byte 248. The parser reads it back as
				// (248-247)*256 + 136 + 108 = 500, so the second byte carries 136.
				m -= 108;
				writer.WriteByteFromInt((m >> 8) + 247);
				writer.WriteByteFromInt(m);
				continue;
			}

			if (m < -107 && m >= -1131)
			{
				// For example, -500 becomes 392, giving lead byte 252, which decodes as -(1*256) -
				// 136 - 108 = -500.
				m = -(m + 108);
				writer.WriteByteFromInt((m >> 8) + 251);
				writer.WriteByteFromInt(m);
				continue;
			}

			if (m < 32768 && m >= -32768)
			{
				writer.WriteByte(28);
				writer.WriteUInt16Truncated(m);
				continue;
			}

			writer.WriteByte(29);
			writer.WriteInt32(m);
		}
	}

	private static void WriteOperator(FontWriter writer, DictOperator dictOperator)
	{
		// A key missing from operatorCodes throws KeyNotFoundException here.
		byte[] array = operatorCodes[dictOperator];
		writer.WriteByte(array[0]);
		if (array.Length != 1)
		{
			writer.WriteByte(array[1]);
		}
	}
}
