/*
 * Lays out a Word document into pages once, in the constructor, and then writes those pages to PDF
 * or TIFF as often as asked. The constructor runs the layouter over a shared context and keeps
 * that context's hyperlink and bookmark lists. ResolveLinks then walks every page's text, collects
 * glyph rectangles into those lists and turns matched links into per-page link fragments. WritePdf
 * adds a PDF page per selected page, draws it, adds link annotations from those fragments and can
 * build a PDF/A structure root. Both writers dispose registered resources after each save, while
 * Dispose deletes registered temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Rendering;

using PdfPage = GrapeCity.Documents.Pdf.Page;

namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// Word 文档版面类。包含通过 <see cref="BrabeVelDocument" /> 对象获取版面信息的方法。  
	/// </summary>
	public class BrabeVelLayout : IDisposable
	{
		#region 构造函数

		/// <summary>
		/// 创建一个新 <see cref="BrabeVelLayout" /> 类的实例。
		/// </summary> 
		/// <param name="wordDocument">含有将要转换排版的 Word 文档数据。</param>
		/// <param name="layoutSettings">用于设置文档版面排版参数。</param>
		public BrabeVelLayout(BrabeVelDocument wordDocument,
			WordLayoutSettings layoutSettings = null)
		{
			this.pages = new List<Page>();
			this.wordDocument = wordDocument;
			// The document's NeedInitForLayout flag is forced on while layout runs and restored in
			// the finally block, so a failed layout still leaves the caller's value in place.
			bool init = wordDocument.NeedInitForLayout;
			wordDocument.NeedInitForLayout = true;
			// A null layoutSettings falls back to the shared default instance, which the later
			// CommentMode and PostLayout checks also read.
			if (layoutSettings == null)
			{
				layoutSettings = WordLayoutSettings.DefaultInstance;
			}
			DocumentLayouter layouter;
			DocumentLayoutContext context;
			try
			{
				// Properties are read before layout, so Author, Title and the rest start from the
				// document's built-in properties; callers may overwrite them before saving.
				this.ReadDocumentProperties(wordDocument);
				this.notOk = wordDocument.NotOK;
				layouter = new DocumentLayouter(this);
				context = new DocumentLayoutContext(
						wordDocument,
						this,
						layouter,
						layoutSettings);
				// The context's lists are kept by reference: the layouter fills them while laying
				// out, and ResolveLinks later reads and prunes the same lists.
				this.hyperlinks = context.ParagraphStates;
				this.targets = context.Bookmarks;
				layouter.LayoutDocument(context);
			}
			finally
			{
				wordDocument.NeedInitForLayout = init;
			}
			// Links can only be resolved once every page exists, so this runs after
			// LayoutDocument, outside the try block.
			this.ResolveLinks();
			// A second page pass runs only when comments are shown in full.
			if (layoutSettings.CommentMode == WordCommentMode.Full)
			{
				layouter.LayoutPages(context);
			}
			// The PostLayout callback sees the finished, link-resolved pages before they are
			// frozen below.
			if (layoutSettings.PostLayout != null)
			{
				layoutSettings.PostLayout(this);
			}
			// Only pages with DebugRects get an extra PerformLayout; FreezeHost is then called on
			// each page.
			for (int i = 0; i < this.pages.Count; i++)
			{
				Page page = this.pages[i];
				if (page.DebugRects != null)
				{
					page.PerformLayout();
				}
				page.FreezeHost();
			}
			// The disposable list exists only from here on, so AddDisposable can be used once
			// construction has finished; each writer empties the list after saving.
			this.disposables = new List<IDisposable>();
		}

		/// <summary>
		/// 析构函数
		/// </summary>
		~BrabeVelLayout()
		{
		}

		#endregion


		#region 实现 IDisposable 接口

		/// <summary>
		/// 释放由类占用的资源。
		/// </summary>
		public void Dispose()
		{
			// Each registered temporary file that still exists is deleted and the list is cleared,
			// so a second call finds nothing to delete; registered disposables are left to
			// DisposeResources.
			var ls = this.tempFiles;
			if (ls != null)
			{
				for (int i = 0; i < ls.Count; i++)
				{
					string temp = ls[i];
					if (System.IO.File.Exists(temp))
					{
						System.IO.File.Delete(temp);
					}
				}
				ls.Clear();
			}
			GC.SuppressFinalize(this);
		}

		#endregion


		#region Public 属性

		/// <summary>
		/// 获取含有将要转换排版的 Word 文档数据。
		/// </summary>
		public BrabeVelDocument WordDocument
		{
			get { return this.wordDocument; }
		}

		/// <summary>
		/// 获取 Word 文档中的所有 <see cref="Page" /> 对象的 <see cref="List{T}" />。
		/// </summary>
		/// <value>
		/// <see cref="Page" /> 的集合 。
		/// </value>
		public List<Page> Pages
		{
			get { return this.pages; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Author 属性。
		/// </summary>
		public string Author
		{
			get { return this.author; }
			set { this.author = value; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Subject 属性。
		/// </summary>
		public string Subject
		{
			get { return this.subject; }
			set { this.subject = value; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Keywords 属性。
		/// </summary>
		public string Keywords
		{
			get { return this.keywords; }
			set { this.keywords = value; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Title 属性。
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set { this.title = value; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Created Time 属性。
		/// </summary>
		public DateTime? CreatedTime
		{
			get { return this.createdTime; }
			set { this.createdTime = value; }
		}

		/// <summary>
		/// 获取或设置由 <see cref="SaveAsPdf(string, OutputRange, PdfOutputSettings)" />方法创建的 PDF 文档的 Last Saved Time 属性。
		/// </summary>
		public DateTime? LastSavedTime
		{
			get { return this.lastSavedTime; }
			set { this.lastSavedTime = value; }
		}

		#endregion


		#region internal 属性

		/// <summary>
		/// 如果值为 <see langword="true" />， 那么 <see cref="Page.LeftOffset" />和 <see cref="Page.TopOffset" />
		/// 已经被设置为应用缩放和偏移量的有效值。
		/// </summary>
		internal bool ScaleEnabled
		{
			get { return this.scaleEnabled; }
			set { this.scaleEnabled = value; }
		}

		/// <summary>
		/// 从文档获取值
		/// </summary>
		internal int NotOk
		{
			get { return this.notOk; }
		}

		internal StructElement PartElement
		{
			get { return this.partElement; }
		}

		internal PdfPage CurrentPdfPage
		{
			get { return this.currentPdfPage; }
		}

		internal int StructureIndex
		{
			get { return this.structureIndex; }
			set { this.structureIndex = value; }
		}

		internal bool CanAddStructure
		{
			get { return this.canAddStructure; }
			set { this.canAddStructure = value; }
		}

		#endregion


		#region Public 方法

		/// <summary>
		/// 保存文档到 PDF 文件。
		/// </summary>
		/// <param name="filePath">将要创建的 PDF 文件路径(必须含有扩展名).</param>
		/// <param name="pageRange">将要保存的页码的范围。</param>
		/// <param name="pdfSettings">将要保存的 PDF 的全局设置。</param>
		public void SaveAsPdf(string filePath, OutputRange pageRange = null, PdfOutputSettings pdfSettings = null)
		{
			// With no pages nothing is written and no file is created; a range that selects no
			// page out of 1..pageCount also returns early.
			int pageCount = this.pages.Count;
			if (pageCount > 0)
			{
				if (pageRange == null)
				{
					pageRange = OutputRange.All;
				}
				else
				{
					if (pageRange.GetPageCount(1, pageCount) <= 0)
						return;
				}

				// FileMode.Create replaces any existing file at filePath.
				using (FileStream stream = new FileStream(filePath, FileMode.Create))
				{
					this.WritePdf(stream, pageRange, pdfSettings);
				}
			}
		}

		/// <summary>
		/// 保存文档到 PDF 流。
		/// </summary>
		/// <param name="stream">目标流</param>
		/// <param name="pageRange">将要保存的页码的范围。</param>
		/// <param name="pdfSettings">将要保存的 PDF 的全局设置。</param>
		public void SaveAsPdf(Stream stream, OutputRange pageRange = null, PdfOutputSettings pdfSettings = null)
		{
			// Same checks as the file overload; the stream is written and flushed but not closed
			// here.
			int pageCount = this.pages.Count;
			if (pageCount > 0)
			{
				if (pageRange == null)
				{
					pageRange = OutputRange.All;
				}
				else
				{
					if (pageRange.GetPageCount(1, pageCount) <= 0)
						return;
				}

				this.WritePdf(stream, pageRange, pdfSettings);
			}
		}

		private void WritePdf(Stream stream, OutputRange pageRange, PdfOutputSettings user_settings)
		{
			EldeRaDocument doc = new EldeRaDocument(Licensing.licenseKey);
			Color backColor;
			bool linearized = false;
			bool pdfa = false;

			// User settings are applied first, so ApplyDocumentProperties below fills only
			// properties they left empty. PDF/A output is chosen when either the conformance level
			// or the metadata asks for it.
			if (user_settings != null)
			{
				user_settings.ApplyTo(doc);

				backColor = user_settings.BackColor;
				linearized = user_settings.Linearized;

				Metadata user_meta = user_settings.Metadata;
				if (user_settings.ConformanceLevel != PdfAConformanceLevel.None || (user_meta != null && user_meta.PdfA != PdfAConformanceLevel.None))
				{
					pdfa = true;
				}
			}
			else
			{
				// Without settings only the default compression and back color are used, and the
				// output is neither linearized nor PDF/A.
				doc.CompressionLevel = PdfOutputSettings.Default.CompressionLevel;
				backColor = PdfOutputSettings.Default.BackColor;
			}

			this.ApplyDocumentProperties(doc);

			// Non-linearized output is written incrementally between StartDoc and EndDoc;
			// linearized output is instead saved in a single call at the end.
			if (!linearized)
			{
				doc.StartDoc(stream);
			}

			// For PDF/A a single Part element is added under the structure tree root, exposed
			// through PartElement, and CanAddStructure starts false; otherwise PartElement is set
			// to null.
			if (!pdfa)
			{
				this.ClearPartElement();
			}
			else
			{
				this.partElement = new StructElement("Part");
				doc.StructTreeRoot.Children.Add(this.partElement);
				this.CanAddStructure = false;
			}

			int pageCount = this.pages.Count;
			// Range enumerators yield 1-based page numbers, hence the -1 when indexing pages.
			IEnumerator<int> pageEnum = pageRange.GetEnumerator(1, pageCount);
			while (pageEnum.MoveNext())
			{
				Page page = this.pages[pageEnum.Current - 1];
				page.BackgroundColor = backColor;
				doc.NewPage();

				PdfPage pagePdf = doc.Pages.Last;
				// For PDF/A the current PDF page and a structure index starting at 0 are published
				// for each page through CurrentPdfPage and StructureIndex.
				if (pdfa)
				{
					this.currentPdfPage = pagePdf;
					this.StructureIndex = 0;
				}

				pagePdf.Size = new SizeF(page.Width, page.Height);
				using (var g = pagePdf.Graphics)
				{
					// White is skipped, so only a non-white background is painted before the page
					// content.
					if (backColor != Color.White)
					{
						g.FillRectangle(new RectangleF(0, 0, page.Width, page.Height), backColor);
					}
					// When scaling is enabled, LeftOffset serves as the uniform scale factor and
					// TopOffset as a vertical shift applied after scaling; for example, 0.5 and 20
					// map a point at (100, 100) to (50, 70).
					if (this.ScaleEnabled)
					{
						g.Transform = System.Numerics.Matrix3x2.CreateScale(page.LeftOffset) * System.Numerics.Matrix3x2.CreateTranslation(0, page.TopOffset);
					}
					page.Draw(g);
				}
				var anns = page.LayoutItems;
				for (int i0 = 0; i0 < anns.Count; i0++)
				{
					// Each link fragment becomes an annotation: with no Owner it opens the
					// hyperlink address, otherwise it jumps to the Owner's first page as a
					// zero-based index.
					var linkdata = anns[i0];
					var dest = linkdata.Owner;
					LinkAnnotation ann;
					if (dest == null)
					{
						ann = new LinkAnnotation(linkdata.Bounds, new ActionURI(linkdata.Source.Address));
					}
					else if (ReferenceEquals(pageRange, OutputRange.All))
					{
						ann = new LinkAnnotation(linkdata.Bounds, new DestinationFit(dest.MinIndex));
					}
					else
					{
						// For a partial range the target is renumbered by its position among the
						// exported pages: if the range yields 2, 5, 7 and MinIndex is 4, destPage
						// is 5 and newDest ends at 1. A target outside the range drops the link.
						int destPage = dest.MinIndex + 1;
						var enm = pageRange.GetEnumerator(1, pageCount);
						int newDest = 0;
						bool hit = false;
						while (enm.MoveNext())
						{
							if (enm.Current == destPage)
							{
								hit = true;
								break;
							}
							newDest++;
						}
						if (!hit)
							continue;
						ann = new LinkAnnotation(linkdata.Bounds, new DestinationFit(newDest));
					}
					ann.Contents = linkdata.Source.ToolTip;
					// The Print flag is set on annotations for PDF/A conformance.
					if (pdfa)
					{
						ann.Flags |= AnnotationFlags.Print;
					}
					pagePdf.Annotations.Add(ann);
				}
			}

			// PDF/A output is marked as tagged and the creator tool is copied from the document
			// info. An empty metadata title is filled from the document info title or, failing
			// that, the literal "PDF/A", and viewers are told to display it.
			if (pdfa)
			{
				doc.MarkInfo.Marked = true;
				doc.Metadata.CreatorTool = doc.DocumentInfo.Creator;
				string title = doc.Metadata.Title;
				if(string.IsNullOrEmpty(title))
				{
					title = doc.DocumentInfo.Title;
					if(string.IsNullOrEmpty(title)){
						title = "PDF/A";
					}
					doc.Metadata.Title = title;
				}
				doc.ViewerPreferences.DisplayDocTitle = true;
			}

			if (!linearized)
			{
				doc.EndDoc();
			}
			else
			{
				doc.Save(stream, SaveMode.Linearized);
			}
			// The stream is flushed but left open for the caller; resources registered during
			// drawing are then disposed.
			stream.Flush();

			this.DisposeResources();
		}

		/// <summary>
		/// 保存文档到 tiff 文件。
		/// </summary>
		/// <param name="fileName">tiff 文件路径(必须含有扩展名).</param>
		/// <param name="pageRange">将要保存的页码的范围。</param>
		/// <param name="options">将要保存的页的设置。</param>
		/// <param name="frameSettings">tiff 帧的附加设置。</param>
		public void SaveAsTiff(string fileName, OutputRange pageRange = null, ImageOutputSettings options = null, TiffFrameSettings frameSettings = null)
		{
			int pageCount = this.pages.Count;
			if (pageCount > 0)
			{
				if (pageRange == null)
				{
					pageRange = OutputRange.All;
				}
				else
				{
					if (pageRange.GetPageCount(1, pageCount) <= 0)
						return;
				}

				using (GcTiffWriter writer = new GcTiffWriter(fileName, true))
				{
					this.WriteTiff(writer, pageRange, options, frameSettings);
				}
			}
		}

		/// <summary>
		/// 保存文档到 Tiff 流。
		/// </summary>
		/// <param name="stream">目标流</param>
		/// <param name="pageRange">将要保存的页码的范围。</param>
		/// <param name="options">将要保存的页的设置。</param>
		/// <param name="frameSettings">tiff 帧的附加设置。</param>
		public void SaveAsTiff(Stream stream, OutputRange pageRange = null, ImageOutputSettings options = null, TiffFrameSettings frameSettings = null)
		{
			int pageCount = this.pages.Count;
			if (pageCount > 0)
			{
				if (pageRange == null)
				{
					pageRange = OutputRange.All;
				}
				else
				{
					if (pageRange.GetPageCount(1, pageCount) <= 0)
						return;
				}

				using (GcTiffWriter writer = new GcTiffWriter(stream, false, true))
				{
					this.WriteTiff(writer, pageRange, options, frameSettings);
				}
			}
		}

		private void WriteTiff(GcTiffWriter writer, OutputRange pageRange, ImageOutputSettings options, TiffFrameSettings frameSettings)
		{
			var enm = pageRange.GetEnumerator(1, this.pages.Count);
			while (enm.MoveNext())
			{
				Page page = this.pages[enm.Current - 1];
				using (var bitmap = page.RenderBitmap(options, false))
				{
					// Without frame settings the default compression is used.
					TiffCompression comp = frameSettings == null ? TiffCompression.Default : frameSettings.Compression;
					// CCITT compressions store one bit per pixel, so the page is first converted
					// to grayscale, dithered with Floyd-Steinberg and turned into a bilevel
					// bitmap; other compressions take the rendered bitmap as is.
					if (comp != TiffCompression.CcittG3Fax && comp != TiffCompression.CcittG4Fax && comp != TiffCompression.Ccitt1D)
					{
						writer.AppendFrame(bitmap, frameSettings);
					}
					else
					{
						bitmap.ApplyEffect(GrayscaleEffect.Get(default(GrayscaleStandard)));
						bitmap.ApplyEffect(DitheringEffect.Get(DitheringMethod.FloydSteinberg));

						using (var bilevel = bitmap.ToBilevelBitmap(default(GrapeCity.Documents.Imaging.ColorChannel), false, comp == TiffCompression.Ccitt1D))
						{
							writer.AppendFrame(bilevel, frameSettings);
						}
					}
				}
			}
			// Resources registered while rendering are released after all frames are written.
			this.DisposeResources();
		}
		#endregion


		#region 私有函数

		/// <summary>
		/// 找出文档中的锚和超链接。
		/// </summary>
		private void ResolveLinks()
		{
			// The locals are crossed with the field names: links aliases targets and anchors
			// aliases hyperlinks. The first pass adds glyph bounds to both lists, and the later
			// passes prune entries and emit fragments.
			List<ShapeBoundsList> links = this.targets;
			List<HyperlinkInfo> anchors = this.hyperlinks;

			for (int i0 = 0; i0 < this.pages.Count; i0++)
			{
				Page page = this.pages[i0];
				PageColumn col;

				// Headers, footers and every column of every section are walked, each with its
				// zero-based page index.
				if ((col = page.Header) != null) { this.CollectBlocks(col.Blocks, i0); }
				if ((col = page.Footer) != null) { this.CollectBlocks(col.Blocks, i0); }
				var secs = page.Sections;
				for (int iSec = 0; iSec < secs.Count; iSec++)
				{
					var cols = secs[iSec].Columns;
					for (int i1 = 0; i1 < cols.Count; i1++)
					{
						CollectBlocks(cols[i1].Blocks, i0);
					}
				}
			}

			// 全部解决锚问题，查找超链接中没有找到的锚，使锚不起作用。
			for (int i0 = links.Count - 1; i0 >= 0; i0--)
			{
				// A target list whose UpdateMinimums returns false is removed, so hyperlinks
				// naming it fail the match below; iterating backwards keeps RemoveAt from shifting
				// entries not yet visited.
				if (!links[i0].UpdateMinimums())
					links.RemoveAt(i0);
			}

			// 完成全部锚和超链接关联。
			for (int i0 = anchors.Count - 1; i0 >= 0; i0--)
			{
				// Backward iteration lets records be removed in place.
				HyperlinkInfo ad = anchors[i0];
				List<ShapeBounds> ls = ad.BoundsList;

				// 没有匹配到的bookmark
				if (ls == null)
				{
					anchors.RemoveAt(i0);
					continue;
				}

				ShapeBoundsList tld = null;
				// Only records without a TargetUri need a named target: the first list whose Name
				// equals BookmarkName is used, and a record with no match is removed. For URI
				// records tld stays null.
				if (ad.TargetUri == null)
				{
					string anchorName = ad.BookmarkName;
					// 根据锚的名称，查找此锚相对应的超链接文件
					for (int i2 = 0; i2 < links.Count; i2++)
					{
						ShapeBoundsList link = links[i2];
						if (link.Name == anchorName)
						{
							tld = link;
							break;
						}
					}
					if ( tld == null)
					{
						anchors.RemoveAt(i0);
						continue;
					}
				}

				// One PlacedFragment is added per collected rectangle, on the page recorded in
				// that rectangle, so a link spanning lines or pages yields several clickable
				// areas.
				for (int i1 = 0; i1 < ls.Count; i1++)
				{
					ShapeBounds gd = ls[i1];
					PlacedFragment jt = new PlacedFragment(ad, tld, gd.ToRectangle());
					this.pages[gd.Index].LayoutItems.Add(jt);
				}
			}
		}

		private void CollectBlocks(List<BlockElement> blocks, int pageIndex)
		{
			for (int i0 = 0; i0 < blocks.Count; i0++)
			{
				BlockElement block = blocks[i0];
				// Only text and table fragments are searched; other block kinds contribute no link
				// bounds.
				TextFragment tf = block as TextFragment;
				if (tf != null)
				{
					CollectTextFragment(tf, pageIndex);
					continue;
				}
				TableFragment table = block as TableFragment;
				if (table != null)
				{
					//处理table条目
					CollectTable(table, pageIndex);
				}
			}
		}

		private void CollectTable(TableFragment table, int pageIndex)
		{
			var rows = table.Rows;
			int nCol = table.Columns.Count;
			for (int r = 0; r < rows.Count; r++)
			{
				var cells = rows[r].Cells;
				for (int c = 0; c < nCol; c++)
				{
					// A cell is visited only at the position matching its own RowIndex and
					// ColumnIndex, so a cell listed at several positions is collected once; each
					// row is read by the table's column count.
					var cell = cells[c];
					if (cell.RowIndex == r && cell.ColumnIndex == c)
					{
						CollectBlocks(cell.Content.Blocks, pageIndex);
					}
				}
			}
		}

		private void CollectTextFragment(TextFragment frag, int pageIndex)
		{
			LayoutRect rect = frag.Rect;
			var str = frag.TextLayout;
			// Rotated rectangles and text not flowing left to right are skipped, so links inside
			// them get no bounds from this fragment.
			if (rect.RotationAngle != 0 || str.FlowDirection != FlowDirection.LeftToRight)
			{
				return;
			}
			var lines = str.Lines;
			for (int i1 = 0; i1 < lines.Count; i1++)
			{
				TextLine line = lines[i1];
				var runs = line.GlyphRuns;
				if (runs != null)
				{
					for (int i2 = 0; i2 < runs.Count; i2++)
					{
						GlyphRun run = runs[i2];
						LayoutState fmg;
						// Only runs whose format tag is a LayoutState carry link data. One
						// rectangle is computed per run and shared by its hyperlink, every target
						// list and every comment.
						if ((fmg = run.Format.GcTag as LayoutState) != null)
						{
							var bmks = fmg.Hyperlink;
							var links = fmg.Targets;
							var comments = fmg.Comments;
							ShapeBounds glyph = GetGlyphBounds(rect, line, run, pageIndex);
							if (bmks != null)
							{
								bmks.AddBounds(glyph);
							}
							if (links != null)
							{
								for (int i3 = 0; i3 < links.Count; i3++)
								{
									links[i3].Add(glyph);
								}
							}
							if (comments != null)
							{
								for (int i3 = 0; i3 < comments.Count; i3++)
								{
									comments[i3].AddBounds(glyph);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Coordinates are page-absolute: the fragment origin plus the run offset along the line
		/// and the line position. For example, P0X 72, Offset 10 and Length 30 give x 82, or 52 for
		/// a right-to-left run, whose offset marks its right edge.
		/// </summary>
		private static ShapeBounds GetGlyphBounds(LayoutRect rect, TextLine line, GlyphRun run, int pageIndex)
		{
			float fx = rect.P0X;
			float fy = rect.P0Y;
			float width;
			float height;
			InlineObject inlineObject = run.InlineObject;
			if (inlineObject == null)
			{
				//字符所在位置由每行的偏移量决定    
				fx += run.Offset;
				width = run.Length;
				fy += line.Position;
				height = line.Height;
				if (run.RightToLeft)
				{
					//文本从右向左排布时，位置需要修改
					fx -= width;
				}
			}
			else
			{
				// An inline object uses its own rectangle relative to the fragment instead of the
				// line metrics.
				var rc = inlineObject.ObjectRect;
				fx += rc.X;
				fy += rc.Y;
				width = rc.Width;
				height = rc.Height;
			}
			return new ShapeBounds(pageIndex, fx, fy, width, height);
		}

		internal void ClearPartElement()
		{
			this.partElement = null;
		}

		internal void AddTempFile(string imagePath)
		{
			// Null or blank paths are ignored; the list is created on first use and emptied by
			// Dispose.
			if (!string.IsNullOrWhiteSpace(imagePath))
			{
				var list = this.tempFiles;
				if (list == null)
				{
					list = new List<string>();
					this.tempFiles = list;
				}
				list.Add(imagePath);
			}
		}

		internal void AddDisposable(IDisposable disposable)
		{
			disposables.Add(disposable);
		}

		internal void DisposeResources()
		{
			// Every registered object is disposed and the list is emptied, so each save releases
			// what was registered since the previous one.
			var objs = this.disposables;
			for (int i = 0; i < objs.Count; i++)
			{
				objs[i].Dispose();
			}
			objs.Clear();
		}

		private void ReadDocumentProperties(BrabeVelDocument wordDocument)
		{
			var bi = wordDocument.Settings.BuiltinProperties;
			this.author = bi.Author;
			this.subject = bi.Subject;
			this.keywords = bi.Keywords;
			this.title = bi.Title;
			this.createdTime = bi.CreatedTime;
			this.lastSavedTime = bi.LastSavedTime;
		}

		/// <summary>
		/// Each Word property is copied only when the PDF field is still empty after user settings
		/// were applied, so explicit settings win; the info and metadata dates are filled
		/// separately. The author is added as one creator and the keywords string as one keyword
		/// entry.
		/// </summary>
		private void ApplyDocumentProperties(EldeRaDocument doc)
		{
			var di = doc.DocumentInfo;
			var meta = doc.Metadata;

			if (string.IsNullOrEmpty(di.Author) && !string.IsNullOrEmpty(this.author))
			{
				di.Author = this.author;
				meta.Creators.Add(this.author);
			}
			if (string.IsNullOrEmpty(di.Subject) && !string.IsNullOrEmpty(this.subject))
			{
				di.Subject = this.subject;
			}
			if (string.IsNullOrEmpty(di.Keywords) && !string.IsNullOrEmpty(this.keywords))
			{
				di.Keywords = this.keywords;
				meta.Keywords.Add(this.keywords);
			}
			if (string.IsNullOrEmpty(di.Title) && !string.IsNullOrEmpty(this.title))
			{
				di.Title = this.title;
				meta.Title = this.title;
			}
			if (this.createdTime.HasValue)
			{
				if (!di.CreationDate.HasValue)
				{
					di.CreationDate = new PdfDateTime(createdTime.Value);
				}
				if (meta.CreateDate == null)
				{
					meta.CreateDate = this.createdTime;
				}
			}
			if (this.lastSavedTime.HasValue)
			{
				if (!di.ModifyDate.HasValue)
				{
					di.ModifyDate = new PdfDateTime(lastSavedTime.Value);
				}
				if (meta.ModifyDate == null)
				{
					meta.ModifyDate = this.lastSavedTime;
				}
			}
		}
		#endregion


		#region 实例变量
		private readonly List<Page> pages;
		private List<string> tempFiles;
		private readonly BrabeVelDocument wordDocument;
		/// <summary>
		/// Shared with the layout context; ResolveLinks removes unmatched records from it.
		/// </summary>
		private readonly List<HyperlinkInfo> hyperlinks;
		/// <summary>
		/// Shared with the layout context; ResolveLinks removes lists whose UpdateMinimums fails.
		/// </summary>
		private readonly List<ShapeBoundsList> targets;

		private List<IDisposable> disposables;
		private string author;
		private string subject;
		private string keywords;
		private string title;
		private StructElement partElement;

		// 为了pdfa 生成
		private PdfPage currentPdfPage;
		private DateTime? createdTime;

		private DateTime? lastSavedTime;

		/// <summary>
		/// Copied once from the document during construction.
		/// </summary>
		private readonly int notOk;

		// 指示此Layout是否已执行过“Zoom、偏移量”
		private bool scaleEnabled;
		/// <summary>
		/// Reset to 0 for each page of PDF/A output.
		/// </summary>
		private int structureIndex;
		private bool canAddStructure;

		#endregion
	}
}
