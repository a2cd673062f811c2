/*
 * Builds a tree of named export parts from a spreadsheet document and writes it either as a
 * package with one entry per part or as one nested JSON object. Both save methods run inside
 * RunWithWorkbook and RunWithFreshValueTable, which change document state for the duration and
 * restore it in finally blocks. They then call BuildPartList, which runs PrepareWorkbook and
 * appends parts in a fixed order. One WorkbookExportContext is shared by every part writer of a
 * save, and later Add methods read collections stored on it. The package path joins names with "/"
 * into entry paths, while the buffered path first nests slash-named entries and merges siblings
 * that share a name.
 */
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;
using GrapeCity.Documents.Excel.Writer;
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
	internal partial class WorkbookPackageWriter
	{
		/// <summary>
		/// The cast uses `as`, so this returns null when the stored object does not implement
		/// IPackageOpener, and SaveWorkbook would then throw NullReferenceException at OpenPackage.
		/// </summary>
		public static IPackageOpener PackageOpener
		{
			get
			{
				return AppContext.d.q as IPackageOpener;
			}
		}

		/// <summary>
		/// Chooses one of three ways to run the save. Without macros the action gets the document
		/// itself. A shared document is cloned, and the clone gets auto refresh, so the original is
		/// not handed to the action. Otherwise the active sheet and UniqueNames are snapshotted,
		/// names are cleared and auto refresh is turned off while the action runs; the finally
		/// block then restores the sheet and names and drops the last worksheet.
		/// </summary>
		private static void RunWithWorkbook(SpreadsheetDocument document, Action<SpreadsheetDocument> action)
		{
			if (!document.HasMacros)
			{
				action(document);
				return;
			}
			if (document.IsShared)
			{
				SpreadsheetDocument clone = document.Clone();
				clone.SetAutoRefresh(true);
				action(clone);
				return;
			}
			Worksheet2 activeSheet = document.ActiveWorksheet2;
			// The names are copied before Clear, or they could not be restored. Because the copy
			// is a HashSet, a name present twice comes back once.
			HashSet<string> hashSet = new HashSet<string>(document.UniqueNames);
			document.UniqueNames.Clear();
			document.SetAutoRefresh(false);
			try
			{
				action(document);
			}
			finally
			{
				// This whole block runs even when the action throws, so the active sheet and names
				// are put back in both cases.
				document.ActiveWorksheet2 = activeSheet;
				document.UniqueNames.Clear();
				foreach (string item in hashSet)
				{
					document.UniqueNames.Add(item);
				}
				// This removes whatever worksheet is last at this point, whatever the action did
				// to the collection.
				document.Worksheets2.RemoveAt(document.Worksheets2.Count - 1);
			}
		}

		/// <summary>
		/// Each leaf of the part tree becomes its own package entry. The package is disposed inside
		/// both wrappers, so it is complete before the document state is restored.
		/// </summary>
		public static void SaveWorkbook(SpreadsheetDocument document, Stream output, SjsSaveOptions options)
		{
			RunWithWorkbook(document, delegate(SpreadsheetDocument workbook)
			{
				RunWithFreshValueTable(workbook, delegate
				{
					List<PartEntry> list = BuildPartList(workbook, options);
					// The package is created only after BuildPartList returns, so this method
					// writes nothing to output while the list is still being built.
					using (IPackage package = PackageOpener.OpenPackage(output, FileAccessMode.Create, true))
					{
						WritePackage(list, package, "");
					}
				});
			});
		}

		/// <summary>
		/// ExpandNestedPaths must run before MergeDuplicateEntries. For example,
		/// AddChartColorStyles adds a top-level entry named "charts/" plus a name next to the
		/// "charts" group from AddCharts. Expansion turns it into a second "charts" group holding
		/// the child, and the merge then folds that child into the first "charts" group, so the
		/// JSON has one "charts" property.
		/// </summary>
		public static void SaveWorkbookBuffered(SpreadsheetDocument document, Stream output, SjsSaveOptions options)
		{
			RunWithWorkbook(document, delegate(SpreadsheetDocument workbook)
			{
				RunWithFreshValueTable(workbook, delegate
				{
					List<PartEntry> list = BuildPartList(workbook, options);
					ExpandNestedPaths(list);
					MergeDuplicateEntries(list);
					using (JsonWriterBase writer = XmlWriterFactory.CreateWriter(output))
					{
						WriteJson(list, writer);
					}
				});
			});
		}

		/// <summary>
		/// Replaces Protection.u with an empty ValueTable for the length of the action and
		/// reinstates the saved instance in finally, even on an exception. Anything added to the
		/// table during the save is dropped with the temporary instance.
		/// </summary>
		private static void RunWithFreshValueTable(SpreadsheetDocument document, Action action)
		{
			ValueTable valueTable = document.Protection.u;
			document.Protection.u = new ValueTable();
			try
			{
				action();
			}
			finally
			{
				document.Protection.u = valueTable;
			}
		}

		/// <summary>
		/// The loop walks backwards from the original last index, so chains appended at the end are
		/// not visited by this loop. Each slash-named entry is rebuilt as a chain of new nodes
		/// under its first segment, and its index is recorded for removal. For example,
		/// "charts/colors1" with a part becomes a "charts" node whose only child is the leaf
		/// "colors1", keeping the part and extension.
		/// </summary>
		private static void ExpandNestedPaths(List<PartEntry> entries)
		{
			if (entries == null)
			{
				return;
			}
			List<int> list = new List<int>();
			for (int num = entries.Count - 1; num >= 0; num--)
			{
				PartEntry entry = entries[num];
				// A name with more segments, such as "a/b/c", yields the chain a, b, c, with one
				// node per segment.
				if (entry.Name.Contains("/"))
				{
					list.Add(num);
					string[] array = entry.Name.Split('/');
					PartEntry parent = new PartEntry(array[0], new List<PartEntry>());
					// The new chain keeps the child list of the entry. A leaf part on a
					// slash-named entry (g set, h null) becomes the innermost node.
					entries.Add(parent);
					for (int i = 1; i < array.Length; i++)
					{
						// Only the last segment takes the part. Middle segments, and a last
						// segment when the entry has no part, get new empty child lists.
						PartEntry child = (entry.Part != null && i == array.Length - 1) ? new PartEntry(array[i], entry.Part, entry.Extension) : new PartEntry(array[i], new List<PartEntry>());
						parent.Entries.Add(child);
						parent = child;
					}
					if (entry.Entries != null)
					{
						parent.Entries.AddRange(entry.Entries);
					}
				}
			}
			// Indices were added in descending order, so each removal leaves the lower indices
			// still to be removed valid.
			foreach (int item in list)
			{
				entries.RemoveAt(item);
			}
			// Recursion runs after the removals, so the children of the newly appended chains,
			// which include the copied entry.Entries, are expanded too. The null check at the top
			// ends recursion for nodes without a child list.
			foreach (PartEntry h in entries)
			{
				ExpandNestedPaths(h.Entries);
			}
		}

		/// <summary>
		/// The first entry with a given name keeps its place. Later entries with the same name give
		/// their children to it and are removed. Names are compared with the dictionary's default
		/// ordinal comparison, so names that differ only in case stay separate. Example:
		/// [charts{chart1}, charts{colors1}] becomes [charts{chart1, colors1}].
		/// </summary>
		private static void MergeDuplicateEntries(List<PartEntry> entries)
		{
			if (entries == null)
			{
				return;
			}
			Dictionary<string, PartEntry> dictionary = new Dictionary<string, PartEntry>();
			List<int> list = new List<int>();
			for (int i = 0; i < entries.Count; i++)
			{
				PartEntry entry = entries[i];
				if (!dictionary.TryGetValue(entry.Name, out var value))
				{
					dictionary.Add(entry.Name, entry);
					continue;
				}
				value.Entries.AddRange(entry.Entries);
				list.Add(i);
			}
			// Indices were collected in ascending order, so they are removed from the end
			// backwards to keep the earlier ones valid.
			for (int num = list.Count - 1; num >= 0; num--)
			{
				entries.RemoveAt(list[num]);
			}
			// Recursion runs after merging, so children gathered from several duplicates are
			// deduplicated among themselves as well.
			foreach (PartEntry h in entries)
			{
				MergeDuplicateEntries(h.Entries);
			}
		}

		/// <summary>
		/// Runs these steps in this fixed order before any part is built. SetReadOnly(true) is
		/// applied here and nothing in this method turns it back off.
		/// </summary>
		public static void PrepareWorkbook(SpreadsheetDocument document)
		{
			document.SyncExternalReferences();
			document.SetReadOnly(true);
			document.Compact();
			RefreshThreadedCommentShapes(document);
			document.RecalculateAll();
			RefreshEvents(document);
			TouchSheetCharts(document);
		}

		/// <summary>
		/// Only ThreadedCommentShape instances have their anchors updated; every other shape is
		/// left unchanged.
		/// </summary>
		private static void RefreshThreadedCommentShapes(SpreadsheetDocument document)
		{
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				foreach (Shape2 shape in item.Shapes)
				{
					if (shape is ThreadedCommentShape commentShape)
					{
						commentShape.UpdateAnchor();
					}
				}
			}
		}

		/// <summary>
		/// The value of each `f` read is discarded, so these loops exist only for whatever the
		/// getter does. This covers both table sort states and the sheet-level conditions.
		/// </summary>
		private static void TouchSortFields(SpreadsheetDocument document)
		{
			foreach (Worksheet2 sheet in document.Worksheets2)
			{
				foreach (TableDefinition table in sheet.Tables.Tables)
				{
					foreach (SortFieldData sortField in table.SortState.Conditions)
					{
						_ = sortField.f;
					}
				}
				foreach (SortFieldData sortField2 in sheet.PrintOptions.Conditions)
				{
					_ = sortField2.f;
				}
			}
		}

		/// <summary>
		/// Order matters here. Embedded files are copied into context.Media before AddAttachments
		/// reads Media, and AddCharts, AddChartColorStyles, AddAttachments and AddMedia read
		/// collections of the context rather than the document.
		/// </summary>
		private static List<PartEntry> BuildPartList(SpreadsheetDocument document, SjsSaveOptions options)
		{
			PrepareWorkbook(document);
			WorkbookExportContext context = new WorkbookExportContext
			{
				SaveOptions = options
			};
			// Defaults are given the context's ImageRegistry, whose Parts AddMedia later emits as
			// the "media" group.
			context.Defaults.Initialize(document, context.ImageRegistry);
			TouchSortFields(document);
			document.CollectDrawingIds();
			List<PartEntry> list = new List<PartEntry>
			{
				new PartEntry("workbook", new WorkbookWriter2(document, context)),
				new PartEntry("theme", new ThemePart(document.Events.WorkbookTheme.vh)),
				new PartEntry("styles", new StylesheetWriter(document, context))
			};
			// context.DrawingPart is set only on this branch, and AddVmlDrawings passes it on.
			// AddVmlDrawings runs before AddDrawings, so it finds no "drawings" entry and adds
			// one, and AddDrawings then adds a second. The package path writes both groups under
			// "drawings/", and the buffered path merges them into one.
			if (options.IncludeStyles)
			{
				context.DrawingPart = new DrawingPart2();
				AddVmlDrawings(document, context, list);
				AddDrawings(document, context, list);
			}
			AddSheets(document, context, list);
			// The flag is true when either collection has items. It gates the metadata part, the
			// rich data group and, together with IncludeStyles, the media group.
			bool flag = document.Protection.dc.Count > 0 || document.Protection.db.Count > 0;
			if (flag)
			{
				list.Add(new PartEntry("metadata", new MetadataPart(context)));
			}
			// The shared strings part is added on every save, whatever the options.
			list.Add(new PartEntry("sharedStrings", new RichTextItemWriter(document)));
			AddControlProperties(document, list);
			if (document.EmbeddedFiles.Count > 0)
			{
				foreach (KeyValuePair<string, byte[]> item in document.EmbeddedFiles)
				{
					context.Media[item.Key] = item.Value;
				}
			}
			if (flag)
			{
				AddRichDataParts(context, list);
			}
			if (options.IncludeStyles)
			{
				AddPivotParts(document, list, context);
				AddPersonList(document, list);
				AddComments(document, context, list);
				AddThreadedComments(document, list);
				AddTables(document, list, context);
				AddSlicers(document, context, list);
				AddTimelines(document, context, list);
				AddAttachments(context, list);
				AddCharts(document, context, list);
				AddChartColorStyles(context, list);
			}
			if (options.IncludeStyles || flag)
			{
				AddMedia(document, context, list);
			}
			AddDocumentProperties(document, list);
			// External links are written only when formulas are included.
			if (options.IncludeFormulas)
			{
				AddExternalLinks(document, list);
			}
			return list;
		}

		/// <summary>
		/// Always adds the same four rich data parts under "richdata", and each one gets the shared
		/// context.
		/// </summary>
		private static void AddRichDataParts(WorkbookExportContext context, List<PartEntry> parts)
		{
			List<PartEntry> item = new List<PartEntry>
			{
				new PartEntry("rdrichvaluestructure", new RichValueStructurePart(context)),
				new PartEntry("rdrichvalue", new RichValuePart(context)),
				new PartEntry("richValueRel", new RichValueRelPart(context)),
				new PartEntry("rdRichValueWebImage", new RichValueWebImagePart(context))
			};
			parts.Add(new PartEntry("richdata", item));
		}

		/// <summary>
		/// Each tuple of Relationships is deconstructed into a name and a block. The entry name
		/// contains a slash, so the package path writes it under "charts/", and the buffered path
		/// relies on ExpandNestedPaths to nest it.
		/// </summary>
		private static void AddChartColorStyles(WorkbookExportContext context, List<PartEntry> parts)
		{
			foreach (var (name, block) in context.Relationships)
			{
				PartEntry item = new PartEntry("charts/" + name, new ColorStyleWriter(block));
				parts.Add(item);
			}
		}

		/// <summary>
		/// Makes one folder per note that has at least one attachment, plus one entry per media
		/// key. When a key has no data, TryGetValue leaves the value null, so null is passed to the
		/// part. The empty extension makes the package path exactly the name. The group is omitted
		/// when it would be empty.
		/// </summary>
		private static void AddAttachments(WorkbookExportContext context, List<PartEntry> parts)
		{
			List<PartEntry> list = new List<PartEntry>();
			foreach (NoteItem note in context.Notes)
			{
				List<PartEntry> list2 = new List<PartEntry>();
				foreach (AttachmentEntry item in note.Attachments)
				{
					note.Data.TryGetValue(item.c, out AttachmentData2 value);
					list2.Add(new PartEntry(item.c, new DataUriAttachmentPart(item.d, value?.f), string.Empty));
				}
				if (list2.Count > 0)
				{
					list.Add(new PartEntry(note.Folder, list2));
				}
			}
			foreach (KeyValuePair<string, byte[]> item2 in context.Media)
			{
				list.Add(new PartEntry(item2.Key, new TextOrBinaryPart(item2.Value), string.Empty));
			}
			if (list.Count > 0)
			{
				parts.Add(new PartEntry("attachments", list));
			}
		}

		/// <summary>
		/// Numbering runs across all sheets and counts only properties whose h is set. For example,
		/// two on the first sheet and one on the second give ctrlProp1, ctrlProp2 and ctrlProp3.
		/// The same name is also given to each part.
		/// </summary>
		private static void AddControlProperties(SpreadsheetDocument document, List<PartEntry> parts)
		{
			List<PartEntry> list = new List<PartEntry>();
			int num = 1;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				foreach (ControlProperties properties in item.Extents.ce)
				{
					if (properties.h != null)
					{
						list.Add(new PartEntry("ctrlProp" + num, new CtrlPropPart("ctrlProp" + num, properties.h)));
						num++;
					}
				}
			}
			if (list.Count > 0)
			{
				parts.Add(new PartEntry("ctrlProps", list));
			}
		}

		/// <summary>
		/// Each entry becomes one property. A part takes precedence over a child list. A
		/// stream-based part is inserted as a raw string value, and any other part writes itself.
		/// Child lists recurse into a nested object.
		/// </summary>
		private static void WriteJson(List<PartEntry> entries, JsonWriterBase writer)
		{
			writer.BeginObject();
			foreach (PartEntry item in entries)
			{
				writer.WritePropertyName2(item.Name);
				if (item.Part != null)
				{
					if (item.Part.IsStreamBased)
					{
						writer.WriteRawValue2(item.Part.ToStringValue());
					}
					else
					{
						item.Part.Write(writer);
					}
				}
				else if (item.Entries != null)
				{
					WriteJson(item.Entries, writer);
				}
			}
			writer.EndObject();
		}

		/// <summary>
		/// A leaf is written at prefix + name + extension, and a group extends the prefix with its
		/// name and "/". For example, sheet1 inside "sheets" is written at "sheets/sheet1" followed
		/// by its Extension.
		/// </summary>
		private static void WritePackage(List<PartEntry> entries, IPackage package, string prefix)
		{
			foreach (PartEntry item in entries)
			{
				if (item.Part != null)
				{
					WritePart(package, item.Part, prefix + item.Name + item.Extension);
				}
				else if (item.Entries != null)
				{
					WritePackage(item.Entries, package, prefix + item.Name + "/");
				}
			}
		}

		/// <summary>
		/// All sheet parts share one RelationshipCounters. Each part gets its 1-based name and its
		/// 0-based position, so the third sheet is "sheet3" with index 2.
		/// </summary>
		private static void AddSheets(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			RelationshipCounters counters = new RelationshipCounters();
			List<PartEntry> list = new List<PartEntry>();
			int num = 1;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				string text = $"sheet{num}";
				list.Add(new PartEntry(text, new WorksheetPart(document, item, counters, context, text, num - 1)));
				num++;
			}
			if (list.Count != 0)
			{
				parts.Add(new PartEntry("sheets", list));
			}
		}

		/// <summary>
		/// The counter is incremented before use and is not reset per sheet, so tables are named
		/// table1, table2 and so on across the whole workbook.
		/// </summary>
		private static void AddTables(SpreadsheetDocument document, List<PartEntry> parts, WorkbookExportContext context)
		{
			int num = 0;
			List<PartEntry> list = new List<PartEntry>();
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				foreach (TableDefinition table in item.Tables.Tables)
				{
					num++;
					list.Add(new PartEntry($"table{num}", new TablePart(table, context)));
				}
			}
			if (list.Count != 0)
			{
				parts.Add(new PartEntry("tables", list));
			}
		}

		private static void AddPivotParts(SpreadsheetDocument document, List<PartEntry> parts, WorkbookExportContext context)
		{
			int num = 1;
			List<PartEntry> list = new List<PartEntry>();
			foreach (PivotCache2 item in ((PivotCacheSet)document.Styles).CachesToSave)
			{
				list.Add(new PartEntry($"pivotCacheDefinition{num}", new PivotCacheDefinitionElement(item, num, context)));
				// The post-increment runs after the records name is formed, so
				// pivotCacheDefinition1 and pivotCacheRecords1 share the number 1.
				list.Add(new PartEntry($"pivotCacheRecords{num++}", new PivotCacheRecordsElement(item, context)));
			}
			if (list.Count > 0)
			{
				parts.Add(new PartEntry("pivotCache", list));
			}
			int num2 = 1;
			List<PartEntry> list2 = new List<PartEntry>();
			foreach (Worksheet2 item2 in document.GetSheets(false))
			{
				// Pivot table numbers run across all sheets, starting at 1.
				foreach (PivotTableModel table2 in ((PivotSheet)item2.Conditions).Tables)
				{
					PivotTableModel model = table2;
					if (table2.IsDeferred)
					{
						model = model.Snapshot;
					}
					list2.Add(new PartEntry($"pivotTable{num2++}", new PivotTablePart(table2, document, context)));
				}
			}
			if (list2.Count > 0)
			{
				parts.Add(new PartEntry("pivotTables", list2));
			}
		}

		/// <summary>
		/// The app and core parts both depend on the built-in property count, while the custom part
		/// depends only on custom properties.
		/// </summary>
		private static void AddDocumentProperties(SpreadsheetDocument document, List<PartEntry> parts)
		{
			List<PartEntry> list = new List<PartEntry>();
			if (document.BuiltInDocumentProperties.Count > 0)
			{
				list.Add(new PartEntry("docPropsApp", new DocPropsAppPart(document)));
				list.Add(new PartEntry("docPropsCore", new DocPropsCorePart(document)));
			}
			if (document.CustomDocumentProperties.Count > 0)
			{
				list.Add(new PartEntry("docPropsCustom", new CustomPropsPart(document)));
			}
			if (list.Count > 0)
			{
				parts.Add(new PartEntry("docProps", list));
			}
		}

		/// <summary>
		/// Only sheets whose drawing layer reports a drawing part are numbered, so a sheet without
		/// one does not use up a number. Anchors are copied into a new WorksheetDrawing, relation
		/// ids are assigned, and then the part is built. One factory serves every drawing.
		/// </summary>
		private static void AddDrawings(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			DrawingPartFactory factory = new DrawingPartFactory();
			List<PartEntry> list = new List<PartEntry>();
			int num = 0;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				ISheetDrawingLayer pictures = (ISheetDrawingLayer)item.Pictures;
				if (pictures.HasDrawingPart)
				{
					WorksheetDrawing drawing = new WorksheetDrawing();
					drawing.d = pictures.aeu;
					foreach (Drawing.OOModels.DrawingAnchor item2 in pictures.aet)
					{
						drawing.c.Add(item2);
					}
					DrawingPartWriter.AssignDrawingRelationIds(drawing);
					num++;
					list.Add(new PartEntry("drawing" + num, new DrawingXmlPart(drawing, context, factory, item.UsedRangeCount)));
				}
			}
			if (list.Count != 0)
			{
				parts.Add(new PartEntry("drawings", list));
			}
		}

		/// <summary>
		/// Each sheet can contribute up to two drawings: the one built from the sheet, when not
		/// null, and the control context's own drawing when its h flag is set. Each drawing goes
		/// through g before being numbered vmlDrawing1, vmlDrawing2 and so on.
		/// </summary>
		private static void AddVmlDrawings(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			List<DrawingData> list = new List<DrawingData>();
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				ControlContext controlContext = item.PrintSetup as ControlContext;
				DrawingData drawingData = VmlShapeBuilder.b(item, context.DrawingPart);
				if (drawingData != null)
				{
					list.Add(drawingData);
				}
				if (controlContext.zl != null && controlContext.zl.b.h)
				{
					list.Add(controlContext.zl.b);
				}
			}
			List<PartEntry> list2 = new List<PartEntry>();
			int num = 0;
			foreach (DrawingData item2 in list)
			{
				VmlShapeBuilder.g(item2);
				num++;
				list2.Add(new PartEntry($"vmlDrawing{num}", new VmlDrawingPart2(item2, context)));
			}
			if (list2.Count == 0)
			{
				return;
			}
			// If a "drawings" group is already present, the VML drawings are appended to it
			// instead of creating a second group of that name.
			PartEntry drawings = parts.Find((PartEntry x) => string.Equals(x.Name, "drawings"));
			if (drawings == null)
			{
				parts.Add(new PartEntry("drawings", list2));
			}
			else
			{
				drawings.Entries.AddRange(list2);
			}
		}

		/// <summary>
		/// The person list is written only when ObjectModel exists and has at least one name item.
		/// </summary>
		private static void AddPersonList(SpreadsheetDocument document, List<PartEntry> parts)
		{
			DefinedNameScope scope = document.ObjectModel;
			if (scope != null && scope.Names.Items.Count > 0)
			{
				parts.Add(new PartEntry("personList", new PersonListPart(document)));
			}
		}

		/// <summary>
		/// Only sheets with legacy or threaded comments get a comments part, numbered from 1. This
		/// walks Worksheets2, while AddThreadedComments walks GetSheets(false) with its own
		/// counter.
		/// </summary>
		private static void AddComments(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			int num = 1;
			foreach (Worksheet2 sheet in document.Worksheets2)
			{
				CommentSheet commentSheet = (CommentSheet)sheet.CellComments;
				ThreadedCommentSheet threadedSheet = (ThreadedCommentSheet)sheet.Sparklines;
				if (commentSheet.Comments.g.Count > 0 || threadedSheet.Count > 0)
				{
					parts.Add(new PartEntry("comments" + num, new CommentsPart(commentSheet, threadedSheet)));
					num++;
				}
			}
		}

		private static void AddThreadedComments(SpreadsheetDocument document, List<PartEntry> parts)
		{
			int num = 1;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				// A threadedComment part is added only for sheets with threaded comments. The
				// number is passed to the writer as well as used in the name.
				if (((ThreadedCommentSheet)item.Sparklines).Count > 0)
				{
					parts.Add(new PartEntry("threadedComment" + num, new Writer.ThreadedCommentsWriter(item, num)));
					num++;
				}
			}
		}

		/// <summary>
		/// Each kind has its own counter. Chart and chartEx parts share the "charts" group, and
		/// data charts go to "dataCharts". For example, items of kinds Chart, ChartEx and Chart
		/// become chart1, chartEx1 and chart2. Owner values outside these three cases are ignored.
		/// </summary>
		private static void AddCharts(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			if (context.Parts.Count == 0)
			{
				return;
			}
			List<PartEntry> list = new List<PartEntry>();
			List<PartEntry> list2 = new List<PartEntry>();
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			foreach (CacheKey item in context.Parts)
			{
				switch (item.Owner)
				{
				case DrawingRelationType.Chart:
				{
					num++;
					fst chart = (fst)item.Payload;
					list.Add(new PartEntry("chart" + num, new ChartStylePart(chart, context)));
					break;
				}
				case DrawingRelationType.ChartEx:
				{
					num2++;
					fst chartEx = (fst)item.Payload;
					list.Add(new PartEntry("chartEx" + num2, new ChartExPart("chartEx", chartEx.e as ChartDocument, context)));
					break;
				}
				case DrawingRelationType.DataChart:
				{
					num3++;
					VmlDrawingModel dataChart = (VmlDrawingModel)item.Payload;
					list2.Add(new PartEntry("dataChart" + num3, new VmlDrawingPart(dataChart)));
					break;
				}
				}
			}
			if (list.Count != 0)
			{
				parts.Add(new PartEntry("charts", list));
			}
			if (list2.Count != 0)
			{
				parts.Add(new PartEntry("dataCharts", list2));
			}
		}

		/// <summary>
		/// Unlike most groups, "slicerCaches" and "slicers" are added even when empty. Each sheet
		/// can produce up to two slicer parts: one for slicers whose cache lists Tables, then one
		/// for slicers whose cache has a single Table. A sheet with both kinds takes two
		/// consecutive numbers.
		/// </summary>
		private static void AddSlicers(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			List<PartEntry> list = new List<PartEntry>();
			int num = 1;
			foreach (ISlicerCache2 cache in document.Charts.pv)
			{
				if (cache is SlicerCache3 slicerCache)
				{
					list.Add(new PartEntry("slicerCache" + num, new SlicerCachePart("SlicerCache", slicerCache)));
					num++;
				}
			}
			parts.Add(new PartEntry("slicerCaches", list));
			List<PartEntry> list2 = new List<PartEntry>();
			int num2 = 1;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				if (item.Outlines.qa.Count <= 0)
				{
					continue;
				}
				List<Slicer3> list3 = new List<Slicer3>();
				List<Slicer3> list4 = new List<Slicer3>();
				foreach (Slicer3 slicer in item.Outlines.qa)
				{
					// A lookup result that is not a SlicerCache3, including null, fails the
					// pattern, so that slicer is skipped.
					if (document.Charts.pv[slicer.CacheName] is SlicerCache3 owner)
					{
						if (owner.Table != null)
						{
							list4.Add(slicer);
						}
						else if (owner.Tables != null && owner.Tables.Count > 0)
						{
							list3.Add(slicer);
						}
					}
				}
				if (list3.Count > 0)
				{
					list2.Add(new PartEntry("slicer" + num2, new SlicerCacheWriter("Slicer", list3)));
					num2++;
				}
				if (list4.Count > 0)
				{
					list2.Add(new PartEntry("slicer" + num2, new SlicerCacheWriter("Slicer", list4)));
					num2++;
				}
			}
			parts.Add(new PartEntry("slicers", list2));
		}

		/// <summary>
		/// Both timeline groups are always added. Only SlicerCache4 objects become cache parts, and
		/// each sheet with items produces one timeline part that covers all of them.
		/// </summary>
		private static void AddTimelines(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			List<PartEntry> list = new List<PartEntry>();
			int num = 1;
			foreach (DrawingObject drawingObject in document.Pictures.qe)
			{
				if (drawingObject is SlicerCache4 timelineCache)
				{
					list.Add(new PartEntry("timelineCache" + num, new TimelineCacheWriter("timelineCache", timelineCache)));
					num++;
				}
			}
			parts.Add(new PartEntry("timelineCaches", list));
			List<PartEntry> list2 = new List<PartEntry>();
			int num2 = 1;
			foreach (Worksheet2 item in document.GetSheets(false))
			{
				if (item.Merges.qj.Count <= 0)
				{
					continue;
				}
				List<ShapeItem> list3 = new List<ShapeItem>();
				foreach (IShape2 shape in item.Merges.qj)
				{
					// The `as` conversion places null in the list for any item that is not a
					// ShapeItem.
					list3.Add(shape as ShapeItem);
				}
				list2.Add(new PartEntry("timeline" + num2, new TimelinesWriter("timeline", list3)));
				num2++;
			}
			parts.Add(new PartEntry("timelines", list2));
		}

		private static void RefreshEvents(SpreadsheetDocument document)
		{
			document.Events.als(true, true);
		}

		/// <summary>
		/// Each sheet's Charts is read and the value discarded, so the loop exists only for
		/// whatever that getter does.
		/// </summary>
		private static void TouchSheetCharts(SpreadsheetDocument document)
		{
			foreach (Worksheet2 sheet in document.Worksheets2)
			{
				_ = sheet.Charts;
			}
		}

		/// <summary>
		/// Ids start just after the worksheet count. With 3 worksheets and 2 external references
		/// the parts are rId4 and rId5, and each part gets its reference index, 0 and 1.
		/// </summary>
		private static void AddExternalLinks(SpreadsheetDocument document, List<PartEntry> parts)
		{
			int num = document.Worksheets2.Count + 1;
			List<PartEntry> list = new List<PartEntry>();
			for (int i = 0; i < document.ExternalReferences.Count; i++)
			{
				string text = "rId" + (num + i);
				list.Add(new PartEntry(text, new ExternalLinkPart(document, i, text)));
			}
			if (list.Count > 0)
			{
				parts.Add(new PartEntry("externalLinks", list));
			}
		}

		/// <summary>
		/// The "media" group is added even when the registry has no parts, and its children are the
		/// registry's Parts.
		/// </summary>
		private static void AddMedia(SpreadsheetDocument document, WorkbookExportContext context, List<PartEntry> parts)
		{
			parts.Add(new PartEntry("media", context.ImageRegistry.Parts));
		}

		/// <summary>
		/// A stream-based node writes straight into the entry stream. Any other node writes through
		/// a writer created over that stream. The using declarations dispose the writer before the
		/// stream.
		/// </summary>
		public static void WritePart(IPackage package, ExportPart node, string path)
		{
			using Stream stream = package.OpenEntry(path).Open();
			if (node.IsStreamBased)
			{
				node.WriteTo(stream);
				return;
			}
			using JsonWriterBase writer = XmlWriterFactory.CreateWriter(stream);
			node.Write(writer);
		}
	}
	/// <summary>
	/// Holds shared string constants for element and attribute names, name prefixes and file
	/// extensions. Several names have the same value, such as "c" for CellElement, ColorElement and
	/// ChildCellTag, so a value alone does not tell which of them was meant.
	/// </summary>
	internal class XmlNames
	{
		public static string JsonExtension = ".json";

		public static string XmlExtension = ".xml";

		public static string NodePrefix = "n_";

		public static string ColorPrefix = "c_";

		public static string LosslessFormat = "lossless";

		public static string RelsSuffix = "rels";

		public static string RelationshipsElement = "Relationships";

		public static string XmlnsAttribute = "xmlns";

		public static string SharedColorsElement = "sharedColors";

		public static string NumFmtsElement = "numFmts";

		public static string DrawingNamespacePrefix = "a";

		public static string FormulaElement = "f";

		public static string FontsElement = "fonts";

		public static string FormulaPrefix = "f";

		public static string ValueElement = "v";

		public static string DataElement = "d";

		public static string CellElement = "c";

		public static string TextElement = "t";

		public static string FillsElement = "fills";

		public static string StyleElement = "s";

		public static string PatternElement = "p";

		public static string ColorElement = "c";

		public static string DiagonalTag = "d";

		public static string TintAttribute = "t";

		public static string PatternTag = "p";

		public static string BorderItemsElement = "borderItems";

		public static string SideTag = "s";

		public static string BordersElement = "borders";

		public static string LeftTag = "l";

		public static string RightTag = "r";

		public static string TopTag = "t";

		public static string BottomTag = "b";

		public static string VerticalTag = "v";

		public static string HorizontalTag = "h";

		public static string UnderlineTag = "u";

		public static string DoubleTag = "d";

		public static string CellXfsElement = "cellXfs";

		public static string CellStyleXfsElement = "cellStyleXfs";

		public static string ChildCellTag = "c";

		public static string FormulaTag = "f";

		public static string HeightAttribute = "h";

		public static string ValueAttribute = "v";

		public static string BoldTag = "b";

		public static string LeadingTag = "l";

		public static string WidthTag = "w";

		public static string SelectionTag = "se";

		public static string SheetTag = "st";

		public static string SheetIdTag = "s";

		public static string TableStyleTag = "ts";

		public static string QuotePrefixTag = "q";

		public static string VerticalAlignTag = "va";

		public static string YearTag = "y";

		public static string ZeroTag = "z";

		public static string RowTag = "r";

		public static string ErrorTag = "e";

		public static string UnitTag = "u";

		public static string GroupTag = "g";

		public static string IndexTag = "i";

		public static string ImageTag = "im";

		public static string OutlineTag = "o";

		public static string BlankTag = "bl";

		public static string XTag = "x";

		public static string BitmapTag = "bi";

		public static string NumberTag = "n";

		public static string KeyTag = "k";

		public static string PivotTag = "p";

		public static string TableBodyTag = "tb";

		public static string LockedTag = "lo";

		public static string CenterTopTag = "ct";

		public static string CenterBottomTag = "cb";

		public static string DiagonalDownTag = "dd";

		public static string JustifyTag = "j";

		public static string NamedStylesMapElement = "namedStylesMap";

		public static string HtmlFontsElement = "htmlFonts";

		public static string CommonSharedStringsElement = "commonSharedStrings";

		public static string FormatStringsElement = "formatStrings";

		public static string RefAttribute = "ref";

		public static string AllowCellOverflowAttribute = "allowCellOverflow";

		public static string AttributeTag = "a";
	}
}
