/*
 * Reads and writes OLE2 compound documents: files made of 512-byte blocks that follow a 512-byte
 * header. Opening checks the header and assembles the block allocation table (BAT) from the blocks
 * named in the header and in extended (XBAT) blocks. It then follows BAT chains to load the
 * small-block table (SBAT) and the directory, whose 128-byte records become DirectoryEntry
 * objects. DirectoryEntries numbers those entries (Sid) by walking their child and sibling links.
 * Entry data is read lazily from the outer stream, which stays open until Close. Saving assigns
 * fresh block positions, rebuilds both tables, writes header, data and tables in layout order,
 * then switches the object over to the written stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// OLE2 structured storage (compound document) file.
/// </summary>
internal class CompoundFile : IDisposable
{
	/// <summary>
	/// Size of a big block. Block n starts at byte 512 * (1 + n) because the header fills the first
	/// 512 bytes, so block 0 is at 512 and block 3 at 2048.
	/// </summary>
	private const int BlockSize = 512;
	/// <summary>
	/// Small blocks are 64-byte slices of one container stream that the root entry owns; streams
	/// under 4096 bytes are stored there.
	/// </summary>
	private const int SmallBlockSize = 64;
	/// <summary>
	/// Directory records are 128 bytes, so one big block holds four.
	/// </summary>
	private const int EntrySize = 128;
	private const int ChainGrowth = 20;
	private const int NumBatOffset = 44;
	private const int SbStartOffset = 60;
	private const int DirectoryStartOffset = 48;
	private const int XbatStartOffset = 68;
	private const int NumXbatOffset = 72;
	/// <summary>
	/// The header lists BAT block numbers from offset 76; at 4 bytes each, 109 slots reach the end
	/// of the header (76 + 109 * 4 = 512).
	/// </summary>
	private const int BatArrayOffset = 76;
	internal const string RootEntryName = "Root Entry";

	#region Fields
	/// <summary>
	/// True when the caller owns _outerStream, in which case Close leaves it open; SaveFile also
	/// sets it when it switches over to its target stream.
	/// </summary>
	private bool _outerStreamIsExternal;
	/// <summary>
	/// Kept open after opening because DataStream reads entry data from it on first use.
	/// </summary>
	private Stream _outerStream;
	private int _batBlockCount;
	private int _xbatTableBlockCount;
	private int _xbdStart;
	private int _sbStart;
	private int _directoryStart;
	private int _batStart;
	/// <summary>
	/// The whole BAT as raw bytes: one little-endian Int32 per big block, holding the next block of
	/// its chain, with -2 at a chain's end. After a save, free slots hold -1 and BAT/XBAT blocks
	/// hold -3.
	/// </summary>
	private byte[] _batTable;
	private byte[] _sbatTable;
	private DirectoryEntries _entries;

	private static readonly byte[] _signatureBytes =
		{
			(byte)0xd0, (byte)0xcf, (byte)0x11, (byte)0xe0,
			(byte)0xa1, (byte)0xb1, (byte)0x1a, (byte)0xe1
		};
	#endregion

	#region Constructor and destructor

	/// <summary>
	/// Create empty generic OLE2 Structured Storage File.
	/// </summary>
	public CompoundFile()
	{
		_entries = new DirectoryEntries(this);
		// -2 marks a start field that names no chain; ReadSectorChain returns nothing for it, and
		// the header writes it as is.
		_xbdStart = _batStart = _sbStart = _directoryStart = -2;
	}

	/// <summary>
	/// The caller keeps ownership. The flag is set before OpenFile so that Close never closes this
	/// stream. Parsing happens at once and throws FormatException on a bad or truncated file.
	/// </summary>
	public CompoundFile(Stream file)
		: this()
	{
		_outerStreamIsExternal = true;
		OpenFile(file);
	}

	/// <summary>
	/// Opens the file read-only; the external flag stays false, so this object closes the file in
	/// Close.
	/// </summary>
	public CompoundFile(string fileName)
		: this()
	{
		OpenFile(fileName);
	}

	void IDisposable.Dispose()
	{
		Close();
	}
	#endregion

	public DirectoryEntries Entries { get { return _entries; } }

	#region Public methods

	public virtual void Initialize()
	{
	}

	/// <summary>
	/// The new entry keeps Sid -1 until BuildTree or Refresh runs, because Add does not renumber
	/// outside BuildTree.
	/// </summary>
	public DirectoryEntry CreateEntry(string name, EntryType stgType)
	{
		DirectoryEntry entry = new DirectoryEntry(this, name, stgType);
		_entries.Add(entry);
		return entry;
	}

	public virtual void SaveToStream(Stream file)
	{
		this.SaveFile(file);
	}

	public virtual void SaveToFile(string fileName)
	{
		this.SaveFile(fileName);
	}

	/// <summary>
	/// Closes only a stream this object owns. Afterwards DataStream returns null for every entry
	/// that has not cached its data yet.
	/// </summary>
	public virtual void Close()
	{
		if (_outerStream != null && !_outerStreamIsExternal)
			_outerStream.Close();

		_outerStream = null;
	}

	/// <summary>
	/// Ceiling division: 1025 bytes in 512-byte sectors gives 1 + 1024 / 512 = 3, and a size of
	/// zero gives 0.
	/// </summary>
	public static int GetSectorCount(long size, int sectorSize)
	{
		if (size != 0)
			return (int)(1 + (size - 1) / sectorSize);
		return 0;
	}
	#endregion

	#region Private methods
	private void OpenFile(string fileName)
	{
		// FileShare.ReadWrite lets other handles keep the file open for writing while it is read
		// here.
		FileStream tmpOuterStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		OpenFile(tmpOuterStream);
	}

	private void OpenFile(Stream file)
	{
		// Any previous stream is closed, whether or not it was external.
		if (_outerStream != null)
		{
			// close any open storage
			_outerStream.Close();
		}
		_outerStream = file;

		// A non-seekable stream is read from wherever it currently stands.
		if (_outerStream.CanSeek)
			_outerStream.Seek(0, SeekOrigin.Begin);

		byte[] headerBlock = new byte[BlockSize];
		Demand(_outerStream.Read(headerBlock, 0, BlockSize) == BlockSize);

		// check the required signature
		for (int i = 0; i < _signatureBytes.Length; i++)
			Demand(headerBlock[i] == _signatureBytes[i]);

		// Write position in _batTable; BAT blocks are appended in the order the header and the
		// XBAT blocks list them.
		int batOffset = 0;
		using (MemoryStream headerMS = new MemoryStream(headerBlock))
		using (BinaryReader headerReader = new BinaryReader(headerMS))
		{
			headerMS.Position = NumBatOffset;
			_batBlockCount = headerReader.ReadInt32();

			headerMS.Position = NumXbatOffset;
			_xbatTableBlockCount = headerReader.ReadInt32();

			headerMS.Position = XbatStartOffset;
			_xbdStart = headerReader.ReadInt32();

			headerMS.Position = SbStartOffset;
			_sbStart = headerReader.ReadInt32();

			headerMS.Position = DirectoryStartOffset;
			_directoryStart = headerReader.ReadInt32();

			headerMS.Position = BatArrayOffset;
			_batStart = headerReader.ReadInt32();

			// Caps the count so that _batBlockCount * BlockSize below cannot overflow an int; the
			// limit is 4194303.
			Demand(_batBlockCount >= 0 && _batBlockCount <= int.MaxValue / BlockSize);
			Demand(_xbatTableBlockCount >= 0);
			// Length checks need a seekable stream; a count larger than the number of blocks in
			// the file is rejected.
			if (_outerStream.CanSeek)
			{
				Demand(_batBlockCount <= _outerStream.Length / BlockSize);
				Demand(_xbatTableBlockCount <= _outerStream.Length / BlockSize);
			}

			// the first BAT blocks are listed in the header
			_batTable = new byte[_batBlockCount * BlockSize];
			// The header has room for at most 109 BAT block numbers; any more come from XBAT
			// blocks.
			int blocksInHeader = Math.Min(_batBlockCount, 109);
			int block;
			for (int i = 0; i < blocksInHeader; i++)
			{
				headerMS.Position = BatArrayOffset + i * 4;
				block = headerReader.ReadInt32();
				Demand(block >= 0);
				_outerStream.Position = BlockSize * (1 + block);
				Demand(_outerStream.Read(_batTable, batOffset, BlockSize) == BlockSize);
				batOffset += BlockSize;
			}

			// the rest are listed in the extended BAT blocks
			block = _xbdStart;
			// Each XBAT block holds up to 127 BAT block numbers at offsets 0 to 504, then the
			// number of the next XBAT block at 508; a negative entry ends that block's list. The
			// header buffer and its reader are reused because the header fields are already read.
			for (int i = 0; i < _xbatTableBlockCount; i++)
			{
				Demand(block >= 0);
				_outerStream.Position = BlockSize * (1 + block);
				Demand(_outerStream.Read(headerBlock, 0, BlockSize) == BlockSize);
				for (int k = 0; k < 127; k++)
				{
					headerMS.Position = k * 4;
					int nextPointer = headerReader.ReadInt32();
					if (nextPointer < 0)
					{
						break;
					}
					// Rejects XBAT lists that name more BAT blocks than the header count made room
					// for.
					Demand(batOffset + BlockSize <= _batTable.Length);
					_outerStream.Position = BlockSize * (1 + nextPointer);
					Demand(_outerStream.Read(_batTable, batOffset, BlockSize) == BlockSize);
					batOffset += BlockSize;
				}

				// Go to next extended BAT block.
				headerMS.Position = 508;
				block = headerReader.ReadInt32();
			}
		}

		int[] sbatChain;
		int[] directoryChain;
		byte[] directoryData;
		// The SBAT chain is loaded whole into _sbatTable; the directory bytes are split into
		// records below.
		ReadSectorChain(_sbStart, out sbatChain, out _sbatTable);
		ReadSectorChain(_directoryStart, out directoryChain, out directoryData);

		// Record i sits at byte i * 128, so list position i is the id that other records' child
		// and sibling fields refer to.
		int entryCount = directoryData.Length / EntrySize;
		for (int i = 0; i < entryCount; i++)
		{
			DirectoryEntry entry = new DirectoryEntry(this, directoryData, i * EntrySize);
			_entries.Add(entry);
		}
		_entries.Refresh();
	}

	//
	// follows a chain in the BAT and reads all its blocks
	//
	private void ReadSectorChain(int startBlock, out int[] chain, out byte[] data)
	{
		// Follows a BAT chain from startBlock and returns the block numbers and the concatenated
		// block bytes; a start of -2 yields null for both. Example chain 5, 6, end: the array
		// becomes [5, 6, -2], the loop exits with count 3, and the decrement leaves 2 blocks to
		// read.
		chain = null;
		data = null;
		if (startBlock == -2)
			return;
		Demand(startBlock >= 0);

		using (MemoryStream batMS = new MemoryStream(_batTable))
		using (BinaryReader batReader = new BinaryReader(batMS))
		{
			chain = new int[ChainGrowth];
			chain[0] = startBlock;
			int count = 1;
			for (; chain[count - 1] != -2; count++)
			{
				// A chain cannot be longer than the BAT has entries, so a looping chain ends in
				// FormatException.
				Demand(count <= _batTable.Length / 4);
				// Grows the array at every multiple of 20; at count 20 it becomes 40 long.
				if (count % ChainGrowth == 0)
				{
					int[] larger = new int[(1 + count / ChainGrowth) * ChainGrowth];
					Array.Copy(chain, 0, larger, 0, chain.Length);
					chain = larger;
				}
				batMS.Position = chain[count - 1] * 4;
				if (batMS.Position > batMS.Length + 4)
				{
					break;
				}
				chain[count] = batReader.ReadInt32();
				if (chain[count] != -2)
				{
					// Each next block must be positive and no larger than the BAT's byte length
					// minus 4.
					Demand(chain[count] > 0);
					Demand(chain[count] <= _batBlockCount * BlockSize - 4);
				}
			}

			// Drops the -2 terminator so that count is the number of real blocks.
			count--;
			if (count != 0)
			{
				data = new byte[BlockSize * count];
				int offset = 0;
				for (int i = 0; i < count; i++)
				{
					_outerStream.Position = BlockSize * (1 + chain[i]);
					Demand(_outerStream.Read(data, offset, BlockSize) == BlockSize);
					offset += BlockSize;
				}
			}
		}
	}

	//
	// gets a stream's data by following the block
	// chain in the correct order
	//
	private byte[] GetAllStreamBytesCorrectOrder(int startingIndex)
	{
		// Follows a BAT chain from startingIndex and returns its blocks concatenated; a start of
		// -2 returns an empty array. The small-block container is fetched this way. The Demand
		// caps the number of blocks at the BAT entry count, so a looping chain fails.
		int offset = 0;
		byte[] blockList = new byte[0];
		for (; startingIndex != -2; startingIndex = GetValueFromBAT(startingIndex))
		{
			Demand(startingIndex >= 0 && offset / BlockSize < _batTable.Length / 4);
			byte[] dataToAppend = blockList;
			blockList = new byte[dataToAppend.Length + BlockSize];
			Array.Copy(dataToAppend, 0, blockList, 0, dataToAppend.Length);
			_outerStream.Position = BlockSize * (1 + startingIndex);
			Demand(_outerStream.Read(blockList, offset, BlockSize) == BlockSize);
			offset += BlockSize;
		}
		return blockList;
	}

	private static void Demand(bool condition)
	{
		if (!condition)
			throw new FormatException("File is not OLE 2 Compound Document file or corrupt.");
	}

	private void SaveFile(string fileName)
	{
		FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
		try
		{
			this.SaveFile(file);
		}
		finally
		{
			// An opened file goes on reading from the file it was saved to, which it now owns.
			if (_outerStream == file)
				_outerStreamIsExternal = false;
			else
				file.Close();
		}
	}

	private void SaveFile(Stream file)
	{
		// First pass: refreshes each entry's size and counts the blocks its data needs, 512-byte
		// blocks for big streams and 64-byte blocks for small ones. Entries are looked up by Sid
		// from 0 to Count - 1, so Sids must cover that range before saving.
		int bigBlockCount = 0;
		int smallBlockCount = 0;
		for (int i = 0; i < _entries.Count; i++)
		{
			DirectoryEntry entry = _entries.FindBySid(i);
			entry.UpdateSize();
			if (entry.EntryType == EntryType.Stream)
			{
				if (entry.IsBigStream)
					bigBlockCount += DetermineBlockCount(entry.Size, BlockSize);
				else
					smallBlockCount += DetermineBlockCount(entry.Size, SmallBlockSize);
			}
		}

		// The BAT size depends on the total block count, which includes the BAT itself, so it is
		// estimated and then recomputed. Example: 100 stream blocks, 1 directory block and no
		// small streams give 400 bytes, so 1 BAT block; the total is then 102, or 408 bytes, which
		// is still 1 block.
		int batBlocks = DetermineBlockCount(bigBlockCount * 4, BlockSize);
		int sbatBlocks = DetermineBlockCount(smallBlockCount * 4, BlockSize);
		int directoryBlocks = DetermineBlockCount(_entries.Count * EntrySize, BlockSize);
		int smallStreamSize = smallBlockCount * SmallBlockSize;
		int smallStreamBlocks = DetermineBlockCount(smallStreamSize, BlockSize);
		int totalBlocks = bigBlockCount + batBlocks + directoryBlocks + sbatBlocks + smallStreamBlocks;
		batBlocks = DetermineBlockCount(totalBlocks * 4, BlockSize);

		int xbatBlocks = 0;
		int headerBatSlots = 109;
		if (batBlocks > headerBatSlots)
		{
			// For huge files, the BAT block list continues in extended BAT blocks.
			xbatBlocks = DetermineBlockCount((batBlocks - headerBatSlots) * 4, 508);
		}
		batBlocks = DetermineBlockCount((totalBlocks + xbatBlocks) * 4, BlockSize);

		_xbatTableBlockCount = xbatBlocks;
		// Layout in block order: big stream data from 0, then XBAT, BAT, directory, SBAT and the
		// small-block container.
		_xbdStart = _xbatTableBlockCount == 0 ? -2 : bigBlockCount;
		_batStart = bigBlockCount + xbatBlocks;

		// The existing BAT buffer is reused only when its length equals batBlocks * 512 and is
		// large enough. Otherwise the count is recomputed over all regions and a new buffer is
		// allocated.
		if (_batTable == null || _batTable.Length < (bigBlockCount + smallStreamBlocks + 1) * 4 + 2 || _batTable.Length != batBlocks * BlockSize)
		{
			batBlocks = DetermineBlockCount((bigBlockCount + batBlocks + xbatBlocks + sbatBlocks + directoryBlocks + smallStreamBlocks) * 4, BlockSize);
			_batTable = new byte[batBlocks * BlockSize];
		}
		// 0xFF bytes make every unassigned BAT entry read as -1.
		Fill(_batTable);
		_directoryStart = bigBlockCount + xbatBlocks + batBlocks;
		_sbStart = smallBlockCount == 0 ? -2 : bigBlockCount + xbatBlocks + batBlocks + directoryBlocks;
		_batBlockCount = batBlocks;

		using (MemoryStream batMS = new MemoryStream(_batTable))
		using (BinaryWriter batWriter = new BinaryWriter(batMS))
		{
			int block = 0;

			// big streams
			for (int i = 0; i < _entries.Count; i++)
			{
				DirectoryEntry entry = _entries.FindBySid(i);
				if (entry.IsBigStream && entry.EntryType == EntryType.Stream)
				{
					// Big streams get consecutive blocks in Sid order, each block pointing at the
					// next and the last one at -2.
					entry.StartSector = block;
					int count = DetermineBlockCount(entry.Size, BlockSize);
					for (int k = 0; k < count; k++)
					{
						batMS.Position = block * 4;
						if (k + 1 == count)
							batWriter.Write(-2);
						else
							batWriter.Write(block + 1);
						block++;
					}
				}
			}

			// extended BAT blocks
			for (int i = 0; i < xbatBlocks; i++)
			{
				batMS.Position = block * 4;
				// -3 marks blocks that hold XBAT or BAT data rather than belonging to a chain.
				batWriter.Write(-3);
				block++;
			}

			// BAT blocks
			for (int i = 0; i < batBlocks; i++)
			{
				batMS.Position = block * 4;
				batWriter.Write(-3);
				block++;
			}

			// directory
			for (int i = 0; i < directoryBlocks; i++)
			{
				batMS.Position = block * 4;
				if (i + 1 == directoryBlocks)
					batWriter.Write(-2);
				else
					batWriter.Write(block + 1);
				block++;
			}

			if (sbatBlocks > 0)
			{
				// small block allocation table
				block = _sbStart;
				for (int i = 0; i < sbatBlocks; i++)
				{
					batMS.Position = block * 4;
					if (i + 1 == sbatBlocks)
						batWriter.Write(-2);
					else
						batWriter.Write(block + 1);
					block++;
				}

				// small block container, owned by the root entry
				DirectoryEntry root = _entries.RootEntry;
				root.StartSector = block;
				root.Size = smallStreamSize;
				for (int i = 0; i < smallStreamBlocks; i++)
				{
					batMS.Position = block * 4;
					if (i + 1 == smallStreamBlocks)
						batWriter.Write(-2);
					else
						batWriter.Write(block + 1);
					block++;
				}
			}
		}

		if (smallBlockCount > 0)
		{
			// The SBAT numbers small blocks from 0 within the container and chains them like the
			// BAT; unused entries read -1.
			if (_sbatTable == null || _sbatTable.Length != smallBlockCount * 4)
				_sbatTable = new byte[smallBlockCount * 4];
			Fill(_sbatTable);

			using (MemoryStream sbatMS = new MemoryStream(_sbatTable))
			using (BinaryWriter sbatWriter = new BinaryWriter(sbatMS))
			{
				int block = 0;
				for (int i = 0; i < _entries.Count; i++)
				{
					DirectoryEntry entry = _entries.FindBySid(i);
					if (!entry.IsBigStream && entry.EntryType == EntryType.Stream)
					{
						entry.StartSector = block;
						int count = DetermineBlockCount(entry.Size, SmallBlockSize);
						for (int k = 0; k < count; k++)
						{
							sbatMS.Position = block * 4;
							if (k + 1 == count)
								sbatWriter.Write(-2);
							else
								sbatWriter.Write(block + 1);
							block++;
						}
					}
				}
			}
		}

		// header
		byte[] header = new byte[BlockSize];
		// Bytes from 80 onward default to 0xFF, so unused BAT slots read -1; bytes before 80 stay
		// zero unless written.
		Fill(header, 80, 255);
		// Next BAT block number to list; it continues into the XBAT blocks once the header's 109
		// slots are used.
		int batSector = _batStart;
		for (int i = 0; i < _signatureBytes.Length; i++)
			header[i] = _signatureBytes[i];

		using (MemoryStream headerMS = new MemoryStream(header))
		using (BinaryWriter headerWriter = new BinaryWriter(headerMS))
		{
			headerMS.Position = NumBatOffset;
			headerWriter.Write(_batBlockCount);
			headerMS.Position = NumXbatOffset;
			headerWriter.Write(_xbatTableBlockCount);
			headerMS.Position = XbatStartOffset;
			headerWriter.Write(_xbdStart);
			headerMS.Position = SbStartOffset;
			headerWriter.Write(_sbStart);
			headerMS.Position = DirectoryStartOffset;
			headerWriter.Write(_directoryStart);

			for (int i = 0; i < Math.Min(_batBlockCount, headerBatSlots); i++)
			{
				headerMS.Position = BatArrayOffset + i * 4;
				headerWriter.Write(batSector);
				batSector++;
			}

			// Offset 64 holds the SBAT block count, or 0 when there is no SBAT.
			headerMS.Position = 64;
			if (_sbStart == -2)
				headerWriter.Write(0);
			else
				headerWriter.Write(sbatBlocks);

			headerMS.Position = 24;
			headerWriter.Write(0x3003E);
			headerMS.Position = 28;
			headerWriter.Write(0x9FFFE);
			headerMS.Position = 32;
			headerWriter.Write(6);
			// Offset 56 gets 4096, the same size at which IsBigStream switches to big blocks.
			headerMS.Position = 56;
			headerWriter.Write(4096);
		}
		// Everything after the header is written sequentially, so the order of the sections below
		// must match the block numbers assigned above.
		file.Write(header, 0, BlockSize);

		// big streams
		for (int i = 0; i < _entries.Count; i++)
		{
			DirectoryEntry entry = _entries.FindBySid(i);
			// Written in the same Sid order used for StartSector and padded with zeros; zero-size
			// streams have no blocks.
			if (entry.IsBigStream && entry.Size > 0 && entry.EntryType == EntryType.Stream)
				this.WriteSectors(entry.DataStream, file, false);
		}

		// extended BAT blocks
		if (_xbatTableBlockCount > 0)
		{
			// Reuses the header buffer after it has been written. XBAT block i lists up to 127 BAT
			// numbers and, if another XBAT block follows, that block's number _xbdStart + i + 1 at
			// offset 508; the last block keeps 0xFF there, which reads as -1.
			using (MemoryStream xbatMS = new MemoryStream(header))
			using (BinaryWriter xbatWriter = new BinaryWriter(xbatMS))
			{
				int remaining = _batBlockCount - headerBatSlots;
				for (int i = 0; i < _xbatTableBlockCount; i++)
				{
					Fill(header);
					for (int k = 0; k < Math.Min(remaining, 127); k++)
					{
						xbatMS.Position = k * 4;
						xbatWriter.Write(batSector);
						batSector++;
					}
					if (_xbatTableBlockCount > i + 1)
					{
						xbatMS.Position = 508;
						xbatWriter.Write(_xbdStart + i + 1);
						remaining -= 127;
					}
					file.Write(header, 0, BlockSize);
				}
			}
		}

		// BAT
		using (MemoryStream batMS = new MemoryStream(_batTable))
		{
			this.WriteSectors(batMS, file, true);
		}

		// directory
		byte[] buffer = new byte[_entries.Count * EntrySize];
		for (int i = 0; i < _entries.Count; i++)
			_entries[i].WriteTo(buffer, i * EntrySize);
		using (MemoryStream directoryMS = new MemoryStream(buffer))
		{
			this.WriteSectors(directoryMS, file, true);
		}

		// small block allocation table
		if (smallBlockCount > 0 && _sbatTable != null)
		{
			using (MemoryStream sbatMS = new MemoryStream(_sbatTable))
			{
				this.WriteSectors(sbatMS, file, true);
			}
		}

		// small streams
		if (smallStreamSize > 0)
		{
			// Small streams are packed at 64-byte boundaries in Sid order, matching the SBAT. A
			// 100-byte stream takes 128 bytes, so the next one starts at offset 128.
			buffer = new byte[smallStreamSize];
			int offset = 0;
			for (int i = 0; i < _entries.Count; i++)
			{
				DirectoryEntry entry = _entries.FindBySid(i);
				if (!entry.IsBigStream && entry.EntryType == EntryType.Stream)
				{
					Stream data = entry.DataStream;
					if (data != null && data.Length > 0)
					{
						data.Position = 0;
						data.Read(buffer, offset, (int)data.Length);
						offset += DetermineBlockCount((int)data.Length, SmallBlockSize) * SmallBlockSize;
					}
				}
			}
			using (MemoryStream smallMS = new MemoryStream(buffer))
			{
				this.WriteSectors(smallMS, file, false);
			}
		}

		// When data came from an opened file, each SectorStream still reading it is handed the
		// target, its new byte offset (1 + StartSector) * 512 and its size. The old stream is
		// closed if owned, and the target becomes the stream that later reads use.
		if (_outerStream != null)
		{
			foreach (DirectoryEntry entry in _entries)
			{
				SectorStream sectorStream = entry.DataStream as SectorStream;
				if (sectorStream != null)
					sectorStream.Relocate(file, (1 + entry.StartSector) * BlockSize, entry.Size);
			}
			if (!_outerStreamIsExternal)
				_outerStream.Close();
			_outerStream = file;
			_outerStreamIsExternal = true;
		}
	}

	/// <summary>
	/// Copies source from its start into target in 512-byte blocks, padding the last one with 0xFF
	/// or zeros. Example: 700 bytes give two blocks, the second holding 188 data bytes and 324
	/// padding bytes.
	/// </summary>
	private void WriteSectors(Stream source, Stream target, bool fillUnused)
	{
		int written = 0;
		source.Position = 0;
		int length = (int)source.Length;
		byte[] block = new byte[BlockSize];
		int count = DetermineBlockCount(length, BlockSize);
		for (int i = 0; i < count; i++)
		{
			if (fillUnused)
				Fill(block);
			else
				Fill(block, 0, 0);
			source.Read(block, 0, Math.Min(length - written, BlockSize));
			target.Write(block, 0, BlockSize);
			written += BlockSize;
		}
	}

	private static void Fill(byte[] data)
	{
		Fill(data, 0, 255);
	}

	private static void Fill(byte[] data, int start, byte value)
	{
		for (int i = start; i < data.Length; i++)
			data[i] = value;
	}

	/// <summary>
	/// Ceiling division, with zero mapping to zero: 4097 bytes in 512-byte blocks gives 1 + 4096 /
	/// 512 = 9.
	/// </summary>
	private static int DetermineBlockCount(int size, int blockSize)
	{
		if (size != 0)
			return 1 + (size - 1) / blockSize;
		return 0;
	}

	/// <summary>
	/// Returns the BAT entry for blockIndex, which is the next block of its chain; an index past
	/// the table makes ReadInt32 throw EndOfStreamException.
	/// </summary>
	private int GetValueFromBAT(int blockIndex)
	{
		using (MemoryStream batMS = new MemoryStream(_batTable))
		using (BinaryReader batReader = new BinaryReader(batMS))
		{
			batMS.Position = blockIndex * 4;
			return batReader.ReadInt32();
		}
	}

	private int GetValueFromSBAT(int blockIndex)
	{
		using (MemoryStream sbatMS = new MemoryStream(_sbatTable))
		using (BinaryReader sbatReader = new BinaryReader(sbatMS))
		{
			sbatMS.Position = blockIndex * 4;
			return sbatReader.ReadInt32();
		}
	}
	#endregion

	#region Nested Types

	/// <summary>
	/// Holds the entries in directory order. A list position is the id used by ChildId,
	/// RightSiblingId and LeftSiblingId, while Sid is a separate numbering produced by UpdateSids
	/// and used by SaveFile.
	/// </summary>
	public class DirectoryEntries : IEnumerable
	{
		private CompoundFile _thisFileCompoundDocument;
		private List<DirectoryEntry> _items;
		/// <summary>
		/// UpdateSids does nothing unless this is set, so only BuildTree renumbers; Add, Insert,
		/// Remove and the setters leave Sids unchanged.
		/// </summary>
		private bool _buildingTree;
		private int _nextSid;

		internal DirectoryEntries(CompoundFile thisFileCompoundDocument)
		{
			_items = new List<DirectoryEntry>();
			_thisFileCompoundDocument = thisFileCompoundDocument;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return _items.Count;
			}
		}

		public bool IsValid { get { return true; } }

		/// <summary>
		/// Finds the entry named "Root Entry", ignoring case. Failing that, it falls back to the
		/// first entry, and it returns null only when the collection is empty.
		/// </summary>
		public DirectoryEntry RootEntry
		{
			get
			{
				DirectoryEntry returnThis = null;
				try
				{
					returnThis = this[CompoundFile.RootEntryName];
				}
				catch
				{
					returnThis = null;
				}

				if (returnThis == null && Count > 0)
					returnThis = this[0];

				return returnThis;
			}
		}

		public virtual DirectoryEntry this[int index]
		{
			get
			{
				return _items[index];
			}
			set
			{
				if (_items[index] != value)
				{
					_items[index] = value;
					UpdateSids();
				}
			}
		}

		/// <summary>
		/// Gets the entry from the directory with the specified name.
		/// </summary>
		public virtual DirectoryEntry this[string name]
		{
			get
			{
				foreach (DirectoryEntry item in _items)
				{
					// Case-insensitive comparison; the first match wins, and null means no entry
					// has the name.
					if (String.Compare(item.Name, name, true) == 0)
						return item;
				}
				return null;
			}
		}

		public void Add(DirectoryEntry item)
		{
			// Because RootEntry falls back to the first item, a RootStorage entry can only be
			// added to an empty collection.
			if (item.EntryType == EntryType.RootStorage && this.RootEntry != null)
				throw new ArgumentException("Root storage only one.");

			_items.Add(item);
			UpdateSids();
		}

		public virtual void Clear()
		{
			_items.Clear();
		}

		public bool Contains(DirectoryEntry item)
		{
			return _items.Contains(item);
		}

		public bool ContainsName(string name)
		{
			foreach (DirectoryEntry item in _items)
			{
				if (String.Compare(item.Name, name, true) == 0)
					return true;
			}
			return false;
		}

		public int IndexOf(DirectoryEntry item)
		{
			return _items.IndexOf(item);
		}

		public void Insert(int index, DirectoryEntry item)
		{
			if (item.EntryType == EntryType.RootStorage && this.RootEntry != null)
				throw new ArgumentException("Root storage only one.");

			_items.Insert(index, item);
			UpdateSids();
		}

		public bool Remove(DirectoryEntry item)
		{
			bool returnThis = _items.Remove(item);
			UpdateSids();
			return returnThis;
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
			UpdateSids();
		}

		public void Refresh()
		{
			this.BuildTree(false);
		}

		/// <param name="fixup">
		/// Relink the right siblings of the entries before numbering them.
		/// </param>
		public void BuildTree(bool fixup)
		{
			// Sets the flag that lets UpdateSids run and clears it in finally, even if numbering
			// throws. With fixup, named non-root entries are linked through RightSiblingId in list
			// order: the latest entry found without a right sibling is pointed at each later one.
			// The link is cut to -1 when that entry's name starts below a space and the later
			// one's does not.
			try
			{
				_buildingTree = true;
				if (fixup)
				{
					DirectoryEntry lastRootChild = null;
					for (int index = 0; index < _items.Count; index++)
					{
						DirectoryEntry currentLink = _items[index];
						if (currentLink.Name == "" || currentLink.EntryType == EntryType.RootStorage)
						{
							continue;
						}

						if (lastRootChild != null)
						{
							if (lastRootChild.Name[0] < ' ' && currentLink.Name[0] >= ' ')
								lastRootChild.RightSiblingId = -1;
							else
								lastRootChild.RightSiblingId = index;
						}

						if (currentLink.RightSiblingId == -1)
						{
							lastRootChild = currentLink;
						}
					}
				}

				UpdateSids();
			}
			finally
			{
				_buildingTree = false;
			}
		}

		public DirectoryEntry FindBySid(int sid)
		{
			// Sids outside 0 to Count - 1 throw; an in-range Sid that no entry holds gives null.
			if (sid < 0 || sid >= Count)
			{
				throw new ArgumentException("Index out of range.");
			}

			foreach (DirectoryEntry currentEntry in _items)
			{
				if (currentEntry.Sid == sid)
				{
					return currentEntry;
				}
			}
			return null;
		}

		private void UpdateSids()
		{
			if (!_buildingTree || Count == 0)
			{
				return;
			}

			// Root storage is pinned to Sid 0, and every other entry is cleared to -1 before the
			// walk.
			foreach (DirectoryEntry currentEntry in _items)
			{
				if (currentEntry.EntryType == EntryType.RootStorage)
					currentEntry.Sid = 0;
				else
					currentEntry.Sid = -1;
			}

			_nextSid = 1;
			// AssignSids hands out numbers from 1 upward as it reaches entries, so the numbers
			// given here and in the loop below are distinct.
			AssignSids(RootEntry, -1);

			// entries not reached from the root are numbered last
			foreach (DirectoryEntry currentEntry in _items)
			{
				if (currentEntry.Sid == -1)
				{
					currentEntry.Sid = _nextSid;
					_nextSid++;
				}
			}
		}

		/// <summary>
		/// Walks depth-first, numbering an entry, then its child subtree, then its right and left
		/// siblings, so Sids follow that order. Entries with an empty name or a name starting with
		/// 0x05 are skipped here and numbered by the caller's final loop. Returning false stops the
		/// whole walk.
		/// </summary>
		private bool AssignSids(DirectoryEntry currentEntry, int depth)
		{
			// The root is called with -1 and stored as depth 0, and its children are called with
			// 0. Top-level entries therefore share depth 0, and their children get 1.
			currentEntry.Depth = Math.Max(0, depth);

			if (currentEntry.Sid == -1 && currentEntry.Name.Length > 0 && currentEntry.Name[0] != 0x05)
			{
				currentEntry.Sid = _nextSid;
				_nextSid++;
			}

			if (currentEntry.ChildId != -1)
			{
				if (currentEntry.ChildId > _items.Count)
				{
					return false;
				}
				// A child whose name starts below a space and that has no left sibling is given
				// the first childless entry at the child's depth with a printable name, or -1 if
				// there is none.
				if (_items[currentEntry.ChildId].Name[0] < ' '
					&& _items[currentEntry.ChildId].LeftSiblingId == -1)
				{
					int newLeftSibling = -1;
					for (int i = 0; i < _items.Count; i++)
					{
						if (_items[i].ChildId == -1 && _items[i].Depth == depth + 1
							&& _items[i].Name[0] >= ' ')
						{
							newLeftSibling = i;
							break;
						}
					}
					_items[currentEntry.ChildId].LeftSiblingId = newLeftSibling;
				}
				if (!this.AssignSids(this[currentEntry.ChildId], depth + 1))
				{
					return false;
				}
			}
			if (currentEntry.RightSiblingId != -1)
			{
				// A right sibling id above Count is dropped and the walk carries on.
				if (currentEntry.RightSiblingId > _items.Count)
				{
					currentEntry.RightSiblingId = -1;
				}
				else if (!this.AssignSids(this[currentEntry.RightSiblingId], depth))
				{
					return false;
				}
			}
			if (currentEntry.LeftSiblingId != -1)
			{
				// An invalid left sibling, either above Count or with a name starting below a
				// space, is cleared and ends the walk.
				if (currentEntry.LeftSiblingId > _items.Count || _items[currentEntry.LeftSiblingId].Name[0] < ' ')
				{
					currentEntry.LeftSiblingId = -1;
					return false;
				}
				if (!this.AssignSids(this[currentEntry.LeftSiblingId], depth))
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// A storage or stream entry of the compound document directory.
	/// </summary>
	public class DirectoryEntry
	{
		/// <summary>
		/// Names are stored as UTF-16 in bytes 0 to 63, with their byte length, terminator
		/// included, at offset 64.
		/// </summary>
		private const int NameLengthOffset = 64;
		private const int TypeOffset = 66;
		private const int LeftSiblingOffset = 68;
		private const int RightSiblingOffset = 72;
		private const int ChildOffset = 76;
		private const int CreationTimeOffset = 100;
		private const int ModifiedTimeOffset = 108;
		private const int StartSectorOffset = 116;
		private const int SizeOffset = 120;

		#region Fields

		private CompoundFile _owner;
		private string _name;
		private EntryType _type;
		private int _startSector;
		/// <summary>
		/// Tree depth set by AssignSids, which also uses it to pick a left sibling.
		/// </summary>
		private int _depth;
		private int _rightSibling;
		private int _leftSibling;
		private int _child;
		private int _creationTimeLow;
		private int _creationTimeHigh;
		private int _modifiedTimeLow;
		private int _modifiedTimeHigh;
		private int _size;
		private int _sid;
		/// <summary>
		/// Cached data; once set, Size reports its length instead of _size.
		/// </summary>
		private Stream _stream;
		#endregion

		#region Constructors

		public DirectoryEntry(CompoundFile holdingCompoundFile, string entryName, EntryType theEntryType)
		{
			_owner = holdingCompoundFile;
			BlockInitCommon();
			if (theEntryType == EntryType.RootStorage)
				_child = 2;
			_name = entryName;
			_type = theEntryType;
		}

		internal DirectoryEntry(CompoundFile holdingCompoundFile, byte[] data, int offset)
		{
			_owner = holdingCompoundFile;
			BlockInitCommon();
			using (MemoryStream entryMS = new MemoryStream(data, offset, EntrySize))
			using (BinaryReader entryReader = new BinaryReader(entryMS))
			{
				entryMS.Position = NameLengthOffset;
				// The byte length is capped at 64. A zero leaves the record as an unnamed stream
				// with default links and the rest of the record unread. A length of 10 reads 4
				// characters at bytes 0, 2, 4 and 6, stopping early at a zero character.
				int nameLength = Math.Min(NameLengthOffset, (int)entryReader.ReadInt16());
				if (nameLength == 0)
					return;

				StringBuilder name = new StringBuilder("");
				for (int i = 0; i < nameLength - 1; i += 2)
				{
					entryMS.Position = i;
					char c = (char)entryReader.ReadUInt16();
					if (c == 0)
						break;
					name.Append(c);
				}
				_name = name.ToString();

				entryMS.Position = TypeOffset;
				_type = (EntryType)entryReader.ReadByte();
				entryMS.Position = StartSectorOffset;
				_startSector = entryReader.ReadInt32();
				entryMS.Position = SizeOffset;
				_size = entryReader.ReadInt32();
				entryMS.Position = LeftSiblingOffset;
				_leftSibling = entryReader.ReadInt32();
				entryMS.Position = RightSiblingOffset;
				_rightSibling = entryReader.ReadInt32();
				entryMS.Position = ChildOffset;
				_child = entryReader.ReadInt32();
				entryMS.Position = CreationTimeOffset;
				_creationTimeLow = entryReader.ReadInt32();
				entryMS.Position = CreationTimeOffset + 4;
				_creationTimeHigh = entryReader.ReadInt32();
				entryMS.Position = ModifiedTimeOffset;
				_modifiedTimeLow = entryReader.ReadInt32();
				entryMS.Position = ModifiedTimeOffset + 4;
				_modifiedTimeHigh = entryReader.ReadInt32();
			}
		}

		private void BlockInitCommon()
		{
			// Defaults: -1 means no link and no Sid yet, and -2 means no data chain.
			_rightSibling = _leftSibling = _child = _sid = -1;
			_type = EntryType.Stream;
			_startSector = -2;
		}

		#endregion

		#region Properties

		/// <summary>
		/// the name of the stream (or storage object).
		/// </summary>
		public string Name
		{
			get
			{
				if (_name != null)
					return _name;
				return "";
			}
			set
			{
				// Allows at most 31 characters, so name plus terminator fits the 64 bytes: (31 +
				// 1) * 2 = 64.
				if (value.Length >= NameLengthOffset / 2)
					throw new ArgumentException("Too long storage property set name.");
				_name = value;
			}
		}

		public bool IsBigStream
		{
			get
			{
				// Uses the stored _size, so a new stream changes the answer only after UpdateSize
				// runs. The root counts as big because its container is a big-block chain.
				return _size >= 4096 || _type == EntryType.RootStorage;
			}
		}

		public int ChildId
		{
			get
			{
				if (_type == EntryType.RootStorage)
					return Math.Max(_child, 1);
				return _child;
			}
			set
			{
				// Streams cannot take a child, and ids must lie between 0 and Count.
				if (_type == EntryType.Stream)
					throw new ArgumentException("Valid if not File storage.");
				if (value < 0 || value > _owner._entries.Count)
					throw new ArgumentException();
				_child = value;
			}
		}

		public int RightSiblingId
		{
			get
			{
				return _rightSibling;
			}
			set
			{
				if (value < -1 || value > _owner._entries.Count)
					throw new ArgumentException();
				_rightSibling = value;
			}
		}

		public EntryType EntryType
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public int Size
		{
			get
			{
				if (_stream != null)
					return (int)_stream.Length;
				return _size;
			}
			set
			{
				// Only the root's size can be set; SaveFile sets it to the container's size.
				if (_type != EntryType.RootStorage)
					throw new ArgumentException("Only for Root Entry is possible it.");
				_size = value;
			}
		}

		/// <summary>
		/// the data of the stream; read from the file on first use.
		/// </summary>
		public Stream DataStream
		{
			get
			{
				if (_stream != null)
					return _stream;
				// Loads lazily and caches the result. Returns null when the stored size is 0 or no
				// file is open, so a zero-length stream has no DataStream until one is set.
				if (_size == 0 || _owner._outerStream == null)
					return null;

				if (IsBigStream)
					_stream = BigBlockStream;
				else
					_stream = SmallBlockStream;
				return _stream;
			}
			set
			{
				if (_stream != value)
				{
					// The root's data is the small-block container, so it cannot be replaced; a
					// new stream refreshes _size through UpdateSize.
					if (_type == EntryType.RootStorage)
						throw new ArgumentException("Root Entry is contains of the small srorage.");
					_stream = value;
					UpdateSize();
				}
			}
		}

		internal int Depth
		{
			get
			{
				return _depth;
			}
			set
			{
				_depth = value;
			}
		}

		internal int LeftSiblingId
		{
			get
			{
				return _leftSibling;
			}
			set
			{
				_leftSibling = value;
			}
		}

		internal int Sid
		{
			get
			{
				return _sid;
			}
			set
			{
				_sid = value;
			}
		}

		internal int StartSector
		{
			get
			{
				return _startSector;
			}
			set
			{
				_startSector = value;
			}
		}
		#endregion

		#region writing support code

		internal void UpdateSize()
		{
			// Tries to load the data first, so an entry read from a file reports its real length.
			if (_stream == null)
				_stream = DataStream;

			// Only streams keep a size; storages and entries without data get 0, and SaveFile sets
			// the root's size afterwards.
			if (_stream != null && _type == EntryType.Stream)
			{
				_size = (int)_stream.Length;
				return;
			}
			_size = 0;
		}

		internal void WriteTo(byte[] data, int offset)
		{
			using (MemoryStream entryMS = new MemoryStream(data, offset, EntrySize))
			using (BinaryWriter entryWriter = new BinaryWriter(entryMS))
			{
				// Name characters are written as UTF-16 code units. The length field counts the
				// terminator, so "Root Entry", with 10 characters, gives 22; the terminator's zero
				// bytes come from the buffer, which SaveFile allocates fresh. An unnamed entry
				// leaves name, length and type untouched.
				if (_name != null)
				{
					for (int i = 0; i < _name.Length; i++)
					{
						entryMS.Position = i * 2;
						entryWriter.Write((ushort)_name[i]);
					}
					entryMS.Position = NameLengthOffset;
					entryWriter.Write((short)(_name.Length + 1) * 2);
					entryMS.Position = TypeOffset;
					entryWriter.Write((byte)_type);
				}

				entryMS.Position = StartSectorOffset;
				entryWriter.Write(_startSector);
				entryMS.Position = SizeOffset;
				entryWriter.Write(_size);
				entryMS.Position = LeftSiblingOffset;
				entryWriter.Write(_leftSibling);
				entryMS.Position = RightSiblingOffset;
				entryWriter.Write(_rightSibling);
				entryMS.Position = ChildOffset;
				entryWriter.Write(_child);
				entryMS.Position = CreationTimeOffset;
				entryWriter.Write(_creationTimeLow);
				entryMS.Position = CreationTimeOffset + 4;
				entryWriter.Write(_creationTimeHigh);
				entryMS.Position = ModifiedTimeOffset;
				entryWriter.Write(_modifiedTimeLow);
				entryMS.Position = ModifiedTimeOffset + 4;
				entryWriter.Write(_modifiedTimeHigh);
			}
		}

		private Stream BigBlockStream
		{
			get
			{
				// Checks whether the chain is contiguous by walking as many steps as the size
				// needs and stopping once a block is not start + i. Example: start 10 and size
				// 1500 need 3 blocks; BAT links 10 → 11 → 12 → -2 leave sector at -2, giving a
				// view of 1500 bytes at (1 + 10) * 512 = 5632 without copying.
				int sector = _startSector;
				int count = DetermineBlockCount(_size, BlockSize);
				for (int i = 0; i < count; i++)
				{
					if (sector != _startSector + i)
						break;
					sector = _owner.GetValueFromBAT(sector);
				}

				// contiguous blocks are read directly from the file
				if (sector == -2)
					return new SectorStream(_owner._outerStream, (1 + _startSector) * BlockSize, _size);

				// Otherwise the blocks are gathered one by one into a buffer, which is exposed
				// trimmed to _size.
				byte[] data = new byte[count * BlockSize];
				sector = _startSector;
				int offset = 0;
				while (sector != -2)
				{
					Demand(sector >= 0 && offset < data.Length);
					_owner._outerStream.Position = BlockSize * (1 + sector);
					// Accepts a short read as long as it still covers the bytes left in the
					// stream, so a final block cut off at the end of the file passes.
					Demand(_owner._outerStream.Read(data, offset, BlockSize) >= Math.Min(_size - offset, BlockSize));
					offset += BlockSize;
					sector = _owner.GetValueFromBAT(sector);
				}
				return new MemoryStream(data, 0, _size);
			}
		}

		private Stream SmallBlockStream
		{
			get
			{
				int sector = _startSector;
				byte[] data = new byte[0];
				// Reads the whole container through the root's chain on every call, then copies
				// 64-byte blocks along the SBAT chain; for example, small block 3 is bytes 192 to
				// 255 of the container.
				byte[] smallBlocks = _owner.GetAllStreamBytesCorrectOrder(_owner._entries.RootEntry.StartSector);
				while (sector != -2)
				{
					// Each block must lie inside the container, and the gathered data must stay
					// shorter than it, so a looping SBAT chain fails.
					Demand(sector >= 0 && (long)(sector + 1) * SmallBlockSize <= smallBlocks.Length && data.Length < smallBlocks.Length);
					byte[] previous = data;
					data = new byte[previous.Length + SmallBlockSize];
					Array.Copy(previous, 0, data, 0, previous.Length);
					Array.Copy(smallBlocks, sector * SmallBlockSize, data, previous.Length, SmallBlockSize);
					sector = _owner.GetValueFromSBAT(sector);
				}
				// Trims to _size, or keeps all gathered bytes when _size is 0.
				return new MemoryStream(data, 0, _size > 0 ? _size : data.Length);
			}
		}
		#endregion
	}

	#endregion
}
