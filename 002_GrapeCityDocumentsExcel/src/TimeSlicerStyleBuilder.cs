/*
 * Builds built-in slicer and timeline-slicer table styles as TableStyleDefinition objects whose
 * elements point into the shared dxfCollection of differential formats. Each Create method repeats
 * one pattern per visual part: build a CellFormat4, register it with dxfCollection.AddExtraStyle,
 * then add a TableStyleElement whose StyleIndex is ExtraStyleCount - 1. That index is only right
 * if the format is added immediately before the element that refers to it, so the pairs must stay
 * together and in order. The dxfCollection and owner members are declared in another part of this
 * partial class, and dxfCollection must be non-null before any method here runs. Every call builds
 * a fresh definition and registers its formats again.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class TimeSlicerStyleBuilder
    {
        /// <summary>
        /// Returns a definition named SlicerStyleDark6 with ten elements: whole table, header row,
        /// the four selected/unselected and with/without-data item states, and four hover states.
        /// Each element gets its own newly registered format, so one call adds ten entries through
        /// AddExtraStyle.
        /// </summary>
        private TableStyleDefinition CreateSlicerStyleDark6()
        {
            // IsHighlighted is set here, while the two timeline styles below set IsStriped
            // instead. IsBanded and IsActive are false in all three definitions.
            TableStyleDefinition ret = new TableStyleDefinition() 
            {
                IsHighlighted = true,
                IsBanded = false,
                IsActive = false,
                Name = "SlicerStyleDark6"
            };

            // The whole-table format sets only a border: four thin edges, all in theme color 9
            // with zero tint. appliedFlags lists just Border, so only the border part of this
            // format is marked as applied.
            var format1 = new CellFormat4()
            {
                Border = new BorderCollection()
                {
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Border
            };

            // Registering first and then reading ExtraStyleCount depends on AddExtraStyle growing
            // the count by one and placing the new format last. If another format were added
            // between these two statements, the element would point at the wrong format.
            dxfCollection.AddExtraStyle(format1);
            // StyleIndex is the zero-based position of the format just added. For example, with 12
            // extra styles already present, format1 lands at position 12, the count becomes 13,
            // and StyleIndex = 13 - 1 = 12.
            ret.Elements.Add(new TableStyleElement(owner, true)
            {
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.WholeTable
            });

            // The header-row format combines a bold font in theme color 1 with a single thin
            // bottom edge in theme color 9. Sides contains only Bottom, matching the one edge that
            // is set. appliedFlags names both Font and Border because both parts are filled in.
            var format2 = new CellFormat4()
            {
                Font = new FontInfo2()
                {
                    Bold = true,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0d, Flags = ColorComponents.All },
                    Properties = FontProperties.Color | FontProperties.Bold
                },
                Border = new BorderCollection()
                { 
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };

            // The count is read again after this add, so the header element refers to format2 and
            // not to format1. The StyleIndex values inside one call therefore rise by one from
            // element to element.
            dxfCollection.AddExtraStyle(format2);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HeaderRow
            });

            // Items that are unselected but have data get a solid fill and four thin borders, all
            // from one RGB value with equal red, green and blue components (192). The foreground
            // and background fill colors are identical, so the solid fill looks the same whichever
            // of the two a renderer uses.
            var format3 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All },
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All },
                    Parts = FillParts.All
                },
                Border = new BorderCollection()
                {
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(192, 192, 192).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Fill | StyleParts.Border
            };

            // Registers the unselected-with-data format and attaches it as the third element of
            // the definition.
            dxfCollection.AddExtraStyle(format3);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.UnselectedItemWithData
            });

            // Items that are unselected and have no data use the same layout as format3, but with
            // the lighter RGB value 223 for every component. Only this color value separates the
            // with-data and no-data unselected states.
            var format4 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All },
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All },
                    Parts = FillParts.All
                },
                Border = new BorderCollection()
                {
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(223, 223, 223).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Fill | StyleParts.Border
            };

            // Registers format4 and attaches it to the UnselectedItemWithNoData element.
            dxfCollection.AddExtraStyle(format4);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.UnselectedItemWithNoData
            });

            // Selected items with data switch from RGB to theme color 9 at zero tint for both the
            // solid fill and the four borders. This is the same theme color that frames the whole
            // table in format1.
            var format5 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All },
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All },
                    Parts = FillParts.All
                },
                Border = new BorderCollection() 
                { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Fill | StyleParts.Border
            };

            // Registers format5 and attaches it to the SelectedItemWithData element.
            dxfCollection.AddExtraStyle(format5);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.SelectedItemWithData
            });

            // Selected items without data keep theme color 9 but apply a positive tint of
            // 0.599993896298105 to the fill and every border edge. The theme value is shared with
            // format5, so only the tint sets these two selected states apart.
            var format6 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All },
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All },
                    Parts = FillParts.All
                },
                Border = new BorderCollection() 
                { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 9, Tint = 0.599993896298105, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Fill | StyleParts.Border
            };

            // Registers format6 and attaches it to the SelectedItemWithNoData element.
            dxfCollection.AddExtraStyle(format6);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.SelectedItemWithNoData
            });

            // The hover formats (format7 to format10) each set only four thin borders in RGB
            // 153,153,153 and apply no fill or font. Since appliedFlags is Border alone, a hovered
            // item shows this border while the format marks no fill as applied.
            var format7 = new CellFormat4()
            {
                Border = new BorderCollection() 
                { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Border
            };

            // Registers format7 and attaches it to the HoveredUnselectedItemWithData element.
            dxfCollection.AddExtraStyle(format7);
            ret.Elements.Add(new TableStyleElement(owner, true)
            {
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HoveredUnselectedItemWithData
            });

            // format8 has the same content as format7 but is built as its own object and
            // registered on its own, so the hovered-selected element gets a separate style index.
            var format8 = new CellFormat4()
            {
                Border = new BorderCollection() 
                { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Border
            };

            // Registers format8 and attaches it to the HoveredSelectedItemWithData element.
            dxfCollection.AddExtraStyle(format8);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HoveredSelectedItemWithData
            });

            // A third copy of the hover border, built again so the hover-without-data state has
            // its own entry in dxfCollection.
            var format9 = new CellFormat4()
            {
                Border = new BorderCollection() { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Border
            };

            // Registers format9 and attaches it to the HoveredUnselectedItemWithNoData element.
            dxfCollection.AddExtraStyle(format9);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HoveredUnselectedItemWithNoData
            });

            // The last hover copy, covering selected items without data. With it, all four hover
            // states use the same border but each has its own style index.
            var format10 = new CellFormat4()
            { 
                Border = new BorderCollection() { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.RGB, Value = ColorValue.FromRgb(153, 153, 153).ToArgb(), Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Border
            };

            // Registers format10 and attaches it to the HoveredSelectedItemWithNoData element, the
            // tenth and last element.
            dxfCollection.AddExtraStyle(format10);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HoveredSelectedItemWithNoData
            });
		
            // The returned definition holds only indexes into dxfCollection, not the formats
            // themselves, so it stays valid only while those extra styles remain at their
            // positions.
            return ret;
        }
        /// <summary>
        /// Returns a timeline style named TimeSlicerStyleLight1 with nine elements: whole table,
        /// header row, selection label, time level, two period-label rows, selected and unselected
        /// time blocks, and the space of a selected block. Most colors come from theme color 4 or
        /// from theme colors 0 and 1.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight1()
        {
            // This definition sets IsStriped, where the dark slicer style above set IsHighlighted.
            // The name here is the only thing that tells it apart from TimeSlicerStyleLight2 at
            // the definition level.
            var ret = new TableStyleDefinition() 
            {
                IsStriped = true,
                IsBanded = false, 
                IsActive = false,
                Name = "TimeSlicerStyleLight1",
            };

            // The whole-table format sets a font color (theme 1) and a thin four-sided border in
            // theme color 4. FontProperties lists only Color, so only the color is marked as set
            // on this font.
            var format1 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0d, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                Border = new BorderCollection() 
                { 
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };

            // Registers format1 and attaches it as the WholeTable element, again reading the index
            // right after the add.
            dxfCollection.AddExtraStyle(format1);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.WholeTable
            });

            // The header format sets bold, size 11 and theme color 1. Properties marks Color and
            // Bold as set, and appliedFlags is Font only, so no border is applied to the header in
            // this style.
            var format2 = new CellFormat4()
            {
                Font = new FontInfo2()
                {
                    Bold = true,
                    Size = 11d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0d, Flags = ColorComponents.All },
                    Properties = FontProperties.Color | FontProperties.Bold
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format2 and attaches it to the HeaderRow element.
            dxfCollection.AddExtraStyle(format2);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HeaderRow
            });

            // The selection label uses size 10 and theme color 4 with a negative tint of
            // -0.249977111117893. A negative tint moves the theme color toward black, so the label
            // comes out darker than the theme-4 border of the table.
            var format3 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 10d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = -0.249977111117893, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format3 and attaches it to the TimelineSelectionLabel element.
            dxfCollection.AddExtraStyle(format3);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectionLabel
            });

            // The time-level text uses size 9 and theme color 1 with a positive tint of
            // 0.499984740745262. The two period-label formats that follow copy this exactly, so
            // the three text parts look the same.
            var format4 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format4 and attaches it to the TimelineTimeLevel element.
            dxfCollection.AddExtraStyle(format4);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineTimeLevel
            });

            // A separate but identical copy of format4, so the first row of period labels gets its
            // own style index.
            var format5 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format5 and attaches it to the TimelinePeriodLabels1 element.
            dxfCollection.AddExtraStyle(format5);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelinePeriodLabels1
            });

            // A third identical copy, this one for the second row of period labels.
            var format6 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format6 and attaches it to the TimelinePeriodLabels2 element.
            dxfCollection.AddExtraStyle(format6);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelinePeriodLabels2
            });

            // Selected time blocks get a linear gradient at 90 degrees with two stops. Parts marks
            // only Stops as set. appliedFlags is Fill alone, so this element applies no font or
            // border.
            var format7 = new CellFormat4()
            { 
                Fill = new GradientFill3()
                {
                    Degree = 90d,
                    Stops = new List<GradientStop3>() 
                    {
                        new GradientStop3() 
                        { 
                            // The stop at position 0 is theme color 4 with a positive tint of
                            // 0.599993896298105. The stop at position 1 is the same theme color at
                            // zero tint, so the gradient runs from the tinted shade to the plain
                            // theme color.
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0.599993896298105, Flags = ColorComponents.All },
                            Position = 0d,
                            Flags = ColorStopFlags.All
                        },
                        new GradientStop3() 
                        { 
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0d, Flags = ColorComponents.All }, 
                            Position = 1d, 
                            Flags = ColorStopFlags.All
                        }
                    },
                    Parts = GradientParts.Stops,
                    Type = GradientFillType.Linear
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers the gradient format and attaches it to the TimelineSelectedTimeBlock
            // element.
            dxfCollection.AddExtraStyle(format7);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectedTimeBlock
            });

            // Unselected time blocks also use a 90-degree linear gradient, but both stops have the
            // same color, so the block shows one uniform color across the range.
            var format8 = new CellFormat4()
            { 
                Fill = new GradientFill3() 
                { 
                    Degree = 90d, 
                    Stops = new List<GradientStop3>() 
                    { 
                        new GradientStop3() 
                        { 
                            // Theme color 0 with a negative tint of -0.149998474074526 is used at
                            // both positions 0 and 1. To give unselected blocks a visible
                            // gradient, one of the two stops has to change.
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, 
                            Position = 0d, 
                            Flags = ColorStopFlags.All, 
                        }, 
                        new GradientStop3() 
                        { 
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, 
                            Position = 1d, 
                            Flags = ColorStopFlags.All,
                        }
                    },
                    Parts = GradientParts.Stops,
                    Type = GradientFillType.Linear
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers format8 and attaches it to the TimelineUnselectedTimeBlock element.
            dxfCollection.AddExtraStyle(format8);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineUnselectedTimeBlock
            });

            // The space of a selected block uses a solid pattern fill rather than a gradient.
            // Foreground and background are both theme color 4 with a tint of 0.399975585192419,
            // which lies between the two stop tints of format7.
            var format9 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0.399975585192419, Flags = ColorComponents.All }, 
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 4, Tint = 0.399975585192419, Flags = ColorComponents.All }, 
                    Parts = FillParts.All,
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers format9 and attaches it to the TimelineSelectedTimeBlockSpace element, the
            // ninth and last element.
            dxfCollection.AddExtraStyle(format9);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectedTimeBlockSpace
            });

            // Returns the definition with nine elements whose StyleIndex values are consecutive,
            // starting at the extra-style count that was current when the method began.
            return ret;
        }
        /// <summary>
        /// Builds TimeSlicerStyleLight2 with the same nine elements, in the same order and with the
        /// same sizes and tints as TimeSlicerStyleLight1. The accent color changes from theme color
        /// 4 to theme color 5. Theme colors 0 and 1 are kept as they are, so a change made to one
        /// light style usually has to be repeated in the other.
        /// </summary>
        private TableStyleDefinition CreateTimeSlicerStyleLight2()
        {
            // Only the name differs from the Light1 definition. The flags are identical.
            var ret = new TableStyleDefinition() 
            {
                IsStriped = true,
                IsBanded = false, 
                IsActive = false,
                Name = "TimeSlicerStyleLight2",
            };

            // Same as the Light1 whole-table format, except that the four border edges use theme
            // color 5.
            var format1 = new CellFormat4() 
            { 
                Font = new FontInfo2()
                {
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0d, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                Border = new BorderCollection()
                {
                    Top = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Bottom = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Left = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Right = new BorderEdge() { Style = BorderLineStyle.Thin, Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0d, Flags = ColorComponents.All }, Flags = BorderPartFlags.All },
                    Sides = BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom
                },
                appliedFlags = StyleParts.Font | StyleParts.Border
            };

            // Registers format1 and attaches it as the WholeTable element.
            dxfCollection.AddExtraStyle(format1);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.WholeTable
            });

            // The header format is unchanged from Light1: bold, size 11, theme color 1, and font
            // only.
            var format2 = new CellFormat4()
            {
                Font = new FontInfo2()
                {
                    Bold = true,
                    Size = 11d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0d, Flags = ColorComponents.All },
                    Properties = FontProperties.Color | FontProperties.Bold
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format2 and attaches it to the HeaderRow element.
            dxfCollection.AddExtraStyle(format2);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.HeaderRow
            });

            // The selection label uses the Light1 size and the same darkening tint, applied to
            // theme color 5 instead of theme color 4.
            var format3 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 10d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = -0.249977111117893, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format3 and attaches it to the TimelineSelectionLabel element.
            dxfCollection.AddExtraStyle(format3);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectionLabel
            });

            // The time-level text is identical to Light1 because it uses theme color 1 and not the
            // accent color.
            var format4 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format4 and attaches it to the TimelineTimeLevel element.
            dxfCollection.AddExtraStyle(format4);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineTimeLevel
            });

            // A separate identical copy for the first row of period labels.
            var format5 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format5 and attaches it to the TimelinePeriodLabels1 element.
            dxfCollection.AddExtraStyle(format5);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelinePeriodLabels1
            });

            // A separate identical copy for the second row of period labels.
            var format6 = new CellFormat4()
            { 
                Font = new FontInfo2()
                {
                    Size = 9d,
                    Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Tint = 0.499984740745262, Flags = ColorComponents.All },
                    Properties = FontProperties.Color
                },
                appliedFlags = StyleParts.Font
            };

            // Registers format6 and attaches it to the TimelinePeriodLabels2 element.
            dxfCollection.AddExtraStyle(format6);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelinePeriodLabels2
            });

            // The selected-block gradient has the same structure as in Light1: 90 degrees, linear,
            // two stops, and only Stops marked in Parts.
            var format7 = new CellFormat4()
            { 
                Fill = new GradientFill3() 
                { 
                    Degree = 90d, 
                    Stops = new List<GradientStop3>() 
                    { 
                        new GradientStop3() 
                        { 
                            // The stops run from theme color 5 tinted 0.599993896298105 at
                            // position 0 to plain theme color 5 at position 1, matching the accent
                            // change made throughout this style.
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0.599993896298105, Flags = ColorComponents.All }, 
                            Position = 0d,
                            Flags = ColorStopFlags.All
                        }, 
                        new GradientStop3() 
                        { 
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0d, Flags = ColorComponents.All }, 
                            Position = 1d, 
                            Flags = ColorStopFlags.All
                        }
                    },
                    Parts = GradientParts.Stops,
                    Type = GradientFillType.Linear
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers format7 and attaches it to the TimelineSelectedTimeBlock element.
            dxfCollection.AddExtraStyle(format7);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectedTimeBlock
            });

            // The unselected-block fill is identical to the one in Light1, because it is built
            // only from theme color 0.
            var format8 = new CellFormat4()
            { 
                Fill = new GradientFill3() 
                { 
                    Degree = 90d, 
                    Stops = new List<GradientStop3>() 
                    { 
                        new GradientStop3() 
                        { 
                            // Both stops use the same darkened theme-0 color, so the unselected
                            // block is drawn as one flat color.
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, 
                            Position = 0d,
                            Flags = ColorStopFlags.All
                        }, 
                        new GradientStop3() 
                        { 
                            Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 0, Tint = -0.149998474074526, Flags = ColorComponents.All }, 
                            Position = 1d, 
                            Flags = ColorStopFlags.All
                        }
                    },
                    Parts = GradientParts.Stops,
                    Type = GradientFillType.Linear
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers format8 and attaches it to the TimelineUnselectedTimeBlock element.
            dxfCollection.AddExtraStyle(format8);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineUnselectedTimeBlock
            });

            // The selected-block space is a solid fill in theme color 5 with the same
            // 0.399975585192419 tint that Light1 applies to theme color 4.
            var format9 = new CellFormat4()
            { 
                Fill = new PatternFill() 
                { 
                    PatternType = PatternType2.Solid,
                    ForegroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0.399975585192419, Flags = ColorComponents.All }, 
                    BackgroundColor = new ThemeColor2() { Kind = ColorKind.Theme, Value = 5, Tint = 0.399975585192419, Flags = ColorComponents.All }, 
                    Parts = FillParts.All, 
                },
                appliedFlags = StyleParts.Fill
            };

            // Registers format9 and attaches it to the TimelineSelectedTimeBlockSpace element.
            dxfCollection.AddExtraStyle(format9);
            ret.Elements.Add(new TableStyleElement(owner, true)
            { 
                StyleIndex = dxfCollection.ExtraStyleCount - 1,
                Type = TableStyleElementType.TimelineSelectedTimeBlockSpace
            });

            // As with Light1, the nine StyleIndex values are consecutive and are valid only while
            // the registered extra styles stay at their positions in dxfCollection.
            return ret;
        }
    }
}
