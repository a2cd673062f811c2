/*
 * Turns style and cell-type model objects into JSON through a Json.NET JsonWriter, using one
 * hand-written writer method per model type instead of reflection-based serialization. A handful
 * of public and internal entry points start the output, and each delegates nested parts to private
 * helpers, so one call can walk down through cell styles, editors, drop-down options, layouts and
 * back into cell styles. Every method emits exactly one JSON value: null for a null argument,
 * otherwise an object, array or scalar. That lets a caller place any of them straight after
 * WritePropertyName or inside an open array. Object writers emit a key only when its field is set,
 * in a fixed order given by the code. List writers emit arrays, and union writers emit the first
 * alternative that is set. No state is kept between calls; the writer's position is the only thing
 * passed along.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
namespace GrapeCity.Documents.Excel.AutoIo
{
	/// <summary>
	/// Declares no fields, so the output depends only on the arguments and on where the JsonWriter
	/// currently stands. Key names and key order are fixed by the statement order inside each
	/// method, so reordering statements changes the JSON text even though the same data is written.
	/// </summary>
	internal class StyleJsonSerializer
	{
		/// <summary>
		/// Writes the outer wrapper as {"lossless":{"defaultStyle":...}}. The inner value comes
		/// from WriteDefaultStyleHolder and WriteDefaultStyleValue, which may end in a full
		/// WriteCellStyle object. A null holder is written as a bare null, not as an empty object.
		/// </summary>
		public static void WriteLosslessStyle(JsonWriter writer, LosslessStyleHolder value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				// When Lossless is null the key is left out entirely, so the output is {} rather
				// than {"lossless":null}; readers see an absent key, not an explicit null.
				if (value.Lossless != null)
				{
					writer.WritePropertyName("lossless");
					WriteDefaultStyleHolder(writer, value.Lossless);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Second level of the lossless wrapper, with the same rule: null gives null, otherwise an
		/// object that has a defaultStyle key only when DefaultStyle is set.
		/// </summary>
		private static void WriteDefaultStyleHolder(JsonWriter writer, DefaultStyleHolder value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.DefaultStyle != null)
				{
					writer.WritePropertyName("defaultStyle");
					// WriteDefaultStyleValue chooses between a nested cell style object and a
					// scalar. If neither is set it writes null, so this key can appear with a null
					// value even though DefaultStyle itself was non-null.
					WriteDefaultStyleValue(writer, value.DefaultStyle);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes one cell style as a JSON object, taking its fields in a fixed order from
		/// backColor down to the apply* flags. Reference fields are skipped when null and nullable
		/// fields when they have no value, so an empty CellStyleData becomes {}. Besides the public
		/// entry point, this is also reached from WriteDefaultStyleValue and from WriteCellItem
		/// inside layouts, so nested cell types can re-enter it.
		/// </summary>
		public static void WriteCellStyle(JsonWriter writer, CellStyleData value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				// backColor is the one key here that can be forced out as an explicit null. Worked
				// cases: @as set gives "backColor" with the union value; @as null and at true give
				// "backColor":null; @as null and at false give no key at all. This lets the output
				// tell "cleared" apart from "not specified".
				if (value.@as != null || value.at)
				{
					writer.WritePropertyName("backColor");
					// Reached only when at is true and there is no value to write, so
					// WriteBackColorValue is not called; WritePropertyName must always be followed
					// by a value, and the explicit null supplies it.
					if (value.@as == null)
					{
						writer.WriteNull();
					}
					else
					{
						// WriteBackColorValue writes either a plain value or a gradient object. If
						// the union holds neither, it still writes null, so a non-null @as can
						// also produce "backColor":null.
						WriteBackColorValue(writer, value.@as);
					}
				}
				if (value.ForeColor != null)
				{
					writer.WritePropertyName("foreColor");
					writer.WriteValue(value.ForeColor);
				}
				if (value.HAlign.HasValue)
				{
					writer.WritePropertyName("hAlign");
					// The enum is not written raw. It is first passed through the static b.azq of
					// the GenericParser instantiation over HorizontalAlignment2, and whatever that
					// call returns is written. vAlign and textDecoration below follow the same
					// pattern with their own enum types.
					writer.WriteValue(GenericParser<int?, HorizontalAlignment2?, EnumValueMapper<HorizontalAlignment2>>.b.azq(value.HAlign));
				}
				if (value.VAlign.HasValue)
				{
					writer.WritePropertyName("vAlign");
					writer.WriteValue(GenericParser<int?, VerticalAlignment2?, EnumValueMapper<VerticalAlignment2>>.b.azq(value.VAlign));
				}
				if (value.Font != null)
				{
					writer.WritePropertyName("font");
					// Font goes through the GenericParser instantiation for FontInfo2 and
					// FontSource, the same call that WriteLabelOptions uses for its font. Both
					// places therefore produce the same token form for a given font value.
					writer.WriteValue(GenericParser<string, FontInfo2, FontSource>.b.azq(value.Font));
				}
				if (value.ThemeFont != null)
				{
					writer.WritePropertyName("themeFont");
					writer.WriteValue(value.ThemeFont);
				}
				if (value.Formatter != null)
				{
					writer.WritePropertyName("formatter");
					// WriteCellFormatWrapper writes the formatter either as a plain value or as a
					// details object with culture data and extra properties. When neither
					// alternative is set it writes null, giving "formatter":null.
					WriteCellFormatWrapper(writer, value.Formatter);
				}
				if (value.BorderLeft != null)
				{
					writer.WritePropertyName("borderLeft");
					// All four borders and both diagonals share WriteBorderSide, so each side
					// becomes an object with at most color and style. A side that is null is
					// omitted rather than written as null.
					WriteBorderSide(writer, value.BorderLeft);
				}
				if (value.BorderTop != null)
				{
					writer.WritePropertyName("borderTop");
					WriteBorderSide(writer, value.BorderTop);
				}
				if (value.BorderRight != null)
				{
					writer.WritePropertyName("borderRight");
					WriteBorderSide(writer, value.BorderRight);
				}
				if (value.BorderBottom != null)
				{
					writer.WritePropertyName("borderBottom");
					WriteBorderSide(writer, value.BorderBottom);
				}
				if (value.DiagonalUp != null)
				{
					writer.WritePropertyName("diagonalUp");
					WriteBorderSide(writer, value.DiagonalUp);
				}
				if (value.DiagonalDown != null)
				{
					writer.WritePropertyName("diagonalDown");
					WriteBorderSide(writer, value.DiagonalDown);
				}
				if (value.Locked.HasValue)
				{
					writer.WritePropertyName("locked");
					// Nullable flags such as locked are written whenever HasValue is true. So
					// Locked = false produces "locked":false, while an unset Locked produces no
					// key. The same holds for every HasValue check in this file.
					writer.WriteValue(value.Locked);
				}
				if (value.TextIndent.HasValue)
				{
					writer.WritePropertyName("textIndent");
					writer.WriteValue(value.TextIndent);
				}
				if (value.Hidden.HasValue)
				{
					writer.WritePropertyName("hidden");
					writer.WriteValue(value.Hidden);
				}
				if (value.WordWrap.HasValue)
				{
					writer.WritePropertyName("wordWrap");
					writer.WriteValue(value.WordWrap);
				}
				if (value.ShowEllipsis.HasValue)
				{
					writer.WritePropertyName("showEllipsis");
					writer.WriteValue(value.ShowEllipsis);
				}
				if (value.ShrinkToFit.HasValue)
				{
					writer.WritePropertyName("shrinkToFit");
					writer.WriteValue(value.ShrinkToFit);
				}
				if (value.IsVerticalText.HasValue)
				{
					writer.WritePropertyName("isVerticalText");
					writer.WriteValue(value.IsVerticalText);
				}
				if (value.BackgroundImage != null)
				{
					writer.WritePropertyName("backgroundImage");
					writer.WriteValue(value.BackgroundImage);
				}
				if (value.BackgroundImageLayout.HasValue)
				{
					writer.WritePropertyName("backgroundImageLayout");
					writer.WriteValue(value.BackgroundImageLayout);
				}
				if (value.CellType != null)
				{
					writer.WritePropertyName("cellType");
					// cellType goes to WriteCellTypeOptions, the widest writer here. Through its
					// layout entries it can reach WriteCellStyle again, so the output nests as
					// deeply as the object graph does.
					WriteCellTypeOptions(writer, value.CellType);
				}
				if (value.TabStop.HasValue)
				{
					writer.WritePropertyName("tabStop");
					writer.WriteValue(value.TabStop);
				}
				if (value.Name != null)
				{
					writer.WritePropertyName("name");
					writer.WriteValue(value.Name);
				}
				if (value.ParentName != null)
				{
					writer.WritePropertyName("parentName");
					writer.WriteValue(value.ParentName);
				}
				if (value.TextDecoration.HasValue)
				{
					writer.WritePropertyName("textDecoration");
					// Same GenericParser pass-through as hAlign, here over FontUnderlineKinds, so
					// the key carries the converted token rather than the stored nullable value.
					writer.WriteValue(GenericParser<int?, FontUnderlineKinds?, EnumValueMapper<FontUnderlineKinds>>.b.azq(value.TextDecoration));
				}
				if (value.Decoration != null)
				{
					writer.WritePropertyName("decoration");
					// WriteDecorationInfo emits only cornerFold and icons. Other fields the
					// BorderSource instance may hold are not looked at here.
					WriteDecorationInfo(writer, value.Decoration);
				}
				if (value.CellButtons != null)
				{
					writer.WritePropertyName("cellButtons");
					// Written as an array with one WriteButtonOptions object per button. An empty
					// list gives [] and a null list leaves the key out.
					WriteCellButtons(writer, value.CellButtons);
				}
				if (value.DropDowns != null)
				{
					writer.WritePropertyName("dropDowns");
					// Array of drop-downs, each written by WriteCellTypeWithOption, whose option
					// object can in turn carry tree items, data sources and date ranges.
					WriteCellDropDowns(writer, value.DropDowns);
				}
				if (value.ImeMode.HasValue)
				{
					writer.WritePropertyName("imeMode");
					writer.WriteValue(value.ImeMode);
				}
				if (value.Watermark != null)
				{
					writer.WritePropertyName("watermark");
					writer.WriteValue(value.Watermark);
				}
				if (value.CellPadding != null)
				{
					writer.WritePropertyName("cellPadding");
					// CellPadding is passed straight to WriteValue, so it lands as a single scalar
					// token, unlike the object-valued keys around it.
					writer.WriteValue(value.CellPadding);
				}
				if (value.LabelOptions != null)
				{
					writer.WritePropertyName("labelOptions");
					// LabelOptions reuses the public WriteLabelOptions, which names the keys for
					// its single-letter members itself.
					WriteLabelOptions(writer, value.LabelOptions);
				}
				if (value.QuotePrefix.HasValue)
				{
					writer.WritePropertyName("quotePrefix");
					writer.WriteValue(value.QuotePrefix);
				}
				if (value.TextOrientation.HasValue)
				{
					writer.WritePropertyName("textOrientation");
					writer.WriteValue(value.TextOrientation);
				}
				if (value.ApplyFont.HasValue)
				{
					writer.WritePropertyName("applyFont");
					// The six apply* flags come last. Like the other nullable flags, each is
					// written only when it has a value, so false is kept and unset is dropped.
					writer.WriteValue(value.ApplyFont);
				}
				if (value.ApplyFill.HasValue)
				{
					writer.WritePropertyName("applyFill");
					writer.WriteValue(value.ApplyFill);
				}
				if (value.ApplyAlignment.HasValue)
				{
					writer.WritePropertyName("applyAlignment");
					writer.WriteValue(value.ApplyAlignment);
				}
				if (value.ApplyBorder.HasValue)
				{
					writer.WritePropertyName("applyBorder");
					writer.WriteValue(value.ApplyBorder);
				}
				if (value.ApplyProtection.HasValue)
				{
					writer.WritePropertyName("applyProtection");
					writer.WriteValue(value.ApplyProtection);
				}
				if (value.ApplyNumberFormat.HasValue)
				{
					writer.WritePropertyName("applyNumberFormat");
					writer.WriteValue(value.ApplyNumberFormat);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes an object with at most formatCached and customerCultureName. Unlike the culture
		/// and details writers below, it appends no extra properties.
		/// </summary>
		private static void WriteFormatCacheInfo(JsonWriter writer, FormatCacheInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.FormatCached != null)
				{
					writer.WritePropertyName("formatCached");
					writer.WriteValue(value.FormatCached);
				}
				if (value.CustomerCultureName != null)
				{
					writer.WritePropertyName("customerCultureName");
					writer.WriteValue(value.CustomerCultureName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes the three known culture keys first and then copies every property of adc. A
		/// reader therefore sees the fixed keys before any extension keys.
		/// </summary>
		private static void WriteCultureFormatInfo(JsonWriter writer, CultureFormatInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.FormatCached != null)
				{
					writer.WritePropertyName("formatCached");
					writer.WriteValue(value.FormatCached);
				}
				if (value.CultureName != null)
				{
					writer.WritePropertyName("cultureName");
					writer.WriteValue(value.CultureName);
				}
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.adc != null)
				{
					// Each JProperty is written under its own name, and its value is replayed with
					// WriteTo, so nested objects and arrays in adc come out unchanged. Nothing
					// checks whether a copied name equals one written above. With adc = {"x":1},
					// the object ends with ,"x":1.
					foreach (JProperty item in value.adc.Properties())
					{
						writer.WritePropertyName(item.Name);
						item.Value.WriteTo(writer);
					}
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Holds the same fields as WriteCultureFormatInfo plus customerCultureName, but in a
		/// different order (customerCultureName, cultureName, typeName, formatCached). The emitted
		/// key order follows this method, not the other one.
		/// </summary>
		private static void WriteCellFormatDetails(JsonWriter writer, CellFormatDetails value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.CustomerCultureName != null)
				{
					writer.WritePropertyName("customerCultureName");
					writer.WriteValue(value.CustomerCultureName);
				}
				if (value.CultureName != null)
				{
					writer.WritePropertyName("cultureName");
					writer.WriteValue(value.CultureName);
				}
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.FormatCached != null)
				{
					writer.WritePropertyName("formatCached");
					writer.WriteValue(value.FormatCached);
				}
				if (value.adc != null)
				{
					// Extension properties from adc go after the four known keys and are copied
					// without any filtering, as in the culture writer.
					foreach (JProperty item in value.adc.Properties())
					{
						writer.WritePropertyName(item.Name);
						item.Value.WriteTo(writer);
					}
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A border side is at most {"color":...,"style":...}. A side with both fields unset is
		/// written as {}, which differs from a null side: that one is written as null, or omitted
		/// by the caller.
		/// </summary>
		private static void WriteBorderSide(JsonWriter writer, BorderSide value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Color != null)
				{
					writer.WritePropertyName("color");
					writer.WriteValue(value.Color);
				}
				if (value.Style.HasValue)
				{
					writer.WritePropertyName("style");
					writer.WriteValue(value.Style);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps the single-letter members to named keys: f to alignment, g to visibility, h to
		/// font, i to foreColor and j to margin. A null argument becomes null, and an instance with
		/// nothing set becomes {}.
		/// </summary>
		public static void WriteLabelOptions(JsonWriter writer, WorksheetStyles.LabelOptions value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.f.HasValue)
				{
					writer.WritePropertyName("alignment");
					writer.WriteValue(value.f);
				}
				if (value.g != null)
				{
					writer.WritePropertyName("visibility");
					// visibility is a union written by WriteElementModel: c when it has a value,
					// otherwise d, otherwise null. So this key may hold a scalar of either kind,
					// or null.
					WriteElementModel(writer, value.g);
				}
				if (value.h != null)
				{
					writer.WritePropertyName("font");
					// The font goes through the same GenericParser call as the cell style's font
					// key, which keeps the two font representations consistent.
					writer.WriteValue(GenericParser<string, FontInfo2, FontSource>.b.azq(value.h));
				}
				if (value.i != null)
				{
					writer.WritePropertyName("foreColor");
					writer.WriteValue(value.i);
				}
				if (value.j != null)
				{
					writer.WritePropertyName("margin");
					writer.WriteValue(value.j);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes a gradient fill object. It is reached from WriteBackColorValue when the
		/// background is not a plain value. The gradient stops go out as an array and the type
		/// through a two-way union.
		/// </summary>
		private static void WriteGradientFill(JsonWriter writer, WorksheetStyles.GradientFill value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.PatternColor != null)
				{
					writer.WritePropertyName("patternColor");
					writer.WriteValue(value.PatternColor);
				}
				if (value.BackgroundColor != null)
				{
					writer.WritePropertyName("backgroundColor");
					writer.WriteValue(value.BackgroundColor);
				}
				if (value.Degree.HasValue)
				{
					writer.WritePropertyName("degree");
					writer.WriteValue(value.Degree);
				}
				if (value.Left.HasValue)
				{
					writer.WritePropertyName("left");
					writer.WriteValue(value.Left);
				}
				if (value.Right.HasValue)
				{
					writer.WritePropertyName("right");
					writer.WriteValue(value.Right);
				}
				if (value.Top.HasValue)
				{
					writer.WritePropertyName("top");
					writer.WriteValue(value.Top);
				}
				if (value.Bottom.HasValue)
				{
					writer.WritePropertyName("bottom");
					writer.WriteValue(value.Bottom);
				}
				if (value.Stops != null)
				{
					writer.WritePropertyName("stops");
					// Stops become an array of {color, position} objects. Element order is kept as
					// it is in the list, and a null element becomes a null entry.
					WriteGradientStops(writer, value.Stops);
				}
				if (value.Type != null)
				{
					writer.WritePropertyName("type");
					// WriteGradientTypeValue writes the type either as the converted enum token or
					// as the d value. If both are missing it writes null, giving "type":null.
					WriteGradientTypeValue(writer, value.Type);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps d to type, e to patternColor and f to backgroundColor. Because type is d written
		/// directly, it is not converted the way WriteGradientTypeValue converts a fill kind.
		/// </summary>
		private static void WritePatternFill(JsonWriter writer, Styles.PatternFill value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.d.HasValue)
				{
					writer.WritePropertyName("type");
					writer.WriteValue(value.d);
				}
				if (value.e != null)
				{
					writer.WritePropertyName("patternColor");
					writer.WriteValue(value.e);
				}
				if (value.f != null)
				{
					writer.WritePropertyName("backgroundColor");
					writer.WriteValue(value.f);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Linear gradient with only degree and stops. It uses the same stop-array writer as the
		/// other gradient objects, so stop output looks the same for all of them.
		/// </summary>
		private static void WriteLinearGradient(JsonWriter writer, LinearGradient2 value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Degree.HasValue)
				{
					writer.WritePropertyName("degree");
					writer.WriteValue(value.Degree);
				}
				if (value.Stops != null)
				{
					writer.WritePropertyName("stops");
					WriteGradientStops(writer, value.Stops);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Rectangular gradient. Here Type is written directly as one value rather than through the
		/// gradient-type union, and the four edge offsets follow it.
		/// </summary>
		private static void WriteRectGradient(JsonWriter writer, RectGradient value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Type != null)
				{
					writer.WritePropertyName("type");
					writer.WriteValue(value.Type);
				}
				if (value.Left.HasValue)
				{
					writer.WritePropertyName("left");
					writer.WriteValue(value.Left);
				}
				if (value.Right.HasValue)
				{
					writer.WritePropertyName("right");
					writer.WriteValue(value.Right);
				}
				if (value.Top.HasValue)
				{
					writer.WritePropertyName("top");
					writer.WriteValue(value.Top);
				}
				if (value.Bottom.HasValue)
				{
					writer.WritePropertyName("bottom");
					writer.WriteValue(value.Bottom);
				}
				if (value.Stops != null)
				{
					writer.WritePropertyName("stops");
					WriteGradientStops(writer, value.Stops);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// One gradient stop: c goes under color and d under position. Stops with neither set
		/// become {}, and the array keeps them in place.
		/// </summary>
		private static void WriteGradientStop(JsonWriter writer, Styles.GradientStop2 value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.c != null)
				{
					writer.WritePropertyName("color");
					writer.WriteValue(value.c);
				}
				if (value.d.HasValue)
				{
					writer.WritePropertyName("position");
					writer.WriteValue(value.d);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Reads no fields: any non-null instance becomes {}, so only the difference between
		/// present and null survives. A list of two instances and one null, written through
		/// WriteEmptyValues, becomes [{},{},null].
		/// </summary>
		private static void WriteEmptyValue(JsonWriter writer, EmptyValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes {"text":...,"value":...}. The value goes through WriteBoxSizeInfo, so it is c or
		/// d written as a scalar, or null when the BoxSizeInfo holds neither.
		/// </summary>
		private static void WriteTextValuePair(JsonWriter writer, TextValuePair value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.Text);
				}
				if (value.Value != null)
				{
					writer.WritePropertyName("value");
					WriteBoxSizeInfo(writer, value.Value);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A typeName-only object. When TypeName is null the result is {}, so the type marker can
		/// disappear from the output without the object turning into null.
		/// </summary>
		private static void WriteTypeNameOnly(JsonWriter writer, TypeNameOnly value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Button editor keys. Note that BackColor is written under buttonBackColor, not backColor,
		/// so renaming the key changes what readers find.
		/// </summary>
		private static void WriteButtonEditor(JsonWriter writer, ButtonEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.MarginTop.HasValue)
				{
					writer.WritePropertyName("marginTop");
					writer.WriteValue(value.MarginTop);
				}
				if (value.MarginRight.HasValue)
				{
					writer.WritePropertyName("marginRight");
					writer.WriteValue(value.MarginRight);
				}
				if (value.MarginBottom.HasValue)
				{
					writer.WritePropertyName("marginBottom");
					writer.WriteValue(value.MarginBottom);
				}
				if (value.MarginLeft.HasValue)
				{
					writer.WritePropertyName("marginLeft");
					writer.WriteValue(value.MarginLeft);
				}
				if (value.Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.Text);
				}
				if (value.BackColor != null)
				{
					writer.WritePropertyName("buttonBackColor");
					writer.WriteValue(value.BackColor);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// The list editor writes items through WriteDataItems, whose elements are each a scalar c
		/// or a text/value pair d. This differs from the combo and list-box editors, which use
		/// other element types for items.
		/// </summary>
		private static void WriteListEditor(JsonWriter writer, ListEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.Direction.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(value.Direction);
				}
				if (value.IsFlowLayout.HasValue)
				{
					writer.WritePropertyName("isFlowLayout");
					writer.WriteValue(value.IsFlowLayout);
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					// Every element of Items goes through WriteDataItem. An element with neither
					// alternative set becomes a null entry in the array.
					WriteDataItems(writer, value.Items);
				}
				if (value.ItemSpacing != null)
				{
					writer.WritePropertyName("itemSpacing");
					WriteCellTypeSpacing(writer, value.ItemSpacing);
				}
				if (value.MaxColumnCount.HasValue)
				{
					writer.WritePropertyName("maxColumnCount");
					writer.WriteValue(value.MaxColumnCount);
				}
				if (value.MaxRowCount.HasValue)
				{
					writer.WritePropertyName("maxRowCount");
					writer.WriteValue(value.MaxRowCount);
				}
				if (value.Padding != null)
				{
					writer.WritePropertyName("padding");
					writer.WriteValue(value.Padding);
				}
				if (value.SelectedBackColor != null)
				{
					writer.WritePropertyName("selectedBackColor");
					writer.WriteValue(value.SelectedBackColor);
				}
				if (value.SelectedForeColor != null)
				{
					writer.WritePropertyName("selectedForeColor");
					writer.WriteValue(value.SelectedForeColor);
				}
				if (value.SelectionMode.HasValue)
				{
					writer.WritePropertyName("selectionMode");
					writer.WriteValue(value.SelectionMode);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Check-box editor. The caption is a union that may be a whole object serialized by
		/// Json.NET, and boxSize is a scalar union.
		/// </summary>
		private static void WriteCheckEditor(JsonWriter writer, CheckEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.Caption != null)
				{
					writer.WritePropertyName("caption");
					// WriteCaptionInfo prefers CaptionObject, which is serialized by a fresh
					// default JsonSerializer, and falls back to Text. A Text-only caption
					// therefore comes out as a plain scalar.
					WriteCaptionInfo(writer, value.Caption);
				}
				if (value.TextTrue != null)
				{
					writer.WritePropertyName("textTrue");
					writer.WriteValue(value.TextTrue);
				}
				if (value.TextIndeterminate != null)
				{
					writer.WritePropertyName("textIndeterminate");
					writer.WriteValue(value.TextIndeterminate);
				}
				if (value.TextFalse != null)
				{
					writer.WritePropertyName("textFalse");
					writer.WriteValue(value.TextFalse);
				}
				if (value.TextAlign.HasValue)
				{
					writer.WritePropertyName("textAlign");
					writer.WriteValue(value.TextAlign);
				}
				if (value.IsThreeState.HasValue)
				{
					writer.WritePropertyName("isThreeState");
					writer.WriteValue(value.IsThreeState);
				}
				if (value.BoxSize != null)
				{
					writer.WritePropertyName("boxSize");
					// boxSize is whichever of c or d is set. If both are unset the key is still
					// written, with null, because only BoxSize being non-null was checked here.
					WriteBoxSizeInfo(writer, value.BoxSize);
				}
				if (value.Mode != null)
				{
					writer.WritePropertyName("mode");
					writer.WriteValue(value.Mode);
				}
				if (value.HitTestMode != null)
				{
					writer.WritePropertyName("hitTestMode");
					writer.WriteValue(value.HitTestMode);
				}
				if (value.TextEditable.HasValue)
				{
					writer.WritePropertyName("textEditable");
					writer.WriteValue(value.TextEditable);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// The combo editor writes items through WriteItemEntries, in which each entry prefers a
		/// text/value pair object and falls back to the d value.
		/// </summary>
		private static void WriteComboEditor(JsonWriter writer, ComboEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.BoxSize != null)
				{
					writer.WritePropertyName("boxSize");
					WriteBoxSizeInfo(writer, value.BoxSize);
				}
				if (value.Direction.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(value.Direction);
				}
				if (value.IsFlowLayout.HasValue)
				{
					writer.WritePropertyName("isFlowLayout");
					writer.WriteValue(value.IsFlowLayout);
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					WriteItemEntries(writer, value.Items);
				}
				if (value.ItemSpacing != null)
				{
					writer.WritePropertyName("itemSpacing");
					WriteCellTypeSpacing(writer, value.ItemSpacing);
				}
				if (value.MaxColumnCount.HasValue)
				{
					writer.WritePropertyName("maxColumnCount");
					writer.WriteValue(value.MaxColumnCount);
				}
				if (value.MaxRowCount.HasValue)
				{
					writer.WritePropertyName("maxRowCount");
					writer.WriteValue(value.MaxRowCount);
				}
				if (value.TextAlign.HasValue)
				{
					writer.WritePropertyName("textAlign");
					writer.WriteValue(value.TextAlign);
				}
				if (value.Mode != null)
				{
					writer.WritePropertyName("mode");
					writer.WriteValue(value.Mode);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Another typeName-only object, with the same output as WriteTypeNameOnly, but taking its
		/// own model type.
		/// </summary>
		private static void WriteTypeNameOnlyEditor(JsonWriter writer, TypeNameOnlyEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// The list-box editor writes items through WriteValueEntries, where each element is one of
		/// five alternatives tried in a fixed order.
		/// </summary>
		private static void WriteListBoxEditor(JsonWriter writer, ListBoxEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.EditorValueType.HasValue)
				{
					writer.WritePropertyName("editorValueType");
					writer.WriteValue(value.EditorValueType);
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					WriteValueEntries(writer, value.Items);
				}
				if (value.ItemHeight.HasValue)
				{
					writer.WritePropertyName("itemHeight");
					writer.WriteValue(value.ItemHeight);
				}
				if (value.Editable.HasValue)
				{
					writer.WritePropertyName("editable");
					writer.WriteValue(value.Editable);
				}
				if (value.MaxDropDownItems.HasValue)
				{
					writer.WritePropertyName("maxDropDownItems");
					writer.WriteValue(value.MaxDropDownItems);
				}
				if (value.AllowFloat.HasValue)
				{
					writer.WritePropertyName("allowFloat");
					writer.WriteValue(value.AllowFloat);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeNameMarker; a marker with no TypeName becomes {}.
		/// </summary>
		private static void WriteTypeNameMarker(JsonWriter writer, TypeNameMarker value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps the single-letter members to hyperlink keys: i to typeName, j to linkColor, k to
		/// visitedLinkColor, l to text, m to linkToolTip, n to target, o to link and p to
		/// activeOnClick. Only set members are written.
		/// </summary>
		private static void WriteHyperlinkEditor(JsonWriter writer, HyperlinkEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.i != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.i);
				}
				if (value.j != null)
				{
					writer.WritePropertyName("linkColor");
					writer.WriteValue(value.j);
				}
				if (value.k != null)
				{
					writer.WritePropertyName("visitedLinkColor");
					writer.WriteValue(value.k);
				}
				if (value.l != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.l);
				}
				if (value.m != null)
				{
					writer.WritePropertyName("linkToolTip");
					writer.WriteValue(value.m);
				}
				if (value.n.HasValue)
				{
					writer.WritePropertyName("target");
					writer.WriteValue(value.n);
				}
				if (value.o != null)
				{
					writer.WritePropertyName("link");
					writer.WriteValue(value.o);
				}
				if (value.p.HasValue)
				{
					writer.WritePropertyName("activeOnClick");
					writer.WriteValue(value.p);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Same keys and helpers as WriteComboEditor except that it has no mode key. Items go
		/// through WriteItemEntries here as well.
		/// </summary>
		private static void WriteDropDownEditor(JsonWriter writer, DropDownEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.BoxSize != null)
				{
					writer.WritePropertyName("boxSize");
					WriteBoxSizeInfo(writer, value.BoxSize);
				}
				if (value.Direction.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(value.Direction);
				}
				if (value.IsFlowLayout.HasValue)
				{
					writer.WritePropertyName("isFlowLayout");
					writer.WriteValue(value.IsFlowLayout);
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					WriteItemEntries(writer, value.Items);
				}
				if (value.ItemSpacing != null)
				{
					writer.WritePropertyName("itemSpacing");
					WriteCellTypeSpacing(writer, value.ItemSpacing);
				}
				if (value.MaxColumnCount.HasValue)
				{
					writer.WritePropertyName("maxColumnCount");
					writer.WriteValue(value.MaxColumnCount);
				}
				if (value.MaxRowCount.HasValue)
				{
					writer.WritePropertyName("maxRowCount");
					writer.WriteValue(value.MaxRowCount);
				}
				if (value.TextAlign.HasValue)
				{
					writer.WritePropertyName("textAlign");
					writer.WriteValue(value.TextAlign);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// resolver and resolvor are written independently, each through WriteCellTypeBody and each
		/// only when its own field is set. An editor holding both produces both keys.
		/// </summary>
		private static void WriteFormulaEditor(JsonWriter writer, FormulaEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.Layout != null)
				{
					writer.WritePropertyName("layout");
					// The layout writer can emit cell style lists, and those re-enter
					// WriteCellStyle, so a formula editor's output can contain full cell styles.
					WriteCellTypeLayout(writer, value.Layout);
				}
				if (value.Resolver != null)
				{
					writer.WritePropertyName("resolver");
					WriteCellTypeBody(writer, value.Resolver);
				}
				if (value.Resolvor != null)
				{
					writer.WritePropertyName("resolvor");
					WriteCellTypeBody(writer, value.Resolvor);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer; same shape as the other TypeName* writers in this file.
		/// </summary>
		private static void WriteTypeNameDescriptor(JsonWriter writer, TypeNameDescriptor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes typeName and editorType. editorType goes in as stored, with no GenericParser
		/// conversion.
		/// </summary>
		private static void WriteEditorTypeInfo(JsonWriter writer, EditorTypeInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.EditorType.HasValue)
				{
					writer.WritePropertyName("editorType");
					writer.WriteValue(value.EditorType);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes typeName and format. format is a single value passed straight to WriteValue.
		/// </summary>
		private static void WriteFormatEditor(JsonWriter writer, FormatEditor value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.Format != null)
				{
					writer.WritePropertyName("format");
					writer.WriteValue(value.Format);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes one flat object that gathers the keys of every editor kind above. Each set field
		/// is written, so an instance that mixes fields from several editor kinds emits all of
		/// them, and nothing here checks them against one another. Unlike the editor-specific
		/// writers, typeName (from bh) is not first; it comes near the end, after textAlign.
		/// </summary>
		public static void WriteCellTypeOptions(JsonWriter writer, Styles.CellStyle value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.MarginTop.HasValue)
				{
					writer.WritePropertyName("marginTop");
					writer.WriteValue(value.MarginTop);
				}
				if (value.MarginRight.HasValue)
				{
					writer.WritePropertyName("marginRight");
					writer.WriteValue(value.MarginRight);
				}
				if (value.MarginBottom.HasValue)
				{
					writer.WritePropertyName("marginBottom");
					writer.WriteValue(value.MarginBottom);
				}
				if (value.MarginLeft.HasValue)
				{
					writer.WritePropertyName("marginLeft");
					writer.WriteValue(value.MarginLeft);
				}
				if (value.ButtonBackColor != null)
				{
					writer.WritePropertyName("buttonBackColor");
					writer.WriteValue(value.ButtonBackColor);
				}
				if (value.Padding != null)
				{
					writer.WritePropertyName("padding");
					writer.WriteValue(value.Padding);
				}
				if (value.SelectedBackColor != null)
				{
					writer.WritePropertyName("selectedBackColor");
					writer.WriteValue(value.SelectedBackColor);
				}
				if (value.SelectedForeColor != null)
				{
					writer.WritePropertyName("selectedForeColor");
					writer.WriteValue(value.SelectedForeColor);
				}
				if (value.SelectionMode.HasValue)
				{
					writer.WritePropertyName("selectionMode");
					writer.WriteValue(value.SelectionMode);
				}
				if (value.Caption != null)
				{
					writer.WritePropertyName("caption");
					// Same caption union as in WriteCheckEditor. A CaptionObject is serialized
					// with a fresh default serializer rather than by a writer in this class.
					WriteCaptionInfo(writer, value.Caption);
				}
				if (value.TextTrue != null)
				{
					writer.WritePropertyName("textTrue");
					writer.WriteValue(value.TextTrue);
				}
				if (value.TextIndeterminate != null)
				{
					writer.WritePropertyName("textIndeterminate");
					writer.WriteValue(value.TextIndeterminate);
				}
				if (value.TextFalse != null)
				{
					writer.WritePropertyName("textFalse");
					writer.WriteValue(value.TextFalse);
				}
				if (value.IsThreeState.HasValue)
				{
					writer.WritePropertyName("isThreeState");
					writer.WriteValue(value.IsThreeState);
				}
				if (value.Mode != null)
				{
					writer.WritePropertyName("mode");
					writer.WriteValue(value.Mode);
				}
				if (value.HitTestMode != null)
				{
					writer.WritePropertyName("hitTestMode");
					writer.WriteValue(value.HitTestMode);
				}
				if (value.TextEditable.HasValue)
				{
					writer.WritePropertyName("textEditable");
					writer.WriteValue(value.TextEditable);
				}
				if (value.EditorValueType.HasValue)
				{
					writer.WritePropertyName("editorValueType");
					writer.WriteValue(value.EditorValueType);
				}
				if (value.ItemHeight.HasValue)
				{
					writer.WritePropertyName("itemHeight");
					writer.WriteValue(value.ItemHeight);
				}
				if (value.Editable.HasValue)
				{
					writer.WritePropertyName("editable");
					writer.WriteValue(value.Editable);
				}
				if (value.MaxDropDownItems.HasValue)
				{
					writer.WritePropertyName("maxDropDownItems");
					writer.WriteValue(value.MaxDropDownItems);
				}
				if (value.LinkColor != null)
				{
					writer.WritePropertyName("linkColor");
					writer.WriteValue(value.LinkColor);
				}
				if (value.VisitedLinkColor != null)
				{
					writer.WritePropertyName("visitedLinkColor");
					writer.WriteValue(value.VisitedLinkColor);
				}
				if (value.LinkToolTip != null)
				{
					writer.WritePropertyName("linkToolTip");
					writer.WriteValue(value.LinkToolTip);
				}
				if (value.Target.HasValue)
				{
					writer.WritePropertyName("target");
					writer.WriteValue(value.Target);
				}
				if (value.Link != null)
				{
					writer.WritePropertyName("link");
					writer.WriteValue(value.Link);
				}
				if (value.ActiveOnClick.HasValue)
				{
					writer.WritePropertyName("activeOnClick");
					writer.WriteValue(value.ActiveOnClick);
				}
				if (value.Layout != null)
				{
					writer.WritePropertyName("layout");
					// Layout output here is the same as in WriteFormulaEditor, including the
					// possible recursion into cell styles through cellStyleList.
					WriteCellTypeLayout(writer, value.Layout);
				}
				if (value.Resolver != null)
				{
					writer.WritePropertyName("resolver");
					WriteCellTypeBody(writer, value.Resolver);
				}
				if (value.LegacyResolver != null)
				{
					// LegacyResolver goes out under the key resolvor, next to resolver. The two
					// keys are kept apart and either or both may appear.
					writer.WritePropertyName("resolvor");
					WriteCellTypeBody(writer, value.LegacyResolver);
				}
				if (value.EditorType.HasValue)
				{
					writer.WritePropertyName("editorType");
					writer.WriteValue(value.EditorType);
				}
				if (value.Format != null)
				{
					writer.WritePropertyName("format");
					writer.WriteValue(value.Format);
				}
				if (value.BoxSize != null)
				{
					writer.WritePropertyName("boxSize");
					WriteBoxSizeInfo(writer, value.BoxSize);
				}
				if (value.Direction.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(value.Direction);
				}
				if (value.IsFlowLayout.HasValue)
				{
					writer.WritePropertyName("isFlowLayout");
					writer.WriteValue(value.IsFlowLayout);
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					// Items in the flat options object use WriteValueEntries, the five-way union,
					// not the item or data-item unions used by the combo and list editors.
					WriteValueEntries(writer, value.Items);
				}
				if (value.ItemSpacing != null)
				{
					writer.WritePropertyName("itemSpacing");
					WriteCellTypeSpacing(writer, value.ItemSpacing);
				}
				if (value.MaxColumnCount.HasValue)
				{
					writer.WritePropertyName("maxColumnCount");
					writer.WriteValue(value.MaxColumnCount);
				}
				if (value.MaxRowCount.HasValue)
				{
					writer.WritePropertyName("maxRowCount");
					writer.WriteValue(value.MaxRowCount);
				}
				if (value.Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.Text);
				}
				if (value.TextAlign.HasValue)
				{
					writer.WritePropertyName("textAlign");
					writer.WriteValue(value.TextAlign);
				}
				if (value.bh != null)
				{
					// bh is the type name here. Because it is written this late, readers that look
					// for typeName by key are unaffected, but the text position differs from the
					// other writers.
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.bh);
				}
				if (value.AllowFloat.HasValue)
				{
					writer.WritePropertyName("allowFloat");
					writer.WriteValue(value.AllowFloat);
				}
				if (value.ForStartDate.HasValue)
				{
					writer.WritePropertyName("forStartDate");
					writer.WriteValue(value.ForStartDate);
				}
				if (value.LeftTextStyle != null)
				{
					writer.WritePropertyName("leftTextStyle");
					// The Gantt-style text styles each go through WriteTextStyle, which writes
					// font, color and textDecoration straight from the single-letter members.
					WriteTextStyle(writer, value.LeftTextStyle);
				}
				if (value.TopTextStyle != null)
				{
					writer.WritePropertyName("topTextStyle");
					WriteTextStyle(writer, value.TopTextStyle);
				}
				if (value.RightTextStyle != null)
				{
					writer.WritePropertyName("rightTextStyle");
					WriteTextStyle(writer, value.RightTextStyle);
				}
				if (value.BottomTextStyle != null)
				{
					writer.WritePropertyName("bottomTextStyle");
					WriteTextStyle(writer, value.BottomTextStyle);
				}
				if (value.InsideTextStyle != null)
				{
					writer.WritePropertyName("insideTextStyle");
					WriteTextStyle(writer, value.InsideTextStyle);
				}
				if (value.ShowDefaultTips.HasValue)
				{
					writer.WritePropertyName("showDefaultTips");
					writer.WriteValue(value.ShowDefaultTips);
				}
				if (value.AllowMoveOrResizeTask.HasValue)
				{
					writer.WritePropertyName("allowMoveOrResizeTask");
					writer.WriteValue(value.AllowMoveOrResizeTask);
				}
				if (value.AllowLinkTask.HasValue)
				{
					writer.WritePropertyName("allowLinkTask");
					writer.WriteValue(value.AllowLinkTask);
				}
				if (value.AllowChangeProgress.HasValue)
				{
					writer.WritePropertyName("allowChangeProgress");
					writer.WriteValue(value.AllowChangeProgress);
				}
				if (value.AllowDragNewTask.HasValue)
				{
					writer.WritePropertyName("allowDragNewTask");
					writer.WriteValue(value.AllowDragNewTask);
				}
				if (value.BackColor != null)
				{
					writer.WritePropertyName("backColor");
					writer.WriteValue(value.BackColor);
				}
				if (value.TopTierTextStyle != null)
				{
					writer.WritePropertyName("topTierTextStyle");
					WriteTextStyle(writer, value.TopTierTextStyle);
				}
				if (value.MiddleTierTextStyle != null)
				{
					writer.WritePropertyName("middleTierTextStyle");
					WriteTextStyle(writer, value.MiddleTierTextStyle);
				}
				if (value.BottomTierTextStyle != null)
				{
					writer.WritePropertyName("bottomTierTextStyle");
					WriteTextStyle(writer, value.BottomTierTextStyle);
				}
				if (value.AllowDragScroll.HasValue)
				{
					writer.WritePropertyName("allowDragScroll");
					writer.WriteValue(value.AllowDragScroll);
				}
				if (value.MaxSize.HasValue)
				{
					writer.WritePropertyName("maxSize");
					writer.WriteValue(value.MaxSize);
				}
				if (value.Accept != null)
				{
					writer.WritePropertyName("accept");
					writer.WriteValue(value.Accept);
				}
				if (value.IsPreviewEnabled.HasValue)
				{
					writer.WritePropertyName("isPreviewEnabled");
					writer.WriteValue(value.IsPreviewEnabled);
				}
				if (value.IsDownloadEnabled.HasValue)
				{
					writer.WritePropertyName("isDownloadEnabled");
					writer.WriteValue(value.IsDownloadEnabled);
				}
				if (value.IsClearEnabled.HasValue)
				{
					writer.WritePropertyName("isClearEnabled");
					writer.WriteValue(value.IsClearEnabled);
				}
				// The same explicit-null rule as backColor applies here. valuePath is written as
				// null when ValuePath is unset but WriteNullValuePath is true, and is left out when both are unset.
				if (value.ValuePath != null || value.WriteNullValuePath)
				{
					writer.WritePropertyName("valuePath");
					if (value.ValuePath == null)
					{
						writer.WriteNull();
					}
					else
					{
						writer.WriteValue(value.ValuePath);
					}
				}
				if (value.ch != null)
				{
					// Extension properties from ch are copied last, just before the object closes.
					// As in the other extension loops, their names are not compared with the keys
					// already written.
					foreach (JProperty item in value.ch.Properties())
					{
						writer.WritePropertyName(item.Name);
						item.Value.WriteTo(writer);
					}
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A size object where c is written as width and d as height; an instance with neither set
		/// becomes {}.
		/// </summary>
		private static void WriteButtonSize(JsonWriter writer, ButtonSize value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.c.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.c);
				}
				if (value.d.HasValue)
				{
					writer.WritePropertyName("height");
					writer.WriteValue(value.d);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes one cell button. The key order follows the statements, not the member names:
		/// captionAlign (adf) comes after command (adg), and imageType (adm) comes before imageSrc
		/// (adl). imageSize is a nested width/height object.
		/// </summary>
		public static void WriteButtonOptions(JsonWriter writer, CellButton value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.add != null)
				{
					writer.WritePropertyName("buttonBackColor");
					writer.WriteValue(value.add);
				}
				if (value.ade != null)
				{
					writer.WritePropertyName("caption");
					writer.WriteValue(value.ade);
				}
				if (value.adg != null)
				{
					writer.WritePropertyName("command");
					writer.WriteValue(value.adg);
				}
				if (value.adf.HasValue)
				{
					writer.WritePropertyName("captionAlign");
					writer.WriteValue(value.adf);
				}
				if (value.adh.HasValue)
				{
					writer.WritePropertyName("enabled");
					writer.WriteValue(value.adh);
				}
				if (value.adj != null)
				{
					writer.WritePropertyName("hoverBackColor");
					writer.WriteValue(value.adj);
				}
				if (value.adk != null)
				{
					writer.WritePropertyName("imageSize");
					WriteButtonSize(writer, value.adk);
				}
				if (value.adm.HasValue)
				{
					writer.WritePropertyName("imageType");
					writer.WriteValue(value.adm);
				}
				if (value.adl != null)
				{
					writer.WritePropertyName("imageSrc");
					writer.WriteValue(value.adl);
				}
				if (value.adn.HasValue)
				{
					writer.WritePropertyName("position");
					writer.WriteValue(value.adn);
				}
				if (value.ado.HasValue)
				{
					writer.WritePropertyName("useButtonStyle");
					writer.WriteValue(value.ado);
				}
				if (value.adp.HasValue)
				{
					writer.WritePropertyName("visibility");
					writer.WriteValue(value.adp);
				}
				if (value.adq.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.adq);
				}
				if (value.HasOverlay.HasValue)
				{
					// The key is spelled hasOverLay with a capital L. The spelling is fixed here,
					// so changing it changes the key found in the output.
					writer.WritePropertyName("hasOverLay");
					writer.WriteValue(value.HasOverlay);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Combines three groups of keys: the pattern keys, the decoration keys cornerFold and
		/// icons, and the culture keys. It then appends adc's extension properties after them.
		/// </summary>
		private static void WriteBorderItem(JsonWriter writer, BorderItem value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Pattern != null)
				{
					writer.WritePropertyName("pattern");
					writer.WriteValue(value.Pattern);
				}
				if (value.Placeholder != null)
				{
					writer.WritePropertyName("placeholder");
					writer.WriteValue(value.Placeholder);
				}
				if (value.ExcludeLiteral.HasValue)
				{
					writer.WritePropertyName("excludeLiteral");
					writer.WriteValue(value.ExcludeLiteral);
				}
				if (value.ExcludePlaceholder.HasValue)
				{
					writer.WritePropertyName("excludePlaceholder");
					writer.WriteValue(value.ExcludePlaceholder);
				}
				if (value.CornerFold != null)
				{
					writer.WritePropertyName("cornerFold");
					WriteCornerFold(writer, value.CornerFold);
				}
				if (value.Icons != null)
				{
					writer.WritePropertyName("icons");
					// icons becomes an array of {src,width,height,position} objects, in list
					// order.
					WriteIconImages(writer, value.Icons);
				}
				if (value.FormatCached != null)
				{
					writer.WritePropertyName("formatCached");
					writer.WriteValue(value.FormatCached);
				}
				if (value.CultureName != null)
				{
					writer.WritePropertyName("cultureName");
					writer.WriteValue(value.CultureName);
				}
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.adc != null)
				{
					foreach (JProperty item in value.adc.Properties())
					{
						writer.WritePropertyName(item.Name);
						item.Value.WriteTo(writer);
					}
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes only the four pattern-related keys, the same names and order that WriteBorderItem
		/// starts with.
		/// </summary>
		public static void WritePatternOptions(JsonWriter writer, BorderStyleEntry value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Pattern != null)
				{
					writer.WritePropertyName("pattern");
					writer.WriteValue(value.Pattern);
				}
				if (value.Placeholder != null)
				{
					writer.WritePropertyName("placeholder");
					writer.WriteValue(value.Placeholder);
				}
				if (value.ExcludeLiteral.HasValue)
				{
					writer.WritePropertyName("excludeLiteral");
					writer.WriteValue(value.ExcludeLiteral);
				}
				if (value.ExcludePlaceholder.HasValue)
				{
					writer.WritePropertyName("excludePlaceholder");
					writer.WriteValue(value.ExcludePlaceholder);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes only cornerFold and icons. Both are skipped when null, so an empty decoration
		/// becomes {}.
		/// </summary>
		public static void WriteDecorationInfo(JsonWriter writer, BorderSource value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.CornerFold != null)
				{
					writer.WritePropertyName("cornerFold");
					WriteCornerFold(writer, value.CornerFold);
				}
				if (value.Icons != null)
				{
					writer.WritePropertyName("icons");
					WriteIconImages(writer, value.Icons);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps e to src, f to width, g to height and h to position; each is written only when set.
		/// </summary>
		private static void WriteIconImage(JsonWriter writer, IconImage value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.e != null)
				{
					writer.WritePropertyName("src");
					writer.WriteValue(value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.f);
				}
				if (value.g.HasValue)
				{
					writer.WritePropertyName("height");
					writer.WriteValue(value.g);
				}
				if (value.h.HasValue)
				{
					writer.WritePropertyName("position");
					writer.WriteValue(value.h);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps d to size, e to color and f to position, so a fold with only a color becomes
		/// {"color":...}.
		/// </summary>
		private static void WriteCornerFold(JsonWriter writer, CornerFold2 value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.d.HasValue)
				{
					writer.WritePropertyName("size");
					writer.WriteValue(value.d);
				}
				if (value.e != null)
				{
					writer.WritePropertyName("color");
					writer.WriteValue(value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("position");
					writer.WriteValue(value.f);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// One drop-down: adv goes under type, adw under submitCommand and adx under option. The
		/// option object is where most of the drop-down configuration is written.
		/// </summary>
		public static void WriteCellTypeWithOption(JsonWriter writer, CellDropDown value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.adv.HasValue)
				{
					writer.WritePropertyName("type");
					writer.WriteValue(value.adv);
				}
				if (value.adw != null)
				{
					writer.WritePropertyName("submitCommand");
					writer.WriteValue(value.adw);
				}
				if (value.adx != null)
				{
					writer.WritePropertyName("option");
					WriteButtonOption(writer, value.adx);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes the drop-down option object from its single-letter members. Four enums
		/// (calendarPage, startDay, valueType, direction) go through the GenericParser conversion,
		/// and max, min and step go through the length union. Extension properties from az are
		/// appended last.
		/// </summary>
		private static void WriteButtonOption(JsonWriter writer, ButtonOption value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.p.HasValue)
				{
					writer.WritePropertyName("colorBlockSize");
					writer.WriteValue(value.p);
				}
				if (value.q != null)
				{
					writer.WritePropertyName("groups");
					// groups is an array of color-scale rules, each of which holds colors as an
					// array of string arrays.
					WriteColorScaleRules(writer, value.q);
				}
				if (value.r.HasValue)
				{
					writer.WritePropertyName("showTime");
					writer.WriteValue(value.r);
				}
				if (value.s.HasValue)
				{
					writer.WritePropertyName("calendarPage");
					writer.WriteValue(GenericParser<int?, CalendarPageKind?, EnumValueMapper<CalendarPageKind>>.b.azq(value.s));
				}
				if (value.t.HasValue)
				{
					writer.WritePropertyName("startDay");
					writer.WriteValue(GenericParser<int?, StartDayKind?, EnumValueMapper<StartDayKind>>.b.azq(value.t));
				}
				if (value.u != null)
				{
					writer.WritePropertyName("max");
					// WriteLengthValue writes c when it has a value, and otherwise d as a
					// {hour,minute,second} object. A u holding only d therefore gives
					// "max":{"hour":...}, and a u holding neither gives "max":null.
					WriteLengthValue(writer, value.u);
				}
				if (value.v != null)
				{
					writer.WritePropertyName("min");
					WriteLengthValue(writer, value.v);
				}
				if (value.w != null)
				{
					writer.WritePropertyName("step");
					WriteLengthValue(writer, value.w);
				}
				if (value.x != null)
				{
					writer.WritePropertyName("formatString");
					writer.WriteValue(value.x);
				}
				if (value.y.HasValue)
				{
					writer.WritePropertyName("height");
					writer.WriteValue(value.y);
				}
				if (value.z.HasValue)
				{
					writer.WritePropertyName("startYear");
					writer.WriteValue(value.z);
				}
				if (value.aa.HasValue)
				{
					writer.WritePropertyName("stopYear");
					writer.WriteValue(value.aa);
				}
				if (value.ab != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.ab);
				}
				if (value.ac != null)
				{
					writer.WritePropertyName("layout");
					WriteLayoutOptions(writer, value.ac);
				}
				if (value.ad.HasValue)
				{
					writer.WritePropertyName("multiSelect");
					writer.WriteValue(value.ad);
				}
				if (value.ae.HasValue)
				{
					writer.WritePropertyName("valueType");
					writer.WriteValue(GenericParser<int?, ValueTypeKind?, EnumValueMapper<ValueTypeKind>>.b.azq(value.ae));
				}
				if (value.af.HasValue)
				{
					writer.WritePropertyName("scaleVisible");
					writer.WriteValue(value.af);
				}
				if (value.ag.HasValue)
				{
					writer.WritePropertyName("tooltipVisible");
					writer.WriteValue(value.ag);
				}
				if (value.ah.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.ah);
				}
				if (value.ai.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(GenericParser<int?, CellTypeDirection?, EnumValueMapper<CellTypeDirection>>.b.azq(value.ai));
				}
				if (value.aj != null)
				{
					writer.WritePropertyName("marks");
					// marks is an array of BoxSizeInfo unions, so each entry is a scalar or null.
					WriteBoxSizes(writer, value.aj);
				}
				if (value.ak != null)
				{
					writer.WritePropertyName("items");
					// Tree items nest: each TreeItem's items go through WriteListItems, and each
					// ListItem can again hold items, so the depth of the output follows the data.
					WriteTreeItems(writer, value.ak);
				}
				if (value.al != null)
				{
					writer.WritePropertyName("dataSource");
					// dataSource is a three-way union: the d value, an object serialized by the
					// default serializer, or a data-manager source object.
					WriteDataSourceValue(writer, value.al);
				}
				if (value.am != null)
				{
					writer.WritePropertyName("bindingInfos");
					WriteColumnInfos(writer, value.am);
				}
				if (value.an != null)
				{
					writer.WritePropertyName("key");
					writer.WriteValue(value.an);
				}
				if (value.ao.HasValue)
				{
					writer.WritePropertyName("dropDownDirection");
					writer.WriteValue(value.ao);
				}
				if (value.ap.HasValue)
				{
					writer.WritePropertyName("dropDownAlignment");
					writer.WriteValue(value.ap);
				}
				if (value.aq.HasValue)
				{
					writer.WritePropertyName("textEllipsis");
					writer.WriteValue(value.aq);
				}
				if (value.ar.HasValue)
				{
					writer.WritePropertyName("showDateRange");
					writer.WriteValue(value.ar);
				}
				if (value.@as.HasValue)
				{
					writer.WritePropertyName("showBuiltInDateRange");
					writer.WriteValue(value.@as);
				}
				if (value.au != null)
				{
					writer.WritePropertyName("minDate");
					writer.WriteValue(value.au);
				}
				if (value.av != null)
				{
					writer.WritePropertyName("maxDate");
					writer.WriteValue(value.av);
				}
				if (value.at != null)
				{
					writer.WritePropertyName("defaultDateTime");
					// defaultDateTime (at) is written after maxDate. Its union checks the date
					// range d before the plain value c, so a range wins when both are set.
					WriteDateTimeValue(writer, value.at);
				}
				if (value.aw != null)
				{
					writer.WritePropertyName("masks");
					// masks is written as an array of empty objects, one per element, because
					// WriteEmptyValue writes no fields.
					WriteEmptyValues(writer, value.aw);
				}
				if (value.ax.HasValue)
				{
					writer.WritePropertyName("showNumberRange");
					writer.WriteValue(value.ax);
				}
				if (value.ay != null)
				{
					writer.WritePropertyName("valuePath");
					writer.WriteValue(value.ay);
				}
				if (value.az != null)
				{
					// az extension properties are the last thing inside the option object, after
					// valuePath.
					foreach (JProperty item in value.az.Properties())
					{
						writer.WritePropertyName(item.Name);
						item.Value.WriteTo(writer);
					}
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps c to start and d to end. Each is written as a single value when set.
		/// </summary>
		private static void WriteDateRange(JsonWriter writer, Styles.DateRange value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.c != null)
				{
					writer.WritePropertyName("start");
					writer.WriteValue(value.c);
				}
				if (value.d != null)
				{
					writer.WritePropertyName("end");
					writer.WriteValue(value.d);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes a tree item with transitions first, then the shared item keys, then child items.
		/// </summary>
		private static void WriteTreeItem(JsonWriter writer, TreeItem value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Transitions != null)
				{
					writer.WritePropertyName("transitions");
					WriteBoxSizes(writer, value.Transitions);
				}
				if (value.Value != null)
				{
					writer.WritePropertyName("value");
					writer.WriteValue(value.Value);
				}
				if (value.Icon != null)
				{
					writer.WritePropertyName("icon");
					writer.WriteValue(value.Icon);
				}
				// The cast makes Text and ValueType bind to the members as declared on
				// TreeItemBase, not to any member of the same name that TreeItem itself declares.
				if (((TreeItemBase)value).Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(((TreeItemBase)value).Text);
				}
				if (value.Id != null)
				{
					writer.WritePropertyName("id");
					writer.WriteValue(value.Id);
				}
				if (value.Layout != null)
				{
					writer.WritePropertyName("layout");
					WriteLayoutOptions(writer, value.Layout);
				}
				if (value.MultiSelect.HasValue)
				{
					writer.WritePropertyName("multiSelect");
					writer.WriteValue(value.MultiSelect);
				}
				if (((TreeItemBase)value).ValueType.HasValue)
				{
					writer.WritePropertyName("valueType");
					writer.WriteValue(GenericParser<int?, ValueTypeKind?, EnumValueMapper<ValueTypeKind>>.b.azq(((TreeItemBase)value).ValueType));
				}
				// Child items are ListItem objects, written by WriteListItem, which calls back
				// into WriteListItems for deeper levels.
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					WriteListItems(writer, value.Items);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Same keys as a tree item except transitions. Only ValueType is read through the
		/// TreeItemBase cast here; Text is read directly.
		/// </summary>
		private static void WriteListItem(JsonWriter writer, ListItem value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Value != null)
				{
					writer.WritePropertyName("value");
					writer.WriteValue(value.Value);
				}
				if (value.Icon != null)
				{
					writer.WritePropertyName("icon");
					writer.WriteValue(value.Icon);
				}
				if (value.Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.Text);
				}
				if (value.Id != null)
				{
					writer.WritePropertyName("id");
					writer.WriteValue(value.Id);
				}
				if (value.Layout != null)
				{
					writer.WritePropertyName("layout");
					WriteLayoutOptions(writer, value.Layout);
				}
				if (value.MultiSelect.HasValue)
				{
					writer.WritePropertyName("multiSelect");
					writer.WriteValue(value.MultiSelect);
				}
				if (((TreeItemBase)value).ValueType.HasValue)
				{
					writer.WritePropertyName("valueType");
					writer.WriteValue(GenericParser<int?, ValueTypeKind?, EnumValueMapper<ValueTypeKind>>.b.azq(((TreeItemBase)value).ValueType));
				}
				if (value.Items != null)
				{
					writer.WritePropertyName("items");
					WriteListItems(writer, value.Items);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps f to name, g to displayName, h to formatter, i to size and j to visible. size is a
		/// BoxSizeInfo union, so it is a scalar or null.
		/// </summary>
		private static void WriteColumnInfo(JsonWriter writer, ColumnInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.f != null)
				{
					writer.WritePropertyName("name");
					writer.WriteValue(value.f);
				}
				if (value.g != null)
				{
					writer.WritePropertyName("displayName");
					writer.WriteValue(value.g);
				}
				if (value.h != null)
				{
					writer.WritePropertyName("formatter");
					writer.WriteValue(value.h);
				}
				if (value.i != null)
				{
					writer.WritePropertyName("size");
					WriteBoxSizeInfo(writer, value.i);
				}
				if (value.j.HasValue)
				{
					writer.WritePropertyName("visible");
					writer.WriteValue(value.j);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps d to name, e to colors and f to needScaleColor. colors is an array of arrays: with
		/// e holding a link whose b is ["a","b"] and a link whose b is null, the output is
		/// [["a","b"],null].
		/// </summary>
		private static void WriteColorScaleRule(JsonWriter writer, Styles.ColorScaleRule value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.d != null)
				{
					writer.WritePropertyName("name");
					writer.WriteValue(value.d);
				}
				if (value.e != null)
				{
					writer.WritePropertyName("colors");
					WriteStyleLinks(writer, value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("needScaleColor");
					writer.WriteValue(value.f);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Both direction and displayAs pass through the GenericParser conversion for their enum
		/// types before writing; collapsible is written as stored.
		/// </summary>
		private static void WriteLayoutOptions(JsonWriter writer, LayoutOptions value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Direction.HasValue)
				{
					writer.WritePropertyName("direction");
					writer.WriteValue(GenericParser<int?, Template.DirectionKind?, EnumValueMapper<Template.DirectionKind>>.b.azq(value.Direction));
				}
				if (value.DisplayAs.HasValue)
				{
					writer.WritePropertyName("displayAs");
					writer.WriteValue(GenericParser<int?, DisplayAsKind?, EnumValueMapper<DisplayAsKind>>.b.azq(value.DisplayAs));
				}
				if (value.Collapsible.HasValue)
				{
					writer.WritePropertyName("collapsible");
					writer.WriteValue(value.Collapsible);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A time object with hour, minute and second. Only the parts that have a value are
		/// written, so a time with just Hour becomes {"hour":...}.
		/// </summary>
		private static void WriteTimeValue(JsonWriter writer, TimeValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Hour.HasValue)
				{
					writer.WritePropertyName("hour");
					writer.WriteValue(value.Hour);
				}
				if (value.Minute.HasValue)
				{
					writer.WritePropertyName("minute");
					writer.WriteValue(value.Minute);
				}
				if (value.Second.HasValue)
				{
					writer.WritePropertyName("second");
					writer.WriteValue(value.Second);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Same output shape as WriteTextValuePair, {"text":...,"value":...}, with the value going
		/// through the BoxSizeInfo union. It is reached through WriteValueEntry.
		/// </summary>
		private static void WriteItemValue(JsonWriter writer, ItemValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Text != null)
				{
					writer.WritePropertyName("text");
					writer.WriteValue(value.Text);
				}
				if (value.Value != null)
				{
					writer.WritePropertyName("value");
					WriteBoxSizeInfo(writer, value.Value);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes horizontal and vertical spacing as separate keys. Either may be missing.
		/// </summary>
		private static void WriteCellTypeSpacing(JsonWriter writer, CellTypeSpacing value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Horizontal.HasValue)
				{
					writer.WritePropertyName("horizontal");
					writer.WriteValue(value.Horizontal);
				}
				if (value.Vertical.HasValue)
				{
					writer.WritePropertyName("vertical");
					writer.WriteValue(value.Vertical);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes a superset object: every WriteButtonOptions key, then the drop-down keys type,
		/// submitCommand and option, then the decoration keys, then the pattern keys. Each is still
		/// subject to its own null or HasValue check.
		/// </summary>
		private static void WriteButtonCellType(JsonWriter writer, ButtonCellType2 value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.add != null)
				{
					writer.WritePropertyName("buttonBackColor");
					writer.WriteValue(value.add);
				}
				if (value.ade != null)
				{
					writer.WritePropertyName("caption");
					writer.WriteValue(value.ade);
				}
				if (value.adg != null)
				{
					writer.WritePropertyName("command");
					writer.WriteValue(value.adg);
				}
				if (value.adf.HasValue)
				{
					writer.WritePropertyName("captionAlign");
					writer.WriteValue(value.adf);
				}
				if (value.adh.HasValue)
				{
					writer.WritePropertyName("enabled");
					writer.WriteValue(value.adh);
				}
				if (value.adj != null)
				{
					writer.WritePropertyName("hoverBackColor");
					writer.WriteValue(value.adj);
				}
				if (value.adk != null)
				{
					writer.WritePropertyName("imageSize");
					WriteButtonSize(writer, value.adk);
				}
				if (value.adm.HasValue)
				{
					writer.WritePropertyName("imageType");
					writer.WriteValue(value.adm);
				}
				if (value.adl != null)
				{
					writer.WritePropertyName("imageSrc");
					writer.WriteValue(value.adl);
				}
				if (value.adn.HasValue)
				{
					writer.WritePropertyName("position");
					writer.WriteValue(value.adn);
				}
				if (value.ado.HasValue)
				{
					writer.WritePropertyName("useButtonStyle");
					writer.WriteValue(value.ado);
				}
				if (value.adp.HasValue)
				{
					writer.WritePropertyName("visibility");
					writer.WriteValue(value.adp);
				}
				if (value.adq.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.adq);
				}
				if (value.HasOverlay.HasValue)
				{
					writer.WritePropertyName("hasOverLay");
					writer.WriteValue(value.HasOverlay);
				}
				if (value.adv.HasValue)
				{
					writer.WritePropertyName("type");
					writer.WriteValue(value.adv);
				}
				if (value.adw != null)
				{
					writer.WritePropertyName("submitCommand");
					writer.WriteValue(value.adw);
				}
				if (value.adx != null)
				{
					writer.WritePropertyName("option");
					WriteButtonOption(writer, value.adx);
				}
				if (value.ady != null)
				{
					writer.WritePropertyName("cornerFold");
					WriteCornerFold(writer, value.ady);
				}
				if (value.adz != null)
				{
					writer.WritePropertyName("icons");
					WriteIconImages(writer, value.adz);
				}
				if (value.adr != null)
				{
					writer.WritePropertyName("pattern");
					writer.WriteValue(value.adr);
				}
				if (value.ads != null)
				{
					writer.WritePropertyName("placeholder");
					writer.WriteValue(value.ads);
				}
				if (value.adt.HasValue)
				{
					writer.WritePropertyName("excludeLiteral");
					writer.WriteValue(value.adt);
				}
				if (value.adu.HasValue)
				{
					writer.WritePropertyName("excludePlaceholder");
					writer.WriteValue(value.adu);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps i to rowCount, j to colCount, k to rowSize, l to colSize, m to cellStyleList, n to
		/// sparklines, o to totalWidth and p to totalHeight. rowSize and colSize are arrays of
		/// {start,size} segments.
		/// </summary>
		private static void WriteCellTypeLayout(JsonWriter writer, CellTypeLayout value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.i.HasValue)
				{
					writer.WritePropertyName("rowCount");
					writer.WriteValue(value.i);
				}
				if (value.j.HasValue)
				{
					writer.WritePropertyName("colCount");
					writer.WriteValue(value.j);
				}
				if (value.k != null)
				{
					writer.WritePropertyName("rowSize");
					WriteCellTypeSegments(writer, value.k);
				}
				if (value.l != null)
				{
					writer.WritePropertyName("colSize");
					WriteCellTypeSegments(writer, value.l);
				}
				if (value.m != null)
				{
					writer.WritePropertyName("cellStyleList");
					// cellStyleList is an array of arrays of cell items. Each item can carry a
					// full CellStyleData, and that is written through WriteCellStyle, which may
					// reach this method again.
					WriteCellStyleEntries(writer, value.m);
				}
				if (value.n != null)
				{
					writer.WritePropertyName("sparklines");
					// sparklines are handed to a new JsonSerializer from CreateDefault. They are
					// therefore serialized with Json.NET's default settings (including any
					// JsonConvert.DefaultSettings), not with settings a caller's serializer may
					// have had, but they are written into the same writer.
					JsonSerializer.CreateDefault().Serialize(writer, value.n);
				}
				if (value.o.HasValue)
				{
					writer.WritePropertyName("totalWidth");
					writer.WriteValue(value.o);
				}
				if (value.p.HasValue)
				{
					writer.WritePropertyName("totalHeight");
					writer.WriteValue(value.p);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A segment where c is written as start and d as size; a segment with neither set becomes
		/// {}.
		/// </summary>
		private static void WriteCellTypeSegment(JsonWriter writer, CellTypeSegment value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.c.HasValue)
				{
					writer.WritePropertyName("start");
					writer.WriteValue(value.c);
				}
				if (value.d.HasValue)
				{
					writer.WritePropertyName("size");
					writer.WriteValue(value.d);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// A layout cell: a full nested cell style plus span fields. span is a separate
		/// {rowOffset,colOffset,rowCount,colCount} object.
		/// </summary>
		private static void WriteCellItem(JsonWriter writer, Styles.CellItem value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Style != null)
				{
					writer.WritePropertyName("style");
					WriteCellStyle(writer, value.Style);
				}
				if (value.SpanWidth.HasValue)
				{
					writer.WritePropertyName("spanWidth");
					writer.WriteValue(value.SpanWidth);
				}
				if (value.SpanHeight.HasValue)
				{
					writer.WritePropertyName("spanHeight");
					writer.WriteValue(value.SpanHeight);
				}
				if (value.IsSpan.HasValue)
				{
					writer.WritePropertyName("isSpan");
					writer.WriteValue(value.IsSpan);
				}
				if (value.Span != null)
				{
					writer.WritePropertyName("span");
					WriteSpanRange(writer, value.Span);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps e to rowOffset, f to colOffset, g to rowCount and h to colCount. Each is written
		/// only when it has a value.
		/// </summary>
		private static void WriteSpanRange(JsonWriter writer, SpanRange value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.e.HasValue)
				{
					writer.WritePropertyName("rowOffset");
					writer.WriteValue(value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("colOffset");
					writer.WriteValue(value.f);
				}
				if (value.g.HasValue)
				{
					writer.WritePropertyName("rowCount");
					writer.WriteValue(value.g);
				}
				if (value.h.HasValue)
				{
					writer.WritePropertyName("colCount");
					writer.WriteValue(value.h);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// spillRanges (e) and spillRangs (f) are separate keys, each an array of bounds and each
		/// written only when its own list is set. range is one bounds object, and templatejson (i)
		/// is written as a single value without being parsed.
		/// </summary>
		private static void WriteCellTypeBody(JsonWriter writer, CellTypeBody value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.e != null)
				{
					writer.WritePropertyName("spillRanges");
					WriteCellTypeBoundsList(writer, value.e);
				}
				if (value.f != null)
				{
					writer.WritePropertyName("spillRangs");
					WriteCellTypeBoundsList(writer, value.f);
				}
				if (value.g.HasValue)
				{
					writer.WritePropertyName("allowDynamicArray");
					writer.WriteValue(value.g);
				}
				if (value.h != null)
				{
					writer.WritePropertyName("range");
					WriteCellTypeBounds(writer, value.h);
				}
				if (value.i != null)
				{
					writer.WritePropertyName("templatejson");
					writer.WriteValue(value.i);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps e to row, f to col, g to rowCount and h to colCount, the same pattern as the span
		/// range but with different key names.
		/// </summary>
		private static void WriteCellTypeBounds(JsonWriter writer, CellTypeBounds value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.e.HasValue)
				{
					writer.WritePropertyName("row");
					writer.WriteValue(value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("col");
					writer.WriteValue(value.f);
				}
				if (value.g.HasValue)
				{
					writer.WritePropertyName("rowCount");
					writer.WriteValue(value.g);
				}
				if (value.h.HasValue)
				{
					writer.WritePropertyName("colCount");
					writer.WriteValue(value.h);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes datamanagerTable, columns and viewName. columns is an array of {value,name,width}
		/// objects.
		/// </summary>
		private static void WriteDataManagerSource(JsonWriter writer, DataManagerSource value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.DatamanagerTable != null)
				{
					writer.WritePropertyName("datamanagerTable");
					writer.WriteValue(value.DatamanagerTable);
				}
				if (value.Columns != null)
				{
					writer.WritePropertyName("columns");
					WriteColumnValues(writer, value.Columns);
				}
				if (value.ViewName != null)
				{
					writer.WritePropertyName("viewName");
					writer.WriteValue(value.ViewName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Caption is written under the key name, not caption, and Value is written as a single
		/// value.
		/// </summary>
		private static void WriteColumnValue(JsonWriter writer, ColumnValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.Value != null)
				{
					writer.WritePropertyName("value");
					writer.WriteValue(value.Value);
				}
				if (value.Caption != null)
				{
					writer.WritePropertyName("name");
					writer.WriteValue(value.Caption);
				}
				if (value.Width.HasValue)
				{
					writer.WritePropertyName("width");
					writer.WriteValue(value.Width);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeDescriptorOnly; an unset TypeName gives {}.
		/// </summary>
		private static void WriteTypeDescriptorOnly(JsonWriter writer, TypeDescriptorOnly value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes typeName and forStartDate, the two keys that WriteCellTypeOptions also writes for
		/// date cell types.
		/// </summary>
		private static void WriteDateCellType(JsonWriter writer, DateCellType value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.ForStartDate.HasValue)
				{
					writer.WritePropertyName("forStartDate");
					writer.WriteValue(value.ForStartDate);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeNameHolder.
		/// </summary>
		private static void WriteTypeNameHolder(JsonWriter writer, TypeNameHolder value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeNameCarrier.
		/// </summary>
		private static void WriteTypeNameCarrier(JsonWriter writer, TypeNameCarrier value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeNameWrapper.
		/// </summary>
		private static void WriteTypeNameWrapper(JsonWriter writer, TypeNameWrapper value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// typeName-only writer for TypeNameBox.
		/// </summary>
		private static void WriteTypeNameBox(JsonWriter writer, TypeNameBox value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Writes typeName followed by the same Gantt keys, in the same order, that
		/// WriteCellTypeOptions writes from leftTextStyle through allowDragNewTask.
		/// </summary>
		private static void WriteGanttOptions(JsonWriter writer, GanttOptions value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.LeftTextStyle != null)
				{
					writer.WritePropertyName("leftTextStyle");
					WriteTextStyle(writer, value.LeftTextStyle);
				}
				if (value.TopTextStyle != null)
				{
					writer.WritePropertyName("topTextStyle");
					WriteTextStyle(writer, value.TopTextStyle);
				}
				if (value.RightTextStyle != null)
				{
					writer.WritePropertyName("rightTextStyle");
					WriteTextStyle(writer, value.RightTextStyle);
				}
				if (value.BottomTextStyle != null)
				{
					writer.WritePropertyName("bottomTextStyle");
					WriteTextStyle(writer, value.BottomTextStyle);
				}
				if (value.InsideTextStyle != null)
				{
					writer.WritePropertyName("insideTextStyle");
					WriteTextStyle(writer, value.InsideTextStyle);
				}
				if (value.ShowDefaultTips.HasValue)
				{
					writer.WritePropertyName("showDefaultTips");
					writer.WriteValue(value.ShowDefaultTips);
				}
				if (value.AllowMoveOrResizeTask.HasValue)
				{
					writer.WritePropertyName("allowMoveOrResizeTask");
					writer.WriteValue(value.AllowMoveOrResizeTask);
				}
				if (value.AllowLinkTask.HasValue)
				{
					writer.WritePropertyName("allowLinkTask");
					writer.WriteValue(value.AllowLinkTask);
				}
				if (value.AllowChangeProgress.HasValue)
				{
					writer.WritePropertyName("allowChangeProgress");
					writer.WriteValue(value.AllowChangeProgress);
				}
				if (value.AllowDragNewTask.HasValue)
				{
					writer.WritePropertyName("allowDragNewTask");
					writer.WriteValue(value.AllowDragNewTask);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Gantt bar object. It has only top and bottom margins, and three tier text styles each
		/// written by WriteTextStyle.
		/// </summary>
		private static void WriteGanttBarStyle(JsonWriter writer, GanttBarStyle value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.MarginTop.HasValue)
				{
					writer.WritePropertyName("marginTop");
					writer.WriteValue(value.MarginTop);
				}
				if (value.MarginBottom.HasValue)
				{
					writer.WritePropertyName("marginBottom");
					writer.WriteValue(value.MarginBottom);
				}
				if (value.BackColor != null)
				{
					writer.WritePropertyName("backColor");
					writer.WriteValue(value.BackColor);
				}
				if (value.TopTierTextStyle != null)
				{
					writer.WritePropertyName("topTierTextStyle");
					WriteTextStyle(writer, value.TopTierTextStyle);
				}
				if (value.MiddleTierTextStyle != null)
				{
					writer.WritePropertyName("middleTierTextStyle");
					WriteTextStyle(writer, value.MiddleTierTextStyle);
				}
				if (value.BottomTierTextStyle != null)
				{
					writer.WritePropertyName("bottomTierTextStyle");
					WriteTextStyle(writer, value.BottomTierTextStyle);
				}
				if (value.AllowDragScroll.HasValue)
				{
					writer.WritePropertyName("allowDragScroll");
					writer.WriteValue(value.AllowDragScroll);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// File-upload keys. valuePath here is written only when non-null; there is no
		/// explicit-null branch, unlike the valuePath in WriteCellTypeOptions.
		/// </summary>
		private static void WriteFileUploadOptions(JsonWriter writer, FileUploadOptions value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.TypeName != null)
				{
					writer.WritePropertyName("typeName");
					writer.WriteValue(value.TypeName);
				}
				if (value.MarginTop.HasValue)
				{
					writer.WritePropertyName("marginTop");
					writer.WriteValue(value.MarginTop);
				}
				if (value.MarginRight.HasValue)
				{
					writer.WritePropertyName("marginRight");
					writer.WriteValue(value.MarginRight);
				}
				if (value.MarginBottom.HasValue)
				{
					writer.WritePropertyName("marginBottom");
					writer.WriteValue(value.MarginBottom);
				}
				if (value.MarginLeft.HasValue)
				{
					writer.WritePropertyName("marginLeft");
					writer.WriteValue(value.MarginLeft);
				}
				if (value.MaxSize.HasValue)
				{
					writer.WritePropertyName("maxSize");
					writer.WriteValue(value.MaxSize);
				}
				if (value.Accept != null)
				{
					writer.WritePropertyName("accept");
					writer.WriteValue(value.Accept);
				}
				if (value.IsPreviewEnabled.HasValue)
				{
					writer.WritePropertyName("isPreviewEnabled");
					writer.WriteValue(value.IsPreviewEnabled);
				}
				if (value.IsDownloadEnabled.HasValue)
				{
					writer.WritePropertyName("isDownloadEnabled");
					writer.WriteValue(value.IsDownloadEnabled);
				}
				if (value.IsClearEnabled.HasValue)
				{
					writer.WritePropertyName("isClearEnabled");
					writer.WriteValue(value.IsClearEnabled);
				}
				if (value.ValuePath != null)
				{
					writer.WritePropertyName("valuePath");
					writer.WriteValue(value.ValuePath);
				}
				if (value.PreviewCommand != null)
				{
					writer.WritePropertyName("previewCommand");
					writer.WriteValue(value.PreviewCommand);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Maps d to font, e to color and f to textDecoration, all written as stored. The font here
		/// does not go through the FontInfo2 GenericParser call used for cell fonts.
		/// </summary>
		private static void WriteTextStyle(JsonWriter writer, Styles.TextStyle value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartObject();
				if (value.d != null)
				{
					writer.WritePropertyName("font");
					writer.WriteValue(value.d);
				}
				if (value.e != null)
				{
					writer.WritePropertyName("color");
					writer.WriteValue(value.e);
				}
				if (value.f.HasValue)
				{
					writer.WritePropertyName("textDecoration");
					writer.WriteValue(value.f);
				}
				writer.WriteEndObject();
			}
		}

		/// <summary>
		/// Array writer pattern used by all list helpers below: a null list gives null, an empty
		/// list gives [], and elements are written in list order. A null element becomes a null
		/// entry because each element writer handles null. Two buttons with the second null give
		/// [{...},null].
		/// </summary>
		private static void WriteCellButtons(JsonWriter writer, IReadOnlyList<CellButton> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (CellButton item in value)
				{
					WriteButtonOptions(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of drop-downs, one WriteCellTypeWithOption call per element, in list order.
		/// </summary>
		private static void WriteCellDropDowns(JsonWriter writer, IReadOnlyList<CellDropDown> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (CellDropDown item in value)
				{
					WriteCellTypeWithOption(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of gradient stops. It is shared by the gradient fill, linear gradient and rect
		/// gradient writers.
		/// </summary>
		private static void WriteGradientStops(JsonWriter writer, IReadOnlyList<Styles.GradientStop2> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (Styles.GradientStop2 item in value)
				{
					WriteGradientStop(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of data items; each element is a scalar, a text/value pair, or null.
		/// </summary>
		private static void WriteDataItems(JsonWriter writer, IReadOnlyList<DataItem> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (DataItem item in value)
				{
					WriteDataItem(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of item entries; each element is a text/value pair object, the d value, or null.
		/// </summary>
		private static void WriteItemEntries(JsonWriter writer, IReadOnlyList<Styles.ItemEntry> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (Styles.ItemEntry item in value)
				{
					WriteItemEntry(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of value entries; each element is chosen by the five-way union in WriteValueEntry.
		/// </summary>
		private static void WriteValueEntries(JsonWriter writer, IReadOnlyList<ValueEntry> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (ValueEntry item in value)
				{
					WriteValueEntry(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of empty objects; only the count and the position of null elements carry
		/// information.
		/// </summary>
		private static void WriteEmptyValues(JsonWriter writer, IReadOnlyList<EmptyValue> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (EmptyValue item in value)
				{
					WriteEmptyValue(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of icon objects, shared by the decoration, border item and button cell type
		/// writers.
		/// </summary>
		private static void WriteIconImages(JsonWriter writer, IReadOnlyList<IconImage> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (IconImage item in value)
				{
					WriteIconImage(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of color-scale rules used for the drop-down option's groups key.
		/// </summary>
		private static void WriteColorScaleRules(JsonWriter writer, IReadOnlyList<Styles.ColorScaleRule> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (Styles.ColorScaleRule item in value)
				{
					WriteColorScaleRule(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of BoxSizeInfo unions, used for marks and tree-item transitions.
		/// </summary>
		private static void WriteBoxSizes(JsonWriter writer, IReadOnlyList<BoxSizeInfo> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (BoxSizeInfo item in value)
				{
					WriteBoxSizeInfo(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of tree items; each can nest further lists of list items.
		/// </summary>
		private static void WriteTreeItems(JsonWriter writer, IReadOnlyList<TreeItem> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (TreeItem item in value)
				{
					WriteTreeItem(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of column binding objects, written under bindingInfos.
		/// </summary>
		private static void WriteColumnInfos(JsonWriter writer, IReadOnlyList<ColumnInfo> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (ColumnInfo item in value)
				{
					WriteColumnInfo(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of list items. It recurses through WriteListItem for nested items.
		/// </summary>
		private static void WriteListItems(JsonWriter writer, IReadOnlyList<ListItem> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (ListItem item in value)
				{
					WriteListItem(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of style links. Each link is itself written as an array of strings or as null.
		/// </summary>
		private static void WriteStyleLinks(JsonWriter writer, IReadOnlyList<StyleLink> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (StyleLink item in value)
				{
					WriteStyleLink(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Strings are written directly with WriteValue, and a null string element is written by
		/// Json.NET as a null token, so the array keeps its length.
		/// </summary>
		private static void WriteStrings(JsonWriter writer, IReadOnlyList<string> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (string item in value)
				{
					writer.WriteValue(item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of layout segments used for both rowSize and colSize.
		/// </summary>
		private static void WriteCellTypeSegments(JsonWriter writer, IReadOnlyList<CellTypeSegment> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (CellTypeSegment item in value)
				{
					WriteCellTypeSegment(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of cell style entries. Each entry is itself an array of cell items, so the result
		/// is an array of arrays.
		/// </summary>
		private static void WriteCellStyleEntries(JsonWriter writer, IReadOnlyList<CellStyleEntry> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (CellStyleEntry item in value)
				{
					WriteCellStyleEntry(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of cell items. Each item may contain a full cell style.
		/// </summary>
		private static void WriteCellItems(JsonWriter writer, IReadOnlyList<Styles.CellItem> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (Styles.CellItem item in value)
				{
					WriteCellItem(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of bounds objects, used for both spill-range keys.
		/// </summary>
		private static void WriteCellTypeBoundsList(JsonWriter writer, IReadOnlyList<CellTypeBounds> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (CellTypeBounds item in value)
				{
					WriteCellTypeBounds(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Array of column objects for a data-manager source.
		/// </summary>
		private static void WriteColumnValues(JsonWriter writer, IReadOnlyList<ColumnValue> value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else
			{
				writer.WriteStartArray();
				foreach (ColumnValue item in value)
				{
					WriteColumnValue(writer, item);
				}
				writer.WriteEndArray();
			}
		}

		/// <summary>
		/// Union writer: c, a nested cell style, wins over d, a scalar. With both set only c is
		/// written; with neither set the result is null, the same as a null argument, so a reader
		/// cannot tell those two apart.
		/// </summary>
		private static void WriteDefaultStyleValue(JsonWriter writer, DefaultStyleValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c != null)
			{
				WriteCellStyle(writer, value.c);
			}
			else if (value.d.HasValue)
			{
				writer.WriteValue(value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Background union: c is written as a plain value when set, otherwise d as a gradient fill
		/// object. c takes priority, so a gradient in d is dropped whenever c is also set.
		/// </summary>
		private static void WriteBackColorValue(JsonWriter writer, BackColorValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c != null)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				WriteGradientFill(writer, value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Formatter union used by WriteCellStyle: c as a plain value first, otherwise d as a
		/// details object with culture data and extension properties, otherwise null.
		/// </summary>
		internal static void WriteCellFormatWrapper(JsonWriter writer, CellFormatWrapper value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c != null)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				WriteCellFormatDetails(writer, value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Checks c by HasValue and d by null; the first one set is written as a scalar, otherwise
		/// null.
		/// </summary>
		private static void WriteElementModel(JsonWriter writer, ElementModel value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c.HasValue)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				writer.WriteValue(value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// c, when it has a value, goes through the GenericParser conversion for FillPatternKind;
		/// otherwise d is written as stored. If neither is set the result is null.
		/// </summary>
		private static void WriteGradientTypeValue(JsonWriter writer, GradientTypeValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c.HasValue)
			{
				writer.WriteValue(GenericParser<int?, FillPatternKind?, EnumValueMapper<FillPatternKind>>.b.azq(value.c));
			}
			else if (value.d != null)
			{
				writer.WriteValue(value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Scalar union: c takes priority over d, and both are written directly. With neither set
		/// the result is null.
		/// </summary>
		private static void WriteBoxSizeInfo(JsonWriter writer, BoxSizeInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c.HasValue)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				writer.WriteValue(value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// c is written as a plain value ahead of the d pair object. WriteItemEntry checks its pair
		/// first instead, so the two unions have opposite priorities.
		/// </summary>
		private static void WriteDataItem(JsonWriter writer, DataItem value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c != null)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				WriteTextValuePair(writer, value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// CaptionObject is serialized by a fresh default JsonSerializer, so its shape depends on
		/// Json.NET's reflection over that object, not on a writer here. Text is only used when
		/// CaptionObject is null.
		/// </summary>
		private static void WriteCaptionInfo(JsonWriter writer, CaptionInfo value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.CaptionObject != null)
			{
				JsonSerializer.CreateDefault().Serialize(writer, value.CaptionObject);
			}
			else if (value.Text != null)
			{
				writer.WriteValue(value.Text);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// The text/value pair in c wins over the d value, the opposite priority to WriteDataItem.
		/// </summary>
		private static void WriteItemEntry(JsonWriter writer, Styles.ItemEntry value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c != null)
			{
				WriteTextValuePair(writer, value.c);
			}
			else if (value.d != null)
			{
				writer.WriteValue(value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Tries five alternatives in fixed order: f as a value, g as an item-value object, h as an
		/// array of empty objects, then i and j as values. The first one set is written; with none
		/// set the result is null.
		/// </summary>
		private static void WriteValueEntry(JsonWriter writer, ValueEntry value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.f != null)
			{
				writer.WriteValue(value.f);
			}
			else if (value.g != null)
			{
				WriteItemValue(writer, value.g);
			}
			else if (value.h != null)
			{
				WriteEmptyValues(writer, value.h);
			}
			else if (value.i.HasValue)
			{
				writer.WriteValue(value.i);
			}
			else if (value.j.HasValue)
			{
				writer.WriteValue(value.j);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Numeric c takes priority. d is used only when c has no value, and is written as an
		/// hour/minute/second object.
		/// </summary>
		private static void WriteLengthValue(JsonWriter writer, LengthValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.c.HasValue)
			{
				writer.WriteValue(value.c);
			}
			else if (value.d != null)
			{
				WriteTimeValue(writer, value.d);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Tries d as a plain value, then e serialized by a default JsonSerializer, then f as a
		/// data-manager source object. The first that is set wins.
		/// </summary>
		private static void WriteDataSourceValue(JsonWriter writer, DataSourceValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.d != null)
			{
				writer.WriteValue(value.d);
			}
			else if (value.e != null)
			{
				JsonSerializer.CreateDefault().Serialize(writer, value.e);
			}
			else if (value.f != null)
			{
				WriteDataManagerSource(writer, value.f);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Checks the date range d before the plain value c, reversing the c-first order of most
		/// unions here; with both set, the range object is written.
		/// </summary>
		private static void WriteDateTimeValue(JsonWriter writer, DateTimeValue value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.d != null)
			{
				WriteDateRange(writer, value.d);
			}
			else if (value.c != null)
			{
				writer.WriteValue(value.c);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Single-alternative union: b becomes an array of strings, otherwise null.
		/// </summary>
		private static void WriteStyleLink(JsonWriter writer, StyleLink value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.b != null)
			{
				WriteStrings(writer, value.b);
			}
			else
			{
				writer.WriteNull();
			}
		}

		/// <summary>
		/// Single-alternative union: b becomes an array of cell items, each possibly holding a full
		/// cell style; otherwise null.
		/// </summary>
		private static void WriteCellStyleEntry(JsonWriter writer, CellStyleEntry value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value.b != null)
			{
				WriteCellItems(writer, value.b);
			}
			else
			{
				writer.WriteNull();
			}
		}
	}
}
