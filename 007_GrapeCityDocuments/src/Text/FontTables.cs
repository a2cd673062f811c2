/*
 * Holds the parsed tables of one Font, each in its own property, and turns them into font files.
 * LoadTables and the subset writers fill these properties through Font.LoadTables while holding a
 * lock on the font, and IsLoaded and SetTable map each TableTag to its property. The sfnt writers
 * first count the tables that are present and reserve room for the header and directory. Each
 * table then appends its data and one directory record, after which the records are sorted, the
 * directory is written with checksums and the head table is patched. Other paths copy a whole font
 * from memory or a memory-mapped file, unpack a WOFF source, merge linked fonts into one font, or
 * wrap the output in WOFF with zlib.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Imaging.SixLabors.Compression.Zlib;

namespace GrapeCity.Documents.Text
{
	/// <summary>
	/// Gives access to individual font tables.
	/// </summary>
	public class FontTables
	{
		/// <summary>
		/// The owning font. Every table load in this class locks on this instance, so loads for the
		/// same Font run one at a time even when they go through different FontTables objects, such
		/// as the temporary ones made in WriteCollection.
		/// </summary>
		readonly Font _font;

		internal FontTables(Font font)
		{
			_font = font;
		}

		internal string[] TableNames { get; set; }

		/// <summary>
		/// Gets the <see cref="Font"/> this object belongs to.
		/// </summary>
		public Font Font => _font;

		/// <summary>
		/// Loads the specified font tables from the font file.
		/// </summary>
		/// <param name="tags">The tags for the font tables to load.</param>
		public unsafe void LoadTables(params TableTag[] tags)
		{
			// A null or empty tag list returns before the lock is taken, so nothing is loaded and
			// no lock is held.
			if (tags == null || tags.Length == 0)
				return;
			lock (_font)
			{
				// Font.LoadTables fills this object's properties for the requested tags. The lock
				// on the font serializes this with the other loads in this class.
				_font.LoadTables(this, null, tags);
			}
		}

		/// <summary>
		/// Unloads any table in the given set that is currently loaded.
		/// </summary>
		/// <param name="tags">The tags for the font tables to unload.</param>
		public bool UnloadTables(params TableTag[] tags)
		{
			// The result is true when at least one of the given tags was loaded before the call.
			// Tags that are not loaded are skipped without effect.
			var result = false;
			if (tags != null && tags.Length > 0)
			{
				for (int i = 0; i < tags.Length; ++i)
				{
					var tag = tags[i];
					if (IsLoaded(tag))
					{
						// Passing null to SetTable clears the mapped property. SetTable has cases
						// only for tags that own a property, and loca, CBLC and EBLC have none
						// there.
						SetTable(tag, null);
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets a value that indicates whether the given font table has been loaded from the font file.
		/// </summary>
		public bool IsLoaded(TableTag tag)
		{
			// A tag counts as loaded when the property that SetTable assigns for it is non-null.
			// Paired tags share one property: CBDT and CBLC read ColorBitmapData, and EBDT and
			// EBLC read EmbeddedBitmapData.
			switch (tag)
			{
				case TableTag.Unknown:
					return false;

				case TableTag.BASE:
					return BaseTable != null;
				case TableTag.CBDT:
				case TableTag.CBLC:
					return ColorBitmapData != null;
				case TableTag.CFF:
					return CompactFontData != null;
				case TableTag.CFF2:
					return CompactFont2Data != null;
				case TableTag.COLR:
					return ColorTable != null;
				case TableTag.CPAL:
					return CpalPaletteTable != null;
				case TableTag.EBDT:
				case TableTag.EBLC:
					return EmbeddedBitmapData != null;
				case TableTag.EBSC:
					return EmbeddedBitmapScales != null;
				case TableTag.GDEF:
					return GlyphDefinitions != null;
				case TableTag.GPOS:
					return GlyphPositioning != null;
				case TableTag.GSUB:
					return GlyphSubstitution != null;
				case TableTag.JSTF:
					return JustificationTable != null;
				case TableTag.LTSH:
					return LinearThresholdTable != null;
				case TableTag.MERG:
					return MergeTable != null;
				case TableTag.OS2:
					return Os2Metrics != null;
				case TableTag.STAT:
					return StyleAttributes != null;
				case TableTag.SVG:
					return SvgDocuments != null;
				case TableTag.VDMX:
					return VideoDeviceMetrics != null;
				case TableTag.VORG:
					return VerticalOrigins != null;
				case TableTag.cmap:
					return CharacterMap != null;
				case TableTag.cvt:
					return ControlValues != null;
				case TableTag.fpgm:
					return FontProgram != null;
				case TableTag.fvar:
					return FontVariations != null;
				case TableTag.HVAR:
					return HorizontalVariations != null;
				case TableTag.VVAR:
					return VerticalVariations != null;
				case TableTag.gasp:
					return GridFitting != null;
				case TableTag.glyf:
					return GlyphOutlines != null;
				case TableTag.hdmx:
					return HorizontalDeviceMetrics != null;
				case TableTag.head:
					return FontHeader != null;
				case TableTag.hhea:
					return HorizontalHeader != null;
				case TableTag.hmtx:
					return HorizontalMetrics != null;
				case TableTag.kern:
					return KerningTable != null;
				case TableTag.loca:
					// loca has no property of its own. It reads as loaded whenever either glyph
					// outline form is present, the glyf table or the GlyfDraw data.
					return GlyphOutlines != null || GlyfDrawData != null;
				case TableTag.maxp:
					return MaximumProfile != null;
				case TableTag.name:
					return NameTable != null;
				case TableTag.post:
					return PostScriptTable != null;
				case TableTag.prep:
					return PreProgram != null;
				case TableTag.sbix:
					return StandardBitmapGraphics != null;
				case TableTag.vhea:
					return VerticalHeader != null;
				case TableTag.vmtx:
					return VerticalMetrics != null;

				// These tags map to properties that are separate from the raw tables above. The
				// *Subs tables are written by the subset and collection writers, CpalDrawData
				// feeds the palette getters, and GlyfDrawData is a second glyph source for
				// GetGlyphVertOriginY.
				case TableTag.CpalDraw:
					return CpalDrawData != null;
				case TableTag.GlyfDraw:
					return GlyfDrawData != null;
				case TableTag.EblcPpem:
					return EblcPpemData != null;
				case TableTag.KernSubs:
					return KernSubsetTable != null;

				case TableTag.BaseSubs:
					return BaseSubsetTable != null;
				case TableTag.GdefSubs:
					return GdefSubsetTable != null;
				case TableTag.GposSubs:
					return GposSubsetTable != null;
				case TableTag.GsubSubs:
					return GsubSubsetTable != null;
				case TableTag.JstfSubs:
					return JstfSubsetTable != null;

				// Unknown and any tag value without a case here report false.
				default:
					return false;
			}
		}

		/// <summary>
		/// Stores a table under the property its tag selects and casts it to that property's type,
		/// so a table of another type throws InvalidCastException, while null clears the property.
		/// CBDT and EBDT both take an EbdtTable but fill different properties. Tags with no case
		/// here, including loca, CBLC, EBLC and Unknown, leave every property unchanged.
		/// </summary>
		internal void SetTable(TableTag tag, TagWriterBase table)
		{
			switch (tag)
			{
				case TableTag.BASE:
					BaseTable = (BaselineTable)table;
					break;
				case TableTag.CBDT:
					ColorBitmapData = (EbdtTable)table;
					break;
				case TableTag.CFF:
					CompactFontData = (CffTable)table;
					break;
				case TableTag.CFF2:
					CompactFont2Data = (CffFont)table;
					break;
				case TableTag.COLR:
					ColorTable = (ColrTable)table;
					break;
				case TableTag.CPAL:
					CpalPaletteTable = (TableTagBlock)table;
					break;
				case TableTag.EBDT:
					EmbeddedBitmapData = (EbdtTable)table;
					break;
				case TableTag.EBSC:
					EmbeddedBitmapScales = (TableTagBlock)table;
					break;
				case TableTag.GDEF:
					GlyphDefinitions = (GdefTable)table;
					break;
				case TableTag.GPOS:
					GlyphPositioning = (GposTable)table;
					break;
				case TableTag.GSUB:
					GlyphSubstitution = (GsubTable)table;
					break;
				case TableTag.JSTF:
					JustificationTable = (JstfTable)table;
					break;
				case TableTag.LTSH:
					LinearThresholdTable = (LtshTable)table;
					break;
				case TableTag.MERG:
					MergeTable = (MergTable)table;
					break;
				case TableTag.OS2:
					Os2Metrics = (Os2Table)table;
					break;
				case TableTag.STAT:
					StyleAttributes = (TableTagBlock)table;
					break;
				case TableTag.SVG:
					SvgDocuments = (SvgTable)table;
					break;
				case TableTag.VDMX:
					VideoDeviceMetrics = (VdmxTable)table;
					break;
				case TableTag.VORG:
					VerticalOrigins = (VerticalOriginTable)table;
					break;
				case TableTag.cmap:
					CharacterMap = (CmapTable)table;
					break;
				case TableTag.cvt:
					ControlValues = (CvtTable)table;
					break;
				case TableTag.fpgm:
					FontProgram = (TableTagBlock)table;
					break;
				case TableTag.fvar:
					FontVariations = (TableTagBlock)table;
					break;
				case TableTag.HVAR:
					HorizontalVariations = (TableTagBlock)table;
					break;
				case TableTag.VVAR:
					VerticalVariations = (TableTagBlock)table;
					break;
				case TableTag.gasp:
					GridFitting = (GaspTable)table;
					break;
				case TableTag.glyf:
					GlyphOutlines = (GlyphOutlineTable)table;
					break;
				case TableTag.hdmx:
					HorizontalDeviceMetrics = (HdmxTable)table;
					break;
				case TableTag.head:
					FontHeader = (HeadTable)table;
					break;
				case TableTag.hhea:
					HorizontalHeader = (HheaTable)table;
					break;
				case TableTag.hmtx:
					HorizontalMetrics = (HorizontalMetricsTable)table;
					break;
				case TableTag.kern:
					KerningTable = (KernTable)table;
					break;
				case TableTag.maxp:
					MaximumProfile = (MaxpTable)table;
					break;
				case TableTag.name:
					NameTable = (FontNameTable)table;
					break;
				case TableTag.post:
					PostScriptTable = (PostTable)table;
					break;
				case TableTag.prep:
					PreProgram = (TableTagBlock)table;
					break;
				case TableTag.sbix:
					StandardBitmapGraphics = (SbixTable)table;
					break;
				case TableTag.vhea:
					VerticalHeader = (VheaTable)table;
					break;
				case TableTag.vmtx:
					VerticalMetrics = (VerticalMetricsTable)table;
					break;

				case TableTag.CpalDraw:
					CpalDrawData = (CpalDrawTable)table;
					break;
				case TableTag.GlyfDraw:
					GlyfDrawData = (GlyfTable)table;
					break;
				case TableTag.EblcPpem:
					EblcPpemData = (EblcPpemTable)table;
					break;
				case TableTag.KernSubs:
					KernSubsetTable = (TableTagBlock)table;
					break;

				case TableTag.BaseSubs:
					BaseSubsetTable = (TableTagBlock)table;
					break;
				case TableTag.GdefSubs:
					GdefSubsetTable = (TableTagBlock)table;
					break;
				case TableTag.GposSubs:
					GposSubsetTable = (TableTagBlock)table;
					break;
				case TableTag.GsubSubs:
					GsubSubsetTable = (TableTagBlock)table;
					break;
				case TableTag.JstfSubs:
					JstfSubsetTable = (TableTagBlock)table;
					break;
			}
		}

		/// <summary>
		/// One property per table, where null means not loaded. Tables typed as TableTagBlock are
		/// written with WriteTo and not with a table-specific writer.
		/// </summary>
		internal BaselineTable BaseTable { get; set; }
		internal EbdtTable ColorBitmapData { get; set; }
		internal CffTable CompactFontData { get; set; }
		internal CffFont CompactFont2Data { get; set; }
		internal ColrTable ColorTable { get; set; }
		internal TableTagBlock CpalPaletteTable { get; set; }
		internal EbdtTable EmbeddedBitmapData { get; set; }
		internal TableTagBlock EmbeddedBitmapScales { get; set; }
		internal GdefTable GlyphDefinitions { get; set; }
		internal GposTable GlyphPositioning { get; set; }
		internal GsubTable GlyphSubstitution { get; set; }
		internal JstfTable JustificationTable { get; set; }
		internal LtshTable LinearThresholdTable { get; set; }
		internal MergTable MergeTable { get; set; }
		internal Os2Table Os2Metrics { get; set; }
		internal TableTagBlock StyleAttributes { get; set; }
		internal SvgTable SvgDocuments { get; set; }
		internal VdmxTable VideoDeviceMetrics { get; set; }
		internal VerticalOriginTable VerticalOrigins { get; set; }

		internal CmapTable CharacterMap { get; set; }
		internal CvtTable ControlValues { get; set; }
		internal TableTagBlock FontProgram { get; set; }
		internal TableTagBlock FontVariations { get; set; }
		internal TableTagBlock HorizontalVariations { get; set; }
		internal TableTagBlock VerticalVariations { get; set; }
		internal GaspTable GridFitting { get; set; }
		internal GlyphOutlineTable GlyphOutlines { get; set; }
		internal HdmxTable HorizontalDeviceMetrics { get; set; }
		internal HeadTable FontHeader { get; set; }
		internal HheaTable HorizontalHeader { get; set; }
		internal HorizontalMetricsTable HorizontalMetrics { get; set; }
		internal KernTable KerningTable { get; set; }
		internal MaxpTable MaximumProfile { get; set; }
		internal FontNameTable NameTable { get; set; }
		internal PostTable PostScriptTable { get; set; }
		internal TableTagBlock PreProgram { get; set; }
		internal SbixTable StandardBitmapGraphics { get; set; }
		internal VheaTable VerticalHeader { get; set; }
		internal VerticalMetricsTable VerticalMetrics { get; set; }

		internal CpalDrawTable CpalDrawData { get; set; }
		internal GlyfTable GlyfDrawData { get; set; }
		internal EblcPpemTable EblcPpemData { get; set; }
		internal TableTagBlock KernSubsetTable { get; set; }

		internal TableTagBlock BaseSubsetTable { get; set; }
		internal TableTagBlock GdefSubsetTable { get; set; }
		internal TableTagBlock GposSubsetTable { get; set; }
		internal TableTagBlock GsubSubsetTable { get; set; }
		internal TableTagBlock JstfSubsetTable { get; set; }

		/// <summary>
		/// Builds one font from this font plus the first nLinkedFonts fonts of linkedFonts. Tables
		/// in tablesPerFont come only from this font. Tables in tables are also loaded from every
		/// linked font, and the WriteMerged calls combine them across tableSources, whose first
		/// entry is this object.
		/// </summary>
		internal unsafe void WriteCollection(FontWriter writer, List<Font> linkedFonts, int nLinkedFonts, FontSubsetFlags flags)
		{
			Font font = _font;

			// Tables that are loaded from the linked fonts.
			var tables = new List<TableTag>
			{
				TableTag.glyf,
				TableTag.CPAL,
				TableTag.COLR,
				TableTag.hmtx,
				TableTag.post,
				TableTag.vmtx
			};

			// Tables loaded from this font alone. Many of them are also in the shared list; the
			// shared ones are loaded again for each linked font.
			var tablesPerFont = new List<TableTag>
			{
				TableTag.head,
				TableTag.maxp,
				TableTag.hhea,
				TableTag.OS2,
				TableTag.hmtx,
				TableTag.post,
				TableTag.vhea,
				TableTag.vmtx,
				TableTag.fpgm,
				TableTag.prep,
				TableTag.cvt,
				TableTag.glyf,
				TableTag.gasp,
				TableTag.MERG,
				TableTag.CPAL,
				TableTag.COLR
			};

			// With the Cmap flag, cmap and name are also loaded from the linked fonts, so a linked
			// font's name table can be used when this font has none. The Name flag alone loads
			// name only from this font.
			if ((flags & FontSubsetFlags.Cmap) != 0)
			{
				tables.Add(TableTag.cmap);
				tables.Add(TableTag.name);
				tablesPerFont.Add(TableTag.cmap);
			}
			if ((flags & FontSubsetFlags.Name) != 0)
			{
				tablesPerFont.Add(TableTag.name);
			}
			if ((flags & FontSubsetFlags.Kerning) != 0)
			{
				tablesPerFont.Add(TableTag.KernSubs);
			}
			if ((flags & FontSubsetFlags.BitmapGlyphs) != 0)
			{
				tables.Add(TableTag.EBDT);
				tables.Add(TableTag.EBSC);
				tables.Add(TableTag.CBDT);

				tablesPerFont.Add(TableTag.EBDT);
				tablesPerFont.Add(TableTag.EBSC);
				tablesPerFont.Add(TableTag.CBDT);
			}
			if ((flags & FontSubsetFlags.AdvancedPositioning) != 0)
			{
				tablesPerFont.Add(TableTag.GdefSubs);
				tablesPerFont.Add(TableTag.GposSubs);
				tablesPerFont.Add(TableTag.BaseSubs);
			}
			if ((flags & FontSubsetFlags.DeviceMetrics) != 0)
			{
				tablesPerFont.Add(TableTag.hdmx);
				tablesPerFont.Add(TableTag.VDMX);
				tablesPerFont.Add(TableTag.LTSH);
			}
			if ((flags & FontSubsetFlags.Svg) != 0)
			{
				tables.Add(TableTag.SVG);
				tablesPerFont.Add(TableTag.SVG);
			}
			if ((flags & FontSubsetFlags.Gsub) != 0)
			{
				tablesPerFont.Add(TableTag.GsubSubs);
			}
			if ((flags & FontSubsetFlags.Jstf) != 0)
			{
				tablesPerFont.Add(TableTag.JstfSubs);
			}

			// Capacity covers this object plus one FontTables per linked font.
			var tableSources = new List<FontTables>(nLinkedFonts + 1);

			lock (font)
			{
				// This font's tables load under its own lock; each linked font below is locked
				// separately while its shared tables load.
				font.LoadTables(this, null, tablesPerFont.ToArray());
			}

			// name and post start from this font. When this font lacks one, the first linked font
			// that has it supplies it.
			var name = NameTable;
			var post = PostScriptTable;

			tableSources.Add(this);

			var sharedTables = tables.ToArray();

			// The metric counts grow to the largest count among all the fonts, so the merged
			// hhea/vhea and hmtx/vmtx are sized for every font. For example, counts of 200, 350
			// and 120 give 350.
			int numHMetrics = font.HorizontalMetricCount;
			int numVMetrics = font.VerticalMetricCount;

			var ebsc = EmbeddedBitmapScales;
			TableTagBlock cpal = null;
			// COLR and CPAL are written only as a pair. cpal is replaced by each later linked font
			// that has both tables, so the last such font supplies the palette.
			if (ColorTable != null && CpalPaletteTable != null)
			{
				cpal = CpalPaletteTable;
			}

			// A bitmap or SVG flag becomes true if any font has that table, and the matching
			// WriteMerged call then walks all sources.
			bool hasEbdt = EmbeddedBitmapData != null;
			bool hasCbdt = ColorBitmapData != null;
			bool hasSbix = StandardBitmapGraphics != null;
			bool hasSvg = SvgDocuments != null;

			for (int i = 0; i < nLinkedFonts; ++i)
			{
				var f = linkedFonts[i];

				numHMetrics = Math.Max(numHMetrics, f.HorizontalMetricCount);
				numVMetrics = Math.Max(numVMetrics, f.VerticalMetricCount);

				var fts = new FontTables(f);

				lock (f)
				{
					f.LoadTables(fts, null, sharedTables);
				}

				if (name == null && fts.NameTable != null)
					name = fts.NameTable;
				if (post == null && fts.PostScriptTable != null)
					post = fts.PostScriptTable;
				if (fts.ColorTable != null && fts.CpalPaletteTable != null)
					cpal = fts.CpalPaletteTable;
				if (fts.EmbeddedBitmapData != null)
					hasEbdt = true;
				// EBSC is taken from the last linked font that has one, otherwise from this font.
				if (fts.EmbeddedBitmapScales != null)
					ebsc = fts.EmbeddedBitmapScales;
				if (fts.ColorBitmapData != null)
					hasCbdt = true;
				if (fts.StandardBitmapGraphics != null)
					hasSbix = true;
				if (fts.SvgDocuments != null)
					hasSvg = true;

				tableSources.Add(fts);
			}

			// nTags must equal the number of records the writers below add. It sizes the reserved
			// directory and bounds the loop that reads entries. Paired tables such as glyf/loca
			// count two.
			int nTags = 4; // head, hhea, maxp, hmtx

			if (name != null)
				nTags++;
			if (CharacterMap != null)
				nTags++;
			if (Os2Metrics != null)
				nTags++;
			if (post != null)
				nTags++;
			if (cpal != null)
				nTags += 2; // CPAL, COLR
			if (MergeTable != null)
				nTags++;
			if (VerticalHeader != null)
				nTags++;
			if (VerticalMetrics != null)
				nTags++;
			if (KernSubsetTable != null)
				nTags++;
			if (BaseSubsetTable != null)
				nTags++;
			if (GdefSubsetTable != null)
				nTags++;
			if (GposSubsetTable != null)
				nTags++;
			if (GsubSubsetTable != null)
				nTags++;
			if (JstfSubsetTable != null)
				nTags++;
			if (HorizontalDeviceMetrics != null)
				nTags++;
			if (VideoDeviceMetrics != null)
				nTags++;
			if (LinearThresholdTable != null)
				nTags++;
			if (FontProgram != null)
				nTags++;
			if (PreProgram != null)
				nTags++;
			if (ControlValues != null)
				nTags++;
			if (GridFitting != null)
				nTags++;
			if (GlyphOutlines != null)
				nTags += 2; // glyf, loca
			if (hasEbdt)
				nTags += 2; // EBDT, EBLC
			if (ebsc != null)
				nTags++;
			if (hasCbdt)
				nTags += 2; // CBDT, CBLC
			if (hasSbix)
				nTags++;
			if (hasSvg)
				nTags++;

			// Table data starts after the 12-byte header and 16 bytes per directory record, so 20
			// tables put the first table at byte 332. The header and directory are filled in at
			// the end.
			writer.Position = nTags * 16 + 12;

			var entries = new List<TableTagRecord>(nTags);

			// head, hhea and maxp come from this font and must be loaded. hhea is given the merged
			// metric count, not this font's own count.
			FontHeader.Write(writer, entries);
			HorizontalHeader.Write(writer, entries, numHMetrics);
			MaximumProfile.Write(writer, entries);
			Os2Metrics?.Write(writer, entries);
			name?.Write(writer, entries);
			// hmtx is built from all sources for this font's glyph count, using the largest
			// horizontal metric count.
			HorizontalMetricsTable.WriteMerged(writer, entries, tableSources, font.NumGlyphs, numHMetrics);
			CharacterMap?.WriteMerged(writer, entries, tableSources);
			post?.Write(writer, entries);

			if (cpal != null)
			{
				// COLR is merged across all sources, while CPAL is the single block chosen above.
				ColrTable.WriteMerged(writer, entries, tableSources);
				cpal.WriteTo(writer, entries);
			}

			MergeTable?.Write(writer, entries);
			VerticalHeader?.Write(writer, entries, numVMetrics);

			if (VerticalMetrics != null)
				VerticalMetricsTable.WriteMerged(writer, entries, tableSources, font.NumGlyphs, numVMetrics);

			KernSubsetTable?.WriteTo(writer, entries);
			BaseSubsetTable?.WriteTo(writer, entries);
			GdefSubsetTable?.WriteTo(writer, entries);
			GposSubsetTable?.WriteTo(writer, entries);
			GsubSubsetTable?.WriteTo(writer, entries);
			JstfSubsetTable?.WriteTo(writer, entries);

			// longLoca starts from this font's loca format and can be changed by the glyf merge
			// through ref.
			bool longLoca = font.UsesLongLocaOffsets;

			HorizontalDeviceMetrics?.Write(writer, entries, font.NumGlyphs);
			VideoDeviceMetrics?.Write(writer, entries);
			LinearThresholdTable?.Write(writer, entries);
			FontProgram?.WriteTo(writer, entries);
			PreProgram?.WriteTo(writer, entries);
			ControlValues?.Write(writer, entries);
			GridFitting?.Write(writer, entries);

			if (GlyphOutlines != null)
				GlyphOutlineTable.WriteMerged(writer, entries, tableSources, ref longLoca, font.NumGlyphs);

			// EBDT/EBLC and CBDT/CBLC share EbdtTable.WriteMerged. The false call runs when
			// hasEbdt is set and the true call when hasCbdt is set.
			if (hasEbdt)
				EbdtTable.WriteMerged(writer, entries, tableSources, false);

			ebsc?.WriteTo(writer, entries);

			if (hasCbdt)
				EbdtTable.WriteMerged(writer, entries, tableSources, true);

			if (hasSbix)
				SbixTable.WriteMerged(writer, entries, tableSources, font.NumGlyphs);

			if (hasSvg)
				SvgTable.WriteMerged(writer, entries, tableSources);

			// The header is written last at position 0, once the table count is final. The sfnt
			// version follows the font's outline type.
			writer.Position = 0;
			if (font.PostScript)
				writer.WriteUInt32(0x4F54544F); // tag "OTTO" for cff
			else
				writer.WriteUInt32(0x00010000); // truetype

			writer.WriteUInt16FromInt(nTags);
			// entrySelector comes from the FloorLog2 table. For 20 tables, a floor log2 of 4 gives
			// searchRange 16 × 16 = 256 and rangeShift 320 − 256 = 64.
			int entrySelector = DateTimeConstants.FloorLog2[nTags];
			int searchRange = (1 << entrySelector) * 16;
			int rangeShift = nTags * 16 - searchRange;

			writer.WriteUInt16FromInt(searchRange);
			writer.WriteUInt16FromInt(entrySelector);
			writer.WriteUInt16FromInt(rangeShift);

			int headOffset = 0;

			// The records are ordered by TableTagRecord's own comparison before the directory is
			// written. The table data stays where it was written.
			entries.Sort();

			for (int i = 0; i < nTags; ++i)
			{
				var e = entries[i];

				// If the head table's stored loca format differs from longLoca, the
				// indexToLocFormat field at offset 50 of head is patched. This happens before
				// head's checksum is computed in this iteration, so the checksum covers the
				// patched value. The writer position is restored so the directory writes continue
				// in place.
				if (e.Tag == TableTag.head)
				{
					headOffset = e.Offset;
					if (FontHeader.UsesLongLoca != longLoca)
					{
						int tmp = writer.Position;
						writer.Position = headOffset + 50;
						writer.WriteUInt16Truncated(longLoca ? 1 : 0);
						writer.Position = tmp;
					}
				}

				writer.WriteUInt32(ShapingUtilities.GetTagValue(e.Tag));
				// Each checksum is computed over the table bytes already in the writer, at the
				// offset and size the table's writer recorded.
				writer.WriteUInt32(writer.ComputeChecksum(e.Offset, e.Size));

				writer.WriteInt32(e.Offset);
				writer.WriteInt32(e.Size);
			}

			// checkSumAdjustment sits at offset 8 of head. It is set so the whole file sums to the
			// constant 0xB1B0AFBA defined for sfnt fonts, with the sum taken over the full written
			// length.
			writer.Position = headOffset + 8;
			writer.WriteUInt32(0xB1B0AFBA - writer.ComputeChecksum(0, writer.Length)); // CheckSumAdjustment
		}

		/// <summary>
		/// Copies the font whose table directory is at offset CollectionCount into writer as a
		/// single standalone sfnt. The source is either the in-memory FontData or the font file
		/// mapped read-only.
		/// </summary>
		internal unsafe void WriteFontFile(FontWriter writer)
		{
			Font font = _font;
			if (font.FontData != null)
			{
				// The byte array is pinned only for the duration of the validation and the copy.
				fixed (byte* p = font.FontData)
				{
					CheckTableDirectory(p, font.FontData.Length, font.CollectionCount);
					WriteFromSource(p, writer, font.CollectionCount);
				}
				return;
			}

			// The file is mapped instead of read, so table bytes are copied straight from the
			// view. FileShare.Read lets other readers keep the file open.
			using (var stream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess))
			using (var mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(stream, null, 0, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read, System.IO.HandleInheritability.None, true))
			using (var accessor = mmf.CreateViewAccessor(0, 0, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read))
			{
				byte* p = null;
				var smmvh = accessor.SafeMemoryMappedViewHandle;
				try
				{
					// AcquirePointer adds a reference to the view handle. The finally block
					// releases it only when a pointer was actually obtained.
					smmvh.AcquirePointer(ref p);
					// Validation runs first, so WriteFromSource can read the records and table
					// bytes without its own bounds checks.
					CheckTableDirectory(p, stream.Length, font.CollectionCount);
					WriteFromSource(p, writer, font.CollectionCount);
				}
				finally
				{
					if (p != null)
						smmvh.ReleasePointer();
				}
			}
		}

		/// <summary>
		/// Throws InvalidDataException unless the 12-byte header and all nTags 16-byte records at
		/// diroff lie inside the source, and each record's offset plus length does too. The
		/// arithmetic is done in long so large values cannot wrap. For example, offset 1000 with
		/// length 600 fails for a 1500-byte source.
		/// </summary>
		private static unsafe void CheckTableDirectory(byte* src, long srcLength, int diroff)
		{
			if (diroff < 0 || (long)diroff + 12 > srcLength)
				throw new InvalidDataException("Invalid font table directory.");
			int nTags = BigEndian.ReadBe16AsInt32At(src, diroff + 4);
			long entryoff = (long)diroff + 12;
			if (entryoff + (long)nTags * 16 > srcLength)
				throw new InvalidDataException("Invalid font table directory.");
			for (int i = 0; i < nTags; ++i, entryoff += 16)
			{
				long tableOffset = BigEndian.ReadBe32At(src, (int)entryoff + 8);
				long tableLength = BigEndian.ReadBe32At(src, (int)entryoff + 12);
				// Offsets or lengths that read as negative are rejected together with ranges that
				// run past the end.
				if (tableOffset < 0 || tableLength < 0 || tableOffset + tableLength > srcLength)
					throw new InvalidDataException("Invalid font table record.");
			}
		}

		/// <summary>
		/// Rewrites the sfnt at diroff as a standalone font starting at position 0. It keeps the
		/// same version and table order, packs the tables one after another with word padding, and
		/// writes fresh directory offsets and checksums. Only the tables are read from src; nothing
		/// else of the source is copied.
		/// </summary>
		private static unsafe void WriteFromSource(byte* src, FontWriter writer, int diroff)
		{
			uint version = BigEndian.ReadBe32Unsigned(src + diroff);
			writer.WriteUInt32(version);
			int nTags = BigEndian.ReadBe16AsInt32At(src, diroff + 4);
			writer.WriteUInt16FromInt(nTags);
			int entrySelector = DateTimeConstants.FloorLog2[nTags];
			int searchRange = (1 << entrySelector) * 16;
			// Same search fields as the other writers, derived from the table count.
			int rangeShift = nTags * 16 - searchRange;

			writer.WriteUInt16FromInt(searchRange);
			writer.WriteUInt16FromInt(entrySelector);
			writer.WriteUInt16FromInt(rangeShift);

			// entry offset
			int entryoff = writer.Position;

			// entry data offset
			int dataoff = nTags * 16 + 12;

			// src offset
			diroff += 12;

			// head checksum adjustment offset
			int checkSumAdjustment = 0;

			// Each pass copies one table to dataoff, then seeks back to entryoff to write its
			// directory record. The two cursors advance independently.
			for (int i = 0; i < nTags; ++i)
			{
				uint tableTag = BigEndian.ReadBe32Unsigned(src + diroff);
				int tableOffset = BigEndian.ReadBe32At(src, diroff + 8);
				int tableLength = BigEndian.ReadBe32At(src, diroff + 12);

				// write directly from source
				writer.Position = dataoff;
				// Table bytes are copied straight from the source at the offset given in the
				// source directory.
				writer.WriteBufferPointer(src + tableOffset, tableLength);
				writer.PadToWordBoundary();

				// The next table starts after this table's padding.
				int nextDataoff = writer.Position;

				// The checkSumAdjustment field of head is zeroed before head's checksum is
				// computed below. The table checksum therefore excludes it, and the field is set
				// at the end.
				if (tableTag == 0x68656164) // 'head'
				{
					checkSumAdjustment = dataoff + 8;
					writer.Position = checkSumAdjustment;
					writer.WriteUInt32(0U); // overwritten later
				}

				writer.Position = entryoff;

				writer.WriteUInt32(tableTag);
				// The checksum range is the unpadded table length, and the offset is the table's
				// new position in the output.
				writer.WriteUInt32(writer.ComputeChecksum(dataoff, tableLength));

				writer.WriteInt32(dataoff);
				writer.WriteInt32(tableLength);

				entryoff = writer.Position;

				diroff += 16;
				dataoff = nextDataoff;
			}

			// The whole-file sum runs to dataoff, which by now is the end of the last padded
			// table.
			writer.Position = checkSumAdjustment;
			writer.WriteUInt32(0xB1B0AFBA - writer.ComputeChecksum(0, dataoff)); // CheckSumAdjustment
		}

		/// <summary>
		/// Works like WriteFontFile, but the source is WOFF, and each table is decompressed into a
		/// plain sfnt.
		/// </summary>
		internal unsafe void WriteFontFileSource(FontWriter writer)
		{
			Font font = _font;
			if (font.FontData != null)
			{
				fixed (byte* p = font.FontData)
				{
					CheckWoffDirectory(p, font.FontData.Length);
					WriteFromWoffSource(p, writer);
				}
				return;
			}

			using (var stream = new FileStream(font.FontPath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.RandomAccess))
			using (var mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(stream, null, 0, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read, System.IO.HandleInheritability.None, true))
			using (var accessor = mmf.CreateViewAccessor(0, 0, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read))
			{
				byte* p = null;
				var smmvh = accessor.SafeMemoryMappedViewHandle;
				try
				{
					smmvh.AcquirePointer(ref p);
					CheckWoffDirectory(p, stream.Length);
					WriteFromWoffSource(p, writer);
				}
				finally
				{
					if (p != null)
						smmvh.ReleasePointer();
				}
			}
		}

		/// <summary>
		/// The WOFF header is 44 bytes, with the table count at byte 12, and each 20-byte record
		/// holds tag, offset, compressed length, original length and checksum. Only the compressed
		/// span is checked against the source size. origLength only has to be non-negative.
		/// </summary>
		private static unsafe void CheckWoffDirectory(byte* src, long srcLength)
		{
			if (srcLength < 44)
				throw new InvalidDataException("Invalid woff header.");
			int nTags = BigEndian.ReadBe16AsInt32At(src, 12);
			long srcoff = 44;
			if (srcoff + (long)nTags * 20 > srcLength)
				throw new InvalidDataException("Invalid woff table directory.");
			for (int i = 0; i < nTags; ++i, srcoff += 20)
			{
				long tableOffset = BigEndian.ReadBe32At(src, (int)srcoff + 4);
				long compLength = BigEndian.ReadBe32At(src, (int)srcoff + 8);
				long origLength = BigEndian.ReadBe32At(src, (int)srcoff + 12);
				if (tableOffset < 0 || compLength < 0 || origLength < 0 || tableOffset + compLength > srcLength)
					throw new InvalidDataException("Invalid woff table record.");
			}
		}

		private static unsafe void WriteFromWoffSource(byte* src, FontWriter writer)
		{
			// The WOFF flavor at byte 4 becomes the sfnt version of the output.
			uint flavor = BigEndian.ReadBe32Unsigned(src + 4);
			writer.WriteUInt32(flavor);
			int nTags = BigEndian.ReadBe16AsInt32At(src, 12);
			writer.WriteUInt16FromInt(nTags);
			int entrySelector = DateTimeConstants.FloorLog2[nTags];
			int searchRange = (1 << entrySelector) * 16;
			int rangeShift = nTags * 16 - searchRange;

			writer.WriteUInt16FromInt(searchRange);
			writer.WriteUInt16FromInt(entrySelector);
			writer.WriteUInt16FromInt(rangeShift);

			int entryoff = writer.Position;
			// The sfnt output uses a 12-byte header plus 16 bytes per record, while the source
			// directory uses 20-byte records starting at byte 44.
			int dataoff = nTags * 16 + 12;

			// the woff table directory starts after the 44-byte header
			int srcoff = 44;

			int checkSumAdjustment = 0;

			for (int i = 0; i < nTags; ++i)
			{
				uint tableTag = BigEndian.ReadBe32UnsignedAt(src, srcoff);
				int tableOffset = BigEndian.ReadBe32At(src, srcoff + 4);
				int compLength = BigEndian.ReadBe32At(src, srcoff + 8);
				int origLength = BigEndian.ReadBe32At(src, srcoff + 12);

				// Font.DecompressTable gets the compressed span and both lengths, and its result
				// is written as the table's data.
				byte[] data = Font.DecompressTable(src + tableOffset, compLength, origLength);

				writer.Position = dataoff;
				writer.WriteByteArray(data);
				writer.PadToWordBoundary();

				int nextDataoff = writer.Position;

				if (tableTag == 0x68656164) // 'head'
				{
					checkSumAdjustment = dataoff + 8;
					writer.Position = checkSumAdjustment;
					writer.WriteUInt32(0U); // overwritten later
				}

				writer.Position = entryoff;

				writer.WriteUInt32(tableTag);
				// Checksum and length both use origLength, the size of the decompressed table.
				writer.WriteUInt32(writer.ComputeChecksum(dataoff, origLength));

				writer.WriteInt32(dataoff);
				writer.WriteInt32(origLength);

				entryoff = writer.Position;

				srcoff += 20;
				dataoff = nextDataoff;
			}

			writer.Position = checkSumAdjustment;
			// The whole-file checksum is again set through head's checkSumAdjustment, which was
			// zeroed during the loop.
			writer.WriteUInt32(0xB1B0AFBA - writer.ComputeChecksum(0, dataoff)); // CheckSumAdjustment
		}

		/// <summary>
		/// Writes an sfnt, or WOFF when the Woff flag is set, that keeps only the glyphs in
		/// glyphIndices. A null glyphIndices skips the referenced-glyph step and is passed on to
		/// the table writers as null.
		/// </summary>
		internal unsafe void WriteGlyphSubset(FontWriter writer, HashSet<ushort> glyphIndices, FontSubsetFlags flags)
		{
			var font = _font;

			// These tables are always requested; the flags below add the optional ones.
			// Font.LoadTables leaves the properties null for tables the font does not have.
			var tables = new List<TableTag>
			{
				TableTag.head,
				TableTag.maxp,
				TableTag.hhea,
				TableTag.OS2,
				TableTag.hmtx,
				TableTag.post,
				TableTag.vhea,
				TableTag.vmtx,
				TableTag.CFF,
				TableTag.CFF2,
				TableTag.VORG,
				TableTag.STAT,
				TableTag.fvar,
				TableTag.HVAR,
				TableTag.VVAR,
				TableTag.fpgm,
				TableTag.prep,
				TableTag.cvt,
				TableTag.glyf,
				TableTag.gasp,
				TableTag.MERG,
				TableTag.CPAL,
				TableTag.COLR
			};

			if ((flags & FontSubsetFlags.Cmap) != 0)
				tables.Add(TableTag.cmap);
			if ((flags & FontSubsetFlags.Name) != 0)
				tables.Add(TableTag.name);
			if ((flags & FontSubsetFlags.Kerning) != 0)
				tables.Add(TableTag.KernSubs);
			if ((flags & FontSubsetFlags.BitmapGlyphs) != 0)
			{
				tables.Add(TableTag.EBDT);
				tables.Add(TableTag.EBSC);
				tables.Add(TableTag.CBDT);
			}
			if ((flags & FontSubsetFlags.AdvancedPositioning) != 0)
			{
				tables.Add(TableTag.GdefSubs);
				tables.Add(TableTag.GposSubs);
				tables.Add(TableTag.BaseSubs);
			}
			if ((flags & FontSubsetFlags.DeviceMetrics) != 0)
			{
				tables.Add(TableTag.hdmx);
				tables.Add(TableTag.VDMX);
				tables.Add(TableTag.LTSH);
			}
			if ((flags & FontSubsetFlags.Svg) != 0)
				tables.Add(TableTag.SVG);
			if ((flags & FontSubsetFlags.Gsub) != 0)
				tables.Add(TableTag.GsubSubs);
			if ((flags & FontSubsetFlags.Jstf) != 0)
				tables.Add(TableTag.JstfSubs);

			lock (font)
			{
				font.LoadTables(this, null, tables.ToArray());
			}

			if (glyphIndices != null)
			{
				// The caller's set gains .notdef and every glyph that the loaded tables reference.
				AddReferencedGlyphIndices(glyphIndices);
			}
			// unicodeChars is null here, so cmap is written for the kept glyphs.
			WriteTables(writer, glyphIndices, null, (flags & FontSubsetFlags.Woff) != 0);
		}

		/// <summary>
		/// Like WriteGlyphSubset, but the glyph set is derived from characters through cmap.
		/// </summary>
		internal unsafe void WriteUnicodeSubset(FontWriter writer, HashSet<int> unicodeChars, FontSubsetFlags flags)
		{
			var font = _font;

			var tables = new List<TableTag>
			{
				TableTag.head,
				TableTag.maxp,
				TableTag.hhea,
				TableTag.OS2,
				TableTag.cmap,
				TableTag.hmtx,
				TableTag.post,
				TableTag.vhea,
				TableTag.vmtx,
				TableTag.CFF,
				TableTag.CFF2,
				TableTag.VORG,
				TableTag.STAT,
				TableTag.fvar,
				TableTag.HVAR,
				TableTag.VVAR,
				TableTag.fpgm,
				TableTag.prep,
				TableTag.cvt,
				TableTag.glyf,
				TableTag.gasp,
				TableTag.MERG,
				TableTag.CPAL,
				TableTag.COLR
			};
			if ((flags & FontSubsetFlags.Name) != 0)
				tables.Add(TableTag.name);
			if ((flags & FontSubsetFlags.Kerning) != 0)
				tables.Add(TableTag.KernSubs);
			if ((flags & FontSubsetFlags.BitmapGlyphs) != 0)
			{
				tables.Add(TableTag.EBDT);
				tables.Add(TableTag.EBSC);
				tables.Add(TableTag.CBDT);
			}
			if ((flags & FontSubsetFlags.AdvancedPositioning) != 0)
			{
				tables.Add(TableTag.GdefSubs);
				tables.Add(TableTag.GposSubs);
				tables.Add(TableTag.BaseSubs);
			}
			if ((flags & FontSubsetFlags.DeviceMetrics) != 0)
			{
				tables.Add(TableTag.hdmx);
				tables.Add(TableTag.VDMX);
				tables.Add(TableTag.LTSH);
			}
			if ((flags & FontSubsetFlags.Svg) != 0)
				tables.Add(TableTag.SVG);
			if ((flags & FontSubsetFlags.Gsub) != 0)
				tables.Add(TableTag.GsubSubs);
			if ((flags & FontSubsetFlags.Jstf) != 0)
				tables.Add(TableTag.JstfSubs);

			lock (font)
			{
				font.LoadTables(this, null, tables.ToArray());
			}

			// Without cmap or OS/2, the method returns and nothing is written.
			if (CharacterMap == null || Os2Metrics == null)
				return;

			HashSet<ushort> glyphIndices = null;
			if (unicodeChars != null)
			{
				// 0xFFFF is added to the caller's set. It is mapped along with the rest and also
				// reaches the cmap writer.
				unicodeChars.Add(0xFFFF);

				glyphIndices = new HashSet<ushort>();

				foreach (var u in unicodeChars)
					glyphIndices.Add(CharacterMap.MapChar(u));

				// The derived set is extended with .notdef and referenced glyphs, exactly as in
				// the glyph-based path.
				AddReferencedGlyphIndices(glyphIndices);
			}
			// unicodeChars is passed on here, so cmap is written for these characters rather than
			// for the glyphs.
			WriteTables(writer, glyphIndices, unicodeChars, (flags & FontSubsetFlags.Woff) != 0);
		}

		/// <summary>
		/// Both sets must be non-null, and both are changed. The characters are mapped into
		/// glyphIndices, which then drives every table. cmap is written from the glyphs, because
		/// unicodeChars is not passed on.
		/// </summary>
		internal unsafe void WriteSubset(FontWriter writer, HashSet<ushort> glyphIndices, HashSet<int> unicodeChars, FontSubsetFlags flags)
		{
			var font = _font;

			var tables = new List<TableTag>
			{
				TableTag.head,
				TableTag.maxp,
				TableTag.hhea,
				TableTag.OS2,
				TableTag.cmap,
				TableTag.hmtx,
				TableTag.post,
				TableTag.vhea,
				TableTag.vmtx,
				TableTag.CFF,
				TableTag.CFF2,
				TableTag.VORG,
				TableTag.STAT,
				TableTag.fvar,
				TableTag.HVAR,
				TableTag.VVAR,
				TableTag.fpgm,
				TableTag.prep,
				TableTag.cvt,
				TableTag.glyf,
				TableTag.gasp,
				TableTag.MERG,
				TableTag.CPAL,
				TableTag.COLR
			};
			if ((flags & FontSubsetFlags.Name) != 0)
				tables.Add(TableTag.name);
			if ((flags & FontSubsetFlags.Kerning) != 0)
				tables.Add(TableTag.KernSubs);
			if ((flags & FontSubsetFlags.BitmapGlyphs) != 0)
			{
				tables.Add(TableTag.EBDT);
				tables.Add(TableTag.EBSC);
				tables.Add(TableTag.CBDT);
			}
			if ((flags & FontSubsetFlags.AdvancedPositioning) != 0)
			{
				tables.Add(TableTag.GdefSubs);
				tables.Add(TableTag.GposSubs);
				tables.Add(TableTag.BaseSubs);
			}
			if ((flags & FontSubsetFlags.DeviceMetrics) != 0)
			{
				tables.Add(TableTag.hdmx);
				tables.Add(TableTag.VDMX);
				tables.Add(TableTag.LTSH);
			}
			if ((flags & FontSubsetFlags.Svg) != 0)
				tables.Add(TableTag.SVG);
			if ((flags & FontSubsetFlags.Gsub) != 0)
				tables.Add(TableTag.GsubSubs);
			if ((flags & FontSubsetFlags.Jstf) != 0)
				tables.Add(TableTag.JstfSubs);

			lock (font)
			{
				font.LoadTables(this, null, tables.ToArray());
			}

			if (CharacterMap == null || Os2Metrics == null)
				return;

			unicodeChars.Add(0xFFFF);

			foreach (var u in unicodeChars)
				glyphIndices.Add(CharacterMap.MapChar(u));

			AddReferencedGlyphIndices(glyphIndices);
			WriteTables(writer, glyphIndices, null, (flags & FontSubsetFlags.Woff) != 0);
		}

		/// <summary>
		/// Writes every loaded table, subset to glyphIndices, and then either finishes an sfnt or
		/// repacks it as WOFF. The count is made first and must match the records the writers add.
		/// It is lowered further down when a subset writer reports that it wrote nothing.
		/// </summary>
		private void WriteTables(FontWriter writer, HashSet<ushort> glyphIndices, HashSet<int> unicodeChars, bool woff)
		{
			var font = _font;

			int nTables = 4; // head, hhea, maxp, hmtx
			if (NameTable != null)
				nTables++;
			if (CharacterMap != null)
				nTables++;
			if (Os2Metrics != null)
				nTables++;
			if (PostScriptTable != null)
				nTables++;
			if (ColorTable != null && CpalPaletteTable != null)
				nTables += 2; // COLR, CPAL
			if (MergeTable != null)
				nTables++;
			if (VerticalHeader != null)
				nTables++;
			if (VerticalMetrics != null)
				nTables++;
			if (KernSubsetTable != null)
				nTables++;
			if (BaseSubsetTable != null)
				nTables++;
			if (GdefSubsetTable != null)
				nTables++;
			if (GposSubsetTable != null)
				nTables++;
			if (GsubSubsetTable != null)
				nTables++;
			if (JstfSubsetTable != null)
				nTables++;

			// CFF-flavored fonts count the CFF/CFF2, VORG and variation tables, and TrueType fonts
			// count the hinting, device-metric and glyf/loca tables. The write section uses the
			// same split, which keeps the count and the records in step.
			if (font.PostScript)
			{
				if (VerticalOrigins != null)
					nTables++;
				if (CompactFontData != null)
					nTables++;
				if (CompactFont2Data != null)
					nTables++;
				if (HorizontalVariations != null)
					nTables++;
				if (VerticalVariations != null)
					nTables++;
				if (StyleAttributes != null)
					nTables++;
				if (FontVariations != null)
					nTables++;
			}
			else // truetype
			{
				if (HorizontalDeviceMetrics != null)
					nTables++;
				if (VideoDeviceMetrics != null)
					nTables++;
				if (LinearThresholdTable != null)
					nTables++;
				if (FontProgram != null)
					nTables++;
				if (PreProgram != null)
					nTables++;
				if (ControlValues != null)
					nTables++;
				if (GridFitting != null)
					nTables++;
				if (GlyphOutlines != null)
					nTables += 2; // glyf, loca
			}

			if (EmbeddedBitmapData != null)
				nTables += 2; // ebdt, eblc
			if (EmbeddedBitmapScales != null)
				nTables++;
			if (ColorBitmapData != null)
				nTables += 2; // cbdt, cblc
			if (StandardBitmapGraphics != null)
				nTables++;
			if (SvgDocuments != null)
				nTables++;

			// The data area starts after the sfnt header and directory, which are 12 + 16 ×
			// nTables bytes.
			writer.Position = nTables * 16 + 12;

			var entries = new List<TableTagRecord>(nTables);

			FontHeader.Write(writer, entries);
			HorizontalHeader.Write(writer, entries, -1);
			MaximumProfile.Write(writer, entries);
			Os2Metrics?.Write(writer, entries);
			NameTable?.Write(writer, entries);
			// hmtx is written with the font's own glyph and metric counts, unlike the merged
			// counts of WriteCollection.
			HorizontalMetrics.Write(writer, entries, font.NumGlyphs, font.HorizontalMetricCount);

			// A character set selects cmap by characters, otherwise cmap is written for the kept
			// glyphs.
			if (unicodeChars != null)
				CharacterMap?.WriteForChars(writer, entries, unicodeChars);
			else
				CharacterMap?.WriteForGlyphs(writer, entries, glyphIndices);

			PostScriptTable?.Write(writer, entries);

			if (ColorTable != null && CpalPaletteTable != null)
			{
				// When the COLR subset returns false, CPAL is skipped as well, and both tables
				// leave the count.
				if (ColorTable.WriteSubset(writer, entries, glyphIndices))
					CpalPaletteTable.WriteTo(writer, entries);
				else
					nTables -= 2;
			}

			MergeTable?.Write(writer, entries);
			VerticalHeader?.Write(writer, entries, -1);
			VerticalMetrics?.Write(writer, entries, font.NumGlyphs, font.VerticalMetricCount);

			KernSubsetTable?.WriteTo(writer, entries);
			BaseSubsetTable?.WriteTo(writer, entries);
			GdefSubsetTable?.WriteTo(writer, entries);
			GposSubsetTable?.WriteTo(writer, entries);
			GsubSubsetTable?.WriteTo(writer, entries);
			JstfSubsetTable?.WriteTo(writer, entries);

			// longLoca can change in the glyf subset through ref and is compared with head later.
			bool longLoca = font.UsesLongLocaOffsets;

			if (font.PostScript)
			{
				VerticalOrigins?.WriteSubset(writer, entries, glyphIndices);
				CompactFontData?.WriteSubset(writer, entries, glyphIndices);
				CompactFont2Data?.WriteTable(writer, entries, glyphIndices);
				HorizontalVariations?.WriteTo(writer, entries);
				VerticalVariations?.WriteTo(writer, entries);
				StyleAttributes?.WriteTo(writer, entries);
				FontVariations?.WriteTo(writer, entries);
			}
			else
			{
				HorizontalDeviceMetrics?.Write(writer, entries, font.NumGlyphs);
				VideoDeviceMetrics?.Write(writer, entries);
				LinearThresholdTable?.Write(writer, entries);
				FontProgram?.WriteTo(writer, entries);
				PreProgram?.WriteTo(writer, entries);
				ControlValues?.Write(writer, entries);
				GridFitting?.Write(writer, entries);
				GlyphOutlines?.WriteSubset(writer, entries, glyphIndices, ref longLoca);
			}

			// A subset writer that returns false has added no records, so its counted tables are
			// removed from the count: two for EBDT/EBLC and CBDT/CBLC, and one for SVG.
			if (EmbeddedBitmapData != null && !EmbeddedBitmapData.WriteSubset(writer, entries, glyphIndices))
				nTables -= 2;

			EmbeddedBitmapScales?.WriteTo(writer, entries);

			if (ColorBitmapData != null && !ColorBitmapData.WriteSubset(writer, entries, glyphIndices))
				nTables -= 2;

			StandardBitmapGraphics?.WriteSubset(writer, entries, glyphIndices, font.NumGlyphs);

			if (SvgDocuments != null && !SvgDocuments.WriteSubset(writer, entries, glyphIndices))
				nTables--;

			// For WOFF the sfnt header is not written. Records and checksums are still computed
			// because the WOFF directory needs them.
			if (!woff)
			{
				writer.Position = 0;

				if (font.PostScript)
					writer.WriteUInt32(0x4F54544F); // tag "OTTO" for cff
				else
					writer.WriteUInt32(0x00010000); // truetype

				writer.WriteUInt16FromInt(nTables);

				int entrySelector = DateTimeConstants.FloorLog2[nTables];
				int searchRange = (1 << entrySelector) * 16;
				int rangeShift = nTables * 16 - searchRange;

				writer.WriteUInt16FromInt(searchRange);
				writer.WriteUInt16FromInt(entrySelector);
				writer.WriteUInt16FromInt(rangeShift);
			}

			int headOffset = 0;

			entries.Sort();

			for (int i = 0; i < nTables; ++i)
			{
				var e = entries[i];

				// As in WriteCollection, head's loca format field at offset 50 is patched before
				// head's checksum is taken.
				if (e.Tag == TableTag.head)
				{
					headOffset = e.Offset;
					if (FontHeader.UsesLongLoca != longLoca)
					{
						int tmp = writer.Position;
						writer.Position = headOffset + 50;
						writer.WriteUInt16Truncated(longLoca ? 1 : 0);
						writer.Position = tmp;
					}
				}

				// e.Id holds the table checksum so the WOFF directory can reuse it as
				// origChecksum.
				e.Id = writer.ComputeChecksum(e.Offset, e.Size);

				if (!woff)
				{
					writer.WriteUInt32(ShapingUtilities.GetTagValue(e.Tag));
					writer.WriteUInt32(e.Id);
					writer.WriteInt32(e.Offset);
					writer.WriteInt32(e.Size);
				}
			}

			// length is the full sfnt size. It is the range for the sfnt checksum and becomes the
			// WOFF totalSfntSize.
			int length = writer.Length;

			if (!woff)
			{
				writer.Position = headOffset + 8;
				writer.WriteUInt32(0xB1B0AFBA - writer.ComputeChecksum(0, length)); // CheckSumAdjustment
				return;
			}

			// WOFF output goes to a new writer that starts after 44 header bytes plus 20 bytes per
			// table, so 12 tables start their data at byte 284.
			var w = new FontWriter(writer.AllocatedBlockCount) { Position = nTables * 20 + 44 };

			var checksum = Adler32Checksum.Create();

			using (var compBuf = new MemoryStream())
			{
				// Tables are stored in sorted record order, each one compressed separately into
				// the reused compBuf.
				for (int i = 0; i < nTables; ++i)
				{
					var e = entries[i];

					int origLength = e.Size;

					var data = writer.ReadBytes(e.Offset, origLength);

					// Disposing the deflate stream finishes the zlib data in compBuf before its
					// length is compared.
					using (var zip = new ZlibDeflateStream(checksum, compBuf, DeflateCompressionLevel.Level9))
					{
						zip.Write(data, 0, origLength);
					}

					// Compressed data no smaller than the original is dropped, and the raw bytes
					// are stored instead. A 100-byte table that compresses to 104 bytes is stored
					// as 100 bytes with Level 100, so Level equal to Size marks uncompressed data.
					if (compBuf.Length >= origLength)
					{
						e.Level = origLength;
					}
					else
					{
						data = compBuf.ToArray();
						e.Level = data.Length;
					}

					// compBuf is emptied so the next table's compression starts at zero.
					compBuf.SetLength(0);

					// Offset now refers to the table's position in the WOFF output, not in the
					// sfnt.
					e.Offset = w.Position;

					// write data block
					w.WriteByteArray(data);
					w.PadToWordBoundary();
				}
			}

			// woff header
			w.Position = 0;
			// The header is written after the data, so w.Length below is already the final WOFF
			// size. The flavor follows the same outline-type choice as the sfnt version.
			w.WriteUInt32(0x774F4646); // 'wOFF'
			if (font.PostScript)
				w.WriteUInt32(0x4F54544F);
			else
				w.WriteUInt32(0x00010000);
			w.WriteInt32(w.Length);
			w.WriteUInt16FromInt(nTables);
			w.WriteUInt16FromInt(0); // reserved
			w.WriteInt32(length); // totalSfntSize
			// The metadata and private blocks are left empty.
			w.WriteUInt32(0x00010000U); // majorVersion, minorVersion
			w.WriteUInt32(0U); // metaOffset
			w.WriteUInt32(0U); // metaLength
			w.WriteUInt32(0U); // metaOrigLength
			w.WriteUInt32(0U); // privOffset
			w.WriteUInt32(0U); // privLength

			// woff dir
			for (int i = 0; i < nTables; ++i)
			{
				var e = entries[i];

				// Each WOFF record holds the tag, WOFF offset, stored length in Level, original
				// length and sfnt checksum.
				w.WriteUInt32(ShapingUtilities.GetTagValue(e.Tag));
				w.WriteInt32(e.Offset);
				w.WriteInt32(e.Level);
				w.WriteInt32(e.Size);
				w.WriteUInt32(e.Id); // origChecksum
			}

			// The caller's writer takes over w's state, so it ends up holding the WOFF output
			// instead of the sfnt.
			writer.CopyStateFrom(w);
		}

		/// <summary>
		/// Adds glyph 0 always and glyph 1 whenever COLR is loaded. It then adds the glyphs
		/// referenced from within the COLR, bitmap, sbix and glyf tables, so the kept glyphs keep
		/// the glyphs they refer to.
		/// </summary>
		void AddReferencedGlyphIndices(HashSet<ushort> set)
		{
			set.Add(0); // .notdef

			if (ColorTable != null)
			{
				set.Add(1);
				ColorTable.AddReferencedGlyphIndices(set);
			}

			EmbeddedBitmapData?.AddReferencedGlyphIndices(set);
			ColorBitmapData?.AddReferencedGlyphIndices(set);
			StandardBitmapGraphics?.AddReferencedGlyphIndices(set);
			GlyphOutlines?.AddReferencedGlyphIndices(set);
		}

		/// <summary>
		/// Writes a bare CFF font rather than an sfnt, and returns without writing if the font has
		/// no CFF table. Glyph 0 is added to a non-null set; a null set is passed on as is.
		/// </summary>
		internal unsafe void WriteCffSubset(FontWriter writer, HashSet<ushort> glyphIndices)
		{
			var font = _font;
			lock (font)
			{
				font.LoadTables(this, null, new[] { TableTag.CFF });
			}

			if (CompactFontData == null)
				return;

			glyphIndices?.Add(0);

			CompactFontData.WriteFont(writer, glyphIndices);
		}

		/// <summary>
		/// The characters are mapped through cmap into a new set that also holds glyph 0. When
		/// unicodeChars is null, the set stays null and is passed on as null.
		/// </summary>
		internal unsafe void WriteCffUnicodeSubset(FontWriter writer, HashSet<int> unicodeChars)
		{
			var font = _font;
			lock (font)
			{
				font.LoadTables(this, null, new[] { TableTag.cmap, TableTag.CFF });
			}

			if (CharacterMap == null || CompactFontData == null)
				return;

			HashSet<ushort> glyphIndices = null;
			if (unicodeChars != null)
			{
				glyphIndices = new HashSet<ushort>();

				foreach (var u in unicodeChars)
					glyphIndices.Add(CharacterMap.MapChar(u));

				glyphIndices.Add(0);
			}
			CompactFontData.WriteFont(writer, glyphIndices);
		}

		/// <summary>
		/// Both sets must be non-null. The mapped characters and glyph 0 are added to the caller's
		/// glyphIndices.
		/// </summary>
		internal unsafe void WriteCffMappedSubset(FontWriter writer, HashSet<ushort> glyphIndices, HashSet<int> unicodeChars)
		{
			var font = _font;
			lock (font)
			{
				font.LoadTables(this, null, new[] { TableTag.cmap, TableTag.CFF });
			}

			if (CharacterMap == null || CompactFontData == null)
				return;

			foreach (var u in unicodeChars)
				glyphIndices.Add(CharacterMap.MapChar(u));

			glyphIndices.Add(0);
			CompactFontData.WriteFont(writer, glyphIndices);
		}

		/// <summary>
		/// Gets the glyph ID of the font glyph that maps to
		/// the specified Unicode character.
		/// </summary>
		public ushort MapChar(int unicodeChar)
		{
			// cmap must already be loaded, because CharacterMap is used without a null check. The
			// same holds for TryMapChars and GetUnicodeChars.
			return CharacterMap.MapChar(unicodeChar);
		}

		/// <summary>
		/// Collects the glyph IDs of the font glyphs that map to characters
		/// in the specified set of Unicode characters.
		/// </summary>
		/// <param name="unicodeChars">The set of Unicode characters.</param>
		/// <param name="mappedChars">The set to receive the results.</param>
		public void TryMapChars(HashSet<int> unicodeChars, HashSet<int> mappedChars)
		{
			CharacterMap.MapChars(unicodeChars, mappedChars);
		}

		/// <summary>
		/// Gets a collection of the Unicode characters that map to glyph IDs in the font.
		/// </summary>
		/// <returns>The collection of type <see cref="HashSet{T}"/> that contains the Unicode
		/// characters that map to glyph IDs in the font.</returns>
		public HashSet<int> GetUnicodeChars()
		{
			var set = new HashSet<int>();
			CharacterMap.GetUnicodeChars(set);
			return set;
		}

		/// <summary>
		/// Gets the extender glyphs of the specified script.
		/// </summary>
		public ushort[] GetExtenderGlyphs(ScriptTag scriptTag)
		{
			if (JustificationTable != null)
			{
				// Returns the ExtenderGlyphs of the first JSTF script record whose tag matches.
				// Returns null when JSTF is not loaded or no record matches.
				foreach (var sl in JustificationTable.ScriptRecords)
				{
					if (sl.Tag == scriptTag)
						return sl.ExtenderGlyphs;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the y-coordinate of the glyph's vertical origin.
		/// </summary>
		/// <returns>
		/// The y-coordinate.
		/// </returns>
		public short GetGlyphVertOriginY(int glyphIndex)
		{
			// TrueType fonts take the glyph's yMax plus the vmtx top side bearing, from glyf or
			// else from the draw data, so yMax 720 and TSB 80 give 800. CFF fonts use VORG when
			// present, otherwise the CFF2 or CFF charstring's yMax plus the TSB. Every other case,
			// including a null glyph, falls through to the typographic ascender.
			try
			{
				if (!_font.PostScript)
				{
					if (VerticalMetrics != null)
					{
						if (GlyphOutlines != null)
						{
							var glyph = GlyphOutlines.Glyphs[glyphIndex];

							if (glyph != null)
								return (short)(glyph.YMax + VerticalMetrics.GetTopSideBearing(glyphIndex));
						}
						else if (GlyfDrawData != null)
						{
							var glyph = GlyfDrawData.Glyphs[glyphIndex];

							if (glyph != null)
								return (short)(glyph.MaxY + VerticalMetrics.GetTopSideBearing(glyphIndex));
						}
					}
				}
				else if (VerticalOrigins != null)
				{
					return VerticalOrigins.GetVertOriginY(glyphIndex);
				}
				else if (VerticalMetrics != null)
				{
					if (CompactFont2Data != null)
					{
						var charString = CompactFont2Data.CharStrings[glyphIndex];

						if (charString != null)
						{
							// MaxY is read only after GetOutlines has run on this charstring.
							charString.GetOutlines(CompactFont2Data);

							// from the glyph bbox's yMax
							return (short)(charString.MaxY + VerticalMetrics.GetTopSideBearing(glyphIndex));
						}
					}
					else if (CompactFontData != null)
					{
						var charString = CompactFontData.CharStrings[glyphIndex];
						// CalcExtents runs before YMax is read. Unlike the CFF2 branch, a null
						// charstring is not checked here.
						charString.CalcExtents(CompactFontData);

						// from the glyph bbox's yMax
						return (short)(charString.YMax + VerticalMetrics.GetTopSideBearing(glyphIndex));
					}
				}

				// Fallback when there are no vertical metrics, no glyph data or no glyph entry.
				return (short)_font.TypographicAscender;
			}
			catch (Exception e)
			{
				// Any failure is rethrown with the glyph index, font name and path, with the
				// original exception kept as the inner exception.
				throw new Exception($"GetGlyphVertOriginY failed: glyphIndex={glyphIndex}, font={_font.FullFontName}, path={_font.FontPath}", e);
			}
		}

		/// <summary>
		/// Gets the width of the specified glyph.
		/// </summary>
		public ushort GetGlyphWidth(int glyphIndex)
		{
			// hmtx must already be loaded, since the width comes straight from HorizontalMetrics.
			return HorizontalMetrics.GetGlyphWidth(glyphIndex);
		}

		/// <summary>
		/// Gets the height of the specified glyph.
		/// </summary>
		public ushort GetGlyphHeight(int glyphIndex)
		{
			if (VerticalMetrics == null)
			{
				// Without vmtx, every glyph gets the em size as its height, for example 1000 or
				// 2048 units.
				return (ushort)_font.UnitsPerEm;
			}

			return VerticalMetrics.GetGlyphHeight(glyphIndex);
		}

		/// <summary>
		/// Gets the name of the specified glyph.
		/// </summary>
		public string GetGlyphName(int glyphIndex)
		{
			// Returns .notdef when post is not loaded or when its lookup returns null.
			return PostScriptTable?.GetGlyphName(glyphIndex) ?? ".notdef";
		}

		/// <summary>
		/// Tries to get the index of the glyph with the specified name.
		/// Returns <see langword="false"/> if there is no glyph with the specified name.
		/// </summary>
		public bool TryGetGlyphIndex(string glyphName, out ushort glyphIndex)
		{
			// glyphIndex is 0 whenever the method returns false because post is missing.
			glyphIndex = 0;

			if (PostScriptTable == null)
				return false;

			return PostScriptTable.TryGetGlyphByName(glyphName, out glyphIndex);
		}

		/// <summary>
		/// Get the palette entry labels
		/// </summary>
		public string[] GetPaletteEntryLabels()
		{
			var r = CpalDrawData;
			if (r == null)
				return null;

			// The palette data is loaded on first use, and only when name is loaded, since Load
			// takes the name table. Otherwise the current Labels value is returned, which may not
			// be loaded yet.
			if (!r.IsLoaded && NameTable != null)
				r.Load(NameTable);

			return r.Labels;
		}

		/// <summary>
		/// Gets the color palettes
		/// </summary>
		public CpalPalette[] GetPalettes()
		{
			var r = CpalDrawData;
			if (r == null)
				return null;

			// Same lazy load as GetPaletteEntryLabels, before the palettes are returned.
			if (NameTable != null && !r.IsLoaded)
				r.Load(NameTable);

			return r.Palettes;
		}

		/// <summary>
		/// Gets a string that contains names of the supported unicode ranges.
		/// </summary>
		public string GetUnicodeRanges()
		{
			var os2 = Os2Metrics;
			// Returns an empty string when OS/2 is not loaded.
			if (os2 == null)
				return string.Empty;

			var sb = new StringBuilder();

			// Each set bit from 0 to 122 adds its block names in bit order. For example, with bits
			// 0 and 7 set the result is "Basic Latin, Greek And Coptic".
			if (os2.OnUnicodeRange(0))
				Append("Basic Latin");
			if (os2.OnUnicodeRange(1))
				Append("Latin-1 Supplement");
			if (os2.OnUnicodeRange(2))
				Append("Latin Extended-A");
			if (os2.OnUnicodeRange(3))
				Append("Latin Extended-B");
			if (os2.OnUnicodeRange(4))
				Append("IPA Extensions, Phonetic Extensions, Phonetic Extensions Supplement");
			if (os2.OnUnicodeRange(5))
				Append("Spacing Modifier Letters, Modifier Tone Letters");
			if (os2.OnUnicodeRange(6))
				Append("Combining Diacritical Marks, Combining Diacritical Marks Supplement");
			if (os2.OnUnicodeRange(7))
				Append("Greek And Coptic");
			if (os2.OnUnicodeRange(8))
				Append("Coptic");
			if (os2.OnUnicodeRange(9))
				Append("Cyrillic, Cyrillic Supplement, Cyrillic Extended-A, Cyrillic Extended-B");
			if (os2.OnUnicodeRange(10))
				Append("Armenian");
			if (os2.OnUnicodeRange(11))
				Append("Hebrew");
			if (os2.OnUnicodeRange(12))
				Append("Vai");
			if (os2.OnUnicodeRange(13))
				Append("Arabic, Arabic Supplement");
			if (os2.OnUnicodeRange(14))
				Append("NKo");
			if (os2.OnUnicodeRange(15))
				Append("Devanagari");
			if (os2.OnUnicodeRange(16))
				Append("Bengali");
			if (os2.OnUnicodeRange(17))
				Append("Gurmukhi");
			if (os2.OnUnicodeRange(18))
				Append("Gujarati");
			if (os2.OnUnicodeRange(19))
				Append("Oriya");
			if (os2.OnUnicodeRange(20))
				Append("Tamil");
			if (os2.OnUnicodeRange(21))
				Append("Telugu");
			if (os2.OnUnicodeRange(22))
				Append("Kannada");
			if (os2.OnUnicodeRange(23))
				Append("Malayalam");
			if (os2.OnUnicodeRange(24))
				Append("Thai");
			if (os2.OnUnicodeRange(25))
				Append("Lao");
			if (os2.OnUnicodeRange(26))
				Append("Georgian, Georgian Supplement");
			if (os2.OnUnicodeRange(27))
				Append("Balinese");
			if (os2.OnUnicodeRange(28))
				Append("Hangul Jamo");
			if (os2.OnUnicodeRange(29))
				Append("Latin Extended Additional, Latin Extended-C, Latin Extended-D");
			if (os2.OnUnicodeRange(30))
				Append("Greek Extended");
			if (os2.OnUnicodeRange(31))
				Append("General Punctuation, Supplemental Punctuation");
			if (os2.OnUnicodeRange(32))
				Append("Superscripts And Subscripts");
			if (os2.OnUnicodeRange(33))
				Append("Currency Symbols");
			if (os2.OnUnicodeRange(34))
				Append("Combining Diacritical Marks For Symbols");
			if (os2.OnUnicodeRange(35))
				Append("Letterlike Symbols");
			if (os2.OnUnicodeRange(36))
				Append("Number Forms");
			if (os2.OnUnicodeRange(37))
				Append("Arrows, Supplemental Arrows-A, Supplemental Arrows-B, Miscellaneous Symbols and Arrows");
			if (os2.OnUnicodeRange(38))
				Append("Mathematical Operators, Supplemental Mathematical Operators, Miscellaneous Mathematical Symbols-A, Miscellaneous Mathematical Symbols-B");
			if (os2.OnUnicodeRange(39))
				Append("Miscellaneous Technical");
			if (os2.OnUnicodeRange(40))
				Append("Control Pictures");
			if (os2.OnUnicodeRange(41))
				Append("Optical Character Recognition");
			if (os2.OnUnicodeRange(42))
				Append("Enclosed Alphanumerics");
			if (os2.OnUnicodeRange(43))
				Append("Box Drawing");
			if (os2.OnUnicodeRange(44))
				Append("Block Elements");
			if (os2.OnUnicodeRange(45))
				Append("Geometric Shapes");
			if (os2.OnUnicodeRange(46))
				Append("Miscellaneous Symbols");
			if (os2.OnUnicodeRange(47))
				Append("Dingbats");
			if (os2.OnUnicodeRange(48))
				Append("CJK Symbols And Punctuation");
			if (os2.OnUnicodeRange(49))
				Append("Hiragana");
			if (os2.OnUnicodeRange(50))
				Append("Katakana, Katakana Phonetic Extensions");
			if (os2.OnUnicodeRange(51))
				Append("Bopomofo, Bopomofo Extended");
			if (os2.OnUnicodeRange(52))
				Append("Hangul Compatibility Jamo");
			if (os2.OnUnicodeRange(53))
				Append("Phags-pa");
			if (os2.OnUnicodeRange(54))
				Append("Enclosed CJK Letters And Months");
			if (os2.OnUnicodeRange(55))
				Append("CJK Compatibility");
			if (os2.OnUnicodeRange(56))
				Append("Hangul Syllables");
			if (os2.OnUnicodeRange(57))
				Append("Non-Plane 0");
			if (os2.OnUnicodeRange(58))
				Append("Phoenician");
			if (os2.OnUnicodeRange(59))
				Append("CJK Unified Ideographs, CJK Radicals Supplement, Kangxi Radicals, Ideographic Description Characters, CJK Unified Ideographs Extension A, CJK Unified Ideographs Extension B, Kanbun");
			if (os2.OnUnicodeRange(60))
				Append("Private Use Area (plane 0)");
			if (os2.OnUnicodeRange(61))
				Append("CJK Strokes, CJK Compatibility Ideographs, CJK Compatibility Ideographs Supplement");
			if (os2.OnUnicodeRange(62))
				Append("Alphabetic Presentation Forms");
			if (os2.OnUnicodeRange(63))
				Append("Arabic Presentation Forms-A");
			if (os2.OnUnicodeRange(64))
				Append("Combining Half Marks");
			if (os2.OnUnicodeRange(65))
				Append("Vertical Forms, CJK Compatibility Forms");
			if (os2.OnUnicodeRange(66))
				Append("Small Form Variants");
			if (os2.OnUnicodeRange(67))
				Append("Arabic Presentation Forms-B");
			if (os2.OnUnicodeRange(68))
				Append("Halfwidth And Fullwidth Forms");
			if (os2.OnUnicodeRange(69))
				Append("Specials");
			if (os2.OnUnicodeRange(70))
				Append("Tibetan");
			if (os2.OnUnicodeRange(71))
				Append("Syriac");
			if (os2.OnUnicodeRange(72))
				Append("Thaana");
			if (os2.OnUnicodeRange(73))
				Append("Sinhala");
			if (os2.OnUnicodeRange(74))
				Append("Myanmar");
			if (os2.OnUnicodeRange(75))
				Append("Ethiopic, Ethiopic Supplement, Ethiopic Extended");
			if (os2.OnUnicodeRange(76))
				Append("Cherokee");
			if (os2.OnUnicodeRange(77))
				Append("Unified Canadian Aboriginal Syllabics");
			if (os2.OnUnicodeRange(78))
				Append("Ogham");
			if (os2.OnUnicodeRange(79))
				Append("Runic");
			if (os2.OnUnicodeRange(80))
				Append("Khmer, Khmer Symbols");
			if (os2.OnUnicodeRange(81))
				Append("Mongolian");
			if (os2.OnUnicodeRange(82))
				Append("Braille Patterns");
			if (os2.OnUnicodeRange(83))
				Append("Yi Syllables, Yi Radicals");
			if (os2.OnUnicodeRange(84))
				Append("Tagalog, Hanunoo, Buhid, Tagbanwa");
			if (os2.OnUnicodeRange(85))
				Append("Old Italic");
			if (os2.OnUnicodeRange(86))
				Append("Gothic");
			if (os2.OnUnicodeRange(87))
				Append("Deseret");
			if (os2.OnUnicodeRange(88))
				Append("Byzantine Musical Symbols, Musical Symbols, Ancient Greek Musical Notation");
			if (os2.OnUnicodeRange(89))
				Append("Mathematical Alphanumeric Symbols");
			if (os2.OnUnicodeRange(90))
				Append("Private Use (plane 15), Private Use (plane 16)");
			if (os2.OnUnicodeRange(91))
				Append("Variation Selectors, Variation Selectors Supplement");
			if (os2.OnUnicodeRange(92))
				Append("Tags");
			if (os2.OnUnicodeRange(93))
				Append("Limbu");
			if (os2.OnUnicodeRange(94))
				Append("Tai Le");
			if (os2.OnUnicodeRange(95))
				Append("New Tai Lue");
			if (os2.OnUnicodeRange(96))
				Append("Buginese");
			if (os2.OnUnicodeRange(97))
				Append("Glagolitic");
			if (os2.OnUnicodeRange(98))
				Append("Tifinagh");
			if (os2.OnUnicodeRange(99))
				Append("Yijing Hexagram Symbols");
			if (os2.OnUnicodeRange(100))
				Append("Syloti Nagri");
			if (os2.OnUnicodeRange(101))
				Append("Linear B Syllabary, Linear B Ideograms, Aegean Numbers");
			if (os2.OnUnicodeRange(102))
				Append("Ancient Greek Numbers");
			if (os2.OnUnicodeRange(103))
				Append("Ugaritic");
			if (os2.OnUnicodeRange(104))
				Append("Old Persian");
			if (os2.OnUnicodeRange(105))
				Append("Shavian");
			if (os2.OnUnicodeRange(106))
				Append("Osmanya");
			if (os2.OnUnicodeRange(107))
				Append("Cypriot Syllabary");
			if (os2.OnUnicodeRange(108))
				Append("Kharoshthi");
			if (os2.OnUnicodeRange(109))
				Append("Tai Xuan Jing Symbols");
			if (os2.OnUnicodeRange(110))
				Append("Cuneiform, Cuneiform Numbers and Punctuation");
			if (os2.OnUnicodeRange(111))
				Append("Counting Rod Numerals");
			if (os2.OnUnicodeRange(112))
				Append("Sundanese");
			if (os2.OnUnicodeRange(113))
				Append("Lepcha");
			if (os2.OnUnicodeRange(114))
				Append("Ol Chiki");
			if (os2.OnUnicodeRange(115))
				Append("Saurashtra");
			if (os2.OnUnicodeRange(116))
				Append("Kayah Li");
			if (os2.OnUnicodeRange(117))
				Append("Rejang");
			if (os2.OnUnicodeRange(118))
				Append("Cham");
			if (os2.OnUnicodeRange(119))
				Append("Ancient Symbols");
			if (os2.OnUnicodeRange(120))
				Append("Phaistos Disc");
			if (os2.OnUnicodeRange(121))
				Append("Carian, Lycian, Lydian");
			if (os2.OnUnicodeRange(122))
				Append("Domino Tiles, Mahjong Tiles");

			return sb.ToString();

			// A separator is added only between names, so a single range has no comma and no bits
			// set gives an empty string.
			void Append(string s)
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(s);
			}
		}
	}
}
