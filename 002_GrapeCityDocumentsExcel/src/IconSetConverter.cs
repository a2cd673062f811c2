/*
 * Converts between the public icon and value-type enums and the internal icon-set specs and
 * value-object kinds used by conditional formats. Icons are mapped through a single table,
 * setIcons, where an entry's position plus one is the public IconType number. The two value-type
 * methods are inverse switches over the same nine kinds.
 */
namespace GrapeCity.Documents.Excel
{
	using System;

	internal static class IconSetConverter
	{
		/// <summary>
		/// Order matters: entry i corresponds to IconType value i + 1, so inserting or reordering
		/// entries shifts every public icon number. The 52 entries cover values 1 to 52.
		/// </summary>
		static readonly IconSetSpec[] setIcons =
		{
			IconSetItems.Icon3Arrows2, IconSetItems.Icon3Arrows1, IconSetItems.Icon3Arrows0,
			IconSetItems.Icon3ArrowsGray2, IconSetItems.Icon3ArrowsGray1, IconSetItems.Icon3ArrowsGray0,
			IconSetItems.Icon3Flags2, IconSetItems.Icon3Flags1, IconSetItems.Icon3Flags0,
			IconSetItems.Icon3TrafficLights12, IconSetItems.Icon3TrafficLights11, IconSetItems.Icon3TrafficLights10,
			IconSetItems.Icon4TrafficLights0,
			IconSetItems.Icon3TrafficLights22, IconSetItems.Icon3TrafficLights21, IconSetItems.Icon3TrafficLights20,
			IconSetItems.Icon3Signs1, IconSetItems.Icon3Signs0,
			IconSetItems.Icon3Symbols2, IconSetItems.Icon3Symbols1, IconSetItems.Icon3Symbols0,
			IconSetItems.Icon3Symbols22, IconSetItems.Icon3Symbols21, IconSetItems.Icon3Symbols20,
			IconSetItems.Icon4Arrows2, IconSetItems.Icon4Arrows1,
			IconSetItems.Icon4ArrowsGray2, IconSetItems.Icon4ArrowsGray1,
			IconSetItems.Icon4RedToBlack3, IconSetItems.Icon4RedToBlack2, IconSetItems.Icon4RedToBlack1, IconSetItems.Icon4RedToBlack0,
			IconSetItems.Icon5Quarters3, IconSetItems.Icon5Quarters2, IconSetItems.Icon5Quarters1, IconSetItems.Icon5Quarters0,
			IconSetItems.Icon5Rating0,
			IconSetItems.Icon4Rating0, IconSetItems.Icon4Rating1, IconSetItems.Icon4Rating2, IconSetItems.Icon4Rating3,
			IconSetItems.Icon3Stars2, IconSetItems.Icon3Stars1, IconSetItems.Icon3Stars0,
			IconSetItems.Icon3Triangles2, IconSetItems.Icon3Triangles1, IconSetItems.Icon3Triangles0,
			IconSetItems.Icon5Boxes4, IconSetItems.Icon5Boxes3, IconSetItems.Icon5Boxes2, IconSetItems.Icon5Boxes1, IconSetItems.Icon5Boxes0
		};

		/// <summary>
		/// Resolves the spec to its concrete icon through the catalog entry for its set and index,
		/// then searches the table linearly, and the first equal entry wins. For example, a match
		/// at position 0 gives IconType 1, and an icon not in the table gives NoCellIcon.
		/// </summary>
		public static IconType GetIconType(IconSetSpec icon)
		{
			var current = IconSetCatalog.GetItems(icon.Icon)[icon.IconIndex];
			for (int i = 0; i < setIcons.Length; i++)
			{
				if (setIcons[i].Equals(current))
					return (IconType)(i + 1);
			}
			return IconType.NoCellIcon;
		}

		public static IconSetSpec GetIconSpec(IconType iconType)
		{
			// NoCellIcon is handled before the arithmetic and yields a fresh spec with the no-icon
			// set at index 0.
			if (iconType == IconType.NoCellIcon)
			{
				return new IconSetSpec { IconIndex = 0, Icon = IconSetType2.IconNoIcons };
			}
			// An IconType whose numeric value is 3 gives index 2, which is Icon3Arrows0. Values
			// outside 1 to 52 throw.
			int index = (int)iconType - 1;
			if (index < 0 || index >= setIcons.Length)
				throw new ArgumentOutOfRangeException(nameof(iconType), iconType, "Invalid IconSetType value.");
			return setIcons[index];
		}

		/// <summary>
		/// Any unlisted value throws. ToPublicValueType performs the reverse mapping for the same
		/// nine kinds, so a round trip returns the original value.
		/// </summary>
		public static CfvoType ToInternalValueType(ConditionValueTypes valueType)
		{
			switch (valueType)
			{
				case ConditionValueTypes.None:
					return CfvoType.None;
				case ConditionValueTypes.Number:
					return CfvoType.Num;
				case ConditionValueTypes.LowestValue:
					return CfvoType.Min;
				case ConditionValueTypes.HighestValue:
					return CfvoType.Max;
				case ConditionValueTypes.Percent:
					return CfvoType.Percent;
				case ConditionValueTypes.Formula:
					return CfvoType.Formula;
				case ConditionValueTypes.Percentile:
					return CfvoType.Percentile;
				case ConditionValueTypes.AutomaticMin:
					return CfvoType.AutoMin;
				case ConditionValueTypes.AutomaticMax:
					return CfvoType.AutoMax;
				default:
					throw new ArgumentOutOfRangeException(nameof(valueType), valueType, "Invalid ConditionValueTypes value.");
			}
		}

		public static ConditionValueTypes ToPublicValueType(CfvoType objectType)
		{
			switch (objectType)
			{
				case CfvoType.AutoMax:
					return ConditionValueTypes.AutomaticMax;
				case CfvoType.AutoMin:
					return ConditionValueTypes.AutomaticMin;
				case CfvoType.Formula:
					return ConditionValueTypes.Formula;
				case CfvoType.Max:
					return ConditionValueTypes.HighestValue;
				case CfvoType.Min:
					return ConditionValueTypes.LowestValue;
				case CfvoType.None:
					return ConditionValueTypes.None;
				case CfvoType.Num:
					return ConditionValueTypes.Number;
				case CfvoType.Percent:
					return ConditionValueTypes.Percent;
				case CfvoType.Percentile:
					return ConditionValueTypes.Percentile;
				default:
					throw new ArgumentOutOfRangeException(nameof(objectType), objectType, "Invalid ConditionalFormatValueObjectType value.");
			}

		}
	}
}
