/*
 * Turns a template workbook into a generated report. For each template sheet it collects the
 * interesting cells into a ReportNode tree and parses their template expressions. It then links
 * each node to its left and top parents and computes the cell regions every node owns. Generate
 * and GenerateInPlace evaluate that tree against the supplied data, build one SheetTemplateWriter
 * per output sheet and write the results into the target workbook. Generate can also split each
 * sheet into pages by paper size or by a count-per-page group. Options and the per-sheet
 * layoutRows/layoutColumns sets are shared state: Options is set first, and the two sets are
 * rebuilt for each sheet by BuildSheetNode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.TemplateSpread;
namespace GrapeCity.Documents.Excel.Template
{
	internal partial class WorkbookTemplateProcessor
	{
		/// <summary>
		/// One parser shared by every instance; ParseCell uses it only during in-place generation,
		/// to turn a cell's style text token into the node's Style.
		/// </summary>
		private static readonly CellStyleParser styleParser = new CellStyleParser();
		private TemplateHost host;
		/// <summary>
		/// Assigned from the template's cell map at the start of Generate and GenerateInPlace.
		/// Almost every tree-building and pagination step reads these options, so none of the
		/// private builders can run before one of those two entry points has assigned them.
		/// </summary>
		private ParserOptions options;
		private ParserOptions Options
		{
			get
			{
				return this.options;
			}
			set
			{
				this.options = value;
			}
		}
		/// <summary>
		/// Rows that got a layout record from RecordLayout on the sheet being built. BuildSheetNode
		/// replaces the set for every sheet. With IncludeAllCells, CollectCells adds a column-0
		/// node for each row below its last extent that is missing here, so that row's height and
		/// hidden state are recorded too.
		/// </summary>
		private HashSet<int> layoutRows = new HashSet<int>();
		/// <summary>
		/// Columns that got a layout record from RecordLayout on the current sheet. With
		/// IncludeAllCells, CollectCells adds a row-0 node for each column up to the last extent
		/// that is missing here.
		/// </summary>
		private HashSet<int> layoutColumns = new HashSet<int>();
		public WorkbookTemplateProcessor(TemplateHost host)
		{
			this.host = host;
		}
		/// <summary>
		/// Full generation pipeline: build the report tree, clear the target's template sheets,
		/// evaluate against the data, create one writer per output sheet, paginate, then write.
		/// When parseResult is a TemplateParseResult, only the tree is built and handed back; the
		/// target is not touched.
		/// </summary>
		public void Generate(IWorkbook2 target, IWorkbook2 template, IDictionary<string, object> data, CancellationToken cancellationToken, object parseResult)
		{
			// Options come from the template's cell map. The two overrides below make every cell
			// shift act on entire rows and columns and make RecordLayout capture row heights,
			// column widths and hidden flags.
			this.Options = ParserOptionsFactory.Create(template.CellMap);
			this.Options.ShiftMode = CellShiftMode.EntireRowColumn;
			this.Options.PreserveLayout = true;
			// Parse-only mode builds the tree with a null data source, so nothing is evaluated,
			// and stores the root on the caller's result object.
			TemplateParseResult result = parseResult as TemplateParseResult;
			if (result != null)
			{
				result.Root = this.BuildReportTree(template, null, false, false, cancellationToken);
				return;
			}
			// The raw dictionary is wrapped into a DataSourceScope that the tree builder and the
			// evaluator both resolve names against.
			IDataSource dataSource = this.CreateDataSource(data);
			ReportNode root = this.BuildReportTree(template, dataSource, false, false, cancellationToken);
			// The target receives the template's context before any sheet is cleared; ParseCell
			// adds collected fonts to a workbook Context list when CollectFonts is set.
			target.Context = template.Context;
			this.ClearTemplateSheets(target, root);
			// These steps run in a fixed order. Writers need the evaluated tree, pagination needs
			// the writers, PrepareSheets must see the full page list, and FinalizeSheets expects
			// pages in output order.
			EvalNode evalNode = this.Calculate(root, dataSource, false, cancellationToken);
			IList<SheetTemplateWriter> writers = this.CreateWriters(evalNode, cancellationToken);
			IList<CalcContext> pages = this.Paginate(writers);
			this.PrepareSheets(pages);
			this.FinalizeSheets(target, pages, cancellationToken);
		}
		/// <summary>
		/// In-place variant. It keeps the shift mode taken from the template's options, builds the
		/// tree with region grouping and in-place parsing, and writes the writers directly, with no
		/// pagination step.
		/// </summary>
		public void GenerateInPlace(IWorkbook2 target, IWorkbook2 template, IDictionary<string, object> data, CancellationToken cancellationToken, object parseResult)
		{
			this.Options = ParserOptionsFactory.Create(template.CellMap);
			TemplateParseResult result = parseResult as TemplateParseResult;
			if (result != null)
			{
				result.Root = this.BuildReportTree(template, null, true, true, cancellationToken);
				return;
			}
			IDataSource dataSource = this.CreateDataSource(data);
			// Grouping is requested here, but BuildReportTree turns it off again when the options'
			// ShiftMode is EntireRowColumn.
			ReportNode root = this.BuildReportTree(template, dataSource, true, true, cancellationToken);
			target.Context = template.Context;
			this.ClearTemplateSheets(target, root);
			EvalNode evalNode = this.Calculate(root, dataSource, true, cancellationToken);
			IList<SheetTemplateWriter> writers = this.CreateWriters(evalNode, cancellationToken);
			// Each writer becomes one sheet. FinalizeInPlace also rebuilds pivot caches and
			// restores chart shapes afterwards.
			this.FinalizeInPlace(target, writers, cancellationToken);
		}
		/// <summary>
		/// Empties the target copies of every enabled template sheet: all cells over the whole grid
		/// are cleared and every shape is deleted. Sheets whose scope is disabled, meaning
		/// CollectCells found nothing to process, keep their content. A sheet name missing from the
		/// target is skipped.
		/// </summary>
		private void ClearTemplateSheets(IWorkbook2 workbook, ReportNode root)
		{
			foreach (ReportNode child in root.Children)
			{
				if (child.NodeType == ScopeLevel.Worksheet)
				{
					SheetScope scope = (SheetScope)child;
					if (scope.IsEnabled2)
					{
						Worksheet2 sheet = (Worksheet2)workbook.Worksheets[scope.Sheet.Name];
						if (sheet != null)
						{
							IWorksheet worksheet = (IWorksheet)sheet.Tag2;
							// 2147483647 rows and columns is the "whole sheet" range, so no
							// used-range calculation is needed.
							worksheet.Range[0, 0, 2147483647, 2147483647].Clear();
							foreach (GrapeCity.Documents.Excel.Drawing.IShape shape in ((GrapeCity.Documents.Excel.Drawing.IWorksheetDrawing)worksheet).Shapes)
							{
								shape.Delete();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Makes worksheet index i match page i by inserting copies of source sheets where pages
		/// outnumber sheets. If the two counts are already equal, nothing changes, even when names
		/// differ. Example: sheets [A, B] and pages [A, A, B] (A split in two). A matches A and
		/// both indexes advance. B against the second A does not match, so a copy of A is inserted
		/// at index 1 and only the page index moves. B then matches B. Result: [A, A-copy, B].
		/// </summary>
		private void SyncSheetOrder(IWorkbook2 workbook, IList<CalcContext> pages)
		{
			List<string> sheetNames = new List<string>();
			foreach (Worksheet3 sheet in workbook.Worksheets)
			{
				sheetNames.Add(sheet.Name);
			}
			List<string> pageNames = new List<string>();
			foreach (CalcContext page in pages)
			{
				if (page.SourceSheet != null)
				{
					pageNames.Add(page.SourceSheet.Name);
				}
				else
				{
					pageNames.Add(page.SourceName);
				}
			}
			// sheetNames is a snapshot taken before any insertion, so the comparisons below use
			// the original order while indexes passed to InsertSheetCopy refer to the live
			// workbook.
			if (sheetNames.Count != pageNames.Count)
			{
				int sheetIndex = 0;
				int pageIndex = 0;
				while (sheetIndex < sheetNames.Count && pageIndex < pageNames.Count)
				{
					// On a mismatch the page has no sheet yet, so a copy is inserted at the
					// current sheet position and the same sheet is compared with the next page.
					if (!sheetNames[sheetIndex].Equals(pageNames[pageIndex]))
					{
						this.InsertSheetCopy(workbook, pages[pageIndex], sheetIndex);
						pageIndex++;
					}
					else
					{
						sheetIndex++;
						pageIndex++;
					}
				}
				// Pages left over once the sheet list is exhausted get copies appended at the end
				// of the workbook.
				while (pageIndex < pageNames.Count)
				{
					this.InsertSheetCopy(workbook, pages[pageIndex], workbook.Worksheets.Count);
					pageIndex++;
				}
			}
		}
		/// <summary>
		/// Clones a page's source sheet into the workbook at the given index, then applies
		/// SetRangesValue over the whole-sheet range with PartKinds.All. Nothing is inserted when
		/// the page has no source sheet or the source is not a Worksheet2, which leaves sheet and
		/// page indexes out of step for later steps.
		/// </summary>
		private void InsertSheetCopy(IWorkbook2 workbook, CalcContext page, int index)
		{
			Worksheet3 source = page.SourceSheet;
			if (source != null)
			{
				Worksheet3 copy = (source as Worksheet2)?.CloneIntoWorkbook(workbook, index);
				if (copy != null)
				{
					List<CellRange5> ranges = new List<CellRange5>
					{
						new CellRange5(0, 0, 2147483647, 2147483647)
					};
					copy.SetRangesValue(ranges, PartKinds.All, true);
				}
			}
		}
		/// <summary>
		/// Lets every page see the complete page list. Generate calls it after pagination and
		/// before FinalizeSheets.
		/// </summary>
		public void PrepareSheets(IList<CalcContext> pages)
		{
			foreach (CalcContext page in pages)
			{
				page.NotifyParent(pages);
			}
		}
		/// <summary>
		/// Writes each page into the worksheet at the same index. SyncSheetOrder runs first to
		/// establish that pairing. Skipped sheet writers keep their index but are not written. When
		/// KeepTemplateSheets is on, a second pass inserts copies of the template sheets beside the
		/// generated ones.
		/// </summary>
		public void FinalizeSheets(IWorkbook2 workbook, IList<CalcContext> pages, CancellationToken cancellationToken)
		{
			// These options come from the target workbook's cell map, not from the Options
			// property, so they carry the target's settings such as KeepTemplateSheets.
			ParserOptions parserOptions = ParserOptionsFactory.Create(workbook.CellMap);
			HashSet<string> usedNames = new HashSet<string>();
			List<string> generatedNames = new List<string>();
			this.SyncSheetOrder(workbook, pages);
			for (int i = 0; i < pages.Count; i++)
			{
				CalcContext page = pages[i];
				// Only a SheetTemplateWriter can be skipped. Pages of other types, such as
				// paginated page roots, are always written.
				if (!(page is SheetTemplateWriter) || !WorkbookTemplateProcessor.IsSheetSkipped((SheetTemplateWriter)page))
				{
					Worksheet3 sheet = workbook.Worksheets[i];
					// Renaming only happens when a target name exists and differs. A name already
					// taken in the workbook is made unique by SheetNameHelper instead of
					// overwritten.
					if (!string.IsNullOrEmpty(page.TargetName) && sheet.Name != page.TargetName)
					{
						if (workbook.Worksheets[page.TargetName] == null)
						{
							sheet.Name = page.TargetName;
						}
						else
						{
							sheet.Name = SheetNameHelper.MakeUnique(page.TargetName, sheet);
						}
					}
					// generatedNames is filled in page order, and the template-copy pass below
					// reads it back in the same order using the same skip test.
					if (parserOptions.KeepTemplateSheets)
					{
						usedNames.Add(sheet.Name);
						generatedNames.Add(sheet.Name);
					}
					// Headers, images, protection settings and password data are copied from the
					// source sheet before the cell content is written.
					sheet.CloneHeaders(page.SourceSheet, true);
					sheet.CopyImages(page.SourceSheet);
					sheet.ProtectionAlgorithm = page.SourceSheet.ProtectionAlgorithm;
					sheet.Password = page.SourceSheet.Password;
					sheet.ProtectionSalt = page.SourceSheet.ProtectionSalt;
					sheet.Encoding = page.SourceSheet.Encoding;
					sheet.IsProtected2 = page.SourceSheet.IsProtected2;
					// A fresh clone per page, so changes to the shift mode and flags never leak
					// into parserOptions or other pages. The shift mode is forced only when
					// IncludeAllCells is on.
					ParserOptions writeOptions = parserOptions.Clone();
					if (writeOptions.IncludeAllCells)
					{
						writeOptions.ShiftMode = CellShiftMode.EntireRowColumn;
					}
					writeOptions.PreserveLayout = true;
					writeOptions.CollectFonts = true;
					page.WriteToSheet(sheet, writeOptions, false, cancellationToken);
				}
			}
			// Inserts at most one template copy per source sheet. Example: source "Sales" produces
			// "Sales_Page1" and "Sales_Page2". On the first page "Sales" is not yet used, so a
			// copy named "Sales" is inserted and recorded. On the second page "Sales" is used and
			// differs from the generated name, so nothing more is inserted.
			if (parserOptions.KeepTemplateSheets)
			{
				int inserted = 0;
				int nameIndex = 0;
				for (int j = 0; j < pages.Count; j++)
				{
					CalcContext page = pages[j];
					if (!(page is SheetTemplateWriter) || !WorkbookTemplateProcessor.IsSheetSkipped((SheetTemplateWriter)page))
					{
						// Advanced only for pages that pass the same skip test as the first loop,
						// so it stays aligned with generatedNames.
						string generatedName = generatedNames[nameIndex++];
						if (page.SourceSheet != null)
						{
							// A copy is made when the template name is still free, or when the
							// generated sheet took the template's own name. In the second case the
							// copy gets the "_Template" suffix.
							if (!usedNames.Contains(page.SourceSheet.Name) || generatedName == page.SourceSheet.Name)
							{
								string templateName = page.SourceSheet.Name;
								if (generatedName == page.SourceSheet.Name)
								{
									templateName += "_Template";
								}
								// inserted counts the copies already placed, so j + inserted is
								// the current index of generated sheet j, and the copy lands just
								// before it.
								Worksheet3 copy = page.SourceSheet.CloneTo(workbook, j + inserted);
								// 31 characters is the Excel limit for sheet names; the suffix can
								// push a name past it.
								if (templateName.Length > 31)
								{
									templateName = templateName.Substring(0, 31);
								}
								// A truncated name can collide with a generated sheet name;
								// MakeUnique then derives a different one.
								if (generatedNames.Contains(templateName))
								{
									templateName = SheetNameHelper.MakeUnique(templateName, copy);
								}
								usedNames.Add(templateName);
								copy.Name = templateName;
								inserted++;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// A sheet writer is skipped when its scope is disabled and not spanning. BuildSheetNode
		/// disables sheets for which CollectCells produced no node table, and CollectCells marks
		/// sheets with formula cells as spanning.
		/// </summary>
		private static bool IsSheetSkipped(SheetTemplateWriter writer)
		{
			SheetScope scope = (SheetScope)writer.RootNode.Element;
			return !scope.IsEnabled2 && !scope.IsSpanning;
		}
		/// <summary>
		/// In-place counterpart of FinalizeSheets for unpaginated writers. It also copies sheet
		/// visibility, rebuilds pivot caches and restores chart shapes after all content is
		/// written. Its template-copy pass skips sheets that had no parsed template cell.
		/// </summary>
		public void FinalizeInPlace(IWorkbook2 workbook, IList<SheetTemplateWriter> writers, CancellationToken cancellationToken)
		{
			ParserOptions parserOptions = ParserOptionsFactory.Create(workbook.CellMap);
			HashSet<string> usedNames = new HashSet<string>();
			List<string> generatedNames = new List<string>();
			// SyncSheetOrder takes CalcContext items, so the writers are copied into a new list of
			// that type.
			this.SyncSheetOrder(workbook, writers.Cast<CalcContext>().ToList<CalcContext>());
			for (int i = 0; i < writers.Count; i++)
			{
				SheetTemplateWriter writer = writers[i];
				if (!WorkbookTemplateProcessor.IsSheetSkipped(writer))
				{
					int sheetIndex = i;
					// Right after this lookup the sheet's Shapes are set to null. Chart shapes are
					// brought back in the restore loop below, after every sheet has been written.
					Worksheet3 sheet = workbook.Worksheets[sheetIndex];
					(sheet as Worksheet2).Shapes = null;
					if (!string.IsNullOrEmpty(writer.TargetName) && sheet.Name != writer.TargetName)
					{
						string name;
						if (workbook.Worksheets[writer.TargetName] == null)
						{
							name = writer.TargetName;
						}
						else
						{
							name = SheetNameHelper.MakeUnique(writer.TargetName, sheet);
						}
						sheet.Name = name;
					}
					if (parserOptions.KeepTemplateSheets)
					{
						usedNames.Add(sheet.Name);
						generatedNames.Add(sheet.Name);
					}
					// CloneHeaders receives false here, whereas FinalizeSheets passes true.
					sheet.CloneHeaders(writer.SourceSheet, false);
					sheet.CopyImages(writer.SourceSheet);
					sheet.ProtectionAlgorithm = writer.SourceSheet.ProtectionAlgorithm;
					sheet.Password = writer.SourceSheet.Password;
					sheet.ProtectionSalt = writer.SourceSheet.ProtectionSalt;
					sheet.Encoding = writer.SourceSheet.Encoding;
					sheet.IsProtected2 = writer.SourceSheet.IsProtected2;
					(sheet as Worksheet2).Visible = (writer.SourceSheet as Worksheet2).Visible;
					// Writes with the target's options unchanged, and with the in-place flag set.
					writer.WriteToSheet(sheet, parserOptions, true, cancellationToken);
				}
			}
			// Pivot tables now on the written sheets get their own caches before the shapes that
			// may depend on them are restored.
			WorkbookTemplateProcessor.RebuildPivotCaches(workbook);
			// This flag stays on for the whole restore loop and is turned off only after it. Each
			// writer restores onto the sheet with the same index as in the write loop.
			workbook.CellMap.IsRestoringShapes = true;
			for (int i = 0; i < writers.Count; i++)
			{
				SheetTemplateWriter writer = writers[i];
				Worksheet3 worksheet = workbook.Worksheets[i];
				writer.RestoreChartShapes(worksheet, writer);
			}
			workbook.CellMap.IsRestoringShapes = false;
			if (parserOptions.KeepTemplateSheets)
			{
				int inserted = 0;
				int nameIndex = 0;
				for (int j = 0; j < writers.Count; j++)
				{
					SheetTemplateWriter writer = writers[j];
					if (!WorkbookTemplateProcessor.IsSheetSkipped(writer))
					{
						string generatedName = generatedNames[nameIndex++];
						if (writer.SourceSheet != null)
						{
							if (!usedNames.Contains(writer.SourceSheet.Name) || generatedName == writer.SourceSheet.Name)
							{
								string templateName = writer.SourceSheet.Name;
								if (generatedName == writer.SourceSheet.Name)
								{
									// When the generated sheet kept the template's name and the
									// sheet scope has no parsed template cell (HasSpan false), no
									// "_Template" copy is made. The continue also skips the
									// counters, so later copies are not shifted.
									if (writer.RootNode.Element is SheetScope && !((SheetScope)writer.RootNode.Element).HasSpan)
									{
										continue;
									}
									templateName += "_Template";
								}
								Worksheet3 copy = writer.SourceSheet.CloneTo(workbook, j + inserted);
								if (templateName.Length > 31)
								{
									templateName = templateName.Substring(0, 31);
								}
								if (generatedNames.Contains(templateName))
								{
									templateName = SheetNameHelper.MakeUnique(templateName, copy);
								}
								usedNames.Add(templateName);
								copy.Name = templateName;
								inserted++;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Gives every pivot table in the workbook a cache cloned into the workbook's cache set.
		/// Tables that shared an old table.sheetIndex keep sharing one clone. Example: caches count
		/// 3, tables with old indexes 0, 0 and 2. The first gets a clone at index 3, the second
		/// reuses 3, and the third gets a clone at 4.
		/// </summary>
		private static void RebuildPivotCaches(IWorkbook2 workbook)
		{
			PivotCacheSet cacheSet = (PivotCacheSet)workbook.Styles;
			Dictionary<int, PivotCache2> cachesByIndex = new Dictionary<int, PivotCache2>();
			Dictionary<int, int> newIndexes = new Dictionary<int, int>();
			foreach (Worksheet3 sheet in workbook.Worksheets)
			{
				foreach (PivotTableModel table in ((IPivotEngine)sheet.Conditions).Tables)
				{
					PivotCache2 cache = table.cache;
					if (cache != null)
					{
						int oldIndex = table.sheetIndex;
						PivotCache2 newCache = null;
						int newIndex = 0;
						// The two dictionaries are always filled together, so either test alone
						// would decide the same case.
						if (!cachesByIndex.ContainsKey(oldIndex) || !newIndexes.ContainsKey(oldIndex))
						{
							// The clone keeps its CacheId, but its source data and sheet are
							// dropped so they can be rebound to this workbook below.
							newCache = cache.Clone(cacheSet);
							newCache.CacheId = cache.CacheId;
							newCache.SourceData = null;
							newCache.SourceSheet = null;
							string sourceName = newCache.SourceName;
							if (sourceName != null)
							{
								newCache.SourceName = sourceName;
							}
							// For a worksheet-sourced cache, the source sheet is looked up by name
							// in this workbook. If no sheet has that name, the clone stays without
							// a source sheet.
							if (newCache.loh == PivotCacheSourceType.Worksheet)
							{
								string sourceSheetName = newCache.SourceSheetName;
								Worksheet3 sourceSheet = workbook.Worksheets[sourceSheetName];
								if (sourceSheet != null)
								{
									newCache.SourceSheetName = sourceSheet.Name;
									newCache.SourceSheet = sourceSheet;
								}
							}
							// The new index is the position the clone takes when appended.
							newIndex = cacheSet.Caches.Count;
							cacheSet.Caches.Add(newCache);
							cachesByIndex.Add(oldIndex, newCache);
							newIndexes.Add(oldIndex, newIndex);
						}
						else
						{
							newCache = cachesByIndex[oldIndex];
							newIndex = newIndexes[oldIndex];
						}
						table.cache = newCache;
						table.sheetIndex = newIndex;
					}
				}
			}
		}
		/// <summary>
		/// Wraps every user entry so templates can resolve names through one scope. Table sources
		/// become table nodes. A DataSetSource becomes a nested scope keyed by each DataTable's
		/// name. ObjectDataSource values are rewrapped, and any other value is wrapped as an object
		/// source.
		/// </summary>
		private IDataSource CreateDataSource(IDictionary<string, object> data)
		{
			Dictionary<string, object> sources = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> entry in data)
			{
				ITableDataSource tableDataSource = entry.Value as ITableDataSource;
				if (tableDataSource != null)
				{
					sources.Add(entry.Key, new TableDataSourceNode(tableDataSource));
				}
				else
				{
					// Nested scope: a template reaches a table as entry name, then table name.
					DataSetSource dataSetSource = entry.Value as DataSetSource;
					if (dataSetSource != null)
					{
						Dictionary<string, object> tableSources = new Dictionary<string, object>();
						DataTableCollection tables = dataSetSource.Data.Tables;
						for (int i = 0; i < tables.Count; i++)
						{
							DataTable dataTable = tables[i];
							tableSources.Add(dataTable.TableName, new TableDataSourceNode(new DataTableSource(dataTable)));
						}
						DataSourceScope value = new DataSourceScope(tableSources);
						sources.Add(entry.Key, value);
					}
					else
					{
						// An ObjectDataSource is unwrapped and its Value wrapped again, so the
						// resulting scope never holds the caller's wrapper instance.
						ObjectDataSource wrapped = entry.Value as ObjectDataSource;
						if (wrapped != null)
						{
							sources.Add(entry.Key, new ObjectDataSource(wrapped.Value));
						}
						else
						{
							sources.Add(entry.Key, new ObjectDataSource(entry.Value));
						}
					}
				}
			}
			return new DataSourceScope(sources);
		}
		/// <summary>
		/// Evaluates the report tree against the data. It derives the layout tree, calculates every
		/// GroupNode linked from it with a shared ExpandContext, then runs the layout tree's own
		/// calculation. The group calculations come first, before the tree-wide pass.
		/// </summary>
		private EvalNode Calculate(ReportNode root, IDataSource dataSource, bool inPlace, CancellationToken cancellationToken)
		{
			EvalNode evalNode = root.BuildLayoutTree();
			ExpandContext context = new ExpandContext();
			context.IsForced = inPlace;
			context.Scope = dataSource;
			context.Options = this.Options;
			// Every link of the layout root is calculated, and the cancellation token is passed to
			// each group.
			foreach (KeyValuePair<ReportNode, IList<GroupNode>> link in evalNode.Links)
			{
				foreach (GroupNode group in link.Value)
				{
					group.Calculate(context, cancellationToken);
				}
			}
			// In-place mode sets IsForced on the context above and passes the inPlace flag here as
			// well.
			evalNode.Calculate(dataSource, true, inPlace, this.Options);
			return evalNode;
		}
		/// <summary>
		/// Creates the sheet writers from the evaluated tree. Each writer's root region is hung
		/// under the page tree's first layout group for its link, so later pagination can walk from
		/// writer.RootNode through ParentLink. Several writers for one evaluated sheet get "_Page"
		/// names.
		/// </summary>
		private IList<SheetTemplateWriter> CreateWriters(EvalNode evalNode, CancellationToken cancellationToken)
		{
			TemplateRegion rootRegion = evalNode.Template.BuildPageTree(false);
			rootRegion.Binding = evalNode;
			List<SheetTemplateWriter> writers = new List<SheetTemplateWriter>();
			foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> link in rootRegion.LinksByElement)
			{
				// Only the first layout group of each link receives the writers.
				LayoutGroup group = link.Value[0];
				foreach (EvalNode sheetNode in evalNode.Links[link.Key][0].Children)
				{
					cancellationToken.ThrowIfCancellationRequested();
					List<SheetTemplateWriter> sheetWriters = new List<SheetTemplateWriter>();
					// IsVolatile is set to true before each writer is built. The loop adds another
					// writer as long as the flag reads false after construction, so the writers
					// for one evaluated sheet keep coming until the flag stays true.
					do
					{
						sheetNode.IsVolatile = true;
						SheetTemplateWriter writer = new SheetTemplateWriter(sheetNode, this.Options);
						writer.Options = this.Options;
						writer.RootNode.ParentLink = group;
						group.Children.Add(writer.RootNode);
						sheetWriters.Add(writer);
					}
					while (!sheetNode.IsVolatile);
					// Example: one evaluated sheet "Report" yielding three writers gives target
					// names Report_Page1, Report_Page2 and Report_Page3. AddPages can overwrite
					// these later in Generate.
					if (sheetWriters.Count > 1)
					{
						for (int i = 0; i < sheetWriters.Count; i++)
						{
							sheetWriters[i].TargetName = sheetWriters[i].SourceName + "_Page" + (i + 1).ToString();
						}
					}
					writers.AddRange(sheetWriters);
				}
			}
			return writers;
		}
		/// <summary>
		/// Runs SplitIntoPages on each writer and gathers the pages of consecutive writers with the
		/// same SourceName, so AddPages can number them together. Non-adjacent writers with the
		/// same name form separate groups. Requires at least one writer, because the first name is
		/// read before the loop.
		/// </summary>
		private IList<CalcContext> Paginate(IList<SheetTemplateWriter> writers)
		{
			List<CalcContext> pages = new List<CalcContext>();
			string sourceName = writers[0].SourceName;
			List<CalcContext> sheetPages = new List<CalcContext>();
			foreach (SheetTemplateWriter writer in writers)
			{
				// A change of source name closes the current group; its pages are named and
				// appended before a new group starts.
				if (!string.Equals(writer.SourceName, sourceName))
				{
					this.AddPages(pages, sheetPages, sourceName);
					sourceName = writer.SourceName;
					sheetPages = new List<CalcContext>();
				}
				sheetPages.AddRange(this.SplitIntoPages(writer));
			}
			this.AddPages(pages, sheetPages, sourceName);
			return pages;
		}
		/// <summary>
		/// Appends one sheet's pages and, when there are several, names them SourceName_Page1…n.
		/// The base is truncated so the longest name fits 31 characters. Example: a 30-character
		/// name with 12 pages gives suffix "_page12" (7 characters). The base is cut to 24
		/// characters, so "_Page12" yields 31 characters and "_Page1" yields 30.
		/// </summary>
		private void AddPages(List<CalcContext> pages, List<CalcContext> sheetPages, string sourceName)
		{
			if (sheetPages != null && sheetPages.Count != 0)
			{
				if (sheetPages.Count > 1)
				{
					// The lower-case text only measures length; the names written below use
					// "_Page" with the same number of characters.
					string suffix = "_page" + sheetPages.Count.ToString();
					if (sourceName.Length > 31 - suffix.Length)
					{
						sourceName = sourceName.Substring(0, 31 - suffix.Length);
					}
					for (int i = 0; i < sheetPages.Count; i++)
					{
						sheetPages[i].TargetName = sourceName + "_Page" + (i + 1).ToString();
					}
				}
				pages.AddRange(sheetPages);
			}
		}
		/// <summary>
		/// Decides how one writer's sheet breaks into printed pages. A count-per-page group takes
		/// priority. Sheets with page-detail children, or a workbook that turns
		/// paginate-by-paper-size off, stay one page. Otherwise it projects every region onto a
		/// cell grid, measures against the scaled paper size, and emits one page per column band
		/// and row band.
		/// </summary>
		private List<CalcContext> SplitIntoPages(SheetTemplateWriter writer)
		{
			LayoutGroup countGroup = this.FindCountPerPageGroup(writer.RootNode);
			if (countGroup != null)
			{
				return this.SplitByCountPerPage(writer, countGroup);
			}
			// A page-detail child at the sheet level keeps the sheet whole; no paper-size
			// splitting is tried.
			foreach (ReportNode child in writer.RootNode.Element.Children)
			{
				if (child.NodeType == ScopeLevel.PageDetail || child.NodeType == ScopeLevel.PageDetailParent)
				{
					return new CalcContext[]
					{
						writer
					}.ToList<CalcContext>();
				}
			}
			// Paper-size pagination is on unless the workbook's custom property is the text
			// "False", compared without case.
			CellFormat5 paginateSetting = writer.SourceSheet.Workbook.CellMap.FindCustomProperty("TemplateOptions.PaginateByPaperSize");
			if (paginateSetting != null && paginateSetting.Text.Equals("False", StringComparison.OrdinalIgnoreCase))
			{
				return new CalcContext[]
				{
					writer
				}.ToList<CalcContext>();
			}
			// First pass, breadth-first. Every region except Overwrite regions and their subtrees
			// is placed on the grid. Fill-range regions only contribute their style, so cells
			// copied from the template stay visible underneath.
			PageLayoutBuilder layout = new PageLayoutBuilder();
			Queue<TemplateRegion> queue = new Queue<TemplateRegion>();
			queue.Enqueue(writer.RootNode);
			while (queue.Count > 0)
			{
				TemplateRegion region = queue.Dequeue();
				if (region.Element.FillMode != FillMode2.Overwrite)
				{
					// The sheet's own root region is not placed; only its descendants occupy
					// cells.
					if (region.Element.NodeType != ScopeLevel.Worksheet)
					{
						int row = region.Row;
						int column = region.Column;
						if (region.Element.FillMode != FillMode2.FillRange)
						{
							layout.View.SetCell(row, column, region);
						}
						layout.View.SetStyle(row, column, region.Element.Ordinal);
						if (region.RowSpan > 1 || region.ColumnSpan > 1)
						{
							layout.View.AddSpan(row, column, region.RowSpan, region.ColumnSpan);
						}
					}
					foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> link in region.LinksByElement)
					{
						// A node with two parents appears under both. Its link is followed only
						// when it has at most one parent, or from its leading parent, so each
						// cross region is placed once.
						if (link.Key.Leading == null || link.Key.Trailing == null || link.Key.Leading == region.Element)
						{
							foreach (LayoutGroup group in link.Value)
							{
								foreach (TemplateRegion child in group.Children)
								{
									queue.Enqueue(child);
								}
							}
						}
					}
				}
			}
			// Second pass. Overwrite regions and their whole subtrees are laid over the first-pass
			// grid. Non-overwrite regions are only traversed here so that overwrite regions nested
			// under them are found.
			queue.Enqueue(writer.RootNode);
			while (queue.Count > 0)
			{
				TemplateRegion region = queue.Dequeue();
				if (region.Element.FillMode == FillMode2.Overwrite)
				{
					Queue<TemplateRegion> overwriteQueue = new Queue<TemplateRegion>();
					overwriteQueue.Enqueue(region);
					while (overwriteQueue.Count > 0)
					{
						TemplateRegion overwriteRegion = overwriteQueue.Dequeue();
						int row = overwriteRegion.Row;
						int column = overwriteRegion.Column;
						// The overlap check is off while an overwrite region is placed, so it can
						// replace what the first pass put in that cell; the previous setting is
						// restored right after.
						bool checkOverlap = PageLayoutBuilder.CheckOverlap;
						PageLayoutBuilder.CheckOverlap = false;
						layout.View.SetCell(row, column, overwriteRegion);
						// An overwrite region replaces the cell's style only when its foreground
						// mode is OverwriteWithFormat; otherwise the underlying style stays.
						if (overwriteRegion.Element.Foreground == FillMode.OverwriteWithFormat)
						{
							layout.View.SetStyle(row, column, overwriteRegion.Element.Ordinal);
						}
						PageLayoutBuilder.CheckOverlap = checkOverlap;
						// Any span already on these cells is cleared before the overwrite region's
						// own span is added.
						if (overwriteRegion.RowSpan > 1 || overwriteRegion.ColumnSpan > 1)
						{
							layout.View.ClearSpan(row, column, overwriteRegion.RowSpan, overwriteRegion.ColumnSpan);
							layout.View.AddSpan(row, column, overwriteRegion.RowSpan, overwriteRegion.ColumnSpan);
						}
						foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> link in overwriteRegion.LinksByElement)
						{
							if (link.Key.Leading == null || link.Key.Trailing == null || link.Key.Leading == overwriteRegion.Element)
							{
								foreach (LayoutGroup group in link.Value)
								{
									foreach (TemplateRegion child in group.Children)
									{
										overwriteQueue.Enqueue(child);
									}
								}
							}
						}
					}
				}
				else
				{
					foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> link in region.LinksByElement)
					{
						if (link.Key.Leading == null || link.Key.Trailing == null || link.Key.Leading == region.Element)
						{
							foreach (LayoutGroup group in link.Value)
							{
								foreach (TemplateRegion child in group.Children)
								{
									queue.Enqueue(child);
								}
							}
						}
					}
				}
			}
			// The paper size is enlarged by the inverse of the print zoom. Example: zoom 50 turns
			// a 700-point page height into 1400, because content printed at half size takes half
			// the space. A zoom of 0 or 100 leaves the size unchanged.
			SizeD pageSize = writer.SourceSheet.GetPageSize();
			int zoom = writer.SourceSheet.GetPrintZoom();
			if (zoom > 0 && zoom != 100)
			{
				pageSize.Width *= 100.0 / (double)zoom;
				pageSize.Height *= 100.0 / (double)zoom;
			}
			List<PageBand> rowBands = this.SplitRows(writer, layout, pageSize.Height);
			List<PageBand> columnBands = this.SplitColumns(writer, layout, pageSize.Width);
			List<CalcContext> pages = new List<CalcContext>();
			// If both directions fit in one band, the writer itself is the only page; no page root
			// is built.
			if (rowBands.Count == 1 && columnBands.Count == 1)
			{
				pages.Add(writer);
			}
			else
			{
				// Pages are emitted column band by column band: every row band of the first column
				// band comes before any page of the second.
				for (int i = 0; i < columnBands.Count; i++)
				{
					for (int j = 0; j < rowBands.Count; j++)
					{
						pages.Add(this.CreatePage(writer, layout, rowBands[j], columnBands[i]));
					}
				}
			}
			return pages;
		}
		/// <summary>
		/// Breaks the sheet into horizontal bands no taller than pageHeight. Sizes along the row
		/// axis come from the writer's GetColumns* members and grid rows are indexed by
		/// GetColumnCount. Each band holds repeated header rows, a contiguous run [start, end) and,
		/// when chosen, trailing footer rows. The run is first filled greedily; alignment,
		/// trailing, renderer and anchor rules then pull its end back.
		/// </summary>
		private List<PageBand> SplitRows(SheetTemplateWriter writer, PageLayoutBuilder layout, double pageHeight)
		{
			List<PageBand> bands = new List<PageBand>();
			// Content that fits one page gives a single band covering every row.
			if (writer.GetColumnsTotalSize() > pageHeight)
			{
				int count = writer.GetColumnCount();
				int end;
				for (int start = 0; start < count; start = end)
				{
					double size = 0.0;
					// Header rows repeated on this band are found from the regions at the band's
					// first row. Their height is charged first, so the run gets only what remains.
					CellRefSet repeated = this.GetRepeatRows(writer, layout, start);
					if (repeated != null && repeated.Count > 0)
					{
						foreach (IndexSpan span in repeated)
						{
							for (int j = span.Start; j < span.Start + span.Count; j++)
							{
								size += writer.GetColumnsSizeRange(j, 1);
							}
						}
					}
					end = count;
					// Greedy fill: end becomes the first row that no longer fits. Example: page
					// 100, one 20-point repeated row and 20-point rows. Four rows bring the size
					// to exactly 100, the fifth pushes it to 120, so end = start + 4. If every row
					// fits, end stays at count.
					for (int j = start; j < count; j++)
					{
						size += writer.GetColumnsSizeRange(j, 1);
						if (size > pageHeight)
						{
							end = j;
							break;
						}
					}
					int previousEnd = end;
					// A vertically aligned region that crosses end is moved whole to the next
					// page: end is pulled to its first row. This happens only when the region's
					// own height is below the page height.
					for (int j = end - 1; j > start; j--)
					{
						for (int k = 0; k < writer.GetRowCount(); k++)
						{
							TemplateRegion region = layout.View.GetCell(j, k) as TemplateRegion;
							if (region != null)
							{
								if (region.Element.Alignment == DirectionKind.Vertical || region.Element.Alignment == DirectionKind.Both)
								{
									CellRange5 location = region.Location;
									if (location.EndRow > end && writer.GetColumnsSizeRange(location.Row, location.RowCount) < pageHeight)
									{
										end = location.StartRow;
									}
								}
							}
						}
					}
					CellRefSet trailing = null;
					// The remaining rules run only when the alignment scan did not move end.
					if (end == previousEnd)
					{
						LayoutGroup trailingGroup;
						// Footer rows belong to the regions on the band's last row. Enough rows
						// are given up at the bottom of the run to make room for them.
						trailing = this.GetTrailingRows(writer, layout, end - 1, out trailingGroup);
						if (trailing != null && trailing.Count > 0 && trailingGroup != null)
						{
							size = 0.0;
							foreach (IndexSpan span in trailing)
							{
								for (int j = span.Start; j < span.Start + span.Count; j++)
								{
									size += writer.GetColumnsSizeRange(j, 1);
								}
							}
							double available = 0.0;
							// Walks up from the last row until the freed height covers the footer.
							// If that point is more than one row past the trailing group's start,
							// the run ends there and the footer is appended. Otherwise the run
							// ends no earlier than the group's start and the footer is dropped.
							for (int j = end - 1; j >= start; j--)
							{
								available += writer.GetColumnsSizeRange(j, 1);
								if (available >= size)
								{
									if (j > trailingGroup.AbsoluteX + 1)
									{
										end = j;
									}
									else
									{
										end = Math.Max(j, trailingGroup.AbsoluteX);
										trailing = null;
									}
									break;
								}
							}
						}
						// Renderer rule, tried only when the footer step changed nothing. A group
						// whose regions end inside the run, but whose lowest secondary renderer
						// cells start at or past end, has end moved to the group's last row less
						// one. That row then goes to the next page with those cells.
						if (end == previousEnd)
						{
							HashSet<LayoutGroup> visited = new HashSet<LayoutGroup>();
							for (int j = end - 1; j > start; j--)
							{
								for (int k = 0; k < writer.GetRowCount(); k++)
								{
									TemplateRegion region = layout.View.GetCell(j, k) as TemplateRegion;
									if (region != null && !visited.Contains(region.ParentLink))
									{
										visited.Add(region.ParentLink);
										if (region.Element.Renderer != null && region.Element.Renderer.Secondary != null)
										{
											// The group's end is taken from its last child region;
											// groups reaching past end are not considered.
											TemplateRegion lastRegion = region.ParentLink.Children[region.ParentLink.Children.Count - 1];
											int groupEnd = lastRegion.Row + lastRegion.RowSpan;
											if (groupEnd > end)
											{
												continue;
											}
											// Only the secondary nodes with the greatest template
											// row are checked, that is, the lowest rows below the
											// anchor.
											int maxRow = 0;
											foreach (ReportNode node in region.Element.Renderer.Secondary)
											{
												if (maxRow < node.RowIndex)
												{
													maxRow = node.RowIndex;
												}
											}
											foreach (ReportNode node in region.Element.Renderer.Secondary)
											{
												if (node.RowIndex == maxRow)
												{
													List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroup(region, node);
													int firstRow = 2147483647;
													foreach (TemplateRegion cell in cells)
													{
														if (firstRow > cell.Row)
														{
															firstRow = cell.Row;
														}
													}
													if (firstRow < 2147483647 && firstRow >= end)
													{
														end = groupEnd - 1;
														break;
													}
												}
											}
										}
										if (end != previousEnd)
										{
											break;
										}
									}
								}
								if (end != previousEnd)
								{
									break;
								}
							}
						}
						// Anchor rule. A region whose anchor lies below its own template row, with
						// the anchor's cells starting at or after end, ends the run at that
						// region's row, so the region starts the next page with its anchor.
						previousEnd = end;
						for (int j = start; j < end; j++)
						{
							for (int k = 0; k < writer.GetRowCount(); k++)
							{
								TemplateRegion region = layout.View.GetCell(j, k) as TemplateRegion;
								if (region != null && region.Element.Anchor != null && region.Element.Anchor.RowIndex > region.Element.RowIndex)
								{
									List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroup(region, region.Element.Anchor);
									int firstRow = 2147483647;
									foreach (TemplateRegion cell in cells)
									{
										if (firstRow > cell.Row)
										{
											firstRow = cell.Row;
										}
									}
									if (firstRow < 2147483647 && firstRow >= end)
									{
										end = j;
										break;
									}
								}
							}
							if (end != previousEnd)
							{
								break;
							}
						}
					}
					// The band is the union of repeated rows, the run and any footer rows. When
					// headers exist, their set object is reused as the band's segment set.
					PageBand band = new PageBand();
					if (repeated != null && repeated.Count > 0)
					{
						band.Segments = repeated;
					}
					else
					{
						band.Segments = new CellRefSet();
					}
					band.Segments.Add(start, end - start, true);
					if (trailing != null)
					{
						band.Segments.Add(trailing);
					}
					bands.Add(band);
				}
			}
			else
			{
				// Single band from row 0 covering every row of the sheet.
				bands.Add(new PageBand(0, writer.GetColumnCount()));
			}
			return bands;
		}
		/// <summary>
		/// Column counterpart of SplitRows, measured against pageWidth with the writer's GetRows*
		/// members. Repeated and trailing columns come from Tertiary and Quaternary paginators.
		/// After the greedy fill it applies the alignment pull-back, the trailing-columns step and
		/// the anchor rule; there is no renderer step.
		/// </summary>
		private List<PageBand> SplitColumns(SheetTemplateWriter writer, PageLayoutBuilder layout, double pageWidth)
		{
			List<PageBand> bands = new List<PageBand>();
			if (writer.GetRowsTotalSize() > pageWidth)
			{
				int count = writer.GetRowCount();
				int end;
				for (int start = 0; start < count; start = end)
				{
					double size = 0.0;
					// Columns repeated on every band are charged to the width before the run is
					// filled.
					CellRefSet repeated = this.GetRepeatColumns(writer, layout, start);
					if (repeated != null && repeated.Count > 0)
					{
						foreach (IndexSpan span in repeated)
						{
							for (int j = span.Start; j < span.Start + span.Count; j++)
							{
								size += writer.GetRowsSizeRange(j, 1);
							}
						}
					}
					end = count;
					for (int j = start; j < count; j++)
					{
						size += writer.GetRowsSizeRange(j, 1);
						if (size > pageWidth)
						{
							end = j;
							break;
						}
					}
					int previousEnd = end;
					// Horizontally aligned regions that cross end move whole to the next band when
					// their width alone fits a page.
					for (int j = end - 1; j > start; j--)
					{
						for (int k = 0; k < writer.GetColumnCount(); k++)
						{
							TemplateRegion region = layout.View.GetCell(k, j) as TemplateRegion;
							if (region != null)
							{
								if (region.Element.Alignment == DirectionKind.Horizontal || region.Element.Alignment == DirectionKind.Both)
								{
									CellRange5 location = region.Location;
									if (location.EndColumn > end && writer.GetRowsSizeRange(location.Column, location.ColumnCount) < pageWidth)
									{
										end = location.StartColumn;
									}
								}
							}
						}
					}
					CellRefSet trailing = null;
					if (end == previousEnd)
					{
						LayoutGroup trailingGroup;
						// Trailing columns sit right of an owner. Room is made at the end of the
						// run, or they are dropped when the run would shrink to the trailing
						// group's start.
						trailing = this.GetTrailingColumns(writer, layout, end - 1, out trailingGroup);
						if (trailing != null && trailing.Count > 0 && trailingGroup != null)
						{
							size = 0.0;
							foreach (IndexSpan span in trailing)
							{
								for (int j = span.Start; j < span.Start + span.Count; j++)
								{
									size += writer.GetRowsSizeRange(j, 1);
								}
							}
							double available = 0.0;
							for (int j = end - 1; j >= start; j--)
							{
								available += writer.GetRowsSizeRange(j, 1);
								if (available >= size)
								{
									if (j > trailingGroup.AbsoluteY + 1)
									{
										end = j;
									}
									else
									{
										end = Math.Max(j, trailingGroup.AbsoluteY);
										trailing = null;
									}
									break;
								}
							}
						}
						// Anchor rule along columns: a region whose anchor lies to its right, with
						// the anchor's cells starting at or after end, starts the next band.
						for (int j = start; j < end; j++)
						{
							for (int k = 0; k < writer.GetColumnCount(); k++)
							{
								TemplateRegion region = layout.View.GetCell(k, j) as TemplateRegion;
								if (region != null && region.Element.Anchor != null && region.Element.Anchor.ColumnIndex > region.Element.ColumnIndex)
								{
									List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroup(region, region.Element.Anchor);
									int firstColumn = 2147483647;
									foreach (TemplateRegion cell in cells)
									{
										if (firstColumn > cell.Column)
										{
											firstColumn = cell.Column;
										}
									}
									if (firstColumn < 2147483647 && firstColumn >= end)
									{
										end = j;
										break;
									}
								}
							}
							if (end != previousEnd)
							{
								break;
							}
						}
					}
					PageBand band = new PageBand();
					if (repeated != null && repeated.Count > 0)
					{
						band.Segments = repeated;
					}
					else
					{
						band.Segments = new CellRefSet();
					}
					band.Segments.Add(start, end - start, true);
					if (trailing != null)
					{
						band.Segments.Add(trailing);
					}
					bands.Add(band);
				}
			}
			else
			{
				bands.Add(new PageBand(0, writer.GetRowCount()));
			}
			return bands;
		}
		/// <summary>
		/// Scans every column of the given grid row and collects the rows of header nodes
		/// (Paginator.Primary) attached to the regions found. The result is the set of rows
		/// repeated at the top of a band starting at this row. Merged cells are read through their
		/// top-left cell.
		/// </summary>
		private CellRefSet GetRepeatRows(SheetTemplateWriter writer, PageLayoutBuilder layout, int row)
		{
			CellRefSet rows = new CellRefSet();
			for (int i = 0; i < writer.GetRowCount(); i++)
			{
				TemplateRegion region = null;
				// A cell inside a merged span has no region of its own, so the span's top-left
				// cell supplies it.
				Nullable<CellRange5> merged = layout.View.GetSpan(row, i);
				if (merged.HasValue)
				{
					region = (layout.View.GetCell(merged.Value.Row, merged.Value.Column) as TemplateRegion);
				}
				else
				{
					region = (layout.View.GetCell(row, i) as TemplateRegion);
				}
				if (region != null && region.Element.Paginator != null && region.Element.Paginator.Primary != null)
				{
					foreach (ReportNode node in region.Element.Paginator.Primary)
					{
						foreach (TemplateRegion cell in WorkbookTemplateProcessor.GetCellsForGroup(region, node))
						{
							rows.Add(cell.Location.Row, cell.Location.RowCount);
						}
					}
				}
			}
			return rows;
		}
		/// <summary>
		/// Like GetRepeatRows, but for footer nodes (Paginator.Secondary). It stops at the first
		/// region that has them and reports that region's ParentLink, so SplitRows can tell whether
		/// dropping the footer is better.
		/// </summary>
		private CellRefSet GetTrailingRows(SheetTemplateWriter writer, PageLayoutBuilder layout, int row, out LayoutGroup group)
		{
			group = null;
			CellRefSet rows = new CellRefSet();
			for (int i = 0; i < writer.GetRowCount(); i++)
			{
				TemplateRegion region = null;
				Nullable<CellRange5> merged = layout.View.GetSpan(row, i);
				if (merged.HasValue)
				{
					region = (layout.View.GetCell(merged.Value.Row, merged.Value.Column) as TemplateRegion);
				}
				else
				{
					region = (layout.View.GetCell(row, i) as TemplateRegion);
				}
				if (region != null && region.Element.Paginator != null && region.Element.Paginator.Secondary != null)
				{
					foreach (ReportNode node in region.Element.Paginator.Secondary)
					{
						foreach (TemplateRegion cell in WorkbookTemplateProcessor.GetCellsForGroup(region, node))
						{
							rows.Add(cell.Location.Row, cell.Location.RowCount);
						}
					}
					// Only the first region with footer nodes counts; the scan of the row stops
					// here.
					group = region.ParentLink;
					break;
				}
			}
			return rows;
		}
		/// <summary>
		/// Scans every row of the given grid column for header nodes on the left
		/// (Paginator.Tertiary) and collects their columns, so they can repeat at the left of each
		/// column band.
		/// </summary>
		private CellRefSet GetRepeatColumns(SheetTemplateWriter writer, PageLayoutBuilder layout, int column)
		{
			CellRefSet columns = new CellRefSet();
			for (int i = 0; i < writer.GetColumnCount(); i++)
			{
				TemplateRegion region = null;
				Nullable<CellRange5> merged = layout.View.GetSpan(i, column);
				if (merged.HasValue)
				{
					region = (layout.View.GetCell(merged.Value.Row, merged.Value.Column) as TemplateRegion);
				}
				else
				{
					region = (layout.View.GetCell(i, column) as TemplateRegion);
				}
				if (region != null && region.Element.Paginator != null && region.Element.Paginator.Tertiary != null)
				{
					foreach (ReportNode node in region.Element.Paginator.Tertiary)
					{
						foreach (TemplateRegion cell in WorkbookTemplateProcessor.GetCellsForGroup(region, node))
						{
							columns.Add(cell.Location.Column, cell.Location.ColumnCount);
						}
					}
				}
			}
			return columns;
		}
		/// <summary>
		/// Column counterpart of GetTrailingRows: footer nodes on the right (Paginator.Quaternary)
		/// of the first region that has them, plus that region's group.
		/// </summary>
		private CellRefSet GetTrailingColumns(SheetTemplateWriter writer, PageLayoutBuilder layout, int column, out LayoutGroup group)
		{
			group = null;
			CellRefSet columns = new CellRefSet();
			for (int i = 0; i < writer.GetColumnCount(); i++)
			{
				TemplateRegion region = null;
				Nullable<CellRange5> merged = layout.View.GetSpan(i, column);
				if (merged.HasValue)
				{
					region = (layout.View.GetCell(merged.Value.Row, merged.Value.Column) as TemplateRegion);
				}
				else
				{
					region = (layout.View.GetCell(i, column) as TemplateRegion);
				}
				if (region != null && region.Element.Paginator != null && region.Element.Paginator.Quaternary != null)
				{
					foreach (ReportNode node in region.Element.Paginator.Quaternary)
					{
						foreach (TemplateRegion cell in WorkbookTemplateProcessor.GetCellsForGroup(region, node))
						{
							columns.Add(cell.Location.Column, cell.Location.ColumnCount);
						}
					}
					group = region.ParentLink;
					break;
				}
			}
			return columns;
		}
		/// <summary>
		/// Union of GetCellsForGroup over several nodes; duplicates collapse through the set, and
		/// the result order is not defined.
		/// </summary>
		public static List<TemplateRegion> GetCellsForGroups(TemplateRegion region, List<ReportNode> nodes)
		{
			HashSet<TemplateRegion> cells = new HashSet<TemplateRegion>();
			foreach (ReportNode node in nodes)
			{
				foreach (TemplateRegion cell in WorkbookTemplateProcessor.GetCellsForGroup(region, node))
				{
					cells.Add(cell);
				}
			}
			return cells.ToList<TemplateRegion>();
		}
		/// <summary>
		/// Finds the layout regions that instantiate node as seen from region. Each path from
		/// FindPaths first climbs from region with direction steps, then descends through node
		/// steps in CollectRegions. When there are several paths, only regions reached by every
		/// path are kept. At least one path is expected, since the result starts as null.
		/// </summary>
		public static List<TemplateRegion> GetCellsForGroup(TemplateRegion region, ReportNode node)
		{
			List<List<PathSegment2>> paths = FormulaResolver.FindPaths(region.Element, node);
			HashSet<TemplateRegion> result = null;
			foreach (List<PathSegment2> path in paths)
			{
				TemplateRegion current = region;
				HashSet<TemplateRegion> found = new HashSet<TemplateRegion>();
				int index = 0;
				for (; index < path.Count; index++)
				{
					// Direction steps come first in a path; the first non-direction step ends the
					// climb, and the descent starts at that index.
					DirectionStep step = path[index] as DirectionStep;
					if (step == null)
					{
						break;
					}
					if (step.Direction == PathDirection.Left)
					{
						current = current.Upper;
					}
					else if (step.Direction == PathDirection.Top)
					{
						current = current.Lower;
					}
					else
					{
						// Any other direction climbs until a sheet-level region is reached,
						// preferring Upper over Lower at each step.
						while (!current.Element.IsSheetLevel)
						{
							if (current.Upper != null)
							{
								current = current.Upper;
							}
							else
							{
								current = current.Lower;
							}
						}
					}
				}
				WorkbookTemplateProcessor.CollectRegions(found, current, path, index);
				// The first path's set is taken as is; each later path narrows it to the regions
				// it also reaches.
				if (result == null)
				{
					result = found;
				}
				else
				{
					HashSet<TemplateRegion> common = new HashSet<TemplateRegion>();
					foreach (TemplateRegion cell in result)
					{
						if (found.Contains(cell))
						{
							common.Add(cell);
						}
					}
					result = common;
				}
			}
			return result.ToList<TemplateRegion>();
		}
		/// <summary>
		/// Recursive descent along the node steps of a path. At every step it follows all layout
		/// groups linked to that step's node and all their child regions, and records a region once
		/// the path is used up. A region without a link for the step adds nothing on that branch.
		/// </summary>
		private static void CollectRegions(HashSet<TemplateRegion> found, TemplateRegion region, List<PathSegment2> path, int index)
		{
			if (index == path.Count)
			{
				found.Add(region);
				return;
			}
			NodeStep step = path[index] as NodeStep;
			if (region.LinksByElement.ContainsKey(step.Node))
			{
				foreach (LayoutGroup group in region.LinksByElement[step.Node])
				{
					foreach (TemplateRegion child in group.Children)
					{
						WorkbookTemplateProcessor.CollectRegions(found, child, path, index + 1);
					}
				}
			}
		}
		/// <summary>
		/// Builds one page from a row band and a column band. Segments are placed one after another
		/// on the page. Example: repeated rows 0–1 plus run 40–59 become page rows 0–1 and 2–21.
		/// Every region becomes a PageTreeNode at its page position with its span clipped to the
		/// segment.
		/// </summary>
		private CalcContext CreatePage(SheetTemplateWriter writer, PageLayoutBuilder layout, PageBand rows, PageBand columns)
		{
			List<PageTreeNode> nodes = new List<PageTreeNode>();
			int rowOffset = 0;
			foreach (IndexSpan rowSpan in rows.Segments)
			{
				int columnOffset = 0;
				foreach (IndexSpan columnSpan in columns.Segments)
				{
					for (int row = rowSpan.Start; row < rowSpan.End; row++)
					{
						for (int column = columnSpan.Start; column < columnSpan.End; column++)
						{
							Nullable<CellRange5> merged = layout.View.GetSpan(row, column);
							// A merged span that begins above or left of the segment is emitted
							// once, at its first visible cell, and clipped to the segment.
							// Example: merged rows 38–42 (end 43) in segment 40–59 gives a node at
							// page row rowOffset with a row span of 3.
							if (merged.HasValue && (merged.Value.Row < rowSpan.Start || merged.Value.Column < columnSpan.Start))
							{
								int firstRow = Math.Max(merged.Value.Row, rowSpan.Start);
								int firstColumn = Math.Max(merged.Value.Column, columnSpan.Start);
								if (row != firstRow || column != firstColumn)
								{
									continue;
								}
								int lastRow = Math.Min(merged.Value.EndRow, rowSpan.End);
								int lastColumn = Math.Min(merged.Value.EndColumn, columnSpan.End);
								CellRange5 clipped = new CellRange5(firstRow, firstColumn, lastRow - firstRow, lastColumn - firstColumn);
								TemplateRegion mergedRegion = layout.View.GetCell(merged.Value.Row, merged.Value.Column) as TemplateRegion;
								PageTreeNode mergedNode = new PageTreeNode(mergedRegion.Element);
								mergedNode.StyleIndex = layout.View.GetStyle(merged.Value.Row, merged.Value.Column);
								// For such a clipped merge, the region itself is kept only when
								// its element is flagged as merged or has the Repeat border mode;
								// otherwise the cells are written as a blank node with the same
								// style.
								if (!mergedRegion.Element.IsMerged && mergedRegion.Element.Border != GroupMode.Repeat)
								{
									mergedNode.IsBlank = true;
								}
								else
								{
									mergedNode.Region = mergedRegion;
								}
								mergedNode.Row = rowOffset + firstRow - rowSpan.Start;
								mergedNode.Column = columnOffset + firstColumn - columnSpan.Start;
								mergedNode.RowSpan = clipped.RowCount;
								mergedNode.ColumnSpan = clipped.ColumnCount;
								nodes.Add(mergedNode);
								continue;
							}
							TemplateRegion region = layout.View.GetCell(row, column) as TemplateRegion;
							if (region != null)
							{
								// Ordinary cells keep their region, and their spans are cut at the
								// segment's end so a region never spills into the next segment.
								nodes.Add(new PageTreeNode(region.Element)
								{
									Region = region,
									StyleIndex = layout.View.GetStyle(row, column),
									Row = rowOffset + row - rowSpan.Start,
									Column = columnOffset + column - columnSpan.Start,
									RowSpan = Math.Min(row + region.RowSpan, rowSpan.End) - row,
									ColumnSpan = Math.Min(column + region.ColumnSpan, columnSpan.End) - column
								});
							}
						}
					}
					// The next column segment starts where this one ended on the page; rows
					// advance the same way below.
					columnOffset += columnSpan.Count;
				}
				rowOffset += rowSpan.Count;
			}
			return new SheetPageRoot(writer, rows.Segments, columns.Segments, nodes);
		}
		/// <summary>
		/// Count-per-page pagination. Everything outside the repeating group must fit on each page,
		/// and the group's items are spread over pages by SplitGroups. Direction V measures heights
		/// against page height, otherwise widths against page width. A sheet that fits one page
		/// stays whole.
		/// </summary>
		private List<CalcContext> SplitByCountPerPage(SheetTemplateWriter writer, LayoutGroup group)
		{
			List<CalcContext> pages = new List<CalcContext>();
			SizeD pageSize = writer.SourceSheet.GetPageSize();
			int zoom = writer.SourceSheet.GetPrintZoom();
			if (zoom > 0 && zoom != 100)
			{
				pageSize.Width *= 100.0 / (double)zoom;
				pageSize.Height *= 100.0 / (double)zoom;
			}
			if (group.Template.Direction == ExpansionDirection.V)
			{
				double totalHeight = writer.GetColumnsTotalSize();
				if (totalHeight > pageSize.Height)
				{
					double groupHeight = writer.GetColumnsSizeRange(group.AbsoluteX, group.GroupBounds.RowCount);
					// Space for the group is the page minus everything else on the sheet. Example:
					// page 800, sheet 1500, group 1200 gives 800 − 300 = 500. Zero or less means
					// even one page cannot hold the fixed content, which throws.
					double available = pageSize.Height - (totalHeight - groupHeight);
					if (available <= 0.0)
					{
						throw new InvalidOperationException("The page is too small to fit the minimal content!");
					}
					foreach (List<TemplateRegion> regions in this.SplitGroups(true, writer, group, available))
					{
						pages.Add(new SheetPageRoot(writer, regions));
					}
				}
				else
				{
					pages.Add(writer);
				}
			}
			else
			{
				// Horizontal case: the group's columns are measured from its AbsoluteY over its
				// column count.
				double totalWidth = writer.GetRowsTotalSize();
				if (totalWidth > pageSize.Width)
				{
					double groupWidth = writer.GetRowsSizeRange(group.AbsoluteY, group.GroupBounds.ColumnCount);
					double available = pageSize.Width - (totalWidth - groupWidth);
					if (available <= 0.0)
					{
						throw new InvalidOperationException("The page is too small to fit the minimal content!");
					}
					foreach (List<TemplateRegion> regions in this.SplitGroups(false, writer, group, available))
					{
						pages.Add(new SheetPageRoot(writer, regions));
					}
				}
				else
				{
					pages.Add(writer);
				}
			}
			return pages;
		}
		/// <summary>
		/// Splits the group's first SpanLength child regions into consecutive pages. The first page
		/// uses the first-page budget. Later pages use the middle budget and, when it differs,
		/// retry with the last-page budget. A single resulting page holding several items gives up
		/// its last item to a second page. Throws when an item alone exceeds its budget.
		/// </summary>
		private List<List<TemplateRegion>> SplitGroups(bool vertical, SheetTemplateWriter writer, LayoutGroup group, double available)
		{
			double firstPageSize;
			double lastPageSize;
			double middlePageSize;
			this.ComputeAvailableSizes(vertical, writer, available, out firstPageSize, out lastPageSize, out middlePageSize);
			List<List<TemplateRegion>> pages = new List<List<TemplateRegion>>();
			int start = 0;
			while (start < group.SpanLength)
			{
				double remaining = firstPageSize;
				bool canRetry = false;
				// Only pages after the first can be retried, and only when the middle and last
				// budgets differ.
				if (start > 0)
				{
					remaining = middlePageSize;
					if (middlePageSize != lastPageSize)
					{
						canRetry = true;
					}
				}
				List<TemplateRegion> page = new List<TemplateRegion>();
				int index = start;
				bool retried = false;
				// Greedy fill. Items are added while the budget stays non-negative; the first item
				// that overdraws it is left for the next page.
				while (true)
				{
					page.Clear();
					index = start;
					while (index < group.SpanLength)
					{
						TemplateRegion region = group.Children[index];
						double size = 0.0;
						if (vertical)
						{
							size = writer.GetColumnsSizeRange(region.Row, region.Origin.RowCount);
						}
						else
						{
							size = writer.GetRowsSizeRange(region.Column, region.Origin.ColumnCount);
						}
						remaining -= size;
						// Example: budget 350 and items of 100. Three fit (50 left); the fourth
						// would leave −50, so the page holds three.
						if (remaining < 0.0)
						{
							break;
						}
						page.Add(region);
						index++;
					}
					// When the retry with the last-page budget reaches the end, the final item is
					// taken off again so it goes to a following page; the page then ends one item
					// short of the end.
					if (retried && index == group.SpanLength)
					{
						index = group.SpanLength - 1;
						page.RemoveAt(page.Count - 1);
					}
					if (!canRetry || index == group.SpanLength)
					{
						break;
					}
					remaining = lastPageSize;
					canRetry = false;
					retried = true;
				}
				// An empty page means the next single item is larger than the budget; continuing
				// would never advance start.
				if (page.Count == 0)
				{
					throw new InvalidOperationException("The page is too small to fit the minimal content!");
				}
				start = index;
				pages.Add(page);
			}
			// With everything on one page, the last item is moved to a second page, so a split
			// produces at least two pages whenever the group has two or more items.
			if (pages.Count == 1 && pages[0].Count > 1)
			{
				List<TemplateRegion> lastPage = new List<TemplateRegion>();
				int lastIndex = pages[0].Count - 1;
				lastPage.Add(pages[0][lastIndex]);
				pages[0].RemoveAt(lastIndex);
				pages.Add(lastPage);
			}
			return pages;
		}
		/// <summary>
		/// Starts all three budgets at available and adds the sizes of rows (vertical) or columns
		/// of regions placed only on the first or last page. Their sizes are credited to the page
		/// kinds listed below. Regions are found breadth-first, and a matching region's subtree is
		/// not searched further. Index sets count each row or column once even when several regions
		/// share it.
		/// </summary>
		private void ComputeAvailableSizes(bool vertical, SheetTemplateWriter writer, double available, out double firstPageSize, out double lastPageSize, out double middlePageSize)
		{
			firstPageSize = available;
			lastPageSize = available;
			middlePageSize = available;
			Queue<TemplateRegion> queue = new Queue<TemplateRegion>();
			queue.Enqueue(writer.RootNode);
			HashSet<int> firstPageIndexes = new HashSet<int>();
			HashSet<int> lastPageIndexes = new HashSet<int>();
			HashSet<int> middlePageIndexes = new HashSet<int>();
			while (queue.Count > 0)
			{
				TemplateRegion region = queue.Dequeue();
				// Only regions with a placement and the delete-rows sizing (delete-columns when
				// horizontal) are credited.
				if (region.Element.Placement != PlacementMode.Unset)
				{
					if ((vertical && region.Element.Sizing == NoRepeatAction.DeleteRows) || (!vertical && region.Element.Sizing == NoRepeatAction.DeleteColumns))
					{
						int start;
						int count;
						if (vertical)
						{
							start = region.Row;
							count = region.Origin.RowCount;
						}
						else
						{
							start = region.Column;
							count = region.Origin.ColumnCount;
						}
						for (int i = start; i < start + count; i++)
						{
							// First-page placement: the first instance (Ordinal 0) is credited to
							// the last and middle budgets; every other instance to all three.
							if (region.Element.Placement == PlacementMode.FirstPage)
							{
								if (region.Ordinal == 0)
								{
									lastPageIndexes.Add(i);
									middlePageIndexes.Add(i);
								}
								else
								{
									firstPageIndexes.Add(i);
									lastPageIndexes.Add(i);
									middlePageIndexes.Add(i);
								}
							}
							else if (region.Element.Placement == PlacementMode.LastPage)
							{
								// Last-page placement: the final instance (Ordinal equal to the
								// bound row count minus one) is credited to the first and middle
								// budgets; every other instance to all three.
								if (region.Ordinal == region.Binding.Row - 1)
								{
									firstPageIndexes.Add(i);
									middlePageIndexes.Add(i);
								}
								else
								{
									firstPageIndexes.Add(i);
									lastPageIndexes.Add(i);
									middlePageIndexes.Add(i);
								}
							}
						}
						// The region's children are not queued, so rows under a credited region
						// are never counted twice.
						continue;
					}
				}
				foreach (TemplateRegion child in region.Children)
				{
					queue.Enqueue(child);
				}
			}
			if (firstPageIndexes.Count > 0)
			{
				firstPageSize += this.SumSizes(vertical, writer, firstPageIndexes);
			}
			if (lastPageIndexes.Count > 0)
			{
				lastPageSize += this.SumSizes(vertical, writer, lastPageIndexes);
			}
			if (middlePageIndexes.Count > 0)
			{
				middlePageSize += this.SumSizes(vertical, writer, middlePageIndexes);
			}
		}
		private double SumSizes(bool vertical, SheetTemplateWriter writer, HashSet<int> indexes)
		{
			double total = 0.0;
			foreach (int index in indexes)
			{
				if (vertical)
				{
					total += writer.GetColumnsSizeRange(index, 1);
				}
				else
				{
					total += writer.GetRowsSizeRange(index, 1);
				}
			}
			return total;
		}
		/// <summary>
		/// Depth-first, pre-order search for the first link whose node has Level −1, returning that
		/// link's first layout group. The error text in ParseCell ties Level −1 to a CountPerPage
		/// value of "*".
		/// </summary>
		private LayoutGroup FindCountPerPageGroup(TemplateRegion region)
		{
			foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> link in region.LinksByElement)
			{
				if (link.Key.Level == -1)
				{
					return link.Value[0];
				}
			}
			foreach (TemplateRegion child in region.Children)
			{
				LayoutGroup group = this.FindCountPerPageGroup(child);
				if (group != null)
				{
					return group;
				}
			}
			return null;
		}
		/// <summary>
		/// Builds the workbook root and one sheet scope per worksheet. allNodes gathers every
		/// sheet's nodes; keys start with the sheet name, so they do not collide across sheets.
		/// After all sheets are built, each scope's Layout is set to the scope itself.
		/// </summary>
		private ReportNode BuildReportTree(IWorkbook2 workbook, IDataSource dataSource, bool groupRegions, bool inPlace, CancellationToken cancellationToken)
		{
			// Region grouping is turned off when rows and columns shift as a whole.
			if (groupRegions && this.Options.ShiftMode == CellShiftMode.EntireRowColumn)
			{
				groupRegions = false;
			}
			ReportNode root = new ReportNode();
			root.NodeType = ScopeLevel.Workbook;
			Dictionary<string, ReportNode> allNodes = new Dictionary<string, ReportNode>();
			Dictionary<Worksheet3, Dictionary<string, ReportNode>> nodesBySheet = new Dictionary<Worksheet3, Dictionary<string, ReportNode>>();
			// The workbook's used indexes are passed to CollectCells, which uses them to decide
			// whether a sheet is unreferenced.
			HashSet<int> usedIndexes = ((SpreadsheetDocument)workbook).GetUsedIndexes();
			List<SheetScope> scopes = new List<SheetScope>();
			foreach (Worksheet3 sheet in workbook.GetWorksheets(false))
			{
				ReportNode sheetNode = this.BuildSheetNode(dataSource, allNodes, nodesBySheet, sheet, groupRegions, inPlace, cancellationToken, usedIndexes);
				sheetNode.Leading = root;
				scopes.Add(sheetNode as SheetScope);
			}
			foreach (SheetScope scope in scopes)
			{
				((ReportNode)scope).Layout = scope;
			}
			return root;
		}
		/// <summary>
		/// Builds one sheet's scope. CollectCells gathers nodes; a sheet without a node table is
		/// disabled. The steps after that run in a fixed order: parents, merging, fill ranges,
		/// grouping, bindings, sheet name, pieces, paginators, renderers, dependents, table names,
		/// sort paths, bounds, regions, and finally cross nodes.
		/// </summary>
		private ReportNode BuildSheetNode(IDataSource dataSource, Dictionary<string, ReportNode> allNodes, Dictionary<Worksheet3, Dictionary<string, ReportNode>> nodesBySheet, Worksheet3 sheet, bool groupRegions, bool inPlace, CancellationToken cancellationToken, HashSet<int> usedIndexes)
		{
			CellFormatList<TemplateSpread.CellKey> cellMap = null;
			// A cell map is built only when the options ask for one and are not including every
			// cell.
			if (this.Options.UseCellMap && !this.Options.IncludeAllCells)
			{
				cellMap = SpreadRegionState.BuildCellMap(sheet as Worksheet2);
			}
			SheetBinding binding = new SheetBinding(sheet as Worksheet2, cellMap);
			SheetScope scope = new SheetScope();
			scope.NodeType = ScopeLevel.Worksheet;
			scope.Sheet = sheet;
			this.layoutRows = new HashSet<int>();
			this.layoutColumns = new HashSet<int>();
			Dictionary<ReportNode, ObjectPairToken> parentTokens;
			// A sheet name containing "{{" is itself a template, which keeps CollectCells from
			// treating the sheet as plain content.
			bool hasTemplateName = sheet.Name.Contains("{{");
			this.CollectCells(binding, scope, out parentTokens, nodesBySheet, inPlace, usedIndexes, hasTemplateName);
			Dictionary<string, ReportNode> nodes;
			if (!nodesBySheet.TryGetValue(sheet, out nodes))
			{
				nodes = null;
			}
			// CollectCells created no node table for this sheet. The scope is disabled and, unless
			// IncludeAllCells is on, owns the whole grid as its primary region.
			if (nodes == null)
			{
				scope.IsEnabled2 = false;
				if (!this.Options.IncludeAllCells)
				{
					scope.PrimaryRegions = new CalcOperand();
					scope.PrimaryRegions.Add(new CellRange5(0, 0, 1048576, 16384));
				}
				return scope;
			}
			// Sparklines run before parent linking because the IsSelected flag they set makes
			// ResolveAdjacentParents consider sparkline cells.
			this.ApplySparklines(sheet, nodes);
			this.LinkParents(binding, scope, parentTokens, nodes);
			if (inPlace && dataSource != null)
			{
				this.TryMergeDataLists(scope, dataSource, null);
			}
			// Bounds are computed once before fill ranges and grouping, which read ContentBounds,
			// and again below after every link change.
			scope.ComputeBounds();
			this.ApplyFillRanges(scope, nodes, binding);
			if (groupRegions)
			{
				this.GroupRegions(sheet, scope, cancellationToken);
			}
			WorkbookTemplateProcessor.ResolveBindings(nodes);
			WorkbookTemplateProcessor.ParseSheetName(sheet, scope, nodes, inPlace, this.Options);
			this.CollectPieces(nodes);
			this.AttachPaginators(nodes);
			this.AttachRenderers(nodes);
			this.LinkDependents(scope);
			scope.IsProtected = this.ApplyTableNames(sheet, nodes);
			this.ResolveSortPaths(sheet, nodes, inPlace);
			// Adding to allNodes throws if a key is already present; keys carry the sheet name, so
			// only a repeated sheet could collide.
			foreach (KeyValuePair<string, ReportNode> entry in nodes)
			{
				allNodes.Add(entry.Key, entry.Value);
			}
			scope.ComputeBounds();
			this.BuildRegions(scope, nodes, binding);
			this.RegisterCrossNode(scope);
			// The sheet's print header and footer lists are stored on the scope, or null when they
			// are empty.
			scope.RowIndexes = (((sheet as Worksheet2).GetPrintHeader().Count != 0) ? (sheet as Worksheet2).GetPrintHeader() : null);
			scope.ColumnIndexes = (((sheet as Worksheet2).GetPrintFooter().Count != 0) ? (sheet as Worksheet2).GetPrintFooter() : null);
			return scope;
		}
		/// <summary>
		/// Post-order check of whether a subtree's data lists can merge under a single table. It
		/// returns whether the subtree can merge and the table it uses. Whenever a subtree cannot
		/// merge, its mergeable children are marked as list parents and children through
		/// MarkListRelation. A mergeable sheet scope, cross node or fill-mode node is marked itself
		/// and reported as not mergeable.
		/// </summary>
		private ValueTuple<bool, string> TryMergeDataLists(ReportNode node, IDataSource dataSource, string tableName)
		{
			bool canMerge = true;
			if (node.Background != FillMode.None)
			{
				return new ValueTuple<bool, string>(false, null);
			}
			if (node.Header != null || node.Footer != null)
			{
				return new ValueTuple<bool, string>(false, null);
			}
			NameReference reference = node.Binding as NameReference;
			if (reference != null)
			{
				// The first part of a name binding is the table name. A new table is accepted only
				// for a List-border node that expands and names a table the data source knows;
				// anything else stops merging.
				string name = reference.Path[0];
				if (name != tableName)
				{
					if (node.Border == GroupMode.List && node.Direction != ExpansionDirection.None && dataSource.GetTable(name) != null)
					{
						tableName = name;
					}
					else
					{
						tableName = null;
						canMerge = false;
					}
				}
			}
			// Children are checked with the table chosen so far. The first child that names a
			// table fixes it for the siblings that follow, and a different table on a later child
			// stops merging.
			if (node.Children != null)
			{
				List<ValueTuple<ReportNode, string>> mergeable = new List<ValueTuple<ReportNode, string>>();
				foreach (ReportNode child in node.Children)
				{
					ValueTuple<bool, string> childResult = this.TryMergeDataLists(child, dataSource, tableName);
					if (childResult.Item1)
					{
						mergeable.Add(new ValueTuple<ReportNode, string>(child, childResult.Item2));
						if (childResult.Item2 != null)
						{
							if (tableName == null)
							{
								tableName = childResult.Item2;
							}
							else if (childResult.Item2 != tableName)
							{
								canMerge = false;
							}
						}
					}
					else
					{
						canMerge = false;
					}
				}
				// When this node cannot merge, each child that could is marked as its own list
				// root.
				if (!canMerge && mergeable.Count > 0)
				{
					foreach (ValueTuple<ReportNode, string> entry in mergeable)
					{
						this.MarkListRelation(entry.Item1, null);
					}
				}
			}
			// Sheet scopes, nodes with two parents and nodes with a fill mode end the merge here
			// and mark their own subtree.
			if (canMerge && (node is SheetScope || (node.Leading != null && node.Trailing != null) || node.FillMode != FillMode2.Unset))
			{
				canMerge = false;
				this.MarkListRelation(node, null);
			}
			return new ValueTuple<bool, string>(canMerge, tableName);
		}
		/// <summary>
		/// Marks the first List-border data field reached without a list parent as a list Parent,
		/// captioned with the second part of its name. Every descendant under it becomes a Child
		/// with a List border and the parent's direction, and is re-parented to the list parent.
		/// Parent nodes need a name binding of at least two parts.
		/// </summary>
		private void MarkListRelation(ReportNode node, ReportNode listParent)
		{
			if (listParent == null && node.Role == FieldRole.DataField && node.Border == GroupMode.List)
			{
				listParent = node;
				node.Relation = NodeRelation.Parent;
				node.Caption = (node.Binding as NameReference).Path[1];
			}
			// Whichever parent link a child already has, Leading first, now points at the list
			// parent.
			if (listParent != null && node != listParent)
			{
				node.Relation = NodeRelation.Child;
				NameReference reference = node.Binding as NameReference;
				if (reference != null)
				{
					node.Caption = reference.Path[1];
				}
				node.Border = GroupMode.List;
				node.Direction = listParent.Direction;
				if (node.Leading != null)
				{
					node.Leading = listParent;
				}
				else if (node.Trailing != null)
				{
					node.Trailing = listParent;
				}
			}
			if (node.Children != null)
			{
				// Children are copied to an array first, so the recursion walks a fixed list even
				// if re-parenting changes it.
				foreach (ReportNode child in node.Children.ToArray<ReportNode>())
				{
					this.MarkListRelation(child, listParent);
				}
			}
		}
		/// <summary>
		/// Registers each node with two parents at the nearest ancestor shared by its two parent
		/// chains, in Lookup[depth][Leading][Trailing]. Depth is the larger count of two-parent
		/// nodes met on either chain. Example: X has Leading A and Trailing B, both directly under
		/// sheet S. The chain from A is {A, S} with depth 0. From B the walk reaches S, so
		/// S.Lookup[0][A][B] receives X.
		/// </summary>
		private void RegisterCrossNode(ReportNode node)
		{
			if (node.Leading != null && node.Trailing != null)
			{
				HashSet<ReportNode> leadingChain = new HashSet<ReportNode>();
				ReportNode current = node.Leading;
				int leadingDepth = 0;
				while (current != null)
				{
					leadingChain.Add(current);
					if (current.Leading != null && current.Trailing != null)
					{
						leadingDepth++;
					}
					if (current.Leading != null)
					{
						current = current.Leading;
					}
					else
					{
						current = current.Trailing;
					}
				}
				// The trailing chain prefers Trailing links and falls back to Leading, the reverse
				// of the leading walk.
				current = node.Trailing;
				int trailingDepth = 0;
				while (current != null)
				{
					if (leadingChain.Contains(current))
					{
						if (current.Lookup == null)
						{
							current.Lookup = new List<Dictionary<ReportNode, Dictionary<ReportNode, List<ReportNode>>>>();
						}
						// Lookup is grown with empty levels until the depth index exists.
						int depth = Math.Max(leadingDepth, trailingDepth);
						while (current.Lookup.Count <= depth)
						{
							current.Lookup.Add(new Dictionary<ReportNode, Dictionary<ReportNode, List<ReportNode>>>());
						}
						Dictionary<ReportNode, Dictionary<ReportNode, List<ReportNode>>> byLeading = current.Lookup[depth];
						Dictionary<ReportNode, List<ReportNode>> byTrailing;
						if (!byLeading.TryGetValue(node.Leading, out byTrailing))
						{
							byTrailing = new Dictionary<ReportNode, List<ReportNode>>();
							byLeading.Add(node.Leading, byTrailing);
						}
						List<ReportNode> crossNodes;
						if (!byTrailing.TryGetValue(node.Trailing, out crossNodes))
						{
							crossNodes = new List<ReportNode>();
							byTrailing.Add(node.Trailing, crossNodes);
						}
						crossNodes.Add(node);
						break;
					}
					if (current.Leading != null && current.Trailing != null)
					{
						trailingDepth++;
					}
					if (current.Trailing != null)
					{
						current = current.Trailing;
					}
					else
					{
						current = current.Leading;
					}
				}
			}
			// A two-parent child is visited only from its leading parent, so it is registered
			// once; other children are always visited.
			foreach (ReportNode child in node.Children)
			{
				if (child.Leading != null && child.Trailing != null)
				{
					if (child.Leading == node)
					{
						this.RegisterCrossNode(child);
					}
				}
				else
				{
					this.RegisterCrossNode(child);
				}
			}
		}
		/// <summary>
		/// Marks every node's anchor cell as occupied, adds nodes for intersections of vertical and
		/// horizontal regions, then computes secondary regions (everything a node's subtree
		/// covers). Primary regions are computed last because they subtract the children's
		/// secondary regions.
		/// </summary>
		private void BuildRegions(ReportNode root, Dictionary<string, ReportNode> nodes, SheetBinding binding)
		{
			CalcOperand occupied = new CalcOperand();
			foreach (KeyValuePair<string, ReportNode> entry in nodes)
			{
				occupied.Add(new CellRange5(entry.Value.RowIndex, entry.Value.ColumnIndex, entry.Value.RowSpan, entry.Value.ColumnSpan));
			}
			this.AddIntersectionNodes(root, nodes, binding, occupied);
			this.ComputeSecondaryRegions(root, occupied, binding.Sheet);
			GrapeCity.Documents.Excel.TemplateSpread.TemplateRegion regionTemplate = new GrapeCity.Documents.Excel.TemplateSpread.TemplateRegion(this.Options.UseCellMap);
			regionTemplate.BindSheet(binding.Sheet as Worksheet2);
			this.ComputePrimaryRegions(root, regionTemplate);
		}
		/// <summary>
		/// Finds cells covered by both a vertical and a horizontal node's bounds that no node
		/// occupies, and creates a node there whose parents are those two nodes. It returns early
		/// when either direction has no bounded nodes or their bounds never intersect.
		/// </summary>
		private void AddIntersectionNodes(ReportNode root, Dictionary<string, ReportNode> nodes, SheetBinding binding, CalcOperand occupied)
		{
			RangeIntersectionChecker verticalChecker = new RangeIntersectionChecker();
			RangeIntersectionChecker horizontalChecker = new RangeIntersectionChecker();
			List<ReportNode> nodeList = new List<ReportNode>();
			nodeList.AddRange(nodes.Values);
			foreach (ReportNode node in nodeList)
			{
				if (!node.Bounds.IsEmpty)
				{
					if (node.Direction == ExpansionDirection.H)
					{
						horizontalChecker.Add(node);
					}
					else
					{
						verticalChecker.Add(node);
					}
				}
			}
			// Each checker's tree is flattened into a range map keyed by node description.
			RangeMap<string> verticalMap = new RangeMap<string>();
			RangeMap<string> horizontalMap = new RangeMap<string>();
			Queue<RangeNode> queue = new Queue<RangeNode>();
			queue.Enqueue(verticalChecker.rootNode);
			while (queue.Count > 0)
			{
				RangeNode rangeNode = queue.Dequeue();
				if (rangeNode.Cell != null)
				{
					verticalMap.Set(rangeNode.Cell.Bounds, rangeNode.Cell.Description);
				}
				foreach (RangeNode child in rangeNode.Children)
				{
					queue.Enqueue(child);
				}
			}
			// Without vertical bounds no intersection is possible.
			if (verticalMap.IsEmpty)
			{
				return;
			}
			queue.Enqueue(horizontalChecker.rootNode);
			while (queue.Count > 0)
			{
				RangeNode rangeNode = queue.Dequeue();
				if (rangeNode.Cell != null)
				{
					horizontalMap.Set(rangeNode.Cell.Bounds, rangeNode.Cell.Description);
				}
				foreach (RangeNode child in rangeNode.Children)
				{
					queue.Enqueue(child);
				}
			}
			if (horizontalMap.IsEmpty)
			{
				return;
			}
			CalcOperand verticalRanges = verticalMap.ToCollection();
			if (!horizontalMap.Intersects(verticalRanges))
			{
				return;
			}
			// Free space is the whole grid minus every node's anchor cell.
			CalcOperand freeRanges = new CalcOperand();
			freeRanges.Add(new CellRange5(0, 0, 1048576, 16384));
			freeRanges.Subtract(occupied);
			GrapeCity.Documents.Excel.RangeGroups<string> groups = new GrapeCity.Documents.Excel.RangeGroups<string>();
			groups.Add(verticalMap);
			groups.Add(horizontalMap);
			foreach (KeyValuePair<RangeKey<string>, CalcOperand> group in groups.GetGroups())
			{
				// A group qualifies when at least two nodes' bounds share it and every cell of it
				// is free. Nodes where one lies inside the other are skipped, since that overlap
				// is not a cross.
				if (group.Key.Keys.Count >= 2 && group.Value.IsSubsetOf(freeRanges))
				{
					ReportNode leading = nodes[group.Key.Keys[0]];
					ReportNode trailing = nodes[group.Key.Keys[1]];
					if (!WorkbookTemplateProcessor.IsDescendant(leading, trailing) && !WorkbookTemplateProcessor.IsDescendant(trailing, leading))
					{
						CalcOperand intersection = freeRanges.Clone();
						intersection.IntersectWith(group.Value);
						// The new node sits at the first cell of the intersection: the first run's
						// column and that run's first row.
						int column = intersection[0].StartColumn;
						int row = intersection[0].RowSpans.First().Start;
						ReportNode crossNode = this.GetOrCreateNode(binding, row, column, nodes);
						crossNode.IsDefined = true;
						crossNode.Direction = ExpansionDirection.None;
						crossNode.SecondaryRegions = intersection;
						crossNode.ContentBounds = intersection.Bounds;
						crossNode.FittedBounds = crossNode.ContentBounds;
						crossNode.Leading = leading;
						crossNode.Trailing = trailing;
						occupied.Union(intersection.Clone());
					}
				}
			}
		}
		/// <summary>
		/// Post-order union of what each subtree covers. Nodes set earlier, such as the
		/// intersection nodes, keep their regions. The sheet scope covers the whole grid. Any other
		/// node covers its anchor cell plus its merge-adjusted bounds minus cells occupied by other
		/// nodes, plus its children's regions. FittedBounds is the box around the result.
		/// </summary>
		private void ComputeSecondaryRegions(ReportNode node, CalcOperand occupied, Worksheet3 sheet)
		{
			if (node.SecondaryRegions != null)
			{
				return;
			}
			CalcOperand regions = new CalcOperand();
			if (node is SheetScope)
			{
				regions.Add(new CellRange5(0, 0, 1048576, 16384));
			}
			else
			{
				regions.Add(new CellRange5(node.RowIndex, node.ColumnIndex, node.RowSpan, node.ColumnSpan));
				if (!node.Bounds.IsEmpty)
				{
					CalcOperand boundsRegions = this.GetMergedRegions(sheet, node.Bounds);
					boundsRegions.Subtract(occupied);
					regions.Union(boundsRegions);
				}
			}
			if (node.Children != null)
			{
				foreach (ReportNode child in node.Children)
				{
					this.ComputeSecondaryRegions(child, occupied, sheet);
					regions.Union(child.SecondaryRegions.Clone());
				}
			}
			node.SecondaryRegions = regions;
			node.FittedBounds = regions.Bounds;
		}
		/// <summary>
		/// Widens bounds to merged areas that start inside it and drops merged areas that start
		/// outside it. Example: bounds B2:D4 with a merge at D4:E5 gains D4:E5; a merge at A1:B2 is
		/// removed from the set. Merges wholly inside leave it unchanged.
		/// </summary>
		private CalcOperand GetMergedRegions(Worksheet3 sheet, CellRange5 bounds)
		{
			CalcOperand regions = new CalcOperand();
			regions.Add(bounds);
			IEnumerable<CellRange5> mergedRanges = sheet.SplitRange(bounds);
			if (mergedRanges == null || !mergedRanges.Any<CellRange5>())
			{
				return regions;
			}
			foreach (CellRange5 merged in mergedRanges)
			{
				if (bounds.ContainsCell(merged.Column, merged.Row))
				{
					if (!bounds.ContainsRange(merged))
					{
						regions.Add(merged);
					}
				}
				else
				{
					regions.Remove(merged);
				}
			}
			return regions;
		}
		/// <summary>
		/// Primary regions are what a node writes itself: its secondary region minus its own anchor
		/// cell (except for sheets and intersection nodes) minus every child's secondary region. A
		/// non-empty result gets a mapper covering it and the anchor cell, and a template-region
		/// clone of exactly those ranges.
		/// </summary>
		private void ComputePrimaryRegions(ReportNode node, GrapeCity.Documents.Excel.TemplateSpread.TemplateRegion regionTemplate)
		{
			if (node.Relation == NodeRelation.Parent)
			{
				node.Worksheet = regionTemplate.CloneForRange(node.ContentBounds);
			}
			if (node.PrimaryRegions != null)
			{
				return;
			}
			CalcOperand regions = node.SecondaryRegions.Clone();
			// The anchor cell holds the node's own value; only sheets and defined intersection
			// nodes write it as part of their region.
			if (!(node is SheetScope) && !node.IsDefined)
			{
				regions.Remove(new CellRange5(node.RowIndex, node.ColumnIndex, node.RowSpan, node.ColumnSpan));
			}
			if (node.Children != null)
			{
				foreach (ReportNode child in node.Children)
				{
					this.ComputePrimaryRegions(child, regionTemplate);
					regions.Subtract(child.SecondaryRegions.Clone());
				}
			}
			node.PrimaryRegions = regions;
			if (regions != null && !regions.IsEmpty)
			{
				// The mapper's bounds are widened to the anchor cell even when that cell was
				// removed from the regions.
				CellRange5 bounds = regions.Bounds;
				bounds.ExpandTo(new CellRange5(node.RowIndex, node.ColumnIndex, 1, 1));
				node.Mapper = new PageMapper(bounds);
				node.Worksheet = regionTemplate.CloneForRangeSet(regions);
			}
		}
		/// <summary>
		/// Turns each pending sort's single key node into the node path from this node back to the
		/// key. Entries whose path does not reach this node are dropped. When none remain, Pending
		/// becomes null. In place, nodes with no sort, no group key and no List border get an
		/// ascending group key.
		/// </summary>
		private void ResolveSortPaths(Worksheet3 sheet, Dictionary<string, ReportNode> nodes, bool inPlace)
		{
			foreach (ReportNode node in nodes.Values)
			{
				if (node.Pending != null)
				{
					List<ValueTuple<List<ReportNode>, SortOrder2, object[]>> resolved = new List<ValueTuple<List<ReportNode>, SortOrder2, object[]>>();
					foreach (ValueTuple<List<ReportNode>, SortOrder2, object[]> sort in node.Pending)
					{
						if (sort.Item1 != null && sort.Item1.Count > 0)
						{
							ReportNode sortNode = sort.Item1[0];
							sort.Item1.Clear();
							if (sortNode != node)
							{
								// Example: a path [K, P, N] from key K to node N becomes the list
								// [P, K], nearest first, with N itself left out.
								List<ReportNode> path = FormulaResolver.FindPath(sortNode, node);
								if (path[path.Count - 1] != node)
								{
									continue;
								}
								for (int i = path.Count - 2; i >= 0; i--)
								{
									sort.Item1.Add(path[i]);
								}
							}
						}
						resolved.Add(sort);
					}
					if (resolved.Count > 0)
					{
						node.Pending = resolved;
					}
					else
					{
						node.Pending = null;
					}
				}
				else if (inPlace && !node.GroupKey.HasValue && node.Border != GroupMode.List)
				{
					// Every other in-place node without a List border or group key gets an
					// ascending group key.
					node.GroupKey = new SortOrder2?(SortOrder2.Asc);
				}
			}
		}
		/// <summary>
		/// Returns whether the sheet has tables. Every node whose anchor lies inside a table gets
		/// that table's name as its Tag; a later table overwrites an earlier one's name on the same
		/// node.
		/// </summary>
		private bool ApplyTableNames(Worksheet3 sheet, Dictionary<string, ReportNode> nodes)
		{
			TableCollection tables = (sheet.Tables as TableContainer).Tables;
			if (tables.Count == 0)
			{
				return false;
			}
			foreach (TableDefinition table in tables)
			{
				foreach (ReportNode node in nodes.Values)
				{
					if (table.Range.ContainsCell(node.ColumnIndex, node.RowIndex))
					{
						node.Tag = table.Name;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// For every sparkline placed on a node's cell, the node is flagged as selected and
		/// collects as Members the nodes inside the sparkline's data range.
		/// </summary>
		private void ApplySparklines(Worksheet3 sheet, Dictionary<string, ReportNode> nodes)
		{
			SparklineGroupCollection sparklineGroups = sheet.SparklineGroups as SparklineGroupCollection;
			if (sparklineGroups.Groups == null || sparklineGroups.Groups.Count == 0)
			{
				return;
			}
			foreach (SparklineGroup group in sparklineGroups.Groups)
			{
				foreach (Sparkline2 sparkline in group.Sparklines)
				{
					ReportNode node;
					if (nodes.TryGetValue(this.GetCellKey(sheet.Name, sparkline.Range.Row, sparkline.Range.Column), out node))
					{
						node.IsSelected = true;
						// The sparkline's data reference is resolved relative to the sparkline's
						// own cell before it is scanned.
						CellReference dataReference = sparkline.Cell;
						CellRange5 dataRange = dataReference.ToRectangle(sparkline.Range.Row, sparkline.Range.Column);
						for (int i = 0; i < dataRange.RowCount; i++)
						{
							for (int j = 0; j < dataRange.ColumnCount; j++)
							{
								if (nodes.ContainsKey(this.GetCellKey(sheet.Name, dataRange.Row + i, dataRange.Column + j)))
								{
									node.Members.Add(nodes[this.GetCellKey(sheet.Name, dataRange.Row + i, dataRange.Column + j)]);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Maps each top-left cell to the shapes that belong to it, using the merged area's
		/// top-left when the cell is merged. Drawing shapes use their own top-left cell; comment
		/// shapes use their comment's cell. Shapes of any other type are deleted from the sheet
		/// while the map is built.
		/// </summary>
		private Dictionary<ValueTuple<int, int>, List<Shape2>> GetShapesByCell(Worksheet3 sheet)
		{
			Dictionary<ValueTuple<int, int>, List<Shape2>> shapesByCell = new Dictionary<ValueTuple<int, int>, List<Shape2>>();
			List<Shape2> anchoredShapes = new List<Shape2>();
			List<Shape2> otherShapes = new List<Shape2>();
			foreach (Shape2 shape in (sheet as Worksheet2).Shapes)
			{
				if (shape is PictureShape || shape is ChartShape || shape is ConnectorShape || shape is Drawing.ShapeGroup || shape is AutoShapeElement || shape is DrawingShape || shape is SlicerShape || shape is TableSlicerShape)
				{
					anchoredShapes.Add(shape);
				}
				else
				{
					otherShapes.Add(shape);
				}
			}
			// Comment shapes are placed first, so for any cell they precede the drawing shapes in
			// its list.
			foreach (Shape2 shape in otherShapes)
			{
				if (shape is CommentShape2 || shape is ThreadedCommentShape)
				{
					int row = shape.TopRow;
					int column = shape.LeftColumn;
					if (shape is CommentShape2)
					{
						CommentShape2 commentShape = shape as CommentShape2;
						if (commentShape.Comment != null)
						{
							row = commentShape.Comment.Range.Row;
							column = commentShape.Comment.Range.Column;
						}
					}
					else
					{
						ThreadedCommentShape threadedShape = shape as ThreadedCommentShape;
						if (threadedShape.CommentThread != null)
						{
							row = threadedShape.CommentThread.br.Row;
							column = threadedShape.CommentThread.br.Column;
						}
					}
					Nullable<CellRange5> merged = sheet.FindCell(row, column);
					if (merged.HasValue)
					{
						row = merged.Value.Row;
						column = merged.Value.Column;
					}
					ValueTuple<int, int> key = new ValueTuple<int, int>(row, column);
					if (!shapesByCell.ContainsKey(key))
					{
						shapesByCell.Add(key, new List<Shape2>());
					}
					shapesByCell[key].Add(shape);
				}
				else
				{
					// Deleting here removes the shape from the template sheet itself.
					shape.Delete(true);
				}
			}
			foreach (Shape2 shape in anchoredShapes)
			{
				int row = shape.TopRow;
				int column = shape.LeftColumn;
				Nullable<CellRange5> merged = sheet.FindCell(row, column);
				if (merged.HasValue)
				{
					row = merged.Value.Row;
					column = merged.Value.Column;
				}
				ValueTuple<int, int> key = new ValueTuple<int, int>(row, column);
				if (!shapesByCell.ContainsKey(key))
				{
					shapesByCell.Add(key, new List<Shape2>());
				}
				shapesByCell[key].Add(shape);
			}
			return shapesByCell;
		}
		/// <summary>
		/// Ranges of legacy comments whose cell has no threaded comment.
		/// </summary>
		private CalcOperand GetLegacyCommentRanges(Worksheet3 sheet, CalcOperand threadedRanges)
		{
			CalcOperand ranges = new CalcOperand();
			foreach (LegacyComment comment in ((Worksheet2)sheet).CellComments.Comments.Items)
			{
				if (!threadedRanges.Contains(comment.Location.Row, comment.Location.Column))
				{
					ranges.Add(comment.Location);
				}
			}
			return ranges;
		}
		/// <summary>
		/// Anchors of all threaded comments on the sheet.
		/// </summary>
		private CalcOperand GetThreadedCommentRanges(Worksheet3 sheet)
		{
			CalcOperand ranges = new CalcOperand();
			foreach (CommentThread thread in ((Worksheet2)sheet).Sparklines.Comments)
			{
				ranges.Add(thread.Anchor);
			}
			return ranges;
		}
		/// <summary>
		/// Resolves each bound node's expression into Options. It iterates a copy of the nodes, so
		/// enumeration stays valid even if resolution adds entries to the dictionary.
		/// </summary>
		private static void ResolveBindings(Dictionary<string, ReportNode> nodes)
		{
			List<ReportNode> nodeList = new List<ReportNode>();
			nodeList.AddRange(nodes.Values);
			foreach (ReportNode node in nodeList)
			{
				if (node.Binding != null)
				{
					ResolveContext context = new ResolveContext(nodes, node);
					node.Options = new FormulaResolver().Resolve(context, node.Binding);
				}
			}
		}
		/// <summary>
		/// The sheet name starts as the scope's value and key. If the name parses as a template,
		/// its text, label and binding are used, the binding is resolved, and the scope expands
		/// vertically. An array token supplies the scope's group key; a later one overrides an
		/// earlier one.
		/// </summary>
		private static void ParseSheetName(Worksheet3 sheet, ReportNode sheetNode, Dictionary<string, ReportNode> nodes, bool inPlace, ParserOptions parserOptions)
		{
			sheetNode.Value = sheet.Name;
			sheetNode.Key = sheet.Name;
			ParseState state = new ParseState(sheet.Workbook.CellMap.FormulaSettings, 0, 0, FormulaKind.General, false, false, false, false, null, false);
			ParsedExpression parsed = new TemplateExpressionParser(parserOptions).ParseTemplate(sheet.Name, state);
			if (parsed != null)
			{
				sheetNode.Key = parsed.Text;
				sheetNode.Title = parsed.Label;
				if (parsed.ResultType != null)
				{
					sheetNode.Binding = parsed.ResultType;
					ResolveContext context = new ResolveContext(nodes, sheetNode);
					sheetNode.Options = new FormulaResolver().Resolve(context, sheetNode.Binding);
					sheetNode.Direction = ExpansionDirection.V;
				}
				if (parsed.Tokens != null)
				{
					foreach (ExpressionToken token in parsed.Tokens)
					{
						ArrayToken arrayToken = token as ArrayToken;
						if (arrayToken != null)
						{
							sheetNode.GroupKey = new SortOrder2?(arrayToken.Callee);
						}
					}
				}
				WorkbookTemplateProcessor.RemoveCountPerPage(parsed, inPlace);
			}
		}
		/// <summary>
		/// Each step fills only what the earlier ones left: explicit parent tokens first, then left
		/// or top neighbours, then containing bounds. Cycles are rejected and redundant parents
		/// removed. Nodes left without any parent are attached under the sheet scope.
		/// </summary>
		private void LinkParents(SheetBinding binding, ReportNode sheetNode, Dictionary<ReportNode, ObjectPairToken> parentTokens, Dictionary<string, ReportNode> nodes)
		{
			this.ResolveExplicitParents(nodes, parentTokens, binding);
			this.ResolveAdjacentParents(nodes, binding.Sheet, parentTokens);
			this.ResolveContainingParents(nodes, binding.Sheet, parentTokens);
			this.CheckCircularReferences(binding.Sheet, nodes);
			foreach (ReportNode node in nodes.Values)
			{
				WorkbookTemplateProcessor.RemoveRedundantParents(node);
			}
			List<ReportNode> topNodes = new List<ReportNode>();
			foreach (ReportNode node in nodes.Values)
			{
				if (node.Leading == null && node.Trailing == null)
				{
					topNodes.Add(node);
				}
			}
			foreach (ReportNode node in topNodes)
			{
				node.Leading = sheetNode;
			}
		}
		/// <summary>
		/// Finds every cell worth a node and creates the node table, then parses each node. Cells
		/// come from the used range, formula ranges, shape anchors, comments and pending ranges.
		/// With no template name, charts or formula cells, an unreferenced sheet gets no table;
		/// parentTokens is then null and the sheet is disabled.
		/// </summary>
		private void CollectCells(SheetBinding binding, ReportNode sheetNode, out Dictionary<ReportNode, ObjectPairToken> parentTokens, Dictionary<Worksheet3, Dictionary<string, ReportNode>> nodesBySheet, bool inPlace, HashSet<int> usedIndexes, bool hasTemplateName)
		{
			Worksheet3 sheet = binding.Sheet;
			// Row and column extents of the used range grow later to take in comments and pending
			// ranges, and IncludeAllCells also reads them.
			CellRange5 usedRange = sheet.GetUsedRange(UsedRangeType.Data | UsedRangeType.Chart | UsedRangeType.Merge | UsedRangeType.Picture | UsedRangeType.Slicer | UsedRangeType.Shape, null, ExportMode.Default, false);
			Worksheet2 worksheet = (Worksheet2)sheet;
			Worksheet4 cells = (Worksheet4)sheet.ChartObjects;
			CalcOperand ranges = new CalcOperand();
			ranges.Union(worksheet.ChartObjects.GetFormulaRanges());
			bool hasFormulaCells = false;
			// Formula cells only matter when formula processing is on; the search itself is also
			// skipped otherwise.
			if (this.Options.ProcessFormulas)
			{
				hasFormulaCells = !cells.FindCells(false, false).ToCollection().IsEmpty;
			}
			foreach (CellRange5 range in worksheet.SplitRange(usedRange))
			{
				ranges.Add(range);
			}
			foreach (Shape2 shape in worksheet.Shapes)
			{
				if (shape is PictureShape || shape is ChartShape || shape is AutoShapeElement || shape is Drawing.ShapeGroup || shape is DrawingShape || shape is SlicerShape || shape is TableSlicerShape)
				{
					ranges.Add(new CellRange5(shape.TopRow, shape.LeftColumn, 1, 1));
				}
			}
			// Comment anchors can lie outside the used range, so each one widens it.
			foreach (CommentThread thread in ((Worksheet2)sheet).Sparklines.Comments)
			{
				CellRange5 threadRange = new CellRange5(thread.Anchor.Row, thread.Anchor.Column, 1, 1);
				ranges.Add(threadRange);
				usedRange.ExpandTo(threadRange);
			}
			foreach (LegacyComment comment in ((Worksheet2)sheet).CellComments.Comments.Items)
			{
				CellRange5 commentRange = new CellRange5(comment.Location.Row, comment.Location.Column, 1, 1);
				ranges.Add(commentRange);
				usedRange.ExpandTo(commentRange);
			}
			CalcOperand pendingRanges = (sheet.Charts as SheetModel).GetCurrentRange();
			if (pendingRanges != null)
			{
				foreach (CellRange5 range in pendingRanges.ToRanges())
				{
					ranges.Add(range);
					usedRange.ExpandTo(range);
				}
			}
			CalcOperand threadedRanges = this.GetThreadedCommentRanges(sheet);
			CalcOperand commentRanges = this.GetLegacyCommentRanges(sheet, threadedRanges);
			Dictionary<ValueTuple<int, int>, List<Shape2>> shapesByCell = this.GetShapesByCell(sheet);
			// A sheet with formula cells that nothing else references, and no template name, is
			// marked spanning; IsSheetSkipped then never skips it.
			bool isUnreferenced = cells.IsUnreferenced(usedIndexes);
			if (hasFormulaCells && isUnreferenced && !hasTemplateName)
			{
				((SheetScope)sheetNode).IsSpanning = true;
			}
			bool hasChart = WorkbookTemplateProcessor.HasChartShape((Worksheet2)sheet);
			// Shapes have already been filtered by GetShapesByCell, so this early exit still
			// leaves the sheet without its deleted shapes.
			if (isUnreferenced && !hasTemplateName && !hasChart && !hasFormulaCells && !nodesBySheet.ContainsKey(sheet))
			{
				parentTokens = null;
				return;
			}
			Dictionary<string, ReportNode> nodes;
			if (!nodesBySheet.TryGetValue(sheet, out nodes))
			{
				nodes = new Dictionary<string, ReportNode>();
				nodesBySheet[sheet] = nodes;
			}
			RangeMap<int> hyperlinkIndexes = ((Worksheet2)sheet).Names.CellIndexMap;
			IList<Hyperlink2> hyperlinks = ((Worksheet2)sheet).Names.Hyperlinks;
			List<long> cellKeys = new List<long>();
			// Each cell becomes one number, row × 16384 + column, so sorting gives row-major
			// order. Example: row 2, column 3 gives 32771, decoded back as 32771 / 16384 = 2 and
			// 32771 % 16384 = 3. Overlapping ranges can yield the same cell twice; the node lookup
			// below reuses the existing node.
			foreach (CellRun run in ranges)
			{
				for (int column = run.StartColumn; column < run.EndColumn; column++)
				{
					foreach (IndexSpan span in run.RowSpans)
					{
						for (int row = span.Start; row < span.End; row++)
						{
							cellKeys.Add((long)row * 16384L + (long)column);
						}
					}
				}
			}
			cellKeys.Sort();
			foreach (long cellKey in cellKeys)
			{
				int row = (int)(cellKey / 16384L);
				int column = (int)(cellKey % 16384L);
				Nullable<CellRange5> merged = sheet.FindCell(row, column);
				// Inside a merged area only the top-left cell is processed; the rest are covered
				// by its span.
				if (!merged.HasValue || merged.Value.Row == row)
				{
					if (!merged.HasValue || merged.Value.Column == column)
					{
						object value = null;
						bool isTemplateText = true;
						bool isHidden = sheet.IsCellHidden(row, column);
						bool isFormula = false;
						// A hidden cell's formula text is fetched with the hidden flag and marked
						// as a formula.
						if (isHidden)
						{
							value = "=" + sheet.GetCellText(row, column, new bool?(true), true, true);
							isFormula = true;
						}
						else
						{
							value = sheet.GetCellText(row, column, new bool?(true), true, false);
							// Without formula text the stored value is used, and it counts as
							// template text only when it is a string containing "{{". Formula
							// cells always count as template text.
							if (value == null)
							{
								value = ((Worksheet2)sheet).GetCellValue(row, column, false, false);
								string text = value as string;
								if (text == null || !text.Contains("{{"))
								{
									isTemplateText = false;
								}
							}
							else
							{
								value = "=" + (string)value;
								isFormula = true;
							}
						}
						int styleIndex = binding.ResolveIndex(row, column);
						List<Shape2> shapes;
						shapesByCell.TryGetValue(new ValueTuple<int, int>(row, column), out shapes);
						bool hasComment = commentRanges.Contains(row, column);
						bool hasThreadedComment = threadedRanges.Contains(row, column);
						bool hasSlicer = false;
						bool hasOtherShape = false;
						if (shapes != null)
						{
							foreach (Shape2 shape in shapes)
							{
								if (shape is SlicerShape)
								{
									hasSlicer = true;
								}
								else
								{
									hasOtherShape = true;
								}
							}
						}
						// IncludeAllCells keeps any cell with a value, style, merge, shape or
						// comment. Otherwise only template text, formulas, shapes and comments
						// produce nodes.
						bool include = false;
						if (this.Options.IncludeAllCells)
						{
							include = (value != null || styleIndex > 0 || merged.HasValue || shapes != null || hasComment || hasThreadedComment);
						}
						else
						{
							include = ((value != null && isTemplateText) || shapes != null || hasComment || hasThreadedComment);
						}
						if (include)
						{
							string key = this.GetCellKey(sheet.Name, row, column);
							ReportNode node;
							if (!nodes.TryGetValue(key, out node))
							{
								node = new ReportNode();
								nodes[key] = node;
							}
							node.Description = key;
							node.RowIndex = row;
							node.ColumnIndex = column;
							node.Value = value;
							// The flags computed above are stored on the node: hidden and formula
							// status, style index, shapes, both comment kinds, slicer presence and
							// other shapes.
							node.IsFirst = isHidden;
							node.IsLast = isFormula;
							node.Ordinal = styleIndex;
							node.Drawings = shapes;
							node.IsLocked = hasComment;
							node.IsPrinting = hasThreadedComment;
							node.IsRepeatable = hasSlicer;
							node.IsFrozen = hasOtherShape;
							node.Validation = sheet;
							object rowOption = ((Worksheet2)sheet).RowOptions.Cells.GetCellValue(row, column);
							if (rowOption != null)
							{
								node.Payload = rowOption;
							}
							string cellText = ((Worksheet2)sheet).CellTexts.Cells.GetCellValue(row, column);
							if (cellText != null)
							{
								node.Formula = cellText;
							}
							CellStyleOptions styleOptions = ((Worksheet2)sheet).CellStyles.Cells.GetCellValue(row, column);
							if (styleOptions != null)
							{
								node.Filter = styleOptions;
							}
							CellStyle cellStyle = ((Worksheet2)sheet).CellTypes.Cells.GetCellValue(row, column);
							if (cellStyle != null)
							{
								node.CellStyle = cellStyle;
							}
							// The lookup reports whether the cell maps to an index; the hyperlink
							// is attached only when it does and the index passes the range check.
							if (!hyperlinkIndexes.IsEmpty)
							{
								bool missing;
								int hyperlinkIndex = hyperlinkIndexes.b(row, column, out bool found); missing = !found;
								if (!missing && hyperlinkIndex >= 0 && hyperlinkIndex <= hyperlinks.Count)
								{
									node.Hyperlink = hyperlinks[hyperlinkIndex];
								}
							}
							// A merged cell's node spans the whole merged area.
							if (merged.HasValue)
							{
								node.RowSpan = merged.Value.RowCount;
								node.ColumnSpan = merged.Value.ColumnCount;
							}
							node.Items = ((Worksheet2)sheet).GetRowGroups(row, column);
							this.RecordLayout(node, sheet);
						}
					}
				}
			}
			// Every sparkline cell without a node gets a plain one with its style, so
			// ApplySparklines finds it.
			foreach (SparklineGroup group in ((SparklineGroupCollection)sheet.SparklineGroups).Groups)
			{
				foreach (Sparkline2 sparkline in group.Sparklines)
				{
					CellRange5 location = sparkline.Range;
					for (int row = location.StartRow; row < location.EndRow; row++)
					{
						for (int column = location.StartColumn; column < location.EndColumn; column++)
						{
							if (!nodes.ContainsKey(this.GetCellKey(sheet.Name, row, column)))
							{
								ReportNode sparklineNode = new ReportNode
								{
									RowIndex = row,
									ColumnIndex = column,
									Description = this.GetCellKey(sheet.Name, row, column),
									Ordinal = sheet.GetStyleIndex(row, column)
								};
								this.RecordLayout(sparklineNode, sheet);
								nodes.Add(sparklineNode.Description, sparklineNode);
							}
						}
					}
				}
			}
			// Nodes at a table's four corner cells keep its corners present in the node table.
			foreach (TableDefinition table in (sheet.Tables as TableContainer).Tables)
			{
				this.GetOrCreateNode(binding, table.Range.StartRow, table.Range.StartColumn, nodes);
				this.GetOrCreateNode(binding, table.Range.StartRow, table.Range.EndColumn - 1, nodes);
				this.GetOrCreateNode(binding, table.Range.EndRow - 1, table.Range.StartColumn, nodes);
				this.GetOrCreateNode(binding, table.Range.EndRow - 1, table.Range.EndColumn - 1, nodes);
			}
			// Nodes are parsed from a snapshot, because parsing creates nodes for referenced cells
			// through GetOrCreateNode; those new nodes are not parsed in this loop.
			List<ReportNode> nodeList = new List<ReportNode>();
			nodeList.AddRange(nodes.Values);
			parentTokens = new Dictionary<ReportNode, ObjectPairToken>();
			int lastRow = usedRange.EndRow;
			int lastColumn = usedRange.EndColumn;
			bool hasSpan = false;
			// The extents grow to cover any fill padding a parsed node declares, and the scope's
			// HasSpan records whether any cell parsed as a template.
			foreach (ReportNode node in nodeList)
			{
				this.ParseCell(node, nodes, parentTokens, sheetNode, binding, nodesBySheet, inPlace);
				hasSpan |= node.HasSpan;
				if (lastRow < node.Padding.EndRow)
				{
					lastRow = node.Padding.EndRow;
				}
				if (lastColumn < node.Padding.EndColumn)
				{
					lastColumn = node.Padding.EndColumn;
				}
			}
			((SheetScope)sheetNode).HasSpan = hasSpan;
			// With IncludeAllCells, styled cells between the used range and the grown extents get
			// nodes, and every row and column without a layout record gets a node on the first
			// column or row, so its height, width and visibility are captured.
			if (this.Options.IncludeAllCells)
			{
				if (lastRow > usedRange.EndRow)
				{
					for (int row = usedRange.EndRow; row < lastRow; row++)
					{
						for (int column = 0; column < lastColumn; column++)
						{
							if (sheet.GetStyleIndex(row, column) > 0)
							{
								this.GetOrCreateNode(binding, row, column, nodes);
							}
						}
					}
				}
				if (lastColumn > usedRange.EndColumn)
				{
					for (int row = 0; row < lastRow; row++)
					{
						for (int column = usedRange.EndColumn; column < lastColumn; column++)
						{
							if (sheet.GetStyleIndex(row, column) > 0)
							{
								this.GetOrCreateNode(binding, row, column, nodes);
							}
						}
					}
				}
				for (int row = 0; row < lastRow; row++)
				{
					if (!this.layoutRows.Contains(row))
					{
						this.GetOrCreateNode(binding, row, 0, nodes);
					}
				}
				for (int column = 0; column < lastColumn; column++)
				{
					if (!this.layoutColumns.Contains(column))
					{
						this.GetOrCreateNode(binding, 0, column, nodes);
					}
				}
			}
			// At most one cell per sheet may be a page-detail node; ParseCell sets that type for
			// count-per-page tokens.
			int pageDetailCount = 0;
			foreach (ReportNode node in nodes.Values)
			{
				if (node.NodeType == ScopeLevel.PageDetail)
				{
					pageDetailCount++;
				}
			}
			if (pageDetailCount > 1)
			{
				throw new InvalidOperationException(string.Format("More than one cell in worksheet \"{0}\" has the Property \"CountPerPage\"!", sheet.Name));
			}
		}
		private static bool HasChartShape(Worksheet2 sheet)
		{
			bool result = false;
			foreach (Shape2 shape in sheet.Shapes)
			{
				if (shape.HasChart)
				{
					result = true;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// With PreserveLayout, stores the node's row and column hidden and filtered flags,
		/// together with its row height and column width, and marks the row and column as recorded.
		/// A height or width still at the sheet default is stored as −1.
		/// </summary>
		private void RecordLayout(ReportNode node, Worksheet3 sheet)
		{
			if (this.Options.PreserveLayout)
			{
				node.Formatter = new TokenInfo();
				node.Formatter.IsSet = true;
				node.Formatter.RowHidden = sheet.IsHiddenAt(node.RowIndex, true);
				node.Formatter.ColumnHidden = sheet.IsHiddenAt(node.ColumnIndex, false);
				node.Formatter.RowFiltered = sheet.IsRowFiltered(node.RowIndex);
				node.Formatter.ColumnFiltered = sheet.IsColumnFiltered(node.ColumnIndex);
				node.Formatter.RowHidden2 = sheet.IsRowHidden2(node.RowIndex);
				node.Formatter.ColumnHidden2 = sheet.IsColumnHidden2(node.ColumnIndex);
				bool isDefault;
				double rowHeight = sheet.GetNumber(node.RowIndex, out isDefault);
				if (isDefault)
				{
					rowHeight = -1.0;
				}
				double columnWidth = sheet.GetColumnNumber(node.ColumnIndex, out isDefault);
				if (isDefault)
				{
					columnWidth = -1.0;
				}
				node.Formatter.RowHeight = rowHeight;
				node.Formatter.ColumnWidth = columnWidth;
				this.layoutRows.Add(node.RowIndex);
				this.layoutColumns.Add(node.ColumnIndex);
			}
		}
		/// <summary>
		/// For each node, a depth-first walk over children looks for a node reached twice. The
		/// first cycle found throws with the sheet name and the path, read from the stack. Example:
		/// pushes X, B, C and then X again yield "X-&gt;C-&gt;B-&gt;X".
		/// </summary>
		private void CheckCircularReferences(Worksheet3 sheet, Dictionary<string, ReportNode> nodes)
		{
			foreach (ReportNode node in nodes.Values)
			{
				Stack<ReportNode> stack = new Stack<ReportNode>();
				if (WorkbookTemplateProcessor.HasCycle(node, stack))
				{
					StringBuilder path = new StringBuilder();
					ReportNode first = stack.Pop();
					path.Append(first.Description);
					while (stack.Count > 0)
					{
						ReportNode next = stack.Pop();
						path.Append("->");
						path.Append(next.Description);
						if (next == first)
						{
							break;
						}
					}
					string message = TemplateMessages.GetCircularReference((CultureInfo)FormatContext.CurrentCulture) + " \"" + sheet.Name + "\": ";
					message += path.ToString();
					throw new InvalidTemplateException(message);
				}
			}
		}
		/// <summary>
		/// Leaves the stack intact on success, with the repeated node on top, so the caller can
		/// print the path. Nodes without children are never pushed.
		/// </summary>
		private static bool HasCycle(ReportNode node, Stack<ReportNode> stack)
		{
			if (stack.Contains(node))
			{
				stack.Push(node);
				return true;
			}
			if (node.Children != null)
			{
				stack.Push(node);
				foreach (ReportNode child in node.Children)
				{
					if (WorkbookTemplateProcessor.HasCycle(child, stack))
					{
						return true;
					}
				}
				stack.Pop();
			}
			return false;
		}
		/// <summary>
		/// Marks fill-mode nodes that need rows or columns inserted, then splits filled nodes into
		/// container, fill-range and overwrite parts. Nodes replaced by fill-range copies lose both
		/// parents and are removed from the table.
		/// </summary>
		private void ApplyFillRanges(ReportNode root, Dictionary<string, ReportNode> nodes, SheetBinding binding)
		{
			Dictionary<ReportNode, bool> insertFlags = new Dictionary<ReportNode, bool>();
			this.MarkInsertNodes(root, insertFlags);
			foreach (KeyValuePair<ReportNode, bool> entry in insertFlags)
			{
				if (entry.Value)
				{
					entry.Key.Background = FillMode.Insert;
				}
			}
			List<ReportNode> replaced = new List<ReportNode>();
			this.SplitFillRanges(root, nodes, binding, replaced);
			foreach (ReportNode node in replaced)
			{
				node.Leading = null;
				node.Trailing = null;
				nodes.Remove(node.Description);
			}
		}
		/// <summary>
		/// Post-order and memoized. A filled node needs insertion when it crosses two different
		/// filled parents, or when any child needs insertion or crosses two filled parents. Every
		/// visited node ends with an entry, so the child lookups never miss.
		/// </summary>
		private void MarkInsertNodes(ReportNode node, Dictionary<ReportNode, bool> insertFlags)
		{
			if (insertFlags.ContainsKey(node))
			{
				return;
			}
			foreach (ReportNode child in node.Children)
			{
				this.MarkInsertNodes(child, insertFlags);
			}
			if (node.Background != FillMode.None)
			{
				if (node.Leading != null && node.Trailing != null && node.Leading != node.Trailing && node.Leading.Background != FillMode.None && node.Trailing.Background != FillMode.None)
				{
					insertFlags[node] = true;
				}
				else
				{
					foreach (ReportNode child in node.Children)
					{
						// Children were visited first, so each has an entry here.
						if (insertFlags[child])
						{
							insertFlags[node] = true;
							break;
						}
						if (child.Leading != null && child.Trailing != null && child.Leading != child.Trailing && child.Leading.Background != FillMode.None && child.Trailing.Background != FillMode.None)
						{
							insertFlags[node] = true;
							break;
						}
					}
				}
			}
			if (!insertFlags.ContainsKey(node))
			{
				insertFlags[node] = false;
			}
		}
		/// <summary>
		/// Splits the first filled, unset node met on each branch into three parts. The node
		/// becomes a constant container. A fill-range clone copies every styled, merged or
		/// non-empty cell of the padding, or of the content bounds when there is no padding. An
		/// overwrite clone takes over the children. The recursion stops at any filled node.
		/// </summary>
		private void SplitFillRanges(ReportNode node, Dictionary<string, ReportNode> nodes, SheetBinding binding, List<ReportNode> replaced)
		{
			Worksheet3 sheet = binding.Sheet;
			if (node.Background != FillMode.None)
			{
				if (node.FillMode == FillMode2.Unset)
				{
					// Non-empty padding is widened to include the content bounds.
					if (!node.Padding.IsEmpty)
					{
						node.Padding.ExpandTo(node.ContentBounds);
					}
					ReportNode fillNode = node.Clone();
					fillNode.Pending = null;
					fillNode.Role = FieldRole.Const;
					fillNode.Binding = null;
					fillNode.Options = null;
					fillNode.Drawings = null;
					fillNode.Bounds = fillNode.Padding;
					fillNode.FillMode = FillMode2.FillRange;
					CellRange5 fillRange = node.Padding;
					if (fillRange.IsEmpty)
					{
						fillRange = node.ContentBounds;
					}
					for (int row = fillRange.Row; row < fillRange.Row + fillRange.RowCount; row++)
					{
						for (int column = fillRange.Column; column < fillRange.Column + fillRange.ColumnCount; column++)
						{
							// The node's own cell is skipped; the overwrite clone writes it.
							if (row != node.RowIndex || column != node.ColumnIndex)
							{
								Nullable<CellRange5> merged = sheet.FindCell(row, column);
								if (!merged.HasValue || merged.Value.Row == row)
								{
									if (!merged.HasValue || merged.Value.Column == column)
									{
										object value = null;
										bool isHidden = sheet.IsCellHidden(row, column);
										bool isFormula = false;
										if (isHidden)
										{
											value = "=" + sheet.GetCellText(row, column, new bool?(true), true, true);
											isFormula = true;
										}
										else
										{
											value = sheet.GetCellText(row, column, new bool?(true), true, false);
											if (value == null)
											{
												value = ((Worksheet2)sheet).GetCellValue(row, column, false, false);
											}
											else
											{
												value = "=" + (string)value;
												isFormula = true;
											}
										}
										int styleIndex = binding.ResolveIndex(row, column);
										// Only cells with a value, a merge or a style are copied;
										// the copies are not added to nodes and are tied to
										// fillNode through Leading.
										if (value != null || merged.HasValue || styleIndex != 0)
										{
											string key = this.GetCellKey(sheet.Name, row, column);
											ReportNode cellNode = new ReportNode();
											cellNode.RowIndex = row;
											cellNode.ColumnIndex = column;
											if (merged.HasValue)
											{
												cellNode.RowSpan = merged.Value.RowCount;
												cellNode.ColumnSpan = merged.Value.ColumnCount;
											}
											cellNode.Value = value;
											cellNode.Ordinal = styleIndex;
											cellNode.Leading = fillNode;
											cellNode.Description = key + "FillRange";
											cellNode.IsLast = isFormula;
											cellNode.IsFirst = isHidden;
											ReportNode existing = null;
											// A copied cell already owned by this node or its
											// subtree keeps its formatting but loses its value. A
											// node from elsewhere at that cell is recorded for
											// removal.
											if (nodes.TryGetValue(key, out existing))
											{
												if (existing != null)
												{
													cellNode.HasSpan = existing.HasSpan;
												}
												if (existing == node || WorkbookTemplateProcessor.IsDescendant(node, existing))
												{
													cellNode.Value = null;
												}
												else
												{
													replaced.Add(existing);
												}
											}
										}
									}
								}
							}
						}
					}
					fillNode.ComputeBounds();
					// The overwrite clone takes the original children, which are re-parented
					// before any key changes, and all of it takes the node's background as
					// foreground.
					ReportNode overwriteNode = node.Clone();
					overwriteNode.FillMode = FillMode2.Overwrite;
					List<ReportNode> children = new List<ReportNode>();
					children.AddRange(node.Children);
					foreach (ReportNode child in children)
					{
						if (child.Leading == node)
						{
							child.Leading = overwriteNode;
						}
						if (child.Trailing == node)
						{
							child.Trailing = overwriteNode;
						}
					}
					this.SetForeground(overwriteNode, overwriteNode.Background);
					fillNode.Leading = node;
					overwriteNode.Leading = node;
					// The original node keeps its tree position as a value-less container for its
					// fill-range and overwrite parts.
					node.FillMode = FillMode2.Container;
					node.Binding = null;
					node.Options = null;
					node.Drawings = null;
					node.Role = FieldRole.Const;
					node.Options = null;
					node.Pending = null;
					// The overwrite clone keeps the original key, while the container and fill
					// clone get "Container" and "FillRange" suffixes.
					nodes[overwriteNode.Description] = overwriteNode;
					node.Description += "Container";
					nodes[node.Description] = node;
					fillNode.Description += "FillRange";
					nodes[fillNode.Description] = fillNode;
					return;
				}
			}
			else
			{
				foreach (ReportNode child in node.Children)
				{
					this.SplitFillRanges(child, nodes, binding, replaced);
				}
			}
		}
		/// <summary>
		/// Applies the fill mode to the node and every descendant.
		/// </summary>
		private void SetForeground(ReportNode node, FillMode fillMode)
		{
			node.Foreground = fillMode;
			foreach (ReportNode child in node.Children)
			{
				this.SetForeground(child, fillMode);
			}
		}
		/// <summary>
		/// Among each node's children, expanding siblings with the same direction on the same row
		/// (V) or the same column (H) share one Dependents list, led by the first. Example:
		/// children A (V, row 5), B (H) and C (V, row 5) give A and C the list [A, C]. Recurses
		/// into every child.
		/// </summary>
		private void LinkDependents(ReportNode node)
		{
			if (node.Children == null || node.Children.Count == 1)
			{
				return;
			}
			for (int i = 0; i < node.Children.Count - 1; i++)
			{
				ReportNode first = node.Children[i];
				if (first.Direction != ExpansionDirection.None && first.Dependents == null)
				{
					List<ReportNode> dependents = new List<ReportNode>();
					for (int j = i + 1; j < node.Children.Count; j++)
					{
						ReportNode other = node.Children[j];
						if (other.Direction == first.Direction)
						{
							if ((first.Direction == ExpansionDirection.V && first.RowIndex == other.RowIndex) || (first.Direction == ExpansionDirection.H && first.ColumnIndex == other.ColumnIndex))
							{
								dependents.Add(other);
							}
						}
					}
					if (dependents.Count > 0)
					{
						dependents.Insert(0, first);
						foreach (ReportNode dependent in dependents)
						{
							dependent.Dependents = dependents;
						}
					}
				}
			}
			foreach (ReportNode child in node.Children)
			{
				this.LinkDependents(child);
			}
		}
		/// <summary>
		/// In-place region grouping. Each top-level child starts as a group with bounds widened to
		/// merges and tables. Intersecting multi-cell groups merge until stable, then any remaining
		/// group touching a multi-cell group joins it. Each surviving group becomes a synthetic
		/// node placed between the scope and its members.
		/// </summary>
		private void GroupRegions(Worksheet3 sheet, SheetScope scope, CancellationToken cancellationToken)
		{
			List<List<ReportNode>> groups = new List<List<ReportNode>>();
			List<CellRange5> bounds = new List<CellRange5>();
			foreach (ReportNode child in scope.Children)
			{
				List<ReportNode> group = new List<ReportNode>();
				group.Add(child);
				groups.Add(group);
				bounds.Add(child.ContentBounds);
			}
			// merged[i] marks groups absorbed into another; only unabsorbed groups become nodes.
			bool[] merged = new bool[groups.Count];
			List<int> multiCellIndexes = new List<int>();
			for (int i = 0; i < bounds.Count; i++)
			{
				bounds[i] = this.ExpandRegionToMergedCells(sheet as Worksheet2, bounds[i]);
				CellRange5 range = bounds[i];
				if (range.RowCount * range.ColumnCount > 1 && range.RowCount > 0 && range.ColumnCount > 0)
				{
					multiCellIndexes.Add(i);
				}
			}
			// Later multi-cell groups merge into earlier ones. After each merge the scan restarts,
			// because the widened bounds may now reach groups already checked.
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int j = multiCellIndexes.Count - 1; j >= 1; j--)
				{
					cancellationToken.ThrowIfCancellationRequested();
					for (int k = j - 1; k >= 0; k--)
					{
						int source = multiCellIndexes[j];
						int target = multiCellIndexes[k];
						if (!merged[source] && !merged[target])
						{
							if (bounds[source].Intersects(bounds[target]))
							{
								groups[target].AddRange(groups[source]);
								CellRange5 combined = bounds[target];
								combined.ExpandTo(bounds[source]);
								bounds[target] = this.ExpandRegionToMergedCells(sheet as Worksheet2, combined);
								merged[source] = true;
								multiCellIndexes.RemoveAt(j);
								changed = true;
								break;
							}
						}
					}
				}
			}
			// Single pass: each unabsorbed group, single cells included, joins the first
			// multi-cell group it intersects, searching from the end.
			for (int l = groups.Count - 1; l >= 0; l--)
			{
				cancellationToken.ThrowIfCancellationRequested();
				for (int m = multiCellIndexes.Count - 1; m >= 0; m--)
				{
					int target = multiCellIndexes[m];
					if (!merged[l] && !merged[target] && target != l)
					{
						if (bounds[l].Intersects(bounds[target]))
						{
							groups[target].AddRange(groups[l]);
							CellRange5 combined = bounds[target];
							combined.ExpandTo(bounds[l]);
							bounds[target] = this.ExpandRegionToMergedCells(sheet as Worksheet2, combined);
							merged[l] = true;
							break;
						}
					}
				}
			}
			// Each surviving group's members leave their previous parents for the new node, which
			// hangs under the scope and is keyed by its bounds.
			for (int n = 0; n < groups.Count; n++)
			{
				if (!merged[n])
				{
					List<ReportNode> group = groups[n];
					ReportNode groupNode = new ReportNode();
					groupNode.RowIndex = bounds[n].Row;
					groupNode.ColumnIndex = bounds[n].Column;
					groupNode.Bounds = bounds[n];
					foreach (ReportNode member in group)
					{
						member.Leading = groupNode;
						member.Trailing = null;
					}
					groupNode.Leading = scope;
					groupNode.Description = "report:" + bounds[n].ToString();
					groupNode.IsDefined = true;
				}
			}
			scope.IsLocked3 = true;
		}
		/// <summary>
		/// Grows the range to a fixed point: to its merge area and to every table it partly
		/// overlaps, repeating until nothing changes. Example: A1:B2 touching table B2:D5 becomes
		/// A1:D5, and is checked again for merges.
		/// </summary>
		public CellRange5 ExpandRegionToMergedCells(Worksheet2 sheet, CellRange5 range)
		{
			bool changed = true;
			while (changed)
			{
				changed = false;
				CellRange5 mergeArea = sheet.GetMergeArea(range, false);
				if (!range.ContainsRange(mergeArea))
				{
					range = mergeArea;
					changed = true;
				}
				foreach (TableDefinition table in sheet.Tables.Tables)
				{
					if (range.Intersects(table.Range) && !range.ContainsRange(table.Range))
					{
						range.ExpandTo(table.Range);
						changed = true;
					}
				}
			}
			return range;
		}
		/// <summary>
		/// For every V node, collects the other nodes whose row span covers its content rows and
		/// that are either in its subtree, or non-V and not containing it. H nodes do the same with
		/// columns. Every pair is compared, so the cost grows with the square of the node count.
		/// </summary>
		private void CollectPieces(Dictionary<string, ReportNode> nodes)
		{
			foreach (ReportNode node in nodes.Values)
			{
				if (node.Direction == ExpansionDirection.V)
				{
					foreach (ReportNode other in nodes.Values)
					{
						if (other != node && other.RowIndex <= node.ContentBounds.Row && other.RowIndex + other.RowSpan >= node.ContentBounds.EndRow && (this.IsInSubtree(node, other) || (other.Direction != ExpansionDirection.V && !this.IsInSubtree(other, node))))
						{
							node.Pieces.Add(other);
						}
					}
					continue;
				}
				if (node.Direction == ExpansionDirection.H)
				{
					foreach (ReportNode other in nodes.Values)
					{
						if (other != node && other.ColumnIndex <= node.ContentBounds.Column && other.ColumnIndex + other.ColumnSpan >= node.ContentBounds.EndColumn && (this.IsInSubtree(node, other) || (other.Direction != ExpansionDirection.H && !this.IsInSubtree(other, node))))
						{
							node.Pieces.Add(other);
						}
					}
				}
			}
		}
		private void AttachPaginators(Dictionary<string, ReportNode> nodes)
		{
			foreach (ReportNode node in nodes.Values)
			{
				if (node.Owner != null && !this.IsInSubtree(node, node.Owner) && !this.IsInSubtree(node.Owner, node))
				{
					CellRange5 bounds = node.ContentBounds;
					CellRange5 ownerBounds = node.Owner.ContentBounds;
					if (bounds.EndRow <= ownerBounds.StartRow)
					{
						if (node.Owner.Paginator == null)
						{
							node.Owner.Paginator = new RangeGroups();
						}
						if (node.Owner.Paginator.Primary == null)
						{
							node.Owner.Paginator.Primary = new List<ReportNode>();
						}
						node.Owner.Paginator.Primary.Add(node);
					}
					else if (bounds.StartRow >= ownerBounds.EndRow)
					{
						if (node.Owner.Paginator == null)
						{
							node.Owner.Paginator = new RangeGroups();
						}
						if (node.Owner.Paginator.Secondary == null)
						{
							node.Owner.Paginator.Secondary = new List<ReportNode>();
						}
						node.Owner.Paginator.Secondary.Add(node);
					}
					else if (bounds.EndColumn <= ownerBounds.StartColumn)
					{
						if (node.Owner.Paginator == null)
						{
							node.Owner.Paginator = new RangeGroups();
						}
						if (node.Owner.Paginator.Tertiary == null)
						{
							node.Owner.Paginator.Tertiary = new List<ReportNode>();
						}
						node.Owner.Paginator.Tertiary.Add(node);
					}
					else if (bounds.StartColumn >= ownerBounds.EndColumn)
					{
						if (node.Owner.Paginator == null)
						{
							node.Owner.Paginator = new RangeGroups();
						}
						if (node.Owner.Paginator.Quaternary == null)
						{
							node.Owner.Paginator.Quaternary = new List<ReportNode>();
						}
						node.Owner.Paginator.Quaternary.Add(node);
					}
				}
			}
		}
		/// <summary>
		/// Files each anchored node under its anchor's renderer: V nodes by row (above Primary,
		/// below Secondary), H nodes by column (left Tertiary, right Quaternary). Nodes with any
		/// other direction are filed by both, so they can appear in two lists. Nodes level with the
		/// anchor are not filed.
		/// </summary>
		private void AttachRenderers(Dictionary<string, ReportNode> nodes)
		{
			foreach (ReportNode node in nodes.Values)
			{
				if (node.Anchor != null)
				{
					if (node.Direction == ExpansionDirection.V)
					{
						if (node.RowIndex < node.Anchor.RowIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Primary == null)
							{
								node.Anchor.Renderer.Primary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Primary.Add(node);
						}
						else if (node.RowIndex > node.Anchor.RowIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Secondary == null)
							{
								node.Anchor.Renderer.Secondary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Secondary.Add(node);
						}
					}
					else if (node.Direction == ExpansionDirection.H)
					{
						if (node.ColumnIndex < node.Anchor.ColumnIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Tertiary == null)
							{
								node.Anchor.Renderer.Tertiary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Tertiary.Add(node);
						}
						else if (node.ColumnIndex > node.Anchor.ColumnIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Quaternary == null)
							{
								node.Anchor.Renderer.Quaternary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Quaternary.Add(node);
						}
					}
					else
					{
						// Non-directional nodes are filed by row first, then again by column.
						if (node.RowIndex < node.Anchor.RowIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Primary == null)
							{
								node.Anchor.Renderer.Primary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Primary.Add(node);
						}
						else if (node.RowIndex > node.Anchor.RowIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Secondary == null)
							{
								node.Anchor.Renderer.Secondary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Secondary.Add(node);
						}
						if (node.ColumnIndex < node.Anchor.ColumnIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Tertiary == null)
							{
								node.Anchor.Renderer.Tertiary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Tertiary.Add(node);
						}
						else if (node.ColumnIndex > node.Anchor.ColumnIndex)
						{
							if (node.Anchor.Renderer == null)
							{
								node.Anchor.Renderer = new RangeGroupSet();
							}
							if (node.Anchor.Renderer.Quaternary == null)
							{
								node.Anchor.Renderer.Quaternary = new List<ReportNode>();
							}
							node.Anchor.Renderer.Quaternary.Add(node);
						}
					}
				}
			}
		}
		/// <summary>
		/// Breadth-first membership test that counts root itself as part of its subtree.
		/// </summary>
		private bool IsInSubtree(ReportNode node, ReportNode root)
		{
			Queue<ReportNode> queue = new Queue<ReportNode>();
			queue.Enqueue(root);
			while (queue.Count > 0)
			{
				ReportNode current = queue.Dequeue();
				if (current == node)
				{
					return true;
				}
				foreach (ReportNode child in current.Children)
				{
					queue.Enqueue(child);
				}
			}
			return false;
		}
		/// <summary>
		/// When one parent lies inside the other's subtree, the outer one is dropped, so the node
		/// keeps only the deeper parent.
		/// </summary>
		private static void RemoveRedundantParents(ReportNode node)
		{
			if (node.Leading == null || node.Trailing == null)
			{
				return;
			}
			if (WorkbookTemplateProcessor.IsDescendant(node.Leading, node.Trailing))
			{
				node.Leading = null;
				return;
			}
			if (WorkbookTemplateProcessor.IsDescendant(node.Trailing, node.Leading))
			{
				node.Trailing = null;
			}
		}
		/// <summary>
		/// Strict descendant test: ancestor itself does not count, and a node without children has
		/// none.
		/// </summary>
		public static bool IsDescendant(ReportNode ancestor, ReportNode node)
		{
			if (ancestor.Children == null)
			{
				return false;
			}
			foreach (ReportNode child in ancestor.Children)
			{
				if (child == node || WorkbookTemplateProcessor.IsDescendant(child, node))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Resolves the parent references written in cells. Each reference becomes a node, either
		/// by cell or by nearest data field of that name. Parents are normalised so that Leading is
		/// the vertical one and Trailing the horizontal one. Two parents with the same non-None
		/// direction throw.
		/// </summary>
		private void ResolveExplicitParents(Dictionary<string, ReportNode> nodes, Dictionary<ReportNode, ObjectPairToken> parentTokens, SheetBinding binding)
		{
			List<ReportNode> dataFields = (nodes == null) ? new List<ReportNode>() : nodes.Values.Where((ReportNode node) => node.Role == FieldRole.DataField).ToList<ReportNode>();
			foreach (KeyValuePair<ReportNode, ObjectPairToken> entry in parentTokens)
			{
				ReportNode node = entry.Key;
				ObjectPairToken token = entry.Value;
				ReportNode leading = null;
				ReportNode trailing = null;
				if (token.First != null)
				{
					leading = this.FindParentNode(node, token.First, nodes, binding, dataFields);
				}
				if (token.Second != null)
				{
					trailing = this.FindParentNode(node, token.Second, nodes, binding, dataFields);
				}
				// Example: tokens naming an H node P first and a V node Q second are swapped to
				// Leading Q and Trailing P. A single H parent moves to Trailing.
				if (leading != null || trailing != null)
				{
					if (leading == trailing)
					{
						trailing = null;
					}
					if (leading == null)
					{
						leading = trailing;
						trailing = null;
					}
					if (trailing != null)
					{
						if (leading.Direction == trailing.Direction && leading.Direction != ExpansionDirection.None)
						{
							throw new InvalidOperationException("The left parent's expansionType should be diffrent with the top parent's!");
						}
						if (leading.Direction == ExpansionDirection.H || trailing.Direction == ExpansionDirection.V)
						{
							ReportNode swap = leading;
							leading = trailing;
							trailing = swap;
						}
					}
					else if (leading.Direction == ExpansionDirection.H)
					{
						// A lone horizontal parent becomes the top parent and Leading is left
						// empty.
						trailing = leading;
						leading = null;
					}
					node.Leading = leading;
					node.Trailing = trailing;
				}
			}
		}
		/// <summary>
		/// For template cells and sparklines without explicit parents, fills an empty Leading from
		/// the cell to the left and an empty Trailing from the cell above. The left cell qualifies
		/// when it expands vertically, or, outside IncludeAllCells, when it is a plain template
		/// cell with no direction, binding or context. The top cell qualifies only when it expands
		/// horizontally.
		/// </summary>
		private void ResolveAdjacentParents(Dictionary<string, ReportNode> nodes, Worksheet3 sheet, Dictionary<ReportNode, ObjectPairToken> parentTokens)
		{
			foreach (ReportNode node in nodes.Values)
			{
				if (!parentTokens.ContainsKey(node))
				{
					if (node.Value != null || node.Drawings != null || node.IsSelected)
					{
						if (node.HasSpan || node.IsSelected)
						{
							if (node.Leading == null && node.ColumnIndex > 0)
							{
								int row = node.RowIndex;
								int column = node.ColumnIndex - 1;
								Nullable<CellRange5> merged = sheet.FindCell(row, column);
								if (merged.HasValue)
								{
									row = merged.Value.Row;
									column = merged.Value.Column;
								}
								string key = this.GetCellKey(sheet.Name, row, column);
								ReportNode left = null;
								// Neighbour positions are moved to the top-left cell of any merge
								// covering them, so their node key is found.
								if (nodes.TryGetValue(key, out left) && (left.Direction == ExpansionDirection.V || (!this.Options.IncludeAllCells && left.Direction == ExpansionDirection.None && left.HasSpan && left.Binding == null && left.Context == null)))
								{
									node.Leading = left;
								}
							}
							if (node.Trailing == null && node.RowIndex > 0)
							{
								int row = node.RowIndex - 1;
								int column = node.ColumnIndex;
								Nullable<CellRange5> merged = sheet.FindCell(row, column);
								if (merged.HasValue)
								{
									row = merged.Value.Row;
									column = merged.Value.Column;
								}
								string key = this.GetCellKey(sheet.Name, row, column);
								ReportNode top = null;
								if (nodes.TryGetValue(key, out top) && top.Direction == ExpansionDirection.H)
								{
									node.Trailing = top;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Nodes with declared bounds act as containers. Unless a node has explicit parent tokens,
		/// a parent lying inside its own bounds is dropped first. Then every node without tokens
		/// gets an empty Leading filled from the nearest vertical container, and an empty Trailing
		/// from the nearest horizontal one.
		/// </summary>
		private void ResolveContainingParents(Dictionary<string, ReportNode> nodes, Worksheet3 sheet, Dictionary<ReportNode, ObjectPairToken> parentTokens)
		{
			RangeIntersectionChecker verticalChecker = new RangeIntersectionChecker();
			RangeIntersectionChecker horizontalChecker = new RangeIntersectionChecker();
			List<ReportNode> nodeList = new List<ReportNode>();
			nodeList.AddRange(nodes.Values);
			foreach (ReportNode node in nodeList)
			{
				if (!node.Bounds.IsEmpty)
				{
					if (!node.HasOverflow)
					{
						if (node.Leading != null && node.Bounds.ContainsCell(node.Leading.ColumnIndex, node.Leading.RowIndex))
						{
							node.Leading = null;
						}
						if (node.Trailing != null && node.Bounds.ContainsCell(node.Trailing.ColumnIndex, node.Trailing.RowIndex))
						{
							node.Trailing = null;
						}
					}
					if (node.Direction == ExpansionDirection.H)
					{
						horizontalChecker.Add(node);
					}
					else
					{
						verticalChecker.Add(node);
					}
				}
			}
			foreach (ReportNode node in nodes.Values)
			{
				if (!parentTokens.ContainsKey(node))
				{
					if (node.Leading == null)
					{
						node.Leading = verticalChecker.FindContaining(node);
					}
					if (node.Trailing == null)
					{
						node.Trailing = horizontalChecker.FindContaining(node);
					}
				}
			}
		}
		/// <summary>
		/// In-place generation ignores count-per-page: every integer token is removed, walking from
		/// the end so removals do not shift unvisited positions.
		/// </summary>
		private static void RemoveCountPerPage(ParsedExpression parsed, bool inPlace)
		{
			if (inPlace && parsed != null && parsed.Tokens != null)
			{
				for (int i = parsed.Tokens.Count - 1; i >= 0; i--)
				{
					if (parsed.Tokens[i] is IntegerToken)
					{
						parsed.Tokens.RemoveAt(i);
					}
				}
			}
		}
		/// <summary>
		/// Parses one cell's text or formula. It sets role, binding and expansion from the result
		/// and creates nodes for every cell the expression references. Each property token is then
		/// copied onto its node field, and parent tokens are collected for ResolveExplicitParents.
		/// A cell that does not parse keeps its text as Key and HasSpan false.
		/// </summary>
		private void ParseCell(ReportNode node, Dictionary<string, ReportNode> nodes, Dictionary<ReportNode, ObjectPairToken> parentTokens, ReportNode sheetNode, SheetBinding binding, Dictionary<Worksheet3, Dictionary<string, ReportNode>> nodesBySheet, bool inPlace)
		{
			node.HasSpan = false;
			if (!(node.Value is string))
			{
				return;
			}
			Worksheet3 sheet = binding.Sheet;
			ParseState state = new ParseState(sheet.Workbook.CellMap.FormulaSettings, node.RowIndex, node.ColumnIndex, FormulaKind.General, false, false, false, false, null, false);
			TemplateExpressionParser parser = new TemplateExpressionParser(this.Options);
			ParsedExpression parsed = null;
			// Formula cells parse their formula text when formula processing is on. If that fails
			// or does not apply, the displayed value is parsed as a template.
			if (node.IsLast && this.Options.ProcessFormulas)
			{
				string formula = sheet.GetCellText(node.RowIndex, node.ColumnIndex, new bool?(false), true, node.IsFirst);
				if (formula != null)
				{
					parsed = parser.ParseFormula("=" + formula, state);
				}
			}
			if (parsed == null)
			{
				parsed = parser.ParseTemplate(node.Value as string, state);
			}
			if (parsed == null)
			{
				node.Key = (node.Value as string);
				return;
			}
			// Count-per-page tokens are stripped before the token loop, so in-place parsing never
			// sets a page-detail level.
			WorkbookTemplateProcessor.RemoveCountPerPage(parsed, inPlace);
			if (node.Formatter != null)
			{
				node.Formatter.RowFiltered = true;
				node.Formatter.ColumnFiltered = true;
			}
			// HasSpan marks a parsed template cell; CollectCells ORs it into the sheet scope.
			node.HasSpan = true;
			node.Key = parsed.Text;
			node.Title = parsed.Label;
			if (parsed.ResultType != null)
			{
				node.IsVisible = parsed.ResultType.IsVolatile;
				sheetNode.IsVisible |= parsed.ResultType.IsVolatile;
				node.Binding = parsed.ResultType;
				// A name binding makes the node a data field that expands vertically unless a
				// later token sets another direction. Non-operator function calls become
				// functions; anything else is an expression.
				if (node.Binding is NameReference)
				{
					node.Role = FieldRole.DataField;
					node.Direction = ExpansionDirection.V;
				}
				else if (node.Binding is FunctionCall && !(node.Binding as FunctionCall).IsOperator)
				{
					node.Role = FieldRole.Function;
				}
				else
				{
					node.Role = FieldRole.Expression;
				}
				// Every cell an expression references gets a node, so later resolution finds it in
				// the table.
				Queue<Expression2> queue = new Queue<Expression2>();
				queue.Enqueue(parsed.ResultType);
				while (queue.Count > 0)
				{
					Expression2 expression = queue.Dequeue();
					CellReferenceOperand cellOperand = expression as CellReferenceOperand;
					if (cellOperand != null)
					{
						this.GetOrCreateNode(binding, cellOperand.Row, cellOperand.Column, nodes);
					}
					foreach (Expression2 operand in expression.Operands)
					{
						queue.Enqueue(operand);
					}
				}
			}
			// Range references and volatile functions make the context disallow duplicates.
			// Sheet-range tokens without a table name take the node's Tag.
			if (parsed.Context != null)
			{
				node.Context = new ReportContext();
				node.Context.Document = parsed.Context;
				foreach (CellReferenceToken referenceToken in node.Context.Document.GetNodes<CellReferenceToken>())
				{
					if (referenceToken.Reference.RowCount > 1 || referenceToken.Reference.ColumnCount > 1 || referenceToken.Reference.IsRange)
					{
						node.Context.AllowDuplicates = false;
					}
				}
				foreach (GrapeCity.Documents.Excel.FunctionToken functionToken in node.Context.Document.GetNodes<GrapeCity.Documents.Excel.FunctionToken>())
				{
					if (functionToken.Attributes != null && functionToken.Attributes.IsVolatile2)
					{
						node.Context.AllowDuplicates = false;
					}
				}
				foreach (SheetRangeToken rangeToken in node.Context.Document.GetNodes<SheetRangeToken>())
				{
					if (string.IsNullOrEmpty(rangeToken.TableName))
					{
						rangeToken.TableName = node.Tag;
					}
				}
			}
			// Each token kind sets one node field; the later of two tokens of the same kind wins.
			if (parsed.Tokens != null)
			{
				bool hasSize = false;
				foreach (ExpressionToken token in parsed.Tokens)
				{
					ObjectPairToken pairToken = token as ObjectPairToken;
					if (pairToken != null)
					{
						// Adding a second parent token for the same node throws, since the
						// dictionary key already exists.
						parentTokens.Add(node, pairToken);
						node.HasOverflow = true;
					}
					else
					{
						NameToken nameToken = token as NameToken;
						if (nameToken != null)
						{
							node.Bounds = new CellRange5(nameToken.Reference.StartRow, nameToken.Reference.StartColumn, nameToken.Reference.RowCount, nameToken.Reference.ColumnCount);
						}
						else
						{
							FunctionToken functionToken = token as FunctionToken;
							if (functionToken != null)
							{
								node.Direction = functionToken.Function;
							}
							else
							{
								OperatorToken operatorToken = token as OperatorToken;
								if (operatorToken != null)
								{
									node.Border = operatorToken.Operator;
								}
								else
								{
									ArrayToken arrayToken = token as ArrayToken;
									if (arrayToken != null)
									{
										if (arrayToken.Arguments != null)
										{
											node.Pending = new List<ValueTuple<List<ReportNode>, SortOrder2, object[]>>();
											foreach (ValueTuple<CellReference, SortOrder2, object[]> sort in arrayToken.Arguments)
											{
												if (sort.Item2 != SortOrder2.None)
												{
													List<ReportNode> sortNodes = new List<ReportNode>();
													ReportNode sortNode = this.GetOrCreateNode(binding, sort.Item1.StartRow, sort.Item1.StartColumn, nodes);
													if (sortNode != node)
													{
														sortNodes.Add(sortNode);
													}
													node.Pending.Add(new ValueTuple<List<ReportNode>, SortOrder2, object[]>(sortNodes, sort.Item2, sort.Item3));
												}
											}
										}
										else
										{
											node.GroupKey = new SortOrder2?(arrayToken.Callee);
										}
									}
									else
									{
										ErrorToken errorToken = token as ErrorToken;
										if (errorToken != null)
										{
											node.Background = errorToken.ErrorCode;
										}
										else
										{
											SheetRefToken sheetRefToken = token as SheetRefToken;
											if (sheetRefToken != null)
											{
												int startRow = sheetRefToken.Target.StartRow;
												int startColumn = sheetRefToken.Target.StartColumn;
												int rowCount = sheetRefToken.Target.RowCount;
												int columnCount = sheetRefToken.Target.ColumnCount;
												node.Padding = new CellRange5(startRow, startColumn, rowCount, columnCount);
											}
											else
											{
												ValueToken valueToken = token as ValueToken;
												if (valueToken != null)
												{
													node.RawValue = valueToken.Content;
												}
												else
												{
													IntegerToken integerToken = token as IntegerToken;
													if (integerToken != null)
													{
														// Count per page sets the node's level and makes it
														// a page-detail node; CollectCells allows one per
														// sheet.
														node.Level = integerToken.Index;
														node.NodeType = ScopeLevel.PageDetail;
													}
													else
													{
														RangeToken rangeToken = token as RangeToken;
														if (rangeToken != null)
														{
															node.Placement = rangeToken.Range;
														}
														else
														{
															StructureToken structureToken = token as StructureToken;
															if (structureToken != null)
															{
																node.Sizing = structureToken.Structure;
															}
															else
															{
																TableToken tableToken = token as TableToken;
																if (tableToken != null)
																{
																	CellReference tableReference = tableToken.Table;
																	node.Owner = this.GetOrCreateNode(binding, tableReference.StartRow, tableReference.StartColumn, nodes);
																}
																else
																{
																	FlagToken flagToken = token as FlagToken;
																	if (flagToken != null)
																	{
																		node.IsMerged = flagToken.Flag;
																	}
																	else
																	{
																		PrefixToken prefixToken = token as PrefixToken;
																		if (prefixToken != null)
																		{
																			node.Alignment = prefixToken.Prefix;
																		}
																		else
																		{
																			CellToken cellToken = token as CellToken;
																			if (cellToken != null)
																			{
																				CellReference cellReference = cellToken.CellRef;
																				node.Anchor = this.GetOrCreateNode(binding, cellReference.StartRow, cellReference.StartColumn, nodes);
																			}
																			else
																			{
																				NegationToken negationToken = token as NegationToken;
																				// Size tokens build an ExtentInfo, but it is kept
																				// only if a negated token was present; number,
																				// percent or logical tokens alone are discarded at
																				// the end.
																				if (negationToken != null && negationToken.IsNegated)
																				{
																					hasSize = true;
																					if (node.Size == null)
																					{
																						node.Size = new ExtentInfo();
																					}
																				}
																				else
																				{
																					NumberToken numberToken = token as NumberToken;
																					if (numberToken != null)
																					{
																						if (node.Size == null)
																						{
																							node.Size = new ExtentInfo();
																						}
																						node.Size.Width = numberToken.Number;
																					}
																					else
																					{
																						PercentToken percentToken = token as PercentToken;
																						if (percentToken != null)
																						{
																							if (node.Size == null)
																							{
																								node.Size = new ExtentInfo();
																							}
																							node.Size.Height = percentToken.Percent;
																						}
																						else
																						{
																							LogicalToken logicalToken = token as LogicalToken;
																							if (logicalToken != null)
																							{
																								if (node.Size == null)
																								{
																									node.Size = new ExtentInfo();
																								}
																								node.Size.IsFixed = logicalToken.Logical;
																							}
																							else if (token is MissingToken)
																							{
																								node.IsEnabled = true;
																							}
																							else
																							{
																								TextToken textToken = token as TextToken;
																								// Style text is used only in place. Fonts are
																								// collected in the workbook's Context list when
																								// CollectFonts is on and the font is visible.
																								if (textToken != null && inPlace)
																								{
																									node.Style = styleParser.Parse(textToken.Literal);
																									if (this.Options.CollectFonts && node.Style.Font.Visible)
																									{
																										((List<FontStyle2>)sheet.Workbook.Context).Add(node.Style.Font);
																									}
																								}
																								else
																								{
																									RangeBoundsToken boundsToken = token as RangeBoundsToken;
																									if (boundsToken != null)
																									{
																										node.Header = boundsToken.Start;
																										node.Footer = boundsToken.End;
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// A node whose level is −1 may carry no background fill mode other than None;
				// otherwise parsing throws.
				if (node.Level == -1 && node.Background != FillMode.None)
				{
					throw new InvalidOperationException("When the value of \"CountPerPage\" is \"*\", the FillModel can only be \"Insert\"!");
				}
				if (!hasSize)
				{
					node.Size = null;
				}
			}
		}
		/// <summary>
		/// Returns the node at the cell, moving the position to a merge's top-left and creating the
		/// node when absent. A new node takes the cell's value, style index and layout record, and
		/// uses its text as Key unless the text contains both "{{" and "}}".
		/// </summary>
		private ReportNode GetOrCreateNode(SheetBinding binding, int row, int column, Dictionary<string, ReportNode> nodes)
		{
			Worksheet3 sheet = binding.Sheet;
			Nullable<CellRange5> merged = sheet.FindCell(row, column);
			if (merged.HasValue)
			{
				row = merged.Value.Row;
				column = merged.Value.Column;
			}
			string key = this.GetCellKey(sheet.Name, row, column);
			ReportNode node = null;
			if (!nodes.TryGetValue(key, out node))
			{
				node = new ReportNode();
				node.RowIndex = row;
				node.ColumnIndex = column;
				node.Value = sheet.GetCellValue(row, column, false, true);
				string text = node.Value as string;
				if (text != null && (!text.Contains("{{") || !text.Contains("}}")))
				{
					node.Key = text;
				}
				node.Ordinal = binding.ResolveIndex(row, column);
				node.Description = key;
				this.RecordLayout(node, sheet);
				nodes.Add(key, node);
			}
			return node;
		}
		/// <summary>
		/// Node keys are the sheet name, "!", the column name and the 1-based row. Row index 4
		/// gives "5" at the end.
		/// </summary>
		private string GetCellKey(string sheetName, int row, int column)
		{
			return sheetName + "!" + CellReferenceHelper.GetColumnName(column) + (row + 1).ToString();
		}
		/// <summary>
		/// A cell reference returns that cell's node, creating it if needed. A name returns the
		/// data field closest by row distance plus column distance whose full name or dotted path
		/// matches without case. Example: from (10, 2), a field at (3, 2) is 7 away and one at (10,
		/// 5) is 3 away, so the latter wins. Ties keep the first match. Anything else returns null.
		/// </summary>
		private ReportNode FindParentNode(ReportNode node, object parent, Dictionary<string, ReportNode> nodes, SheetBinding binding, List<ReportNode> dataFields)
		{
			if (parent is CellReference)
			{
				CellReference reference = (CellReference)parent;
				return this.GetOrCreateNode(binding, reference.StartRow, reference.StartColumn, nodes);
			}
			string name = parent as string;
			if (name != null)
			{
				ReportNode closest = null;
				int closestDistance = 2147483647;
				foreach (ReportNode field in dataFields)
				{
					string fullName = (field.Binding as NameReference).FullName;
					if (string.Equals(name, fullName, StringComparison.InvariantCultureIgnoreCase) && (closest == null || Math.Abs(node.RowIndex - field.RowIndex) + Math.Abs(node.ColumnIndex - field.ColumnIndex) < closestDistance))
					{
						closest = field;
						closestDistance = Math.Abs(node.RowIndex - field.RowIndex) + Math.Abs(node.ColumnIndex - field.ColumnIndex);
					}
					List<string> upperPath = (field.Binding as NameReference).Path.ConvertAll<string>((string part) => part.ToUpper());
					string joinedPath = string.Join(".", upperPath);
					if (string.Equals(name, joinedPath, StringComparison.InvariantCultureIgnoreCase) && (closest == null || Math.Abs(node.RowIndex - field.RowIndex) + Math.Abs(node.ColumnIndex - field.ColumnIndex) < closestDistance))
					{
						closest = field;
						closestDistance = Math.Abs(node.RowIndex - field.RowIndex) + Math.Abs(node.ColumnIndex - field.ColumnIndex);
					}
				}
				if (closest != null)
				{
					return closest;
				}
			}
			return null;
		}
	}
}
