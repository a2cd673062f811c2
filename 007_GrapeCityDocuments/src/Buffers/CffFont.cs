using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Buffers;

internal unsafe class CffFont : TagWriterBase
{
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

		internal class CharStringOperatorInfo
		{
			public CharStringOperator Operator;

			public int ArgumentCount;
		}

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

				vsIndex = CffFont.GetVsIndex(dict.PrivateDictionary);
				vsIndexMap = font.regionCounts;
				localSubrs = dict.LocalSubrs;
				globalSubrs = font.globalSubrs;
			}

			public void AddClosePath()
			{
				commands.Add(new MoveCommand(currentX, currentY));
			}

			public void AddHorizontalCurve()
			{
				commands.Add(new LineCommand(currentX, currentY));
			}

			public void AddCurve(float a, float b, float c, float d)
			{
				commands.Add(new CubicCurveCommand(a, b, c, d, currentX, currentY));
			}
		}

		private const int MaxSubrDepth = 10;

		private const int StackCapacity = 513;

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

		private static readonly CharStringOperatorInfo[] escapedOperators = new CharStringOperatorInfo[]
		{
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexCurve, ArgumentCount = 7 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexHeight, ArgumentCount = 13 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexHorizontal, ArgumentCount = 9 },
			new CharStringOperatorInfo { Operator = CharStringOperator.FlexVertical, ArgumentCount = 11 }
		};

		private readonly byte[] data;

		private CharStringCommand[] outlines;

		private readonly int glyphId;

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

		internal CffCharString(byte[] a, int b)
		{
			data = a;
			glyphId = b;
		}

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

		private void ComputeBounds(CharStringCommand[] a)
		{
			CharStringCommand command = a[0];
			float num = command.EndX;
			float num2 = command.EndY;
			float num3 = num;
			float num4 = num2;
			for (int i = 1; i < a.Length; i++)
			{
				command = a[i];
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

		private void Interpret(CharStringContext context, byte* p, byte* end)
		{
			CharStringArgumentStack stack = context.stack;
			while (p < end)
			{
				int num = *p;
				CharStringOperatorInfo info = null;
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
					if (num == 28)
					{
						stack.Push(new CffIntegerOperand(BigEndian.ReadBe16SignedAsInt32(p + 1)));
						p += 3;
						continue;
					}

					if (num < 32)
					{
						info = operators[num];
						p++;
					}
					else
					{
						if (num < 247)
						{
							stack.Push(new CffIntegerOperand(num - 139));
							p++;
							continue;
						}

						if (num < 251)
						{
							stack.Push(new CffIntegerOperand((num - 247) * 256 + p[1] + 108));
							p += 2;
							continue;
						}

						if (num < 255)
						{
							stack.Push(new CffIntegerOperand(-(num - 251) * 256 - p[1] - 108));
							p += 2;
							continue;
						}

						stack.Push(new CffRealOperand(BigEndian.ReadFixed16Dot16(p + 1)));
						p += 5;
						continue;
					}
				}

				if (info == null)
				{
					stack.Clear();
					continue;
				}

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
						context.hintCount += stack.Count >> 1;
						stack.Clear();
						break;
					case CharStringOperator.HintMask:
					case CharStringOperator.CntrMask:
						context.hintCount += stack.Count >> 1;
						p += (context.hintCount + 7 >> 3);
						stack.Clear();
						break;
					case CharStringOperator.RMoveToX:
						context.currentY += stack.PopFloat();
						context.currentX += stack.PopFloat();
						context.AddClosePath();
						stack.Clear();
						break;
					case CharStringOperator.RMoveTo:
						context.currentY += stack.PopFloat();
						context.AddClosePath();
						stack.Clear();
						break;
					case CharStringOperator.VMoveTo:
						context.currentX += stack.PopFloat();
						context.AddClosePath();
						stack.Clear();
						break;
					case CharStringOperator.RLineTo:
						while (stack.Count > 0)
						{
							context.currentX += stack.TakeBottom();
							context.currentY += stack.TakeBottom();
							context.AddHorizontalCurve();
						}

						break;
					case CharStringOperator.HLineTo:
						if ((stack.Count & 1) != 0)
						{
							context.currentX += stack.TakeBottom();
							context.AddHorizontalCurve();
							while (stack.Count > 0)
							{
								context.currentY += stack.TakeBottom();
								context.AddHorizontalCurve();
								context.currentX += stack.TakeBottom();
								context.AddHorizontalCurve();
							}
						}
						else
						{
							while (stack.Count > 0)
							{
								context.currentX += stack.TakeBottom();
								context.AddHorizontalCurve();
								context.currentY += stack.TakeBottom();
								context.AddHorizontalCurve();
							}
						}

						break;
					case CharStringOperator.VLineTo:
						if ((stack.Count & 1) != 0)
						{
							context.currentY += stack.TakeBottom();
							context.AddHorizontalCurve();
							while (stack.Count > 0)
							{
								context.currentX += stack.TakeBottom();
								context.AddHorizontalCurve();
								context.currentY += stack.TakeBottom();
								context.AddHorizontalCurve();
							}
						}
						else
						{
							while (stack.Count > 0)
							{
								context.currentY += stack.TakeBottom();
								context.AddHorizontalCurve();
								context.currentX += stack.TakeBottom();
								context.AddHorizontalCurve();
							}
						}

						break;
					case CharStringOperator.CallSubr:
					case CharStringOperator.CallGlobalSubr:
					{
						CffCharString[] array = ((info.Operator == CharStringOperator.CallSubr) ? context.localSubrs : context.globalSubrs);
						if (array == null)
						{
							FontValidator.ThrowNoSubroutines();
						}

						int num2 = array.Length;
						int num3 = ((num2 < 1240) ? 107 : ((num2 >= 33900) ? 32768 : 1131));
						int num4 = stack.PopInt() + num3;
						if (num4 < 0 || num4 >= num2)
						{
							FontValidator.ThrowSubroutineOutOfRange();
						}

						context.depth++;
						array[num4].Execute(context);
						context.depth--;
						break;
					}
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
						context.AddHorizontalCurve();
						break;
					case CharStringOperator.HHCurveTo:
						while (stack.Count > 6)
						{
							context.currentX += stack.TakeBottom();
							context.currentY += stack.TakeBottom();
							context.AddHorizontalCurve();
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
					case CharStringOperator.HVCurveVariant:
						x = context.currentX;
						y = context.currentY;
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
					case CharStringOperator.SetWidth:
						context.vsIndex = stack.Pop().IntValue;
						stack.Clear();
						break;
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

	public class CffFontDict
	{
		private readonly Dictionary<DictOperator, CffOperand[]> topDictionary;

		private readonly Dictionary<DictOperator, CffOperand[]> privateDictionary;

		private readonly CffCharString[] localSubrs;

		public Dictionary<DictOperator, CffOperand[]> TopDictionary => topDictionary;

		public Dictionary<DictOperator, CffOperand[]> PrivateDictionary => privateDictionary;

		public CffCharString[] LocalSubrs => localSubrs;

		internal CffFontDict(Dictionary<DictOperator, CffOperand[]> a, Dictionary<DictOperator, CffOperand[]> b, CffCharString[] c)
		{
			topDictionary = a;
			privateDictionary = b;
			localSubrs = c;
		}
	}

	private class CffWriteSlot
	{
		public int DataOffset;

		public int SubrOffset;

		public bool HasPrivateDict;
	}

	private class CffWriteContext
	{
		public CffWriteSlot[] slots;

		public int charStringOffset;

		public int varStoreOffset;

		public int fontDictOffset;

		public int fdSelectOffset;
	}

	private class DictOperatorInfo
	{
		public DictOperator Operator;

		public int ArgumentCount;

		public DictOperatorInfo(DictOperator a, int b)
		{
			this.Operator = a;
			this.ArgumentCount = b;
		}
	}

	private static readonly DictOperatorInfo[] operatorInfos;

	private static readonly DictOperatorInfo[] escapedOperatorInfos;

	private static readonly int operatorCount;

	private static readonly Dictionary<DictOperator, CffOperand[]> defaultOperands;

	private static readonly Dictionary<DictOperator, byte[]> operatorCodes;

	private readonly Dictionary<DictOperator, CffOperand[]> topDict;

	private readonly CffCharString[] globalSubrs;

	private readonly CffCharString[] charStrings;

	private readonly byte[] varStore;

	private ushort[] regionCounts;

	private CffFontDict[] fontDicts;

	private ushort[] fdSelect;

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

	internal CffFont(byte* a)
	{
		byte* ptr = a + a[2];
		int num = BigEndian.ReadBe16AsInt32(a + 3);
		topDict = ParseDict(ptr, ptr + num);
		ptr += num;
		globalSubrs = ReadIndex(ptr);
		if (topDict.TryGetValue(DictOperator.VariationStoreOffset, out var value))
		{
			varStore = ReadVariationStore(a + value[0].IntValue);
		}

		if (topDict.TryGetValue(DictOperator.CharStringINDEXOffset, out value))
		{
			charStrings = ReadIndex(a + value[0].IntValue);
		}

		if (charStrings == null)
		{
			FontValidator.ThrowNoCharStrings();
		}

		ReadFontDicts(a);
		if (fontDicts == null)
		{
			FontValidator.ThrowNoFontDicts();
		}

		if (fontDicts.Length > 1)
		{
			ReadFdSelect(a);
		}
	}

	internal void WriteTable(FontWriter a, List<TableTagRecord> b, HashSet<ushort> c)
	{
		int start = a.Position;
		TableTagRecord item = new TableTagRecord
		{
			Tag = TableTag.CFF2,
			Offset = start
		};
		CffCharString[] array = charStrings;
		int num = fontDicts.Length;
		CffWriteContext context = new CffWriteContext();
		CffWriteSlot[] array2 = (context.slots = new CffWriteSlot[num]);
		if (c == null)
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

			int num2 = charStrings.Length;
			array = new CffCharString[num2];
			if (num == 1)
			{
				array2[0].HasPrivateDict = true;
				for (int k = 0; k < num2; k++)
				{
					if (c.Contains((ushort)k))
					{
						array[k] = charStrings[k];
					}
				}
			}
			else
			{
				for (int l = 0; l < num2; l++)
				{
					if (c.Contains((ushort)l))
					{
						array[l] = charStrings[l];
						array2[fdSelect[l]].HasPrivateDict = true;
					}
				}
			}
		}

		a.WriteUInt24(131077);
		int end = a.Position;
		a.Position += 2;
		WriteTopDict(a, context);
		int exp = a.Position;
		a.Position = end;
		a.WriteUInt16FromInt(exp - end - 2);
		a.Position = exp;
		WriteIndex(a, globalSubrs);
		if (context.fdSelectOffset > 0)
		{
			WriteFdSelect(a, context, start);
		}

		if (context.varStoreOffset > 0)
		{
			int position = a.Position;
			a.Position = context.varStoreOffset;
			a.WriteInt32(position - start);
			a.Position = position;
			a.WriteByteArray(varStore);
		}

		if (context.charStringOffset > 0)
		{
			int position2 = a.Position;
			a.Position = context.charStringOffset;
			a.WriteInt32(position2 - start);
			a.Position = position2;
			WriteIndex(a, array);
		}

		if (context.fontDictOffset > 0)
		{
			WriteFontDicts(a, context, start);
		}

		item.Size = a.Position - start;
		b.Add(item);
		a.PadToWordBoundary();
	}

	private byte[] ReadVariationStore(byte* a)
	{
		int num = BigEndian.ReadBe16AsInt32(a);
		byte* ptr = a + 2;
		byte[] result = ByteArrayCopier.CopyFromPointer(a, num + 2);
		int num2 = BigEndian.ReadBe16AsInt32(a + 8);
		a += 10;
		regionCounts = new ushort[num2];
		for (int i = 0; i < num2; i++)
		{
			int num3 = BigEndian.ReadBe32(a);
			if (num3 != 0)
			{
				byte* num4 = ptr + num3;
				regionCounts[i] = BigEndian.ReadUShortBe(num4 + 4);
			}

			a += 4;
		}

		return result;
	}

	private void ReadFontDicts(byte* a)
	{
		if (!topDict.TryGetValue(DictOperator.FontDICTINDEXOffset, out var value))
		{
			return;
		}

		byte* num = a + value[0].IntValue;
		int num2 = BigEndian.ReadBe32(num);
		if (num2 <= 0)
		{
			return;
		}

		CffFontDict[] array = (fontDicts = new CffFontDict[num2]);
		int[] array2 = ReadIndexOffsets(ref num, num2);
		for (int i = 0; i < num2; i++)
		{
			Dictionary<DictOperator, CffOperand[]> dictionary = ParseDict(num + array2[i], num + array2[i + 1]);
			Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]> tuple = ReadPrivateDict(a, dictionary);
			CffFontDict fontDict = ((tuple == null) ? new CffFontDict(dictionary, null, null) : new CffFontDict(dictionary, tuple.Item1, tuple.Item2));
			array[i] = fontDict;
		}
	}

	private void WriteFontDicts(FontWriter a, CffWriteContext b, int c)
	{
		CffWriteSlot[] array = b.slots;
		int position = a.Position;
		a.Position = b.fontDictOffset;
		a.WriteInt32(position - c);
		int num = fontDicts.Length;
		if (num == 0)
		{
			a.Position = position;
			a.WriteInt32(0);
			return;
		}

		int[] array2 = new int[num];
		int num2 = num * 4 + position + 9;
		a.Position = num2;
		for (int i = 0; i < num; i++)
		{
			WriteFontDict(a, array[i], fontDicts[i]);
			array2[i] = a.Position;
		}

		a.Position = position;
		a.WriteInt32(num);
		int num3 = num2;
		int num4 = array2[num - 1] - num2;
		if (num4 < 255)
		{
			num3 = num + position + 6;
			a.WriteByte(1);
			a.WriteByte(1);
			for (int j = 0; j < num; j++)
			{
				a.WriteByteFromInt(array2[j] - num2 + 1);
			}
		}
		else if (num4 < 65535)
		{
			num3 = num * 2 + position + 7;
			a.WriteByte(2);
			a.WriteUInt16(1);
			for (int k = 0; k < num; k++)
			{
				a.WriteUInt16FromInt(array2[k] - num2 + 1);
			}
		}
		else if (num4 < 16777215)
		{
			num3 = num * 3 + position + 8;
			a.WriteByte(3);
			a.WriteUInt24(1);
			for (int l = 0; l < num; l++)
			{
				a.WriteUInt24(array2[l] - num2 + 1);
			}
		}
		else
		{
			a.WriteByte(4);
			a.WriteInt32(1);
			for (int m = 0; m < num; m++)
			{
				a.WriteInt32(array2[m] - num2 + 1);
			}
		}

		int num5 = num2 - num3;
		if (num5 > 0)
		{
			a.MoveBytes(num3, num2);
		}

		a.Position = a.Length;
		for (int n = 0; n < num; n++)
		{
			CffFontDict fontDict = fontDicts[n];
			CffWriteSlot slot = array[n];
			if (slot.SubrOffset > 0)
			{
				int position2 = a.Position;
				int c2 = 0;
				if (slot.HasPrivateDict && fontDict.PrivateDictionary != null)
				{
					c2 = WritePrivateDict(a, fontDict.PrivateDictionary, fontDict.LocalSubrs);
				}

				a.Position = slot.DataOffset - num5;
				a.WriteUInt16Truncated(c2);
				a.Position = slot.SubrOffset - num5;
				a.WriteInt32(position2 - c);
				a.Position = a.Length;
			}
		}
	}

	private void ReadFdSelect(byte* a)
	{
		if (!topDict.TryGetValue(DictOperator.FontDICTSelectOffset, out var value))
		{
			return;
		}

		byte* ptr = a + value[0].IntValue;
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

	private void WriteFdSelect(FontWriter a, CffWriteContext b, int c)
	{
		int position = a.Position;
		a.Position = b.fdSelectOffset;
		a.WriteInt32(position - c);
		a.Position = position;
		int num = fdSelect.Length;
		if (num == 0)
		{
			a.WriteByte(0);
			return;
		}

		if (fontDicts.Length > 256)
		{
			a.WriteByte(4);
			a.Position += 4;
			int num2 = 1;
			ushort num3 = fdSelect[0];
			a.WriteInt32(0);
			for (int i = 1; i < num; i++)
			{
				ushort num4 = fdSelect[i];
				if (num4 != num3)
				{
					a.WriteUInt16(num3);
					a.WriteInt32(i);
					num3 = num4;
					num2++;
				}
			}

			a.WriteUInt16(num3);
			a.WriteInt32(num);
			int position2 = a.Position;
			a.Position = position + 1;
			a.WriteInt32(num2);
			a.Position = position2;
			return;
		}

		a.WriteByte(3);
		a.Position += 2;
		ushort num5 = 1;
		byte b2 = (byte)fdSelect[0];
		a.WriteUInt16(0);
		for (int j = 1; j < num; j++)
		{
			byte num6 = (byte)fdSelect[j];
			if (num6 != b2)
			{
				a.WriteByte(b2);
				a.WriteUInt16FromInt(j);
				b2 = num6;
				num5++;
			}
		}

		a.WriteByte(b2);
		a.WriteUInt16FromInt(num);
		int position3 = a.Position;
		if (position3 - position <= num + 1)
		{
			a.Position = position + 1;
			a.WriteUInt16(num5);
			a.Position = position3;
			return;
		}

		a.Position = position;
		a.Length = position;
		a.WriteByte(0);
		for (int k = 0; k < num; k++)
		{
			a.WriteByteFromInt(fdSelect[k]);
		}
	}

	private Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]> ReadPrivateDict(byte* a, Dictionary<DictOperator, CffOperand[]> b)
	{
		if (!b.TryGetValue(DictOperator.PrivateDICTOffset, out var value))
		{
			return null;
		}

		int m = value[0].IntValue;
		if (m == 0)
		{
			return null;
		}

		a += value[1].IntValue;
		Dictionary<DictOperator, CffOperand[]> item = ParseDict(a, a + m);
		CffCharString[] item2 = null;
		if (item.TryGetValue(DictOperator.LocalSubrINDEXOffset, out value))
		{
			item2 = ReadIndex(a + value[0].IntValue);
		}

		return new Tuple<Dictionary<DictOperator, CffOperand[]>, CffCharString[]>(item, item2);
	}

	private CffCharString[] ReadIndex(byte* a)
	{
		int num = BigEndian.ReadBe32(a);
		if (num == 0)
		{
			return null;
		}

		CffCharString[] array = new CffCharString[num];
		int[] array2 = ReadIndexOffsets(ref a, num);
		int num2 = array2[0];
		for (int i = 0; i < num; i++)
		{
			int num3 = num2;
			num2 = array2[i + 1];
			int num4 = num2 - num3;
			if (num4 > 0)
			{
				byte[] array3 = ByteArrayCopier.CopyFromPointer(a + num3, num4);
				array[i] = new CffCharString(array3, i);
			}
		}

		return array;
	}

	private static void WriteIndex(FontWriter a, CffCharString[] b)
	{
		int num = ((b != null) ? b.Length : 0);
		a.WriteInt32(num);
		if (num == 0)
		{
			return;
		}

		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			CffCharString charString = b[i];
			if (charString != null)
			{
				num2 += charString.Data.Length;
			}
		}

		if (num2 < 255)
		{
			a.WriteByte(1);
			num2 = 1;
			for (int j = 0; j < num; j++)
			{
				a.WriteByteFromInt(num2);
				CffCharString charString2 = b[j];
				if (charString2 != null)
				{
					num2 += charString2.Data.Length;
				}
			}

			a.WriteByteFromInt(num2);
		}
		else if (num2 < 65535)
		{
			a.WriteByte(2);
			num2 = 1;
			for (int k = 0; k < num; k++)
			{
				a.WriteUInt16FromInt(num2);
				CffCharString charString3 = b[k];
				if (charString3 != null)
				{
					num2 += charString3.Data.Length;
				}
			}

			a.WriteUInt16FromInt(num2);
		}
		else if (num2 < 16777215)
		{
			a.WriteByte(3);
			num2 = 1;
			for (int l = 0; l < num; l++)
			{
				a.WriteUInt24(num2);
				CffCharString charString4 = b[l];
				if (charString4 != null)
				{
					num2 += charString4.Data.Length;
				}
			}

			a.WriteUInt24(num2);
		}
		else
		{
			a.WriteByte(4);
			num2 = 1;
			for (int m = 0; m < num; m++)
			{
				a.WriteInt32(num2);
				CffCharString charString5 = b[m];
				if (charString5 != null)
				{
					num2 += charString5.Data.Length;
				}
			}

			a.WriteInt32(num2);
		}

		for (int n = 0; n < num; n++)
		{
			CffCharString charString6 = b[n];
			if (charString6 != null)
			{
				a.WriteByteArray(charString6.Data);
			}
		}
	}

	private static int[] ReadIndexOffsets(ref byte* a, int b)
	{
		byte* ptr = a;
		int num = ptr[4];
		b++;
		int[] array = new int[b];
		ptr += 5;
		switch (num)
		{
			case 1:
			{
				for (int k = 0; k < b; k++)
				{
					array[k] = ptr[k];
				}

				ptr += b;
				break;
			}
			case 2:
			{
				for (int j = 0; j < b; j++)
				{
					array[j] = BigEndian.ReadBe16AsInt32(ptr);
					ptr += 2;
				}

				break;
			}
			case 3:
			{
				for (int i = 0; i < b; i++)
				{
					array[i] = BigEndian.ReadBe24(ptr);
					ptr += 3;
				}

				break;
			}
			case 4:
			{
				for (int num2 = 0; num2 < b; num2++)
				{
					array[num2] = BigEndian.ReadBe32(ptr);
					ptr += 4;
				}

				break;
			}
		}

		a = ptr - 1;
		return array;
	}

	private static int GetVsIndex(Dictionary<DictOperator, CffOperand[]> a)
	{
		if (a != null && a.TryGetValue(DictOperator.vsindex, out var value))
		{
			return value[0].IntValue;
		}

		return 0;
	}

	private Dictionary<DictOperator, CffOperand[]> ParseDict(byte* a, byte* b)
	{
		Dictionary<DictOperator, CffOperand[]> dictionary = new Dictionary<DictOperator, CffOperand[]>();
		List<CffOperand> list = new List<CffOperand>();
		while (a < b)
		{
			int num = *a;
			if (num >= 32 && num <= 246)
			{
				list.Add(new CffIntegerOperand(num - 139));
				a++;
				continue;
			}

			if (num < 26)
			{
				DictOperatorInfo info = null;
				if (num == 12)
				{
					num = a[1];
					if (num < 38)
					{
						info = escapedOperatorInfos[num];
					}

					a += 2;
				}
				else
				{
					info = operatorInfos[num];
					a++;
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

						list.RemoveRange(list.Count - num3, num3);
						continue;
					}
				}

				list.Clear();
				continue;
			}

			if (num >= 247 && num <= 250)
			{
				list.Add(new CffIntegerOperand((num - 247) * 256 + a[1] + 108));
				a += 2;
				continue;
			}

			if (num >= 251 && num <= 254)
			{
				list.Add(new CffIntegerOperand(-(num - 251) * 256 - a[1] - 108));
				a += 2;
				continue;
			}

			if (num == 30)
			{
				list.Add(ReadReal(ref a));
				continue;
			}

			if (num == 28)
			{
				list.Add(new CffIntegerOperand(BigEndian.ReadBe16SignedAsInt32(a + 1)));
				a += 3;
				continue;
			}

			if (num != 29)
			{
				a++;
				continue;
			}

			list.Add(new CffIntegerOperand(BigEndian.ReadBe32(a + 1)));
			a += 5;
		}

		return dictionary;
	}

	private static CffRealOperand ReadReal(ref byte* a)
	{
		double num = 0.0;
		double num2 = 0.1;
		int num3 = 0;
		int num4 = 0;
		byte* ptr = a + 1;
		int num5 = 0;
		int num6 = 0;
		int num7 = 0;
		bool flag = true;
		bool flag2 = false;
		do
		{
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
			num *= Math.Pow(10.0, num4 * num3);
		}

		int num8 = (int)(ptr - a);
		byte[] array = ByteArrayCopier.CopyFromPointer(a, num8);
		a = ptr;
		return new CffEncodedRealOperand((float)num, array);
	}

	private void WriteTopDict(FontWriter a, CffWriteContext b)
	{
		CffOperand[][] operands = ToOperandArray(topDict);
		b.charStringOffset = -1;
		b.varStoreOffset = -1;
		b.fontDictOffset = -1;
		b.fdSelectOffset = -1;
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
					b.varStoreOffset = WriteInt32Placeholder(a);
					WriteOperator(a, dictOperator);
					continue;
				case DictOperator.CharStringINDEXOffset:
					b.charStringOffset = WriteInt32Placeholder(a);
					WriteOperator(a, dictOperator);
					continue;
				case DictOperator.FontDICTINDEXOffset:
					b.fontDictOffset = WriteInt32Placeholder(a);
					WriteOperator(a, dictOperator);
					continue;
				case DictOperator.FontDICTSelectOffset:
					if (fontDicts.Length <= 1)
					{
						continue;
					}

					b.fdSelectOffset = WriteInt32Placeholder(a);
					WriteOperator(a, dictOperator);
					continue;
			}

			WriteOperands(a, array);
			WriteOperator(a, dictOperator);
		}
	}

	private void WriteFontDict(FontWriter a, CffWriteSlot b, CffFontDict c)
	{
		b.SubrOffset = -1;
		if (c.TopDictionary.TryGetValue(DictOperator.PrivateDICTOffset, out var value))
		{
			b.DataOffset = WriteInt16Placeholder(a);
			b.SubrOffset = WriteInt32Placeholder(a);
			WriteOperator(a, DictOperator.PrivateDICTOffset);
		}

		if (c.TopDictionary.TryGetValue(DictOperator.FontMatrix, out value))
		{
			WriteOperands(a, value);
			WriteOperator(a, DictOperator.FontMatrix);
		}
	}

	private int WritePrivateDict(FontWriter a, Dictionary<DictOperator, CffOperand[]> b, CffCharString[] c)
	{
		int position = a.Position;
		CffOperand[][] array = ToOperandArray(b);
		int num = -1;
		for (int i = 0; i < array.Length; i++)
		{
			CffOperand[] array2 = array[i];
			if (array2 != null)
			{
				DictOperator dictOperator = (DictOperator)i;
				if (dictOperator == DictOperator.LocalSubrINDEXOffset)
				{
					num = WriteInt16Placeholder(a);
					WriteOperator(a, dictOperator);
				}
				else
				{
					WriteOperands(a, array2);
					WriteOperator(a, dictOperator);
				}
			}
		}

		int position2 = a.Position;
		if (num > 0)
		{
			a.Position = num;
			a.WriteUInt16Truncated(position2 - position);
			a.Position = position2;
			WriteIndex(a, c);
		}

		return position2 - position;
	}

	private static CffOperand[][] ToOperandArray(Dictionary<DictOperator, CffOperand[]> a)
	{
		CffOperand[][] array = new CffOperand[operatorCount][];
		for (int i = 0; i < operatorCount; i++)
		{
			if (a.TryGetValue((DictOperator)i, out var value))
			{
				array[i] = value;
			}
		}

		return array;
	}

	private static int WriteInt16Placeholder(FontWriter a)
	{
		a.WriteByte(28);
		a.WriteInt16(-1);
		return a.Position - 2;
	}

	private static int WriteInt32Placeholder(FontWriter a)
	{
		a.WriteByte(29);
		a.WriteInt32(-1);
		return a.Position - 4;
	}

	private static void WriteOperands(FontWriter a, CffOperand[] b)
	{
		for (int i = 0; i < b.Length; i++)
		{
			CffOperand iq = b[i];
			CffRealOperand @is = iq as CffRealOperand;
			if (@is != null)
			{
				CffEncodedRealOperand it = @is as CffEncodedRealOperand;
				if (it == null)
				{
					FontValidator.ThrowDictOperandType();
				}

				a.WriteByteArray(it.Encoded);
				continue;
			}

			int m = iq.IntValue;
			if (m < 108 && m >= -107)
			{
				a.WriteByteFromInt(m + 139);
				continue;
			}

			if (m < 1132 && m >= 108)
			{
				m -= 108;
				a.WriteByteFromInt((m >> 8) + 247);
				a.WriteByteFromInt(m);
				continue;
			}

			if (m < -107 && m >= -1131)
			{
				m = -(m + 108);
				a.WriteByteFromInt((m >> 8) + 251);
				a.WriteByteFromInt(m);
				continue;
			}

			if (m < 32768 && m >= -32768)
			{
				a.WriteByte(28);
				a.WriteUInt16Truncated(m);
				continue;
			}

			a.WriteByte(29);
			a.WriteInt32(m);
		}
	}

	private static void WriteOperator(FontWriter a, DictOperator b)
	{
		byte[] array = operatorCodes[b];
		a.WriteByte(array[0]);
		if (array.Length != 1)
		{
			a.WriteByte(array[1]);
		}
	}
}
