/*
 * Maps button cell types, cell-type layouts and their nested parts to the JSON property names used
 * when styles are read and written. Each method receives the schema for one type and registers
 * that type's members against JSON keys. Nested members are registered as ObjectProperty or
 * ListProperty of other mapped types, so a layout reaches CellTypeSegment, CellStyleEntry,
 * CellItem and SpanRange through these calls. The layout's style list is the only member handed an
 * item-configuration callback.
 */
using System.CodeDom.Compiler;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using GrapeCity.Documents.Excel.AutoIo.Styles;

#pragma warning disable 219

namespace GrapeCity.Documents.Excel.AutoIo
{
    internal partial class StyleSchema : SerializablePart
    {
        private sealed partial class SchemaMappings
        {
            internal void MapCellButtonProperties(TypeSchema<ButtonCellType2> schema)
            {
                // Each member is a nullable value or a reference type, so a key missing from the
                // JSON leaves the member null instead of giving it a default.
                schema.Property<string>(e => e.ButtonBackColor).JsonName("buttonBackColor");
                schema.Property<string>(e => e.Caption).JsonName("caption");
                schema.Property<string>(e => e.Command).JsonName("command");
                schema.Property<int?>(e => e.CaptionAlign).JsonName("captionAlign");
                schema.Property<bool?>(e => e.Enabled).JsonName("enabled");
                schema.Property<string>(e => e.HoverBackColor).JsonName("hoverBackColor");
                // The ImageSize, Option and CornerFold objects are registered as ObjectProperty,
                // so their fields come from those types' own schemas rather than from this method.
                schema.ObjectProperty<ButtonSize>(e => e.ImageSize).JsonName("imageSize");
                schema.Property<int?>(e => e.ImageType).JsonName("imageType");
                schema.Property<string>(e => e.ImageSrc).JsonName("imageSrc");
                schema.Property<int?>(e => e.Position).JsonName("position");
                schema.Property<bool?>(e => e.UseButtonStyle).JsonName("useButtonStyle");
                schema.Property<int?>(e => e.Visibility).JsonName("visibility");
                schema.Property<double?>(e => e.Width).JsonName("width");
                // The key is spelled "hasOverLay" with a capital L, and JSON that uses any other
                // casing will not match this entry.
                schema.Property<bool?>(e => e.HasOverlay).JsonName("hasOverLay");
                schema.Property<int?>(e => e.Type).JsonName("type");
                schema.Property<string>(e => e.SubmitCommand).JsonName("submitCommand");
                schema.ObjectProperty<ButtonOption>(e => e.Option).JsonName("option");
                schema.ObjectProperty<CornerFold2>(e => e.CornerFold).JsonName("cornerFold");
                // The Icons collection is registered as ListProperty, so the JSON value under
                // "icons" is read as a list of IconImage items.
                schema.ListProperty<IconImage>(e => e.Icons).JsonName("icons");
                schema.Property<string>(e => e.Pattern).JsonName("pattern");
                schema.Property<string>(e => e.Placeholder).JsonName("placeholder");
                schema.Property<bool?>(e => e.ExcludeLiteral).JsonName("excludeLiteral");
                schema.Property<bool?>(e => e.ExcludePlaceholder).JsonName("excludePlaceholder");
            }

            internal void MapSheetLayoutProperties(TypeSchema<CellTypeLayout> schema)
            {
                schema.Property<int?>(e => e.RowCount).JsonName("rowCount");
                schema.Property<int?>(e => e.ColCount).JsonName("colCount");
                // Row and column sizes are lists of CellTypeSegment, and each entry carries the
                // start and size keys that MapSizeItemProperties registers.
                schema.ListProperty<CellTypeSegment>(e => e.RowSize).JsonName("rowSize");
                schema.ListProperty<CellTypeSegment>(e => e.ColSize).JsonName("colSize");
                // Each entry of the list is read and written as MapCellStyleItems declares.
                schema.ListProperty<CellStyleEntry>(e => e.CellStyleList).JsonName("cellStyleList")
                    .ConfigureItems(MapCellStyleItems);
                // Raw is called on the sparklines property and its type is JToken, so its JSON is
                // kept as a token instead of being mapped field by field.
                schema.ObjectProperty<JToken>(e => e.Sparklines).JsonName("sparklines").Raw();
                schema.Property<double?>(e => e.TotalWidth).JsonName("totalWidth");
                schema.Property<double?>(e => e.TotalHeight).JsonName("totalHeight");
            }

            internal void MapCellStyleItems(ListWriter<CellStyleEntry> list)
            {
                // The item schema is requested with JTokenType.Array, unlike the object-shaped
                // schemas elsewhere in this class.
                TypeSchema<CellStyleEntry> itemSchema = list.Items(JTokenType.Array);
                // No JsonName is given for this property, while every other property in this class
                // gets one.
                itemSchema.ListProperty<Styles.CellItem>(e => e.b);
            }

            internal void MapSizeItemProperties(TypeSchema<CellTypeSegment> schema)
            {
                schema.Property<double?>(e => e.Start).JsonName("start");
                schema.Property<double?>(e => e.Size).JsonName("size");
            }

            internal void MapCellItemProperties(TypeSchema<Styles.CellItem> schema)
            {
                // A cell item keeps its style as a nested CellStyleData object, and its span data
                // sits beside it in spanWidth, spanHeight, isSpan and span.
                schema.ObjectProperty<CellStyleData>(e => e.Style).JsonName("style");
                schema.Property<double?>(e => e.SpanWidth).JsonName("spanWidth");
                schema.Property<double?>(e => e.SpanHeight).JsonName("spanHeight");
                schema.Property<bool?>(e => e.IsSpan).JsonName("isSpan");
                schema.ObjectProperty<SpanRange>(e => e.Span).JsonName("span");
            }

            /// <summary>
            /// Span offsets and counts are stored as nullable numbers, so an absent key stays null
            /// rather than becoming zero.
            /// </summary>
            internal void MapSpanRangeProperties(TypeSchema<SpanRange> schema)
            {
                // The keys "rowCount" and "colCount" also appear in the layout mapping, but they
                // belong to a different type there, so the two schemas keep them apart.
                schema.Property<int?>(e => e.e).JsonName("rowOffset");
                schema.Property<int?>(e => e.f).JsonName("colOffset");
                schema.Property<int?>(e => e.g).JsonName("rowCount");
                schema.Property<int?>(e => e.h).JsonName("colCount");
            }
        }
    }
}
