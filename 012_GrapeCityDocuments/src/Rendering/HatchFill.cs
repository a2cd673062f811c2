/*
 * Turns a document pattern fill into a hatched brush. The constructor converts the pattern's back
 * and fore colors and looks up a HatchStyle by the pattern type. Paint builds a brush from these,
 * tints both colors by the fill context, and fills the given path. The lookup table is built once,
 * in the static constructor.
 */
using System;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
	internal class HatchFill : Fill
	{
		/// <summary>
		/// Indexed by the integer value of PatternFillType, so the entries must stay in the enum's
		/// order. Its length is the number of names in the enum.
		/// </summary>
		private static readonly HatchStyle[] hatchStyles;

		private readonly Color backColor;

		private readonly Color foreColor;

		private readonly HatchStyle style;

		public override FillType FillType
		{
			get
			{
				return FillType.Pattern;
			}
		}

		/// <summary>
		/// A new brush is built on every call so that the tint from fillCtx is applied to both
		/// colors each time. The rect and elem arguments are not used.
		/// </summary>
		public override void Paint(GcGraphics graphics, IPath path, RectangleF rect, LayoutElement elem, ColorTint fillCtx)
		{
			HatchBrush hatchBrush = new HatchBrush(this.style)
			{
				BackColor = Fill.ApplyTint(this.backColor, fillCtx),
				ForeColor = Fill.ApplyTint(this.foreColor, fillCtx)
			};
			graphics.FillPath(path, hatchBrush, null, null);
		}

		public override bool IsSolid
		{
			get
			{
				return true;
			}
		}

		public override Color Color
		{
			get
			{
				return this.backColor;
			}
		}

		/// <summary>
		/// False only when both colors are fully transparent. For example, back alpha 0 with fore
		/// alpha 255 gives true.
		/// </summary>
		public override bool HasOpacity
		{
			get
			{
				if (this.backColor.A == 0)
				{
					return this.foreColor.A != 0;
				}
				return true;
			}
		}

		internal HatchFill(PatternFill pattern)
		{
			this.backColor = ModelConverter.ToDrawingColor(pattern.BackColor);
			this.foreColor = ModelConverter.ToDrawingColor(pattern.ForeColor);
			// The pattern type's value is used directly as an array index, so a value outside the
			// table throws.
			this.style = HatchFill.hatchStyles[(int)pattern.Type];
		}

		static HatchFill()
		{
			// Several pattern types map to the same hatch style, such as the entries at indices 22
			// and 37.
			int num = Enum.GetNames(typeof(PatternFillType)).Length;
			HatchStyle[] array = new HatchStyle[num];
			array[0] = (HatchStyle)12;
			array[1] = (HatchStyle)13;
			array[2] = (HatchStyle)14;
			array[3] = (HatchStyle)15;
			array[4] = (HatchStyle)16;
			array[5] = (HatchStyle)17;
			array[6] = (HatchStyle)18;
			array[7] = (HatchStyle)19;
			array[8] = (HatchStyle)20;
			array[9] = (HatchStyle)21;
			array[10] = (HatchStyle)22;
			array[11] = (HatchStyle)23;
			array[12] = (HatchStyle)59;
			array[13] = (HatchStyle)60;
			array[14] = (HatchStyle)38;
			array[15] = (HatchStyle)41;
			array[16] = (HatchStyle)6;
			array[17] = (HatchStyle)8;
			array[18] = (HatchStyle)42;
			array[19] = (HatchStyle)43;
			array[20] = (HatchStyle)0;
			array[21] = (HatchStyle)1;
			array[22] = (HatchStyle)31;
			array[23] = (HatchStyle)58;
			array[24] = (HatchStyle)57;
			array[25] = (HatchStyle)34;
			array[26] = (HatchStyle)39;
			array[27] = (HatchStyle)5;
			array[28] = (HatchStyle)7;
			array[29] = (HatchStyle)66;
			array[30] = (HatchStyle)67;
			array[31] = (HatchStyle)2;
			array[32] = (HatchStyle)52;
			array[33] = (HatchStyle)44;
			array[34] = (HatchStyle)53;
			array[35] = (HatchStyle)29;
			array[36] = (HatchStyle)55;
			array[37] = (HatchStyle)31;
			array[38] = (HatchStyle)25;
			array[39] = (HatchStyle)54;
			array[40] = (HatchStyle)30;
			array[41] = (HatchStyle)28;
			array[42] = (HatchStyle)10;
			array[43] = (HatchStyle)56;
			array[44] = (HatchStyle)44;
			array[45] = (HatchStyle)24;
			array[46] = (HatchStyle)50;
			array[47] = (HatchStyle)61;
			array[48] = (HatchStyle)65;
			array[49] = (HatchStyle)11;
			array[50] = (HatchStyle)51;
			array[51] = (HatchStyle)64;
			array[52] = (HatchStyle)62;
			array[53] = (HatchStyle)68;
			HatchFill.hatchStyles = array;
		}
	}
}
