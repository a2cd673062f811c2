/*
 * Supplies the workbook-specific parts of a BiffWriterBase writer. WriteWorkbook writes nine
 * numbered entries, each a header followed by its value, ending with the sheet names and heading
 * pairs taken from WorkbookModel. WriteRecord regenerates ordinals 12 and 13 from the current
 * sheets, and CreateRecord gives each record its flags and a fixed 16-byte tag.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using C1.Excel;

class XlsBookWriter : BiffWriterBase
{
	#region Constructors

	public XlsBookWriter(C1XLBook book) : base(book) { }

	#endregion

	#region Overrides

	/// <summary>
	/// Entries go out in ordinal order 0 to 8. The sheet count written with the names is also the
	/// value written in the heading pairs, so the two stay in step.
	/// </summary>
	protected override void WriteWorkbook(BiffRecord crossDocStream, BinaryWriter streamWriter)
	{
		// Code page
		this.WriteEntryHeader(crossDocStream, streamWriter, 0, 1);
		// The code page comes from the default encoding of the machine that runs the save.
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_SHORT, (short)System.Text.Encoding.Default.CodePage);

		// Author
		this.WriteEntryHeader(crossDocStream, streamWriter, 1, 15);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_STRING, new StringBuilder(WorkbookModel.Author));

		this.WriteEntryHeader(crossDocStream, streamWriter, 2, 23);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_INT, 657985);

		this.WriteEntryHeader(crossDocStream, streamWriter, 3, 1);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_BOOLEAN, false);

		this.WriteEntryHeader(crossDocStream, streamWriter, 4, 16);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_BOOLEAN, false);

		this.WriteEntryHeader(crossDocStream, streamWriter, 5, 19);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_BOOLEAN, false);

		this.WriteEntryHeader(crossDocStream, streamWriter, 6, 22);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_BOOLEAN, false);

		// Sheet names
		this.WriteEntryHeader(crossDocStream, streamWriter, 7, 13);
		streamWriter.Write(0x101E);
		int sheetCount = WorkbookModel.Sheets.Count;
		streamWriter.Write(sheetCount);
		// Each name gets an explicit null terminator before it is written.
		for (int i = 0; i < sheetCount; i++)
			this.WriteString(streamWriter, new StringBuilder(WorkbookModel.Sheets[i].Name + "\0"));

		// Heading pairs
		this.WriteEntryHeader(crossDocStream, streamWriter, 8, 12);
		streamWriter.Write(0x100C);
		streamWriter.Write(2);
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_STRING, new StringBuilder("Sheets"));
		this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_INT, sheetCount);
	}

	/// <summary>
	/// Returns true for the two ordinals it rewrites and false for every other ordinal.
	/// </summary>
	protected override bool WriteRecord(BiffRecord crossDocStream, BinaryWriter streamWriter, int changedStreamOrdinal, int encodedStreamOrdinal, object encodedStreamBody)
	{
		switch (changedStreamOrdinal)
		{
			case 12: // Heading pairs
				this.WriteEntryHeader(crossDocStream, streamWriter, encodedStreamOrdinal, changedStreamOrdinal);
				streamWriter.Write(0x100C);
				ArrayList arrayList = encodedStreamBody as ArrayList;
				streamWriter.Write(arrayList.Count);
				for (int i = 0; i < arrayList.Count; i++)
				{
					// Item 1 is always replaced by the current sheet count. The other items are
					// written with the tag GetStreamTag chooses for each of them.
					if (i == 1)
						this.WriteProperty(streamWriter, BiffRecordIds.PROPERTY_INT, WorkbookModel.Sheets.Count);
					else
						this.WriteProperty(streamWriter, this.GetStreamTag(arrayList[i]), arrayList[i]);
				}

				return true;

			case 13: // Sheet names
				this.WriteEntryHeader(crossDocStream, streamWriter, encodedStreamOrdinal, changedStreamOrdinal);
				streamWriter.Write(0x101E);
				int sheetCount = WorkbookModel.Sheets.Count;
				streamWriter.Write(sheetCount);
				// Rebuilt from the model, so renamed, added or removed sheets appear.
				for (int i = 0; i < sheetCount; i++)
					this.WriteString(streamWriter, new StringBuilder(WorkbookModel.Sheets[i].Name + "\0"));
				return true;
		}

		return false;
	}

	protected override BiffRecord CreateRecord(int streamOrdinal)
	{
		BiffRecord commonStreamData = new BiffRecord(this);

		// Only ordinal 0 gets flags 9.
		if (streamOrdinal == 0)
			commonStreamData.SpreadContainerFlags = 9;

		// Every record gets the same 16-byte tag.
		commonStreamData.AttributesOrArrayItemTag = new byte[] { 0x02, 0xD5, 0xCD, 0xD5, 0x9C, 0x2E, 0x1B, 0x10, 0x93, 0x97, 0x08, 0x00, 0x2B, 0x2C, 0xF9, 0xAE };

		return commonStreamData;
	}

	#endregion
}
