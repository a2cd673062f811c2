/*
 * Writes the workbook part of a spreadsheet package. WriteWorkbook opens xl/workbook.xml, declares
 * the root namespaces and calls the private writers in a fixed order, so fileSharing, workbookPr,
 * the optional absPath, workbookProtection, bookViews, sheets, externalReferences, definedNames,
 * calcPr, customWorkbookViews, pivotCaches and extLst appear in that sequence. One int counter,
 * passed by reference, supplies consecutive rId numbers to sheets, external references, pivot
 * caches, slicer caches and timeline caches, so reordering those calls changes which element gets
 * which rId. Most writers emit an attribute only when its value differs from the one the code
 * treats as implied.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing;
using System.IO.Packaging;

namespace GrapeCity.Documents.Excel
{
	internal static class WorkbookWriter
	{
		/// <summary>
		/// nextId starts at 1 and is shared by reference with the sheet, pivot cache and extension
		/// writers. For example, two unprotected sheets and one external reference take rId1, rId2
		/// and rId3, so the first pivot cache written gets rId4.
		/// </summary>
		internal static void WriteWorkbook(IPackage package, SpreadsheetDocument workbook, FormatOptions2 options)
		{
			IPackageEntry entry = package.OpenEntry("xl/workbook.xml");
			XmlWriterSettings settings = new XmlWriterSettings();
			// The parameterless UTF8Encoding constructor emits no byte order mark.
			settings.Encoding = new UTF8Encoding();
			int nextId = 1;
			using (var os = entry.Open())
			using (XmlWriter xw = XmlWriter.Create(os, settings))
			{
				// Passing true writes standalone="yes" in the XML declaration.
				xw.WriteStartDocument(true);

				xw.WriteStartElement("workbook", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
				xw.WriteAttributeString("xmlns", "r", null, "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
				xw.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
				// Marks x15 as ignorable under markup compatibility, so consumers that do not
				// understand that namespace may skip its elements.
				xw.WriteAttributeString("mc", "Ignorable", null, "x15");
				xw.WriteAttributeString("xmlns", "x15", null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");

				WriteFileSharing(xw, workbook);

				WriteWorkbookProperties(xw, workbook);

				// A non-empty Caption is stored as the url of an x15ac:absPath inside
				// mc:AlternateContent/mc:Choice, which requires x15; a null or empty Caption
				// writes nothing.
				if (!string.IsNullOrEmpty(workbook.Caption))
				{
					xw.WriteStartElement("mc", "AlternateContent", "http://schemas.openxmlformats.org/markup-compatibility/2006");
					xw.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
					xw.WriteStartElement("mc", "Choice", "http://schemas.openxmlformats.org/markup-compatibility/2006");
					xw.WriteAttributeString("Requires", "x15");
					xw.WriteStartElement("x15ac", "absPath", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/ac");
					xw.WriteAttributeString("url", workbook.Caption);
					xw.WriteAttributeString("xmlns", "x15ac", null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/ac");
					xw.WriteEndElement();
					xw.WriteEndElement();
					xw.WriteEndElement();
				}

				WriteWorkbookProtection(xw, workbook);

				BookViewWriter.WriteBookViews(xw, "", "bookViews", "", workbook.Views3);

				WriteSheets(xw, workbook, ref nextId);

				if (workbook.ExternalReferences.Count > 0)
				{
					xw.WriteStartElement("externalReferences");
					// Each external reference consumes one rId in collection order and writes no
					// other content.
					foreach (WorkbookBuilder refWs in workbook.ExternalReferences)
					{
						xw.WriteStartElement("externalReference");
						xw.WriteAttributeString("r", "id", null, "rId" + nextId.ToString());
						nextId++;
						xw.WriteEndElement();
					}

					xw.WriteEndElement();
				}

				// options.Locked decides whether defined names are filtered against the map built
				// by CellMap.gl().
				WriteDefinedNames(xw, workbook, options.Locked);

				xw.WriteStartElement("calcPr");
				xw.WriteAttributeString("calcId", "0");
				// Automatic writes no calcMode, Semiautomatic maps to autoNoTable and Manual maps
				// to manual.
				if (workbook.Tables.Mode != CalculationMode.Automatic)
				{
					string calcMode = "";
					switch (workbook.Tables.Mode)
					{
						case CalculationMode.Semiautomatic:
							calcMode = "autoNoTable";
							break;
						case CalculationMode.Manual:
							calcMode = "manual";
							break;
						default:
							break;
					}

					xw.WriteAttributeString("calcMode", calcMode);
				}
				// When IsCalculating is true, the calcPr element is marked with the R1C1 reference
				// mode.
				if (workbook.IsCalculating)
				{
					xw.WriteAttributeString("refMode", "R1C1");
				}

				if (workbook.CellMap.ee == true)
				{
					xw.WriteAttributeString("iterate", "1");
				}
				// iterateCount is omitted when eg equals 100 and iterateDelta when eh equals
				// 0.001; the delta uses the invariant culture, so its decimal separator is a
				// period.
				if (workbook.CellMap.eg != 100)
				{
					xw.WriteAttributeString("iterateCount", workbook.CellMap.eg.ToString());
				}
				if (workbook.CellMap.eh != 0.001)
				{
					xw.WriteAttributeString("iterateDelta", workbook.CellMap.eh.ToString(CultureInfo.InvariantCulture));
				}

				xw.WriteEndElement();

				WorkbookWriter.WriteCustomWorkbookViews(xw, workbook.PropertyLinks);

				WritePivotCaches(xw, workbook, ref nextId);

				WriteExtensionList(xw, workbook, ref nextId);

				xw.WriteEndDocument();
			}
		}

		/// <summary>
		/// Writes nothing for an empty list. Otherwise each view gets its name, guid, window
		/// geometry and active sheet id, plus each of the three flags only when it differs from the
		/// value left implicit.
		/// </summary>
		private static void WriteCustomWorkbookViews(XmlWriter output, List<CustomWorkbookView> customWorkbookViews)
		{
			if (customWorkbookViews.Count > 0)
			{
				output.WriteStartElement("customWorkbookViews");
				foreach (CustomWorkbookView view in customWorkbookViews)
				{
					output.WriteStartElement("customWorkbookView");
					output.WriteAttributeString("name", view.Name);
					output.WriteAttributeString("guid", view.Guid);

					if (view.IncludePrintSettings == false)
						output.WriteAttributeString("includePrintSettings", "0");

					if (view.IncludeHiddenRowCol == false)
						output.WriteAttributeString("includeHiddenRowCol", "0");

					if (view.Maximized == true)
						output.WriteAttributeString("maximized", "1");

					output.WriteAttributeString("xWindow", view.XWindow.ToString());
					output.WriteAttributeString("yWindow", view.YWindow.ToString());
					output.WriteAttributeString("windowWidth", view.WindowWidth.ToString());
					output.WriteAttributeString("windowHeight", view.WindowHeight.ToString());
					output.WriteAttributeString("activeSheetId", view.ActiveSheetId.ToString());

					output.WriteEndElement();
				}
				output.WriteEndElement();
			}
		}

		/// <summary>
		/// Sheets come from GetSheets(false), and sheetId is taken from UsedRangeCount. A sheet
		/// whose IsProtected is true gets an empty r:id and does not advance nextId. For example,
		/// with nextId at 1, sheets that are unprotected, protected and unprotected get rId1, an
		/// empty id and rId2.
		/// </summary>
		private static void WriteSheets(XmlWriter output, SpreadsheetDocument workbook, ref int nextId)
		{
			output.WriteStartElement("sheets");

			foreach (Worksheet2 ws in workbook.GetSheets(false))
			{
				output.WriteStartElement("sheet");
				// Sheet names pass through XmlEscaping.EscapeInvalidChars before they are written.
				output.WriteAttributeString("name", XmlEscaping.EscapeInvalidChars(ws.Name));
				output.WriteAttributeString("sheetId", ws.UsedRangeCount.ToString(FormatContext.e));
				if (ws.Visible != Visibility.Visible)
				{
					string stateStr = ws.Visible.ToString();
					stateStr = VisibilityConverter.LowerFirst(stateStr);
					output.WriteAttributeString("state", stateStr);
				}

				if (ws.IsProtected == true)
				{
					output.WriteAttributeString("r", "id", null, string.Empty);
				}
				else
				{
					output.WriteAttributeString("r", "id", null, "rId" + nextId.ToString());
					++nextId;
				}

				output.WriteEndElement();
			}
			output.WriteEndElement();
		}

		private static void WriteFileSharing(XmlWriter output, SpreadsheetDocument workbook)
		{
			// The fileSharing element is written only while Names.m is false.
			if (workbook.Names.m == false)
			{
				output.WriteStartElement("fileSharing");

				if (workbook.Names.e == true)
					output.WriteAttributeString("readOnlyRecommended", "1");

				// When Names.i is true, Names.l is written as userName. Then either a non-empty
				// Names.k is written as reservationPassword or, if k is null or empty, the four
				// fields j, g, h and f are written as algorithm, hash, salt and spin count.
				if (workbook.Names.i == true)
				{
					string passWord = workbook.Names.l;
					output.WriteAttributeString("userName", passWord);
					if (!string.IsNullOrEmpty(workbook.Names.k))
					{
						output.WriteAttributeString("reservationPassword", workbook.Names.k);
					}
					else
					{
						output.WriteAttributeString("algorithmName", workbook.Names.j);
						output.WriteAttributeString("hashValue", workbook.Names.g);
						output.WriteAttributeString("saltValue", workbook.Names.h);
						output.WriteAttributeString("spinCount", workbook.Names.f.ToString());
					}
				}

				output.WriteEndElement();
			}
		}

		private static void WriteWorkbookProtection(XmlWriter output, SpreadsheetDocument workbook)
		{
			// The element is written unless Drawings.IsUnprotected is true, so it can appear with
			// no attributes when there is no password and neither lock is set.
			if (workbook.Drawings.IsUnprotected != true)
			{
				output.WriteStartElement("workbookProtection");

				if (workbook.Drawings.HasPassword == true)
				{
					// A non-empty LegacyHash takes precedence and suppresses the algorithm, hash,
					// salt and spin count attributes.
					if (!string.IsNullOrEmpty(workbook.Drawings.LegacyHash))
					{
						output.WriteAttributeString("workbookPassword", workbook.Drawings.LegacyHash);
					}
					else
					{
						output.WriteAttributeString("workbookAlgorithmName", workbook.Drawings.AlgorithmName);
						output.WriteAttributeString("workbookHashValue", workbook.Drawings.HashValue);
						output.WriteAttributeString("workbookSaltValue", workbook.Drawings.SaltValue);
						output.WriteAttributeString("workbookSpinCount", workbook.Drawings.SpinCount.ToString());
					}
				}

				if (workbook.Drawings.LockStructure == true)
				{
					output.WriteAttributeString("lockStructure", "1");
				}
				if (workbook.Drawings.LockWindows == true)
				{
					output.WriteAttributeString("lockWindows", "1");
				}

				output.WriteEndElement();
			}
		}

		private static void WriteWorkbookProperties(XmlWriter output, SpreadsheetDocument workbook)
		{
			// workbookPr is always written, but each attribute appears only when its value differs
			// from the implied one. For example, showInkAnnotation is only ever written as 0 and
			// filterPrivacy only as 1; enum values pass through VisibilityConverter.LowerFirst.
			output.WriteStartElement("workbookPr");
			if (workbook.Hyperlinks.Date1904 == true)
				output.WriteAttributeString("date1904", "1");

			if (workbook.Hyperlinks.Selection != default)
				output.WriteAttributeString("showObjects", VisibilityConverter.LowerFirst(workbook.Hyperlinks.Selection.ToString()));

			if (workbook.Hyperlinks.ShowBorderUnselectedTables != true)
				output.WriteAttributeString("showBorderUnselectedTables", "0");

			if (workbook.Hyperlinks.FilterPrivacy == true)
				output.WriteAttributeString("filterPrivacy", "1");

			if (workbook.Hyperlinks.PromptedSolutions == true)
				output.WriteAttributeString("promptedSolutions", "1");

			if (workbook.Hyperlinks.ShowInkAnnotation != true)
				output.WriteAttributeString("showInkAnnotation", "0");

			if (workbook.Hyperlinks.BackupFile == true)
				output.WriteAttributeString("backupFile", "1");

			if (workbook.Hyperlinks.SaveExternalLinkValues != true)
				output.WriteAttributeString("saveExternalLinkValues", "0");

			if (workbook.Hyperlinks.Resize != ResizeMode.UserSet)
				output.WriteAttributeString("updateLinks", VisibilityConverter.LowerFirst(workbook.Hyperlinks.Resize.ToString()));

			if (workbook.Hyperlinks.Setting != null)
				output.WriteAttributeString("codeName", workbook.Hyperlinks.Setting);

			if (workbook.Hyperlinks.HidePivotFieldList == true)
				output.WriteAttributeString("hidePivotFieldList", "1");

			if (workbook.Hyperlinks.ShowPivotChartFilter == true)
				output.WriteAttributeString("showPivotChartFilter", "1");

			if (workbook.Hyperlinks.AllowRefreshQuery == true)
				output.WriteAttributeString("allowRefreshQuery", "1");

			if (workbook.Hyperlinks.PublishItems == true)
				output.WriteAttributeString("publishItems", "1");

			if (workbook.Hyperlinks.CheckCompatibility == true)
				output.WriteAttributeString("checkCompatibility", "1");

			if (workbook.Hyperlinks.AutoCompressPictures != true)
				output.WriteAttributeString("autoCompressPictures", "0");

			if (workbook.Hyperlinks.RefreshAllConnections == true)
				output.WriteAttributeString("refreshAllConnections", "1");

			// A positive Index is written as is, -1 writes the fixed value below, and 0 or any
			// other negative value omits defaultThemeVersion.
			if (workbook.Hyperlinks.Index > 0)
			{
				output.WriteAttributeString("defaultThemeVersion", workbook.Hyperlinks.Index.ToString(FormatContext.e));
			}
			else if (workbook.Hyperlinks.Index == -1)
			{
				output.WriteAttributeString("defaultThemeVersion", 166925.ToString(FormatContext.e));
			}

			output.WriteEndElement();
		}

		/// <summary>
		/// The definedNames element is written only if some worksheet has Formulas.ek.ez above zero
		/// or some workbook-level name is not hidden. Sheet-level names come first, with
		/// localSheetId set to the sheet's position in Worksheets2; workbook-level names follow,
		/// and IsHidden entries are skipped. When copyMetaNames is true, a name is also dropped if
		/// the CellMap.gl() map marks its name and sheet pair false, and workbook-level names are
		/// looked up with a null sheet name.
		/// </summary>
		private static void WriteDefinedNames(XmlWriter output, SpreadsheetDocument workbook, bool copyMetaNames)
		{
			bool doWrite = false;
			foreach (Worksheet2 ws in workbook.Worksheets2)
			{
				if (ws.Formulas.ek.ez > 0)
				{
					doWrite = true;
					break;
				}
			}

			if (!doWrite)
			{
				foreach (CellFormat5 dn in workbook.CellMap.ek)
				{
					if (dn.IsHidden == false)
					{
						doWrite = true;
						break;
					}
				}
			}

			if (!doWrite)
				return;

			Dictionary<StringPairKey, bool> metaNameSheet = null;
			if (copyMetaNames)
				metaNameSheet = workbook.CellMap.gl();

			output.WriteStartElement("definedNames");
			for (int i = 0; i < workbook.Worksheets2.Count; i++)
			{
				Worksheet2 ws = workbook.Worksheets2[i];
				foreach (CellFormat5 dn in ws.Formulas.ek)
				{
					if (IsDefinedNameExcluded(metaNameSheet, dn.FontName, ws.Name, copyMetaNames)) continue;

					output.WriteStartElement("definedName");
					output.WriteAttributeString("name", dn.FontName);

					// A null or empty Color writes no comment attribute; a 300-character Color is
					// cut to its first 255 characters.
					if (!string.IsNullOrEmpty(dn.Color))
					{
						// comment属性最长为255个字符
						output.WriteAttributeString("comment", dn.Color.Substring(0, dn.Color.Length >= 255 ? 255 : dn.Color.Length));
					}

					output.WriteAttributeString("localSheetId", i.ToString(FormatContext.e));
					// The hidden attribute is driven by IsBold rather than IsHidden, and the
					// name's Text becomes the element content.
					if (dn.IsBold == true)
						output.WriteAttributeString("hidden", "1");
					output.WriteString(dn.Text);
					output.WriteEndElement();
				}
			}

			foreach (CellFormat5 dn in workbook.CellMap.ek)
			{
				if (dn.IsHidden) continue;

				if (IsDefinedNameExcluded(metaNameSheet, dn.FontName, null, copyMetaNames)) continue;

				output.WriteStartElement("definedName");
				output.WriteAttributeString("name", dn.FontName);

				if (!string.IsNullOrEmpty(dn.Color))
				{
					// comment属性最长为255个字符
					output.WriteAttributeString("comment", dn.Color.Substring(0, dn.Color.Length >= 255 ? 255 : dn.Color.Length));
				}

				if (dn.IsBold == true)
					output.WriteAttributeString("hidden", "1");
				output.WriteString(dn.Text);
				output.WriteEndElement();
			}

			output.WriteEndElement();
		}

		/// <summary>
		/// Returning false at once when copyMetaNames is false keeps the null map from being read
		/// in that case. Otherwise the pair must be present, because Dictionary's indexer throws
		/// KeyNotFoundException for a missing key; a stored false excludes the name.
		/// </summary>
		public static bool IsDefinedNameExcluded(Dictionary<StringPairKey, bool> metaNameSheet, string name, string sheetName, bool copyMetaNames)
		{
			if (!copyMetaNames) return false;
			StringPairKey dno = new StringPairKey(name, sheetName);
			return !metaNameSheet[dno];
		}

		/// <summary>
		/// Runs only when Styles is a PivotCacheSet with caches to save. Caches whose lof is false
		/// consume neither a cacheId nor an rId, and cacheId counts from 0 independently of nextId.
		/// For example, three caches with the middle one skipped and nextId at 4 give cacheId 0
		/// with rId4 and cacheId 1 with rId5.
		/// </summary>
		private static void WritePivotCaches(XmlWriter output, SpreadsheetDocument workbook, ref int nextId)
		{
			if (workbook.Styles is PivotCacheSet dscw && dscw.CachesToSave.Count > 0)
			{
				output.WriteStartElement("pivotCaches");
				int index = 0;
				foreach (PivotCache2 cache in dscw.CachesToSave)
				{
					if (cache.lof)
					{
						output.WriteStartElement("pivotCache");
						output.WriteAttributeString("cacheId", index.ToString(FormatContext.e));
						output.WriteAttributeString("r", "id", null, "rId" + nextId.ToString());
						++index;
						++nextId;
						output.WriteEndElement();
					}
				}

				output.WriteEndElement();
			}
		}

		/// <summary>
		/// These strings are written verbatim as the uri or namespace of the matching extension
		/// elements below.
		/// </summary>
		private static readonly string TableSlicerCachesExtUri = "{46BE6895-7355-4a93-B00E-2C351335B9C9}";
		private static readonly string SlicerCachesExtUri = "{BBE1A952-AA13-448e-AADC-164F8A28A991}";
		private static readonly string TimelineCacheRefsExtUri = "{D0CA8CA8-9F24-4464-BF8E-62219DCF47F9}";
		private static readonly string DataModelExtUri = "{FCE2AD5D-F65C-4FA6-A056-5C36A1767C68}";
		private static readonly string X14Namespace = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main";
		private static readonly string X15Namespace = "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main";

		/// <summary>
		/// Returns true when either CellMap.dv or CellMap.dw is set.
		/// </summary>
		private static bool NeedsWorkbookExtensions(SpreadsheetDocument workbook)
		{
			if (workbook.CellMap.dv) return true;

			return workbook.CellMap.dw;
		}

		private static void WriteExtensionList(XmlWriter output, SpreadsheetDocument workbook, ref int nextId)
		{
			bool isNeedExtLst = NeedsWorkbookExtensions(workbook);
			// 只有支持slicer或timeline或Power Pivot的属性功能，才会输出extLst
			bool openExtLst = (workbook.Charts.pv.Count > 0 || workbook.Pictures.qe.Count > 0)
				|| isNeedExtLst
				|| workbook.a();

			if (openExtLst)
				output.WriteStartElement("extLst");

			if (workbook.Charts.pv.Count > 0 || workbook.Pictures.qe.Count > 0)
			{
				Dictionary<int, SlicerCache3> slicer_pivotCaches = new Dictionary<int, SlicerCache3>();
				Dictionary<int, SlicerCache3> slity_pivotCaches = new Dictionary<int, SlicerCache3>();
				// rIds are assigned while the caches are sorted, before anything is written, so
				// every slicer cache number precedes the timeline numbers. Entries that are not
				// SlicerCache3, or that have neither a Table nor a non-empty Tables list, are
				// skipped without using an id. For example, with nextId at 5, a cache with Tables
				// gets rId5 under x14 and a later cache with Table gets rId6 under x15; timelines
				// then start at rId7.
				foreach (ISlicerCache2 polymorphable in workbook.Charts.pv)
				{
					if (polymorphable is SlicerCache3 curPivotCache)
					{
						if (curPivotCache.Table != null)
						{
							// Keys cannot collide because nextId advances after every add.
							slity_pivotCaches.Add(nextId, curPivotCache);
						}
						else if (curPivotCache.Tables != null && curPivotCache.Tables.Count > 0)
						{
							slicer_pivotCaches.Add(nextId, curPivotCache);
						}
						else
							continue;
						nextId++;
					}
				}
				if (slicer_pivotCaches.Count > 0)
				{
					output.WriteStartElement("ext");
					output.WriteAttributeString("uri", SlicerCachesExtUri);
					output.WriteAttributeString("xmlns", "x14", null, X14Namespace);
					output.WriteStartElement("x14", "slicerCaches", null);
					foreach (KeyValuePair<int, SlicerCache3> kvp in slicer_pivotCaches)
					{
						output.WriteStartElement("x14", "slicerCache", null);
						output.WriteAttributeString("r", "id", null, "rId" + kvp.Key);
						output.WriteEndElement();
					}
					output.WriteEndElement();
					output.WriteEndElement();
				}
				if (slity_pivotCaches.Count > 0)
				{
					output.WriteStartElement("ext");
					output.WriteAttributeString("uri", TableSlicerCachesExtUri);
					output.WriteAttributeString("xmlns", "x15", null, X15Namespace);
					output.WriteStartElement("x15", "slicerCaches", null);
					// The table slicer list is in the x15 namespace but holds x14 slicerCache
					// children, so x14 is declared on it too.
					output.WriteAttributeString("xmlns", "x14", null, X14Namespace);
					foreach (KeyValuePair<int, SlicerCache3> kvp in slity_pivotCaches)
					{
						output.WriteStartElement("x14", "slicerCache", null);
						output.WriteAttributeString("r", "id", null, "rId" + kvp.Key);
						output.WriteEndElement();
					}
					output.WriteEndElement();
					output.WriteEndElement();
				}
				if (workbook.Pictures.qe.Count > 0)
				{
					output.WriteStartElement("ext");
					output.WriteAttributeString("uri", TimelineCacheRefsExtUri);
					output.WriteAttributeString("xmlns", "x15", null, X15Namespace);
					output.WriteStartElement("x15", "timelineCacheRefs", null);
					// Each timeline entry consumes the next rId in order.
					foreach (DrawingObject curTimelineCache in workbook.Pictures.qe)
					{
						output.WriteStartElement("x15", "timelineCacheRef", null);
						output.WriteAttributeString("r", "id", null, "rId" + nextId);
						nextId++;
						output.WriteEndElement();
					}
					output.WriteEndElement();
					output.WriteEndElement();
				}
			}

			// This case writes two ext blocks: an x15 workbookPr with chartTrackingRefBase set to
			// 1, and an xcalcf calcFeatures list.
			if (isNeedExtLst)
			{
				output.WriteStartElement("ext");
				output.WriteAttributeString("uri", "{140A7094-0E35-4892-8432-C4D2E57EDEB5}");
				output.WriteAttributeString("xmlns", "x15", null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
				output.WriteStartElement("x15", "workbookPr", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
				output.WriteAttributeString("chartTrackingRefBase", "1");
				output.WriteEndElement();
				output.WriteEndElement();

				// 和excel保持一致，自动输出这个节点
				output.WriteStartElement("ext");
				output.WriteAttributeString("uri", "{B58B0392-4F1F-4190-BB64-5DF3571DCE5F}");
				output.WriteAttributeString("xmlns", "xcalcf", null, "http://schemas.microsoft.com/office/spreadsheetml/2018/calcfeatures");
				output.WriteStartElement("xcalcf", "calcFeatures", "http://schemas.microsoft.com/office/spreadsheetml/2018/calcfeatures");
				// Each feature name is prefixed with microsoft.com:, so LET_WF becomes
				// microsoft.com:LET_WF.
				string[] calcFeatures = new string[] { "RD", "Single", "FV", "CNMTM", "LET_WF", "LAMBDA_WF", "ARRAYTEXT_WF" };
				foreach (string feature in calcFeatures)
				{
					output.WriteStartElement("xcalcf", "feature", "http://schemas.microsoft.com/office/spreadsheetml/2018/calcfeatures");
					output.WriteAttributeString("name", $"microsoft.com:{feature}");
					output.WriteEndElement();
				}
				output.WriteEndElement();
				output.WriteEndElement();
			}

			// The data model block needs both workbook.a() and a non-empty y; each StringTriple
			// supplies id, name and connection in that order.
			if (workbook.a() && workbook.y != null && workbook.y.Count > 0)
			{
				output.WriteStartElement("ext");
				output.WriteAttributeString("uri", DataModelExtUri);
				output.WriteAttributeString("xmlns", "x15", null, X15Namespace);
				output.WriteStartElement("x15", "dataModel", null);
				output.WriteStartElement("x15", "modelTables", null);
				foreach (StringTriple curDelegate in workbook.y)
				{
					output.WriteStartElement("x15", "modelTable", null);
					output.WriteAttributeString("id", curDelegate.First);
					output.WriteAttributeString("name", curDelegate.Second);
					output.WriteAttributeString("connection", curDelegate.Third);
					output.WriteEndElement();
				}
				output.WriteEndElement();
				output.WriteEndElement();
				output.WriteEndElement();
			}

			if (openExtLst)
				output.WriteEndElement();
		}
	}
}
