/*
 * Builds five named timeline table styles, four Light and one Dark, each as a TableStyleDefinition
 * with nine elements. For each element a method makes a CellFormat4, appends it to the shared
 * this.dxfCollection with AddExtraStyle, then stores ExtraStyleCount - 1 as the element's
 * DxfIndex. So the append must come first, and new entries must land at the end of the collection.
 * The Light builders differ only in the theme index that carries the style colour (6, 7, 8, 9);
 * Dark1 uses 4 and other tints for its blocks. Every call appends nine more formats, so building
 * the same style twice adds a second set of nine.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal partial class TimeSlicerStyleBuilder
    {
        /// <summary>
        /// Builds "TimeSlicerStyleLight3" and appends nine formats to this.dxfCollection, one per
        /// element, in this order: WholeTable, HeaderRow, TimelineSelectionLabel,
        /// TimelineTimeLevel, TimelinePeriodLabels1, TimelinePeriodLabels2,
        /// TimelineSelectedTimeBlock, TimelineUnselectedTimeBlock, TimelineSelectedTimeBlockSpace.
        /// Theme index 6 carries this style's own colour; index 1 feeds the shared font colours and
        /// index 0 the unselected blocks. The returned definition holds only positions in the
        /// collection, so it relies on those entries keeping their places.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight3()
        {
            // IsStriped true, IsBanded false and IsActive false are the same in all five builders
            // here; only Name and the element formats differ between them.
            TableStyleDefinition result = new TableStyleDefinition
            {
                IsStriped = true,
                IsBanded = false,
                IsActive = false,
                Name = "TimeSlicerStyleLight3"
            };

            // Sets the font colour from theme index 1 and a thin border on all four sides in theme
            // index 6. appliedFlags lists Font and Border, so those two parts, and not Fill, are
            // the ones marked as set. Each BorderEdge sets its own edge flags to All, and the
            // collection's edge mask ORs the four sides together.
            var wholeTable_dxf = new CellFormat4
            {
                Font = new FontInfo2 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color },
                Border = new BorderCollection
                {
                    left = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    top = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    right = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    bottom = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    edge = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };
            // Appending first and then reading ExtraStyleCount - 1 yields the position of the
            // format just added. Reversing these two steps would point the element at the previous
            // entry, or at -1 if the collection started empty. Example: with a count of 5 before
            // this call, the add makes it 6 and WholeTable gets index 5.
            this.dxfCollection.AddExtraStyle(wholeTable_dxf);
            // Every element is built with this.owner and true and gets its ElementType here. The
            // nine types used are distinct within one style, so each type maps to exactly one
            // format.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.WholeTable });

            // Makes the header row bold at size 11 in the theme index 1 colour. properties lists
            // Color and Bold, and appliedFlags marks only the Font part, so the header sets no
            // border or fill of its own.
            var headerRow_dxf = new CellFormat4
            {
                Font = new FontInfo2 { bold = true, size = 11.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color | FontProperties.Bold },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(headerRow_dxf);
            // With the same starting count of 5, this second add gives index 6; each later
            // add-then-read pair moves the index on by one.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.HeaderRow });

            // Uses size 10 and the style's own theme index 6 with a negative tint. It is the only
            // font in this style tied to index 6 rather than index 1.
            var timelineSelectionLabel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 10.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = -0.249977111117893, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineSelectionLabel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectionLabel });

            // The time-level format and both period-label formats are identical: size 9, theme
            // index 1, same positive tint. They are still three separate CellFormat4 objects, each
            // appended on its own, so each of the three elements points at its own entry.
            var timelineTimeLevel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineTimeLevel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineTimeLevel });

            var timelinePeriodLabels1_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels1_dxf);
            // TimelinePeriodLabels1 and TimelinePeriodLabels2 are separate element types with
            // separate indexes, so either label row can be restyled without touching the other.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels1 });

            var timelinePeriodLabels2_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels2_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels2 });

            // Makes the selected time block a linear gradient at 90 degrees with two stops in
            // theme index 6. The stop at position 0 has tint 0.599993896298105 and the one at
            // position 1 has tint 0. appliedFlags marks only Fill, so this element sets no font or
            // border.
            var timelineSelectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.599993896298105, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.0, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlock });

            // Both stops of the unselected-block gradient are theme index 0 at the same negative
            // tint, so its colour does not change from position 0 to 1 even though it is declared
            // as a gradient. This format is the same in all four Light builders.
            var timelineUnselectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineUnselectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineUnselectedTimeBlock });

            // Makes the space around the selected block a solid pattern fill whose background and
            // foreground are both theme index 6 at tint 0.399975585192419, with patternTemplate
            // set to FillParts.All. Like the two gradients, it marks only the Fill part as
            // applied.
            var timelineSelectedTimeBlockSpace_dxf = new CellFormat4
            {
                Fill = new PatternFill
                {
                    patternType = PatternType2.Solid,
                    backgroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    foregroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 6, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    patternTemplate = FillParts.All
                },
                appliedFlags = StyleParts.Fill
            };
            // This is the ninth and last append. With a starting count of 5, it lands at index 13
            // and leaves ExtraStyleCount at 14, where the next builder called would begin.
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlockSpace_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlockSpace });

            // This method does not store the definition anywhere itself; by the time it returns,
            // only the nine formats have been placed in shared state.
            return result;
        }

        /// <summary>
        /// Builds "TimeSlicerStyleLight4" with the same nine steps as Light3, swapping theme index
        /// 6 for 7 in the four places that carry the style colour: the border, the selection label,
        /// both selected-block gradient stops and the selected-block-space fill. The index 1 fonts
        /// and the index 0 unselected block are unchanged.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight4()
        {
            // Name is the only value in this initializer that differs from Light3's, and it is the
            // only value on the definition itself that tells the two apart.
            TableStyleDefinition result = new TableStyleDefinition
            {
                IsStriped = true,
                IsBanded = false,
                IsActive = false,
                Name = "TimeSlicerStyleLight4"
            };

            // The four BorderEdge objects are separate instances with identical settings, so
            // changing the border colour of this style means editing all four Value 7 entries.
            var wholeTable_dxf = new CellFormat4
            {
                Font = new FontInfo2 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color },
                Border = new BorderCollection
                {
                    left = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    top = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    right = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    bottom = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    edge = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };
            // The format list starts wherever the collection's count currently stands, not at
            // zero. Example: if Light3 was built first from an empty collection, it used indexes 0
            // to 8, and this WholeTable gets 9.
            this.dxfCollection.AddExtraStyle(wholeTable_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.WholeTable });

            // The header format matches Light3's field for field, yet it is passed to
            // AddExtraStyle again as a new object, so each style has its own header slot.
            var headerRow_dxf = new CellFormat4
            {
                Font = new FontInfo2 { bold = true, size = 11.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color | FontProperties.Bold },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(headerRow_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.HeaderRow });

            // Keeps Light3's size and negative tint for the selection label; only the theme index
            // moves to 7.
            var timelineSelectionLabel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 10.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = -0.249977111117893, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineSelectionLabel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectionLabel });

            // Font colours for the time level and both period labels stay on theme index 1 here,
            // so these three elements look the same across all Light styles.
            var timelineTimeLevel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineTimeLevel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineTimeLevel });

            var timelinePeriodLabels1_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels1_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels1 });

            var timelinePeriodLabels2_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels2_dxf);
            // The sixth append of this method; each add is immediately followed by its own
            // element, so the element order in result.Elements matches the append order in the
            // collection.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels2 });

            // The gradient has the same shape as Light3's: 90 degrees, linear, tinted stop at
            // position 0 and untinted stop at position 1, now in theme index 7.
            var timelineSelectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.599993896298105, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.0, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlock });

            // Unselected blocks use neither index 7 nor the style's other colours; this format is
            // identical to Light3's.
            var timelineUnselectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineUnselectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineUnselectedTimeBlock });

            // The solid fill uses tint 0.399975585192419 on theme index 7 for both colours, so the
            // space between selected blocks sits between the gradient's two stops in tint.
            var timelineSelectedTimeBlockSpace_dxf = new CellFormat4
            {
                Fill = new PatternFill
                {
                    patternType = PatternType2.Solid,
                    backgroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    foregroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 7, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    patternTemplate = FillParts.All
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlockSpace_dxf);
            // The TimelineSelectedTimeBlockSpace element always takes the last of the nine indexes
            // added by this method, eight past WholeTable's.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlockSpace });

            // Returns a definition whose nine DxfIndex values are consecutive, because no other
            // code appends to this.dxfCollection between the steps of this method.
            return result;
        }

        /// <summary>
        /// Builds "TimeSlicerStyleLight5". It follows the Light3 pattern step for step, with theme
        /// index 8 in place of 6 for the border, selection label, selected-block gradient and
        /// selected-block-space fill.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight5()
        {
            // Same flag settings as the other builders; a change to the striped, banded or active
            // flags for all timeline styles must be made in each method separately.
            TableStyleDefinition result = new TableStyleDefinition
            {
                IsStriped = true,
                IsBanded = false,
                IsActive = false,
                Name = "TimeSlicerStyleLight5"
            };

            // The whole-table format is the only one in this style that sets two parts at once:
            // Font from theme index 1 and a four-sided thin Border in theme index 8.
            var wholeTable_dxf = new CellFormat4
            {
                Font = new FontInfo2 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color },
                Border = new BorderCollection
                {
                    left = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    top = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    right = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    bottom = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    edge = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };
            this.dxfCollection.AddExtraStyle(wholeTable_dxf);
            // Because the index is computed rather than hard-coded, inserting a new format
            // anywhere in this method shifts the indexes of all later elements automatically, as
            // long as each add is paired with its own element.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.WholeTable });

            // The size is given as 11.0 while properties names only Color and Bold; appliedFlags
            // again marks just the Font part.
            var headerRow_dxf = new CellFormat4
            {
                Font = new FontInfo2 { bold = true, size = 11.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color | FontProperties.Bold },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(headerRow_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.HeaderRow });

            // The selection label is the one font element per style that follows the style colour;
            // here that is theme index 8.
            var timelineSelectionLabel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 10.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = -0.249977111117893, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineSelectionLabel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectionLabel });

            // Same as the other Light builders. Editing the size 9 or the index 1 tint for
            // timeline labels means changing three formats in each of the five methods.
            var timelineTimeLevel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineTimeLevel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineTimeLevel });

            var timelinePeriodLabels1_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels1_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels1 });

            var timelinePeriodLabels2_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels2_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels2 });

            // The selected block runs from theme index 8 at tint 0.599993896298105 at position 0
            // to index 8 untinted at position 1, along a 90-degree linear gradient.
            var timelineSelectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.599993896298105, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.0, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlock });

            // Declared as a two-stop gradient but with equal stops, theme index 0 at tint
            // -0.149998474074526, matching the other Light styles.
            var timelineUnselectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineUnselectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineUnselectedTimeBlock });

            // Both pattern colours are set to the same theme index 8 value, so swapping background
            // and foreground would not change this fill.
            var timelineSelectedTimeBlockSpace_dxf = new CellFormat4
            {
                Fill = new PatternFill
                {
                    patternType = PatternType2.Solid,
                    backgroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    foregroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 8, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    patternTemplate = FillParts.All
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlockSpace_dxf);
            // Ninth element for Light5; after this line the collection holds nine more formats
            // than when the method began.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlockSpace });

            // The result carries the name "TimeSlicerStyleLight5" and nine elements, one of each
            // element type used throughout this partial class.
            return result;
        }

        /// <summary>
        /// Builds "TimeSlicerStyleLight6", the last Light variant. It uses theme index 9 for the
        /// border, selection label, selected-block gradient and selected-block-space fill;
        /// everything else matches Light3.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight6()
        {
            // Initializer identical to the other Light builders apart from Name.
            TableStyleDefinition result = new TableStyleDefinition
            {
                IsStriped = true,
                IsBanded = false,
                IsActive = false,
                Name = "TimeSlicerStyleLight6"
            };

            // The border uses theme index 9 on all four sides with tint 0. The font colour is
            // theme index 1 with tint 0, the same as the header row's colour.
            var wholeTable_dxf = new CellFormat4
            {
                Font = new FontInfo2 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color },
                Border = new BorderCollection
                {
                    left = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    top = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    right = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    bottom = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    edge = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };
            this.dxfCollection.AddExtraStyle(wholeTable_dxf);
            // The WholeTable element comes first in result.Elements for every style here, so
            // readers of Elements can find it at position 0 in definitions built by these methods.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.WholeTable });

            // Header format again: bold, size 11, theme index 1, tint 0.
            var headerRow_dxf = new CellFormat4
            {
                Font = new FontInfo2 { bold = true, size = 11.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color | FontProperties.Bold },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(headerRow_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.HeaderRow });

            // Size 10 in theme index 9 at tint -0.249977111117893. This is the same tint every
            // Light style uses for its selection label.
            var timelineSelectionLabel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 10.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = -0.249977111117893, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineSelectionLabel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectionLabel });

            // Three identical size 9 formats follow for the time level and both period labels,
            // each appended separately.
            var timelineTimeLevel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineTimeLevel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineTimeLevel });

            var timelinePeriodLabels1_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels1_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels1 });

            var timelinePeriodLabels2_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels2_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels2 });

            // Uses the same two-stop pattern as the other Light styles, in theme index 9: the
            // tinted stop at position 0 and the plain theme colour at position 1.
            var timelineSelectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.0, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlock });

            // Uses theme index 0 for both stops at the same tint, so the unselected blocks show
            // one flat colour in all four Light styles.
            var timelineUnselectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineUnselectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineUnselectedTimeBlock });

            // Solid fill in theme index 9 at the same positive tint the other Light styles use for
            // this element.
            var timelineSelectedTimeBlockSpace_dxf = new CellFormat4
            {
                Fill = new PatternFill
                {
                    patternType = PatternType2.Solid,
                    backgroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    foregroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 9, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    patternTemplate = FillParts.All
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlockSpace_dxf);
            // After this add, Light6 has appended nine formats, just as every other builder does,
            // so four Light styles built in a row add thirty-six entries.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlockSpace });

            // Returns the Light6 definition; like the others, it depends on the nine indexes it
            // recorded still pointing at the formats added above.
            return result;
        }

        /// <summary>
        /// Builds "TimeSlicerStyleDark1" on theme index 4. It keeps the Light layout for fonts,
        /// border, selection label and block space, but changes two fills. The selected-block
        /// gradient goes from untinted to a negative tint instead of from a positive tint to
        /// untinted. The unselected blocks use a stronger negative tint on theme index 0.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleDark1()
        {
            // Despite the Dark name, the flags match the Light builders; only Name differs in this
            // initializer.
            TableStyleDefinition result = new TableStyleDefinition
            {
                IsStriped = true,
                IsBanded = false,
                IsActive = false,
                Name = "TimeSlicerStyleDark1"
            };

            // Uses the same whole-table layout as the Light styles, with the thin four-sided
            // border in theme index 4.
            var wholeTable_dxf = new CellFormat4
            {
                Font = new FontInfo2 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color },
                Border = new BorderCollection
                {
                    left = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    top = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    right = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    bottom = new BorderEdge { style = BorderLineStyle.Thin, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.0, Flags = ColorComponents.All }, edge = BorderPartFlags.All },
                    edge = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };
            this.dxfCollection.AddExtraStyle(wholeTable_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.WholeTable });

            // The header format matches every Light builder's: bold, size 11, theme index 1, tint
            // 0.
            var headerRow_dxf = new CellFormat4
            {
                Font = new FontInfo2 { bold = true, size = 11.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.0, Flags = ColorComponents.All }, properties = FontProperties.Color | FontProperties.Bold },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(headerRow_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.HeaderRow });

            // Uses size 10 in theme index 4 at tint -0.249977111117893. That tint value reappears
            // below on the unselected-block stops.
            var timelineSelectionLabel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 10.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = -0.249977111117893, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineSelectionLabel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectionLabel });

            // Timeline label fonts are unchanged from the Light styles: size 9, theme index 1,
            // tint 0.499984740745262.
            var timelineTimeLevel_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelineTimeLevel_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineTimeLevel });

            var timelinePeriodLabels1_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels1_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels1 });

            var timelinePeriodLabels2_dxf = new CellFormat4
            {
                Font = new FontInfo2 { size = 9.0, color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All }, properties = FontProperties.Color },
                appliedFlags = StyleParts.Font
            };
            this.dxfCollection.AddExtraStyle(timelinePeriodLabels2_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelinePeriodLabels2 });

            // Unlike the Light styles, the stop at position 0 is untinted theme index 4, and the
            // stop at position 1 is index 4 at tint -0.499984740745262. That tint is the
            // label-font tint with the opposite sign.
            var timelineSelectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.0, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = -0.499984740745262, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlock });

            // Both stops are theme index 0 at tint -0.249977111117893, in place of the
            // -0.149998474074526 used by the Light styles. The colour stays the same along the
            // gradient.
            var timelineUnselectedTimeBlock_dxf = new CellFormat4
            {
                Fill = new GradientFill3
                {
                    angle = 90.0,
                    fillType = GradientFillType.Linear,
                    gradientStops = new List<GradientStop3>
                    {
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.249977111117893, Flags = ColorComponents.All }, position = 0.0, trans = ColorStopFlags.All },
                        new GradientStop3 { color = new ThemeColor2 { Kind = ColorKind.Theme, Value = 0, Tint = -0.249977111117893, Flags = ColorComponents.All }, position = 1.0, trans = ColorStopFlags.All }
                    },
                    colorsType = GradientParts.Stops
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineUnselectedTimeBlock_dxf);
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineUnselectedTimeBlock });

            // Keeps the Light styles' tint 0.399975585192419 for the selected-block space, now on
            // theme index 4 for both pattern colours.
            var timelineSelectedTimeBlockSpace_dxf = new CellFormat4
            {
                Fill = new PatternFill
                {
                    patternType = PatternType2.Solid,
                    backgroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    foregroundColor = new ThemeColor2 { Kind = ColorKind.Theme, Value = 4, Tint = 0.399975585192419, Flags = ColorComponents.All },
                    patternTemplate = FillParts.All
                },
                appliedFlags = StyleParts.Fill
            };
            this.dxfCollection.AddExtraStyle(timelineSelectedTimeBlockSpace_dxf);
            // Last of Dark1's nine appends. Its index is eight past this style's WholeTable index,
            // as in every builder here.
            result.Elements.Add(new TableStyleElement(this.owner, true) { DxfIndex = this.dxfCollection.ExtraStyleCount - 1, ElementType = TableStyleElementType.TimelineSelectedTimeBlockSpace });

            // Returns the Dark1 definition; the nine formats it refers to remain in
            // this.dxfCollection as appended above.
            return result;
        }
    }
}
