/*
 * Writes a linearized PDF in one pass with back-patching, and provides helpers for stream
 * positions and the object pool. A linearization dictionary with fixed-width placeholders goes
 * first. The catalog and first-page objects are buffered in memory so a gap for the first
 * cross-reference half can be reserved ahead of them. Spaces are then reserved for the primary
 * hint stream, followed by the remaining pages, the resources they share, other document-level
 * objects and embedded files. Finally every object is given a new number from a sorted order. Both
 * cross-reference halves and the hint stream are written into their gaps, and every placeholder,
 * object header and reference is overwritten in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
  public partial class EldeRaDocument
  {
    /// <summary>
    /// Adds to the set each resource of a page that the first page's resources do not also hold. It
    /// also adds the page's total resource count to the running counter, which later sizes the hint
    /// stream reservation.
    /// </summary>
    private void CollectObjects(PageResources current, PageResources first, HashSet<IPdfObject> set, ref int hintStreamItemSize)
    {
      // A page without resources contributes nothing to the set or the counter.
      if (current == null)
        return;
      // A page that shares the first page's resource object has nothing new, because the first
      // page already wrote all of it.
      if (current == first)
        return;

      // The counter includes resources the first page also uses, so it can exceed the number of
      // objects added to the set. Properties are counted here, unlike in the per-page counts
      // written to the hint stream.
      hintStreamItemSize += current.Fonts.Count + current.XObjects.Count + current.ExtGStates.Count + current.Shadings.Count + current.Patterns.Count + current.ColorSpaces.Count + current.Properties.Count;

      // Each category is filtered against the same category of the first page; the HashSet drops
      // resources used by several later pages, so each is written only once.
      foreach (Font obj in current.Fonts.Keys.Where(o => !first.Fonts.Contains(o)))
        set.Add(obj);

      foreach (PdfWrapperBase wrapperBase in current.XObjects.Keys.Where(o => !first.XObjects.Contains(o)))
        set.Add(wrapperBase);

      foreach (ColorValue colorValue in current.ExtGStates.Keys.Where(o => !first.ExtGStates.Contains(o)))
        set.Add(colorValue);

      foreach (PdfShading shading in current.Shadings.Keys.Where(o => !first.Shadings.Contains(o)))
        set.Add(shading);

      foreach (ExtGStateResource extGState in current.Patterns.Keys.Where(o => !first.Patterns.Contains(o)))
        set.Add(extGState);

      foreach (ColorSpace2 colorSpace in current.ColorSpaces.Keys.Where(o => !first.ColorSpaces.Contains(o)))
        set.Add(colorSpace);

      foreach (PdfDictWrapper pdfDictWrapper in current.Properties.Keys.Where(o => !first.Properties.Contains(o)))
        set.Add(pdfDictWrapper);
    }

    /// <summary>
    /// Builds the whole linearized file through the LinearizedStreamWriter. Steps must keep their
    /// order, because each offset, count and reserved gap is captured by a step and consumed by a
    /// later one.
    /// </summary>
    private void WriteLinearizedDocument()
    {
      PageCollection pages = Catalog.PageTree.Items;
      int pageCount = pages.Count;
      Page firstPage;
      PageEntry firstEntry;
      // Index 0 always holds the first page's entry; with zero pages the array is empty and both
      // first-page variables stay null.
      var entries = new PageEntry[pages.Count];

      if (pages.Count <= 0)
      {
        firstPage = null;
        firstEntry = null;
      }
      else
      {
        firstPage = pages[0];
        firstEntry = new PageEntry(firstPage);
        entries[0] = firstEntry;
        int ci = 1;
        for (int i = 1; i < pageCount; i++)
        {
          entries[ci++] = new PageEntry(pages[i]);
        }
      }

      var sharedSet = new HashSet<IPdfObject>();
      StreamPositionTracker outlinesTracker = null;
      StreamPositionTracker destinationsTracker = null;
      StreamPositionTracker infoTracker = null;
      StreamPositionTracker fieldsTracker = null;
      var collector = new ObjectCollector();
      var embeddedEntries = new List<EmbeddedFileEntry>();
      EmbeddedFileStreams = new List<EmbeddedFileStream>();

      DocumentCatalog.NamedDestinations dests = Catalog.Dests;
      // Every catalog part is prepared, and PrepareForSave runs, before the writer emits any
      // object.
      dests.PrepareForWrite();

      DocumentCatalog.NameDictionaryWrapper namesDict = Catalog.Names;
      namesDict.PrepareForWrite();

      DestinationTree destinations = namesDict.Destinations;
      destinations.PrepareTree();

      Catalog.AcroForm.PrepareForWrite();

      PageLabelTree pageLabels = Catalog.PageLabels;
      pageLabels.PrepareTree();

      OutlineTree outlines = Catalog.Outlines;
      outlines.PrepareForWrite();

      OutputIntentCollection outputIntents = Catalog.OutputIntents;
      foreach (OutputIntent oi in outputIntents)
        oi.PrepareForWrite();

      ViewerPreferences viewerPreferences = Catalog.ViewerPreferences;
      Catalog.PageTree.Update();
      Metadata metadata = Catalog.Metadata;
      PrepareForSave();

      PageMode pageMode = Catalog.PageMode;

      // The cast throws if the document's writer is not a LinearizedStreamWriter.
      var docStreamWriter = (LinearizedStreamWriter)streamWriter;

      // This id is written straight to the target stream, not the memory buffer, so the offset
      // rebasing loop below skips it.
      int linearizationObjId = CrossReferences.ReserveObjectId();
      docStreamWriter.BeginObj(linearizationObjId, "Linearization Parameter", false);
      docStreamWriter.BeginDict();
      docStreamWriter.AddDictEntryRaw(PdfName.Std.Linearized, "1.0");
      // Each placeholder is MaxLongDigits wide, and its mark is the position patched near the end.
      // L becomes the file length, H the hint stream position and length, and T the main xref
      // position.
      docStreamWriter.AddDictEntryPlaceHolder(PdfName.Std.L, PdfStreamWriterBase.MaxLongDigits, out long markL);
      docStreamWriter.BeginArrayEntry(PdfName.Std.H);
      docStreamWriter.WritePlaceHolder(PdfStreamWriterBase.MaxLongDigits, out long markH1);
      docStreamWriter.WritePlaceHolder(PdfStreamWriterBase.MaxLongDigits, out long markH2);
      docStreamWriter.EndArrayEntry();
      long markO, markE;
      // O and E exist only when there is a first page; -1 marks make the final patch step skip
      // them.
      if (firstPage != null)
      {
        docStreamWriter.AddDictEntryPlaceHolder(PdfName.Std.O, PdfStreamWriterBase.MaxLongDigits, out markO);
        docStreamWriter.AddDictEntryPlaceHolder(PdfName.Std.E, PdfStreamWriterBase.MaxLongDigits, out markE);
      }
      else
      {
        markO = -1L;
        markE = -1L;
      }

      docStreamWriter.AddDictEntry(PdfName.Std.N, pageCount);
      docStreamWriter.AddDictEntryPlaceHolder(PdfName.Std.T, PdfStreamWriterBase.MaxLongDigits, out long markT);
      docStreamWriter.EndDict();
      docStreamWriter.EndObj();

      // The first cross-reference half is later written here, into the space gap reserved below.
      long xrefStart = docStreamWriter.GetPosition();
      Stream theStream = docStreamWriter.Stream;

      int firstEncryptionObjID;
      int firstPageObjectCount, firstPageFirstId, firstPageLastId;
      HashSet<int> xrefNumberSet;
      int hintStreamObjId;
      long afterSaveToOrigTargetPos;

      // Writing into memory first lets the size of the first xref half be known before these
      // objects land in the file. Their recorded offsets are relative to this buffer until
      // rebased.
      var memStream = new MemoryStream();
      try
      {
        docStreamWriter.Stream = memStream;
        WriteIfOwned(outlines);
        WriteIfOwned(Catalog.AcroForm);
        WriteIfOwned(dests);
        WriteIfOwned(namesDict);
        WriteIfOwned(destinations);
        WriteIfOwned(Catalog.PageTree);
        WriteIfOwned(metadata);
        WriteIfOwned(Catalog.StructTreeRoot);
        WriteIfOwned(pageLabels);
        WriteIfOwned(Catalog.Threads);

        // Objects the collector accepts while the catalog is written end up in its collected list,
        // which is written near the end of the file after the name dictionary.
        docStreamWriter.ObjectFilter = collector.Accept;
        docStreamWriter.WriteObject(Catalog);
        docStreamWriter.ObjectFilter = null;

        foreach (OutputIntent oi in outputIntents)
          docStreamWriter.WriteObject(oi);
        docStreamWriter.WriteObject(viewerPreferences);

        docStreamWriter.ObjectFilter = collector.Accept;
        docStreamWriter.WriteObject(Catalog.AcroForm);
        docStreamWriter.ObjectFilter = null;

        docStreamWriter.WriteObject(Catalog.OpenAction);
        docStreamWriter.WriteObject(documentInfo);
        docStreamWriter.WriteObject(securityModule.EncryptHandler);

        // -1 when there is no encrypt handler or its id is empty; the null-conditional comparison
        // with false covers both cases.
        firstEncryptionObjID = securityModule.EncryptHandler?.ObjID.IsEmpty() != false ? -1 : securityModule.EncryptHandler.ObjID.ID;

        ContentObjectCollector finder = null;
        if (firstPage != null)
        {
          // WrittenCount is reset so the count taken after writing the page object covers that
          // page object alone.
          CrossReferences.WrittenCount = 0;
          long posBefore = docStreamWriter.GetPosition();
          // The finder collects the page's content streams and other objects, which are written
          // after the outlines step.
          finder = new ContentObjectCollector();
          docStreamWriter.ObjectFilter = finder.Accept;
          docStreamWriter.WriteObject(firstPage);
          docStreamWriter.ObjectFilter = null;
          firstEntry.objectNumber = CrossReferences.WrittenCount;
          firstEntry.streamLength = docStreamWriter.GetPosition() - posBefore;
        }

        if (outlines.Items.Count > 0)
        {
          // Outlines go right after the first page only when they are shown on opening or the mode
          // is unset. The complementary check further down writes them in the later section, so
          // they are written once.
          if (pageMode == PageMode.UseOutlines || pageMode == PageMode.Unset)
          {
            outlinesTracker = CreateXrefWriter(docStreamWriter, outlines);
          }
        }

        // Both counters are reset so the first-page object count and id range cover the content
        // streams and other objects written below.
        CrossReferences.WrittenCount = 0;
        CrossReferences.FirstWrittenId = 0;
        if (firstPage != null)
        {
          // Content streams are written before the page's other objects, so the page hint's
          // content offset and length span just those streams.
          docStreamWriter.ObjectFilter = IsNotFormField;
          long posBefore = docStreamWriter.GetPosition();
          if (finder.contentStreams.Count > 0)
          {
            long pageStreamsPos = docStreamWriter.GetPosition();
            int objID = finder.contentStreams[0].ObjID.ID;
            foreach (PageContentStream pageContentStream in finder.contentStreams)
              docStreamWriter.WriteObject(pageContentStream);
            firstEntry.length = docStreamWriter.GetPosition() - pageStreamsPos;
            // Offset is relative to the page object: a page object at 1000 with its first content
            // stream at 1350 gives 350.
            firstEntry.offset = CrossReferences.GetOffset(objID) - CrossReferences.GetObjectOffset(firstPage.ObjID);
          }
          else
          {
            firstEntry.offset = 0L;
            firstEntry.length = 0L;
          }

          foreach (IPdfObject o in finder.otherObjects)
            docStreamWriter.WriteObject(o);

          // The page entry's totals add the objects and bytes written since the reset to those of
          // the page object itself.
          firstEntry.objectNumber += CrossReferences.WrittenCount;
          firstEntry.streamLength += docStreamWriter.GetPosition() - posBefore;
          docStreamWriter.ObjectFilter = null;
        }

        firstPageObjectCount = CrossReferences.WrittenCount;
        firstPageFirstId = CrossReferences.FirstWrittenId;
        firstPageLastId = CrossReferences.LastWrittenId;

        // The priority ids plus the hint stream id make up the entries of the first
        // cross-reference half.
        xrefNumberSet = CrossReferences.GetPriorityIds();
        hintStreamObjId = CrossReferences.ReserveObjectId();
        xrefNumberSet.Add(hintStreamObjId);

        // Byte estimate of the first xref half with its trailer: fixed widths for the header and
        // trailer keys, with MaxLongDigits room for each number, plus 20 bytes per entry. Five
        // entries add 100.
        int firstXrefLen = 6;
        firstXrefLen += PdfStreamWriterBase.MaxLongDigits + 1 + PdfStreamWriterBase.MaxLongDigits + 2;
        firstXrefLen += xrefNumberSet.Count * 20;
        firstXrefLen += 9;
        firstXrefLen += 4;
        firstXrefLen += 6 + PdfStreamWriterBase.MaxLongDigits + 2;
        firstXrefLen += 6 + PdfStreamWriterBase.MaxLongDigits + 2;
        firstXrefLen += 6 + PdfStreamWriterBase.MaxLongDigits + 4 + 2;
        firstXrefLen += 6 + PdfStreamWriterBase.MaxLongDigits + 4 + 2;
        firstXrefLen += 9 + PdfStreamWriterBase.MaxLongDigits + 4 + 2;
        firstXrefLen += 77;
        firstXrefLen += 4;
        firstXrefLen += 11;
        firstXrefLen += PdfStreamWriterBase.MaxLongDigits + 2;
        firstXrefLen += 7;

        // The gap is written directly to the target, right after the linearization dictionary, and
        // ends with the newline bytes.
        CollectionUtil.WriteRepeated(theStream, (byte)' ', firstXrefLen - 2);
        theStream.Write(MaskConstants.NewLineBytes, 0, MaskConstants.NewLineBytes.Length);
        // Objects buffered in memory start here in the final file.
        long objectsStart = theStream.Position;

        // Rebasing turns buffer-relative offsets into file offsets. An object at 40 in the buffer
        // with objectsStart 900 moves to 940. Negative offsets mark unwritten objects and stay
        // untouched.
        for (int i = 1; i < CrossReferences.ObjectCount; i++)
        {
          if (i == linearizationObjId)
            continue;
          long objOffset = CrossReferences.GetOffset(i);
          if (objOffset >= 0)
            CrossReferences.SetOffset(i, objOffset + objectsStart);
          CrossReferences.SetStreamBase(i, objectsStart);
        }

        memStream.Seek(0, SeekOrigin.Begin);
        BitFlags.CopyTo(memStream, theStream, false);
        // The end of the first-page section becomes the E value.
        afterSaveToOrigTargetPos = theStream.Position;
      }
      finally
      {
        memStream?.Dispose();
      }

      // Resources of pages after the first, and the form's default resources, are gathered into
      // one set that is written once, in a shared section.
      int sharedItemCount = 0;
      PageResources firstResources = firstEntry?.resources;
      for (int i = 1; i < entries.Length; i++)
      {
        PageEntry entry = entries[i];
        CollectObjects(entry.resources, firstResources, sharedSet, ref sharedItemCount);
      }

      CollectObjects(Catalog.AcroForm.DefaultResources, firstResources, sharedSet, ref sharedItemCount);

      // Byte estimate of the hint stream. Each page takes five Int32 columns (160 bits), and each
      // resource reference takes an Int32 plus one byte (40 bits). With 3 pages and 10 references
      // the page part is 36 + (480 + 400) / 8 = 146.
      int primaryHintStreamSize = PdfStreamWriterBase.MaxLongDigits + 6 + 2;
      primaryHintStreamSize += 4;
      primaryHintStreamSize += (3 + PdfStreamWriterBase.MaxLongDigits + 2) * 5;
      primaryHintStreamSize += 4;
      primaryHintStreamSize += 7;
      primaryHintStreamSize += 11;
      primaryHintStreamSize += 8;
      primaryHintStreamSize += 36 + (pages.Count * 160 + sharedItemCount * 40) / 8;
      primaryHintStreamSize += 24 + (sharedItemCount + firstPageObjectCount) * 192 / 8;

      // Optional tables add room only when they will be written.
      if (outlines.Items.Count > 0)
        primaryHintStreamSize += 16;
      if (!dests.Empty)
        primaryHintStreamSize += 16;

      primaryHintStreamSize += 16;
      if (!Catalog.AcroForm.ObjID.IsEmpty())
        primaryHintStreamSize += GetEntrySize(0);

      // The hint stream object's xref offset is fixed now; its content is written into this space
      // gap after everything else.
      long primaryHintStreamPos = theStream.Position;
      CrossReferences.SetOffset(hintStreamObjId, primaryHintStreamPos);
      CollectionUtil.WriteRepeated(theStream, (byte)' ', primaryHintStreamSize - 2);
      theStream.Write(MaskConstants.NewLineBytes, 0, MaskConstants.NewLineBytes.Length);

      // From here on, objects go straight into the target file, so recorded offsets are already
      // absolute.
      docStreamWriter.Stream = theStream;

      var pageStreams = new PageStreamSet();
      // Shared resources are excluded from each page's collected objects so they appear only in
      // the shared section.
      pageStreams.excludedObjects = sharedSet;

      for (int i = 1; i < entries.Length; i++)
      {
        PageEntry entry = entries[i];
        // Each page's count and length are measured from the reset and position taken just before
        // its page object. Unlike the first page, the page object is included in the same count.
        CrossReferences.WrittenCount = 0;
        long posBeforeObj = docStreamWriter.GetPosition();
        pageStreams.ClearCollected();
        docStreamWriter.ObjectFilter = pageStreams.Accept;
        docStreamWriter.WriteObject(entry.page);
        // The page object is written under the collecting filter; its content streams and other
        // objects then go out under IsNotFormField.
        docStreamWriter.ObjectFilter = IsNotFormField;
        if (pageStreams.contentStreams.Count > 0)
        {
          long posBeforePageContentStreams = docStreamWriter.GetPosition();
          int objID = pageStreams.contentStreams[0].ObjID.ID;
          foreach (PageContentStream pageContentStream in pageStreams.contentStreams)
            docStreamWriter.WriteObject(pageContentStream);

          entry.length = docStreamWriter.GetPosition() - posBeforePageContentStreams;
          entry.offset = CrossReferences.GetOffset(objID) - CrossReferences.GetObjectOffset(entry.page.ObjID);
        }
        else
        {
          entry.offset = 0L;
          entry.length = 0L;
        }

        foreach (IPdfObject o in pageStreams.otherObjects)
          docStreamWriter.WriteObject(o);
        entry.objectNumber = CrossReferences.WrittenCount;
        entry.streamLength = docStreamWriter.GetPosition() - posBeforeObj;
      }

      docStreamWriter.ObjectFilter = null;
      CrossReferences.FirstWrittenId = 0;
      CrossReferences.WrittenCount = 0;
      // The shared section's position is stored in the shared object table after the hint stream
      // reservation is subtracted.
      long sharedSectionPos = docStreamWriter.GetPosition();
      foreach (IPdfObject o in sharedSet)
        docStreamWriter.WriteObject(o);
      // The first and last ids written here bound the shared object range in the hint stream's
      // shared table.
      int sharedFirstId = CrossReferences.FirstWrittenId;
      int sharedLastId = CrossReferences.LastWrittenId;
      int sharedObjectCount = CrossReferences.WrittenCount;

      docStreamWriter.WriteObject(Catalog.PageTree);

      // Complement of the first-page outline condition, so outlines are written in exactly one
      // place.
      if (outlines.Items.Count > 0 && pageMode != PageMode.UseOutlines && pageMode != PageMode.Unset)
        outlinesTracker = CreateXrefWriter(docStreamWriter, outlines);

      docStreamWriter.WriteObject(metadata);
      docStreamWriter.WriteObject(Catalog.StructTreeRoot);
      docStreamWriter.WriteObject(pageLabels);
      docStreamWriter.WriteObject(Catalog.Threads);

      // The tracker records where the field objects start and end for the form hint table.
      if (Catalog.AcroForm.Fields.Count > 0)
      {
        fieldsTracker = new StreamPositionTracker(docStreamWriter);
        foreach (Field field in Catalog.AcroForm.Fields)
        {
          docStreamWriter.WriteObject(field);
        }
        fieldsTracker.Capture(docStreamWriter);
      }

      docStreamWriter.WriteObject(dests);
      docStreamWriter.WriteObject(namesDict);
      foreach (IPdfObject o in collector.collected)
        docStreamWriter.WriteObject(o);

      // Destinations from the dictionary and from the name tree are written together inside one
      // tracked range.
      if (IPdfDictExt.Count(dests) > 0 || destinations.Entries.Count > 0)
      {
        destinationsTracker = new StreamPositionTracker(docStreamWriter);
        foreach (IDestination dest in dests.Dictionary.Values)
        {
          docStreamWriter.WriteObject((IPdfObject)dest);
        }

        foreach (IDestination dest in destinations.Entries.Values)
        {
          docStreamWriter.WriteObject((IPdfObject)dest);
        }

        destinationsTracker.Capture(docStreamWriter);
      }

      infoTracker = new StreamPositionTracker(docStreamWriter);
      docStreamWriter.WriteObject(documentInfo);
      infoTracker.Capture(docStreamWriter);

      long firstEmbedded = docStreamWriter.GetPosition();

      // The flag is set only while embedded file streams are written.
      docStreamWriter.WritingEmbeddedFiles = true;

      foreach (EmbeddedFileStream embeddedFileStream in EmbeddedFileStreams)
      {
        // For each file, the entry stores the first object id written in pageIndex, the byte
        // length in formCount and the object count in imageCount.
        CrossReferences.WrittenCount = 0;
        CrossReferences.FirstWrittenId = 0;
        long posBeforeFile = docStreamWriter.GetPosition();
        docStreamWriter.WriteObject(embeddedFileStream);
        var fileEntry = new EmbeddedFileEntry();
        fileEntry.pageIndex = CrossReferences.FirstWrittenId;
        fileEntry.formCount = (int) (docStreamWriter.GetPosition() - posBeforeFile);
        fileEntry.imageCount = CrossReferences.WrittenCount;
        embeddedEntries.Add(fileEntry);
      }

      docStreamWriter.WritingEmbeddedFiles = false;
      // The main cross-reference table is written at this position, after every object.
      long lastEmbedded = docStreamWriter.GetPosition();

      // Reorder

      int[] fileOrder = new int[CrossReferences.ObjectCount];
      // fileOrder starts as the identity and is sorted into the final order. xrefOrder is its
      // inverse: for fileOrder [0, 3, 1, 2], xrefOrder[3] is 1, so old object 3 becomes object 1.
      for (int i = 0; i < fileOrder.Length; i++)
        fileOrder[i] = i;
      Array.Sort(fileOrder, new ObjectOrderComparer(xrefNumberSet, CrossReferences));
      var xrefOrder = new int[fileOrder.Length];
      for (int i = 0; i < xrefOrder.Length; i++)
        xrefOrder[fileOrder[i]] = i;

      // Write first half of xref table
      docStreamWriter.Seek(xrefStart, SeekOrigin.Begin);
      // The first half starts at the linearization object's new number and lists the
      // xrefNumberSet.Count objects that follow it in the new order.
      int firstObjLinearized = xrefOrder[linearizationObjId];
      docStreamWriter.WriteCrossRefTableHeader(firstObjLinearized, xrefNumberSet.Count, false);
      for (int i = 0; i < xrefNumberSet.Count; i++)
      {
        int objNum = fileOrder[i + firstObjLinearized];
        docStreamWriter.WriteCrossRefTableItem(objNum);
      }

      // The first-half trailer receives lastEmbedded, the catalog id and the encryption id, if
      // any.
      docStreamWriter.WriteCrossRefTableTrailer(0, CrossReferences.ObjectCount, lastEmbedded, Catalog.ObjID.ID, firstEncryptionObjID, true, true, 0);

      // Write second half of xref table and trailer
      docStreamWriter.Seek(lastEmbedded, SeekOrigin.Begin);
      // The main xref covers the objects left out of the first half, numbered from 0; its position
      // is written into the T placeholder.
      docStreamWriter.WriteCrossRefTableHeader(0, CrossReferences.ObjectCount - xrefNumberSet.Count, true);
      long mainXrefPos = docStreamWriter.GetPosition() - 21;

      int xrefSecondHalfItemCount = CrossReferences.ObjectCount - xrefNumberSet.Count;
      for (int i = 1; i < xrefSecondHalfItemCount; i++)
      {
        int objNum = fileOrder[i];
        docStreamWriter.WriteCrossRefTableItem(objNum);
      }

      // The main trailer receives xrefStart, the first half's position.
      docStreamWriter.WriteCrossRefTableTrailer(xrefStart, CrossReferences.ObjectCount, -1, -1, -1, false, false, 0);

      long sharedTableOffset = -1L;
      long outlinesOffset = -1L;
      long destsOffset = -1L;
      long infoOffset = -1L;
      long fieldsOffset = -1L;
      long embeddedOffset = -1L;
      long primaryHintStreamLen;
      // The hint stream is assembled in memory so its dictionary can name the offsets of the
      // optional tables inside it.
      using (MemoryStream hintStreamBuf = new MemoryStream())
      {
        WriteInt32(hintStreamBuf, 0);
        // The page offset table header: the second value is the first page object's file offset,
        // followed by constant fields.
        WriteInt32(hintStreamBuf, firstPage == null ? 0 : (int) CrossReferences.GetObjectOffset(firstPage.ObjID));
        WriteInt16(hintStreamBuf, 32);
        WriteInt32(hintStreamBuf, 0);
        WriteInt16(hintStreamBuf, 32);
        WriteInt32(hintStreamBuf, 0);
        WriteInt16(hintStreamBuf, 32);
        WriteInt32(hintStreamBuf, 0);
        WriteInt16(hintStreamBuf, 32);
        WriteInt16(hintStreamBuf, 32);
        WriteInt16(hintStreamBuf, 32);
        WriteInt16(hintStreamBuf, 8);
        WriteInt16(hintStreamBuf, 8);

        // Each loop writes one per-page column across all pages: object counts, byte lengths and
        // shared reference counts. The content offsets and lengths come later.
        foreach (PageEntry entry in entries)
          WriteInt32(hintStreamBuf, entry.objectNumber);

        foreach (PageEntry entry in entries)
          WriteInt32(hintStreamBuf, (int) entry.streamLength);

        foreach (PageEntry entry in entries)
        {
          // The first page writes 0 shared references, because all its resources belong to its own
          // section.
          if (entry == firstEntry)
          {
            WriteInt32(hintStreamBuf, 0);
          }
          else
          {
            PageResources rs = entry.resources;
            if (rs != null)
            {
              WriteInt32(hintStreamBuf, rs.Fonts.Count + rs.XObjects.Count + rs.ExtGStates.Count + rs.Shadings.Count + rs.Patterns.Count + rs.ColorSpaces.Count);
            }
          }
        }

        // The old ids that start the shared and first-page ranges are translated to their new
        // numbers.
        int sharedFirstIndex = xrefOrder[sharedFirstId];
        int firstPageFirstIndex = xrefOrder[firstPageFirstId];

        for (int i = 1; i < entries.Length; i++)
        {
          PageResources rs = entries[i].resources;
          if (rs == null)
            continue;

          foreach (Font font in rs.Fonts.Keys)
          {
            // The shared object table lists first-page objects first and the shared section after
            // them. A first-page resource is indexed from the first page's start. Any other
            // resource gets its distance from the shared start plus firstPageObjectCount: new
            // number 43, shared start 40 and 6 first-page objects give 9.
            if (firstResources.Fonts.Contains(font))
              WriteInt32(hintStreamBuf, xrefOrder[font.ObjID.ID] - firstPageFirstIndex);
            else
              WriteInt32(hintStreamBuf, xrefOrder[font.ObjID.ID] - sharedFirstIndex + firstPageObjectCount);
          }

          foreach (PdfWrapperBase xObject in rs.XObjects.Keys)
          {
            if (firstResources.XObjects.Contains(xObject))
              WriteInt32(hintStreamBuf, xrefOrder[xObject.ObjID.ID] - firstPageFirstIndex);
            else
              WriteInt32(hintStreamBuf, xrefOrder[xObject.ObjID.ID] - sharedFirstIndex + firstPageObjectCount);
          }

          foreach (ColorValue gs in rs.ExtGStates.Keys)
          {
            if (firstResources.ExtGStates.Contains(gs))
              WriteInt32(hintStreamBuf, xrefOrder[gs.ObjID.ID] - firstPageFirstIndex);
            else
              WriteInt32(hintStreamBuf, xrefOrder[gs.ObjID.ID] - sharedFirstIndex + firstPageObjectCount);
          }

          foreach (PdfShading sh in rs.Shadings.Keys)
          {
            if (firstResources.Shadings.Contains(sh))
              WriteInt32(hintStreamBuf, xrefOrder[sh.ObjID.ID] - firstPageFirstIndex);
            else
              WriteInt32(hintStreamBuf, xrefOrder[sh.ObjID.ID] - sharedFirstIndex + firstPageObjectCount);
          }

          foreach (ExtGStateResource pattern in rs.Patterns.Keys)
          {
            if (firstResources.Patterns.Contains(pattern))
              WriteInt32(hintStreamBuf, xrefOrder[pattern.ObjID.ID] - firstPageFirstIndex);
            else
              WriteInt32(hintStreamBuf, xrefOrder[pattern.ObjID.ID] - sharedFirstIndex + firstPageObjectCount);
          }
        }

        for (int i = 1; i < entries.Length; i++)
        {
          PageResources rs = entries[i].resources;
          if (rs != null)
          {
            int count = rs.Fonts.Count + rs.XObjects.Count + rs.ExtGStates.Count + rs.Shadings.Count + rs.Patterns.Count + rs.ColorSpaces.Count;
            // One zero byte is written per resource reference counted for the page.
            for (int j = 0; j < count; j++)
            {
              hintStreamBuf.WriteByte(0);
            }
          }
        }

        foreach (PageEntry entry in entries)
          WriteInt32(hintStreamBuf, (int) entry.offset);

        foreach (PageEntry entry in entries)
          WriteInt32(hintStreamBuf, (int) entry.length);

        int firstPageLastIndex = xrefOrder[firstPageLastId];
        // The table's position inside the hint stream becomes the S entry.
        sharedTableOffset = hintStreamBuf.Position;
        WriteInt32(hintStreamBuf, sharedFirstIndex);
        // The shared section's file position, minus the hint stream reservation.
        WriteInt32(hintStreamBuf, (int) sharedSectionPos - primaryHintStreamSize);
        WriteInt32(hintStreamBuf, firstPageObjectCount);
        WriteInt32(hintStreamBuf, firstPageObjectCount + sharedObjectCount);
        WriteInt16(hintStreamBuf, 0);
        WriteInt32(hintStreamBuf, 0);
        WriteInt16(hintStreamBuf, 31);
        // Each length is the gap to the next object in new-number order, doubled: offsets 2000 and
        // 2150 store 300.
        for (int i = firstPageFirstIndex; i <= firstPageLastIndex; i++)
        {
          long val = CrossReferences.GetOffset(fileOrder[i + 1]) - CrossReferences.GetOffset(fileOrder[i]);
          WriteInt32(hintStreamBuf, (int) (val << 1));
        }

        if (sharedObjectCount > 0)
        {
          int sharedLastIndex = xrefOrder[sharedLastId];
          for (int i = sharedFirstIndex; i <= sharedLastIndex; i++)
          {
            long val = CrossReferences.GetOffset(fileOrder[i + 1]) - CrossReferences.GetOffset(fileOrder[i]);
            WriteInt32(hintStreamBuf, (int) (val << 1));
          }
        }

        // Each optional table records its position in the buffer for the matching dictionary key.
        if (outlinesTracker != null)
        {
          outlinesOffset = hintStreamBuf.Position;
          WriteXrefEntry(outlinesTracker, hintStreamBuf, xrefOrder, primaryHintStreamSize);
        }

        if (destinationsTracker != null)
        {
          destsOffset = hintStreamBuf.Position;
          WriteXrefEntry(destinationsTracker, hintStreamBuf, xrefOrder, primaryHintStreamSize);
        }

        if (infoTracker != null)
        {
          infoOffset = hintStreamBuf.Position;
          WriteXrefEntry(infoTracker, hintStreamBuf, xrefOrder, primaryHintStreamSize);
        }

        if (fieldsTracker != null)
        {
          fieldsOffset = hintStreamBuf.Position;
          // The form table stores the new number of the first field object and its position minus
          // the reservation. The end index and byte count are taken from the tracker.
          WriteInt32(hintStreamBuf, xrefOrder[fieldsTracker.startIndex]);
          WriteInt32(hintStreamBuf, (int) fieldsTracker.startPosition - primaryHintStreamSize);
          WriteInt32(hintStreamBuf, fieldsTracker.endIndex);
          WriteInt32(hintStreamBuf, (int) fieldsTracker.byteCount);
          WriteInt32(hintStreamBuf, 0);
          WriteInt16(hintStreamBuf, 0);
        }

        if (embeddedEntries.Count > 0)
        {
          embeddedOffset = hintStreamBuf.Position;
          // The embedded file table stores the first file's new number and the position before the
          // files. A count follows, then for each file its new number, object count as a byte, and
          // byte length.
          WriteInt32(hintStreamBuf, xrefOrder[embeddedEntries[0].pageIndex]);
          WriteInt32(hintStreamBuf, (int) firstEmbedded);
          WriteInt32(hintStreamBuf, embeddedEntries.Count);
          WriteInt16(hintStreamBuf, 32);
          WriteInt16(hintStreamBuf, 8);
          WriteInt16(hintStreamBuf, 32);
          WriteInt16(hintStreamBuf, 0);
          foreach (EmbeddedFileEntry fileEntry in embeddedEntries)
            WriteInt32(hintStreamBuf, xrefOrder[fileEntry.pageIndex]);
          foreach (EmbeddedFileEntry fileEntry in embeddedEntries)
            hintStreamBuf.WriteByte((byte) fileEntry.imageCount);
          foreach (EmbeddedFileEntry fileEntry in embeddedEntries)
            WriteInt32(hintStreamBuf, fileEntry.formCount);
        }

        hintStreamBuf.Seek(0, SeekOrigin.Begin);

        // The hint stream object is written into the space gap reserved at primaryHintStreamPos.
        docStreamWriter.Seek(primaryHintStreamPos, SeekOrigin.Begin);
        docStreamWriter.BeginObj(hintStreamObjId, "Primary Hint Stream", false);
        docStreamWriter.BeginDict();
        // Positions are buffer offsets, and the page table header always comes first, so a written
        // table always has a positive offset.
        if (sharedTableOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.S, sharedTableOffset);
        if (outlinesOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.O, outlinesOffset);
        if (destsOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.E, destsOffset);
        if (fieldsOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.V, fieldsOffset);
        if (infoOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.I, infoOffset);
        if (embeddedOffset > 0)
          docStreamWriter.AddDictEntry(PdfName.Std.B, embeddedOffset);
        docStreamWriter.EndStream(hintStreamBuf, null, null, true, EncryptionStreamType.Default, false);
        docStreamWriter.EndObj();
        primaryHintStreamLen = docStreamWriter.GetPosition() - primaryHintStreamPos;
      }

      // The file end gives L. The remaining marks receive the hint position and length, the first
      // page's new number, the end of the first-page section and the main xref position.
      docStreamWriter.Seek(0, SeekOrigin.End);
      long finalLen = docStreamWriter.GetPosition();
      docStreamWriter.Seek(markL, SeekOrigin.Begin);
      docStreamWriter.Write(finalLen.ToString());
      docStreamWriter.Seek(markH1, SeekOrigin.Begin);
      docStreamWriter.Write(primaryHintStreamPos.ToString());
      docStreamWriter.Seek(markH2, SeekOrigin.Begin);
      docStreamWriter.Write(primaryHintStreamLen.ToString());
      if (markO > 0)
      {
        docStreamWriter.Seek(markO, SeekOrigin.Begin);
        docStreamWriter.Write(xrefOrder[firstPage.ObjID.ID].ToString());
      }

      if (markE > 0)
      {
        docStreamWriter.Seek(markE, SeekOrigin.Begin);
        docStreamWriter.Write(afterSaveToOrigTargetPos.ToString());
      }

      docStreamWriter.Seek(markT, SeekOrigin.Begin);
      docStreamWriter.Write(mainXrefPos.ToString());
      // Every written object header and every reference placeholder is overwritten with the
      // object's new number, within the placeholder's fixed width. Old object 7 mapped to 2 gets
      // "2 0 obj".
      for (int i = 1; i < CrossReferences.ObjectCount; i++)
      {
        int newNumber = xrefOrder[i];
        XRefTable.XRefEntry objItem = CrossReferences.GetEntry(i);
        if (objItem.ObjectPosition > 0)
        {
          docStreamWriter.Seek(objItem.ObjectPosition, SeekOrigin.Begin);
          docStreamWriter.Write(string.Format("{0} 0 obj\r\n", newNumber), PdfDocStreamWriter.ObjHeaderPlaceholder.Length);
        }
        if (objItem.ReferencePositions != null)
        {
          string str = string.Format("{0} 0 R", newNumber);
          for (int j = 0; j < objItem.ReferencePositions.Count; j++)
          {
            docStreamWriter.Seek(objItem.ReferencePositions[j], SeekOrigin.Begin);
            docStreamWriter.Write(str, PdfDocStreamWriter.ObjRefPlaceholder.Length);
          }
        }
      }

      // The writer is left at the end of the file, and the embedded stream list is released.
      docStreamWriter.Seek(finalLen, SeekOrigin.Begin);
      EmbeddedFileStreams = null;
    }

    public bool Linearized => IsLinearizedSave;

    /// <summary>
    /// The incremental position is returned only while the writer targets the incremental source
    /// stream; otherwise -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal long GetStreamPosition()
    {
      if (streamWriter != null && incrementalState.SourceStream == streamWriter.Stream)
        return incrementalState.StreamPosition;
      return -1;
    }

    /// <summary>
    /// -1 is ignored, so a value from GetStreamPosition can be passed back without changing state.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetStreamPosition(long position)
    {
      if (position != -1)
        incrementalState.StreamPosition = position;
    }

    /// <summary>
    /// Returns null when the pool has no IndirectObjectRef for the id; otherwise it returns the
    /// resolved object.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal IPdfObject GetObjectById(PdfObjID id) => (objectPool.Find(id) as IndirectObjectRef)?.Resolve();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal IPdfObject GetObjectByIndex(int index) => (objectPool.FindByIndex(index) as IndirectObjectRef)?.Resolve();

    /// <summary>
    /// Only indirect objects with a non-empty id are registered; the target is stored under the
    /// source's id.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetIndirectObject(IPdfObject source, IPdfObject target)
    {
      if (source.Indirect && !source.ObjID.IsEmpty())
        RegisterObject(source.ObjID, target);
    }

    /// <summary>
    /// If the object's id was not generated, it takes the given id. If the pool already holds a
    /// reference, that reference's value becomes the object, and a reference with a Source
    /// overrides the id with the source's id.
    /// </summary>
    internal void RegisterObject(PdfObjID id, IPdfObject obj)
    {
      if (!obj.ObjIDGenerated)
        obj.ObjID = id;
      if (objectPool.Find(id) is IndirectObjectRef objItem)
      {
        objItem.Value = obj;
        if (objItem.Source != null)
          obj.ObjID = objItem.Source.ObjID;
      }
    }

    /// <summary>
    /// Unlike GetObjectById, this returns the stored Value without resolving it.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal IPdfObject GetRegisteredObject(PdfObjID id) => (objectPool.Find(id) as IndirectObjectRef)?.Value;
  }
}
