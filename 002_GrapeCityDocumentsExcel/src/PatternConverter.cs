/*
 * Maps between the public Pattern fill enum and the internal PatternType2 enum in both directions.
 * Each of the 19 PatternType2 values handled in ToPattern has a matching case in FromPattern, so
 * those values come back unchanged after a round trip. Several pairs have different names, such as
 * DarkGrid with Checker and LightTrellis with CrissCross. Values without a case fall back to None
 * in both directions.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PatternConverter
	{
		public static Pattern ToPattern(PatternType2 patternType)
		{
			Pattern result;
			switch (patternType)
			{
			case PatternType2.None:
				result = Pattern.None;
				break;
			case PatternType2.Solid:
				result = Pattern.Solid;
				break;
			// The gray levels are renamed between the enums: MediumGray is Gray50, DarkGray is
			// Gray75 and LightGray is Gray25, while Gray125 and Gray0625 become Gray16 and Gray8
			// below.
			case PatternType2.MediumGray:
				result = Pattern.Gray50;
				break;
			case PatternType2.DarkGray:
				result = Pattern.Gray75;
				break;
			case PatternType2.LightGray:
				result = Pattern.Gray25;
				break;
			case PatternType2.DarkHorizontal:
				result = Pattern.Horizontal;
				break;
			case PatternType2.DarkVertical:
				result = Pattern.Vertical;
				break;
			case PatternType2.DarkDown:
				result = Pattern.Down;
				break;
			case PatternType2.DarkUp:
				result = Pattern.Up;
				break;
			case PatternType2.DarkGrid:
				result = Pattern.Checker;
				break;
			case PatternType2.DarkTrellis:
				result = Pattern.SemiGray75;
				break;
			case PatternType2.LightHorizontal:
				result = Pattern.LightHorizontal;
				break;
			case PatternType2.LightVertical:
				result = Pattern.LightVertical;
				break;
			case PatternType2.LightDown:
				result = Pattern.LightDown;
				break;
			case PatternType2.LightUp:
				result = Pattern.LightUp;
				break;
			case PatternType2.LightGrid:
				result = Pattern.Grid;
				break;
			case PatternType2.LightTrellis:
				result = Pattern.CrissCross;
				break;
			case PatternType2.Gray125:
				result = Pattern.Gray16;
				break;
			case PatternType2.Gray0625:
				result = Pattern.Gray8;
				break;
			// Any other PatternType2 value becomes None rather than raising an exception.
			default:
				result = Pattern.None;
				break;
			}
			return result;
		}

		public static PatternType2 FromPattern(Pattern pattern)
		{
			switch (pattern)
			{
			case Pattern.None:
				return PatternType2.None;
			// Automatic has no PatternType2 counterpart and is written as Solid, so ToPattern
			// later reads it back as Solid, not Automatic.
			case Pattern.Automatic:
				return PatternType2.Solid;
			case Pattern.Solid:
				return PatternType2.Solid;
			case Pattern.Gray50:
				return PatternType2.MediumGray;
			case Pattern.Gray75:
				return PatternType2.DarkGray;
			case Pattern.Gray25:
				return PatternType2.LightGray;
			case Pattern.Horizontal:
				return PatternType2.DarkHorizontal;
			case Pattern.Vertical:
				return PatternType2.DarkVertical;
			case Pattern.Down:
				return PatternType2.DarkDown;
			case Pattern.Up:
				return PatternType2.DarkUp;
			case Pattern.Checker:
				return PatternType2.DarkGrid;
			case Pattern.SemiGray75:
				return PatternType2.DarkTrellis;
			case Pattern.LightHorizontal:
				return PatternType2.LightHorizontal;
			case Pattern.LightVertical:
				return PatternType2.LightVertical;
			case Pattern.LightDown:
				return PatternType2.LightDown;
			case Pattern.LightUp:
				return PatternType2.LightUp;
			case Pattern.Grid:
				return PatternType2.LightGrid;
			case Pattern.CrissCross:
				return PatternType2.LightTrellis;
			case Pattern.Gray16:
				return PatternType2.Gray125;
			case Pattern.Gray8:
				return PatternType2.Gray0625;
			}
			// Reached for any Pattern without a case above; such a value maps to None.
			return PatternType2.None;
		}
	}
}
