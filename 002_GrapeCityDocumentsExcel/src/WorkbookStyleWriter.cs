/*
 * Reads a styles part from a stream and moves its contents into the workbook's style sheet, which
 * is reached through the LoadOptions given to the constructor. Read first sets up the default
 * style, then loads the part into the style converters and writes the named cell styles with
 * "Normal" first. It then builds index maps from the part's cell, column and row styles to
 * workbook formats. These maps, together with dictionaries stored on the options (bg,
 * XfTranslateToCellStyle, XfTranslateToDxf, DxfStyleMap, Dxf), carry the results out of this
 * class. The static helpers map fill-pattern and alignment enums value by value and fall back to a
 * default.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel
{
	internal class WorkbookStyleWriter : JsonConverterBase
	{
		/// <summary>
		/// A null options object also throws, because the null-conditional access then yields null,
		/// the same as a missing Workbook.
		/// </summary>
		public WorkbookStyleWriter(LoadOptions values)
		{
			if (values?.Workbook == null)
				throw new InvalidOperationException("We must read the workbook first.");
			Context = values;
		}

		public override void Read(Stream stream)
		{
			var Context = this.Context;

			var xlsxPackage = new StyleSchema();
			xlsxPackage.Create(stream);
			// With no default style supplied, a blank CellFormat4 is used, and SaveWorkbookStyle
			// fills in its font defaults.
			var workbookOptions = Context.DefaultStyle?.style ?? new CellFormat4();

			// This must run before any named styles are added. It seeds an empty fill, a Gray125
			// fill and an empty border, and it puts the default record into style slot 0.
			SaveWorkbookStyle(Context.Workbook.Events.sr as StyleSheet, workbookOptions);

			var partStyle = xlsxPackage.StyleSheet;
			Context.StyleContexts.Converters.Load(partStyle, Context);

			// If an entry named "Normal" exists, only the first one is moved to the front. For
			// example, [Heading, Normal, Title] becomes [Normal, Heading, Title].
			var cstyleElement = Context.StyleContexts.Converters.Base.GetSortedNames();
			var allOutCellStyle = new List<CellFormatState>();
			var hasNormalStyle = false;
			for (var i = 0; i < cstyleElement.Count; i++)
			{
				if (cstyleElement[i].Item1 == "Normal")
				{
					if (i != 0)
					{
						var style = cstyleElement[i];
						cstyleElement.RemoveAt(i);
						cstyleElement.Insert(0, style);
					}
					hasNormalStyle = true;
					break;
				}
			}

			// With no "Normal" in the part, one is built from the workbook default so position 0
			// is still taken. In that case xfIndex starts at 1.
			if (!hasNormalStyle)
			{
				allOutCellStyle.Add(new CellFormatState()
				{
					Format = workbookOptions,
					FormatCodeText = "Normal"
				});
			}
			var xfIndex = allOutCellStyle.Count;
			foreach (var cstyle in cstyleElement)
			{
				// bg maps each style key to its position in allOutCellStyle. When a key appears
				// twice, the first position is kept, but both entries are still written.
				if (!Context.bg.ContainsKey(cstyle.Item2))
				{
					Context.bg.Add(cstyle.Item2, xfIndex);
				}
				allOutCellStyle.Add(new CellFormatState()
				{
					Format = StyleConverter.ToStyleRecord(cstyle.Item3, null),
					FormatCodeText = cstyle.Item1
				});
				xfIndex++;
			}
			Context.Workbook.Events.sr.AddValues(allOutCellStyle);
			// If the sheet's LastRow is still 0 after the add, a default record is added so there
			// is at least one named style.
			if (Context.Workbook.Events.sr.LastRow == 0)
				Context.Workbook.Events.sr.AddNamedStyle(CellFormatRecord.CreateDefault());

			// Maps each cell-converter style index i to the index of the equal format already in
			// the style sheet.
			for (var i = 0; i < Context.StyleContexts.Converters.Cell.StyleCount; ++i)
			{
				var xfStyle = Context.StyleContexts.Converters.Cell.GetStyle(i, null);
				var cstyleIndex = Context.Workbook.Events.sr.IndexOfFormat(StyleConverter.ToStyleRecord(xfStyle, Context));
				Context.XfTranslateToCellStyle.Add(i, cstyleIndex);
			}
			// SaveTableStyle must run before SaveCellStyleDxfs and SaveDxfs, because those two
			// look up definitions by name in StyleSet.Source, which SaveTableStyle fills.
			SaveStyle(partStyle, Context);
			SaveTableStyle(partStyle, Context.Workbook.Events.sr.NameTable);

			// Maps each Column-converter style index to a format index by calling GetOrAddFormat.
			// The map is passed to SaveCellStyleDxfs for the pivot row styles.
			var rowCrosstab = new Dictionary<int, int>();
			for (var i = 0; i < Context.StyleContexts.Converters.Column.StyleCount; i++)
			{
				var xfStyle = Context.StyleContexts.Converters.Column.GetStyle(i, null);
				var formatIndex = Context.Workbook.Events.sr.GetOrAddFormat(StyleConverter.ToStyleRecord(xfStyle, Context), false);
				rowCrosstab.Add(i, formatIndex);
			}
			SaveCellStyleDxfs(partStyle, Context.Workbook.Events.sr.NameTable, rowCrosstab);

			var columnCrosstab = new Dictionary<int, int>();
			// Built like the map above, but from the Row converter and with FindFormat. It feeds
			// SaveDxfs for the pivot column styles.
			for (var i = 0; i < Context.StyleContexts.Converters.Row.StyleCount; i++)
			{
				var xfStyle = Context.StyleContexts.Converters.Row.GetStyle(i, null);
				var formatIndex = Context.Workbook.Events.sr.FindFormat(StyleConverter.ToStyleRecord(xfStyle, Context), false);
				columnCrosstab.Add(i, formatIndex);
			}
			SaveDxfs(partStyle, Context.Workbook.Events.sr.NameTable, columnCrosstab);
		}

		private void SaveWorkbookStyle(StyleSheet inStyleSheet, CellFormat4 workbookOptions)
		{
			// The seeded fills and border are added after Recalculate, so that every FindOrAdd
			// lookup below can match them.
			inStyleSheet.Recalculate();

			inStyleSheet.AddFont(new PatternFill(), true);
			var gray125 = new PatternFill
			{
				PatternType = PatternType2.Gray125
			};
			inStyleSheet.AddFont(gray125, true);

			inStyleSheet.AddStyle(new BorderCollection(), true);

			// A missing font becomes Calibri 11 with theme color 1, family 2 and the minor font
			// scheme. The checks that follow still repair an empty name, a size of 0 or a color
			// whose Kind is 0.
			if (workbookOptions.Font == null)
			{
				var defaultNomarlStyle = new FontInfo2
				{
					FontName = "Calibri",
					FontSize = 11d,
					Color = new ThemeColor2() { Kind = ColorKind.Theme, Value = 1, Flags = ColorComponents.ColorType | ColorComponents.Value },
					Family = 2,
					FontScheme = ThemeFont.Minor
				};
				workbookOptions.Font = defaultNomarlStyle;
			}

			if (string.IsNullOrEmpty(workbookOptions.Font.FontName))
				workbookOptions.Font.FontName = "Calibri";
			if (workbookOptions.Font.FontSize == 0d)
				workbookOptions.Font.FontSize = 11d;
			// The color fix writes through nqk rather than Color. It sets theme value 1 with zero
			// tint.
			if (workbookOptions.Font.Color.Kind == 0)
			{
				workbookOptions.Font.nqk.Kind = ColorKind.Theme;
				workbookOptions.Font.nqk.Value = 1;
				workbookOptions.Font.nqk.Tint = 0d;
			}

			var gray125Fill = workbookOptions.Fill as PatternFill;
			if (gray125Fill != null)
			{
				// An unset pattern has both colors cleared and is normalized. A solid fill gets
				// index color 64 with all components and is marked as having a foreground.
				if (gray125Fill.PatternType == 0)
				{
					gray125Fill.ForegroundColor = default(ThemeColor2);
					gray125Fill.BackgroundColor = default(ThemeColor2);
					gray125Fill.Normalize();
				}
				else if (gray125Fill.PatternType == PatternType2.Solid)
				{
					gray125Fill.nck.Kind = ColorKind.Index;
					gray125Fill.nck.Value = 64;
					gray125Fill.nck.Tint = 0d;
					gray125Fill.nck.Flags = ColorComponents.All;
					gray125Fill.Modified |= FillParts.Foreground;
				}
			}

			// Each part is resolved to an index in the style sheet and added there if it is
			// absent. The number format is only looked up, by its format code.
			var xfStyle = new CellFormatRecord
			{
				NumberFormat = inStyleSheet.FindNameIndex(workbookOptions.FormatCode),
				Font = inStyleSheet.FindOrAddFont(workbookOptions.Font),
				Fill = inStyleSheet.FindOrAddFill(workbookOptions.Fill),
				Border = inStyleSheet.FindOrAddBorderIndex(workbookOptions.Border)
			};
			if (workbookOptions.Alignment != null)
			{
				xfStyle.Alignment = workbookOptions.Alignment.Clone();
				xfStyle.ApplyAlignment = true;
			}

			xfStyle.Protection = workbookOptions.Protection;
			// This fills slot 0, or overwrites it when the sheet already has named styles.
			if (inStyleSheet.LastRow == 0)
				inStyleSheet.AddNamedStyle(xfStyle);
			else
				inStyleSheet.Styles[0] = xfStyle;
		}

		private void SaveStyle(AutoIo.Styles.StyleSheet worksheetStylesPart, LoadOptions xlsxContext)
		{
			var stylesXml = xlsxContext.Workbook.Events.sr;
			// This map is replaced on every call, even when the part has no CellXfs.
			xlsxContext.XfTranslateToDxf = new Dictionary<int, int>();
			var xfstyles = worksheetStylesPart.CellXfs;
			// In that case DxfStyleMap and Dxf keep whatever they held before.
			if (xfstyles == null) return;

			var numFormatCode = new Dictionary<string, ValueTuple<int, DeferredValueType>>();
			for (var i = 0; i < stylesXml.MinColumn; i++)
			{
				var numberFormat = stylesXml.Patterns[i];
				// The key is the format text, with null counted as "General". When two patterns
				// share a text, the later index wins.
				numFormatCode[numberFormat.FormulaText ?? "General"] = new ValueTuple<int, DeferredValueType>(i, numberFormat);
			}

			var styleMaps = new Dictionary<int, int>();
			var allDxfs = new List<IWorksheetStyleData>();
			var xfStyles = worksheetStylesPart.CellStyleXfs;
			var dxfMaps = new Dictionary<int, int>();
			for (var i = 0; i < xfstyles.Count; i++)
			{
				var xf = xfstyles[i];
				// Only cell xfs that point to a cell-style xf are handled. They fall into three
				// cases: an explicit DxfStyle, a builtin id, or a plain number format.
				if (xf?.XfId != null && xfStyles[xf.XfId.Value] is { } _xf)
				{
					var dxfStyle = _xf.Format?.DxfStyle;
					if (dxfStyle != null)
					{
						// Every xf with its own DxfStyle gets a new entry, so equal styles are not
						// merged.
						var allXfsCount = allDxfs.Count;
						styleMaps[i] = allXfsCount;
						allDxfs.Add(dxfStyle);
					}
					else if (_xf.StylesBuiltinId != null)
					{
						var xfIndex = _xf.StylesBuiltinId.Value;
						var cellStyles = worksheetStylesPart.FixupCellStyles;
						// Builtin ids are deduplicated through dxfMaps. For example, if xfs 0 and
						// 3 both use builtin id 2, xf 0 adds Dxf entry 0, and xf 3 reuses entry 0.
						if (cellStyles != null && xfIndex >= 0 && xfIndex < cellStyles.Count)
						{
							if (dxfMaps.TryGetValue(xfIndex, out var allXfsCount))
							{
								styleMaps[i] = allXfsCount;
							}
							else
							{
								var cs = cellStyles[xfIndex];
								var dx = cs?.XfStyle?.DxfStyle;
								// When the builtin style has no DxfStyle, the xf is left out of
								// styleMaps.
								if (dx == null) continue;
								allXfsCount = allDxfs.Count;
								dxfMaps[xfIndex] = allXfsCount;
								styleMaps[i] = allXfsCount;
								allDxfs.Add(dx);
							}
						}
					}
					else
					{
						var fillColorName = _xf.Format?.FormatCode ?? "General";
						// A known format code maps the xf's NumFmtId to that pattern's index. An
						// unknown one is mapped to MinColumn, and a pattern holding the code is
						// written at MinColumn.
						if (numFormatCode.TryGetValue(fillColorName, out var tuple))
						{
							if (_xf.NumFmtId != null)
								xlsxContext.XfTranslateToDxf[_xf.NumFmtId.Value] = tuple.Item1;
						}
						else
						{
							if (_xf.NumFmtId != null)
								xlsxContext.XfTranslateToDxf[_xf.NumFmtId.Value] = stylesXml.MinColumn;
							stylesXml.SetPattern(stylesXml.MinColumn, new DeferredValueType
							{
								FormulaText = _xf.Format?.FormatCode
							});
						}
					}
				}
			}
			xlsxContext.DxfStyleMap = styleMaps;
			xlsxContext.Dxf = allDxfs;
		}

		private void SaveTableStyle(AutoIo.Styles.StyleSheet inStyleSheet, INamedStyles namedStyles)
		{
			var xlsxTableStyles = inStyleSheet.TableStyles;
			if (xlsxTableStyles == null) return;

			var tableStyleEntries = xlsxTableStyles.TableStyle;
			var excelStyles = namedStyles.StyleSet;

			// The default table and pivot style names are decoded before they are stored.
			if (xlsxTableStyles.DefaultTableStyle != null)
				excelStyles.TableStyleName = ColorConverter.Decode(xlsxTableStyles.DefaultTableStyle);
			if (xlsxTableStyles.DefaultPivotStyle != null)
				excelStyles.PivotStyleName = ColorConverter.Decode(xlsxTableStyles.DefaultPivotStyle);

			foreach (var tableStyle in tableStyleEntries)
			{
				if (tableStyle == null) continue;
				// Pivot sets IsBanded and Table sets IsActive. Attributes that are absent leave
				// the defaults of the new definition.
				var outTableStyle = new TableStyleDefinition
				{
					IsTotal = false
				};
				if (tableStyle.Name != null)
					outTableStyle.Name = ColorConverter.Decode(tableStyle.Name);
				if (tableStyle.Pivot.HasValue)
					outTableStyle.IsBanded = tableStyle.Pivot.Value;
				if (tableStyle.Table.HasValue)
					outTableStyle.IsActive = tableStyle.Table.Value;
				if (tableStyle.TableStyleElement != null)
				{
					var elements = new Dictionary<TableStyleElementType, TableStyleElement>();
					foreach (var tsElement in tableStyle.TableStyleElement)
					{
						if (tsElement == null) continue;
						var elementType = TableStyleElementType.WholeTable;
						// Matching on the type string ignores case. Elements with a null or
						// unknown type are skipped.
						if (tsElement.Type != null && Enum.TryParse(tsElement.Type, true, out elementType))
						{
							// Several elements of the same type merge into one. A later DxfId or
							// Size overrides an earlier one.
							if (!elements.TryGetValue(elementType, out var outTSElement))
							{
								outTSElement = new TableStyleElement(namedStyles, true);
								outTSElement.IsBuiltIn = false;
								elements.Add(elementType, outTSElement);
							}
							outTSElement.Type = elementType;
							if (tsElement.DxfId.HasValue)
								outTSElement.DxfIndex = tsElement.DxfId.Value;
							if (tsElement.Size.HasValue)
								outTSElement.Size = (uint)tsElement.Size.Value;
						}
					}
					foreach (var pair in elements)
					{
						outTableStyle.Elements.Add(pair.Value);
					}
				}
				// A table style with no element list is still added, with no elements.
				excelStyles.Source.Add(outTableStyle);
			}
		}

		private void SaveCellStyleDxfs(AutoIo.Styles.StyleSheet inStyleSheet, INamedStyles namedStyles, Dictionary<int, int> xfCrosstab)
		{
			// Both pivot passes skip style names that are empty or that have no matching
			// definition from SaveTableStyle. Matched row styles are marked as highlighted.
			if (inStyleSheet.PivotStyles == null)
				return;
			var excelCsxfs = inStyleSheet.PivotStyles.RowStyles;
			if (excelCsxfs != null)
				foreach (var styleCsxf in excelCsxfs)
				{
					if (string.IsNullOrEmpty(styleCsxf.Name))
						continue;
					var outTableStyle = namedStyles.StyleSet.Source[styleCsxf.Name];
					if (outTableStyle == null) continue;
					outTableStyle.IsHighlighted = true;

					foreach (var styleCxf in styleCsxf.Elements)
					{
						var outDxfElement = new TableStyleElement(namedStyles, true);
						// An element is kept only if its type parses and its DxfId is a key of
						// xfCrosstab. Otherwise the new element is dropped.
						if (Enum.TryParse(styleCxf.Type, true, out TableStylePart tagType))
						{
							outDxfElement.Type = TableStyleMapper.ToStyleElementType(tagType);
							if (xfCrosstab.TryGetValue(ElementModel.ToInt(styleCxf.DxfId), out var dxfIndex))
							{
								outDxfElement.DxfIndex = dxfIndex;
								outTableStyle.Elements.Add(outDxfElement);
							}
						}
					}
				}
		}

		private void SaveDxfs(AutoIo.Styles.StyleSheet inStyleSheet, INamedStyles namedStyles, Dictionary<int, int> xfCrosstab)
		{
			if (inStyleSheet.PivotStyles == null)
				return;
			var excelCsxfs = inStyleSheet.PivotStyles.ColumnStyles;
			if (excelCsxfs != null)
				foreach (var styleCsxf in excelCsxfs)
				{
					if (string.IsNullOrEmpty(styleCsxf.Name))
						continue;
					var outTableStyle = namedStyles.StyleSet.Source[styleCsxf.Name];
					if (outTableStyle == null)
						continue;
					// The column-style pass is the same as the row-style pass, except that it
					// marks matched definitions as striped.
					outTableStyle.IsStriped = true;
					foreach (var styleCxf in styleCsxf.Elements)
					{
						var outDxfElement = new TableStyleElement(namedStyles, true);
						if (Enum.TryParse(styleCxf.Type, true, out TableStylePart tagType))
						{
							outDxfElement.Type = TableStyleMapper.ToStyleElementType(tagType);
							if (xfCrosstab.TryGetValue(ElementModel.ToInt(styleCxf.DxfId), out var dxfIndex))
							{
								outDxfElement.DxfIndex = dxfIndex;
								outTableStyle.Elements.Add(outDxfElement);
							}
						}
					}
				}
		}

		/// <summary>
		/// Each named pattern maps to the value of the same name. Any other value becomes None.
		/// </summary>
		public static PatternType2 ConvertPatternFill(FillPatternKind excellPattern)
		{
			switch (excellPattern)
			{
				case FillPatternKind.None:
					return PatternType2.None;
				case FillPatternKind.Solid:
					return PatternType2.Solid;
				case FillPatternKind.DarkGray:
					return PatternType2.DarkGray;
				case FillPatternKind.MediumGray:
					return PatternType2.MediumGray;
				case FillPatternKind.LightGray:
					return PatternType2.LightGray;
				case FillPatternKind.Gray125:
					return PatternType2.Gray125;
				case FillPatternKind.Gray0625:
					return PatternType2.Gray0625;
				case FillPatternKind.DarkHorizontal:
					return PatternType2.DarkHorizontal;
				case FillPatternKind.DarkVertical:
					return PatternType2.DarkVertical;
				case FillPatternKind.DarkDown:
					return PatternType2.DarkDown;
				case FillPatternKind.DarkUp:
					return PatternType2.DarkUp;
				case FillPatternKind.DarkGrid:
					return PatternType2.DarkGrid;
				case FillPatternKind.DarkTrellis:
					return PatternType2.DarkTrellis;
				case FillPatternKind.LightHorizontal:
					return PatternType2.LightHorizontal;
				case FillPatternKind.LightVertical:
					return PatternType2.LightVertical;
				case FillPatternKind.LightDown:
					return PatternType2.LightDown;
				case FillPatternKind.LightUp:
					return PatternType2.LightUp;
				case FillPatternKind.LightGrid:
					return PatternType2.LightGrid;
				case FillPatternKind.LightTrellis:
					return PatternType2.LightTrellis;
				default:
					return PatternType2.None;
			}
		}

		/// <summary>
		/// Top, Center and Bottom carry over. Any other value, such as a justify or distributed
		/// setting, becomes Center.
		/// </summary>
		public static VerticalAlignment ConvertVerticalAlignment(VerticalAlignment2 excellPattern)
		{
			switch (excellPattern)
			{
				case VerticalAlignment2.Top:
					return VerticalAlignment.Top;
				case VerticalAlignment2.Center:
					return VerticalAlignment.Center;
				case VerticalAlignment2.Bottom:
					return VerticalAlignment.Bottom;
				default:
					return VerticalAlignment.Center;
			}
		}

		/// <summary>
		/// Six values carry over by name. Anything else becomes General.
		/// </summary>
		public static HorizontalAlignment ConvertHorizontalAlignment(HorizontalAlignment2 excellPattern)
		{
			switch (excellPattern)
			{
				case HorizontalAlignment2.Left:
					return HorizontalAlignment.Left;
				case HorizontalAlignment2.Center:
					return HorizontalAlignment.Center;
				case HorizontalAlignment2.Right:
					return HorizontalAlignment.Right;
				case HorizontalAlignment2.General:
					return HorizontalAlignment.General;
				case HorizontalAlignment2.CenterContinuous:
					return HorizontalAlignment.CenterContinuous;
				case HorizontalAlignment2.Distributed:
					return HorizontalAlignment.Distributed;

				default:
					return HorizontalAlignment.General;
			}
		}
	}
}
