using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using C1.Excel;
using C1.Excel.Tokens;
using System.Text.RegularExpressions;

/// <summary>
/// Formula token for a function with a fixed argument count. It stores only the function index, so
/// it is 3 bytes: the tag plus a 16-bit index.
/// </summary>
internal class FuncToken : FuncTokenBase
{
    public FuncToken(C1XLBook book) : base(book)
    {
    }

    // Initializes a FuncToken token with the specified function name.
    public FuncToken(C1XLBook book, string txt) : base(book)
    {
        // An unknown name leaves funcIndex as FuncItemType.UNKNOWN, and the token keeps the lock
        // state set by the base constructor.
        this.funcIndex = FuncTokenBase.FindFunction(txt);
        if (this.funcIndex != FuncItemType.UNKNOWN)
        {
            FuncInfo f = FuncTokenBase.Function(this.funcIndex);
            // Only fixed-argument functions carry a single LockState. Variable-argument functions
            // keep the base default.
            if (!f.IsVariableArgList)
            {
                base.mLockState = f.LockState;
            }
        }
    }

    // Gets the length of the FuncToken in bytes.
    public override int Size
    {
        get { return 1 + 2; }
    }

    // Gets the type of the FuncToken.
    public override TokenType Type
    {
        get { return TokenType.Func; }
    }

    // Loads the FuncToken from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // The token stores the index as a signed 16-bit value, so it is cast straight to the enum
        // without a range check.
        this.funcIndex = (FuncItemType)reader.ReadInt16();
    }

    // Saves the FuncToken to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(((short)this.funcIndex));
    }
}

/// <summary>
/// Formula token for a function whose argument count is stored in the token. The count is one byte,
/// so values above 255 are truncated when written.
/// </summary>
internal class VarFuncToken : FuncTokenBase
{
    private int numArgs;

    public VarFuncToken(C1XLBook book) : base(book)
    {
    }

    // Initializes a FuncVarToken token with the specified function name and number of arguments.
    public VarFuncToken(C1XLBook book, string txt, int n) : base(book)
    {
        this.numArgs = n;
        this.funcIndex = FuncTokenBase.FindFunction(txt);
        if (this.funcIndex != FuncItemType.UNKNOWN)
        {
            FuncInfo f = FuncTokenBase.Function(this.funcIndex);
            // LockStates may be null or empty. In that case the base default lock state is kept
            // rather than indexing into the array.
            if (!f.IsVariableArgList && (f.LockStates != null && f.LockStates.Length > 0))
            {
                base.mLockState = f.LockStates[0];
            }
        }
    }

    // Gets the length of the FuncVarToken in bytes.
    public override int Size
    {
        // 1 tag byte, 2 bytes for the function index and 1 byte for the argument count.
        get { return 1 + 2 + 1; }
    }

    // Gets the number of arguments of the FuncVarToken.
    public override int ArgumentCount
    {
        get { return this.numArgs; }
    }

    // Gets the type of the FuncVarToken.
    public override TokenType Type
    {
        get { return TokenType.FuncVar; }
    }

    // Loads the FuncVarToken from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // The argument count comes before the function index in the stream. Read and Write must
        // keep this order.
        this.numArgs = reader.ReadByte();
        this.funcIndex = (FuncItemType)reader.ReadInt16();
    }

    // Saves the FuncVarToken to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        // The cast to byte drops any bits above 8, so numArgs must be within 0..255.
        writer.Write(((byte)this.numArgs));
        writer.Write(((short)this.funcIndex));
    }
}

internal abstract class OperandToken : FormulaToken
{
    public OperandToken(C1XLBook book) : base(book)
    {
    }
}

// The Array class is a place holder for constant arrays in formulas.
internal class ArrayToken : OperandToken
{
    /// <summary>
    /// Matches an optional minus sign, digits and an optional fractional part. AddValue tests
    /// "true" and "false" before this pattern.
    /// </summary>
    static Regex digitReg = new Regex(@"^-?(\d+(\.\d+)?|\.\d+)$", RegexOptions.Singleline);
    private List<object> items;
    private int _numCols;
    private int _numRows;

    // Constructs an Array token.
    public ArrayToken(C1XLBook book) : base(book)
    {
        // Constant arrays never take the relative or reference lock classes.
        base.mLockState = TokenClass.IsNotLocked;
        this.items = new List<object>();
        Columns = 1;
        Rows = 1;
    }

    // Gets the number of columns.
    public int Columns
    {
        get { return this._numCols; }
        set { this._numCols = value; }
    }

    // Gets the number of rows.
    public int Rows
    {
        get { return this._numRows; }
        set { this._numRows = value; }
    }

    // Gets the type of the Array.
    public override TokenType Type
    {
        get { return TokenType.Array; }
    }

    // Gets the length of the Array in bytes.
    public override int Size
    {
        // The token itself is a fixed 8 bytes. The item data is written separately by WriteArray,
        // and ItemsLength gives its size.
        get { return 1 + 7; }
    }

    // Loads the Array from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // Skips the 7 unused bytes. The items are loaded later through ReadArray.
        reader.BaseStream.Position += 7;
    }

    // Saves the Array to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        // Writes the 7 filler bytes that Read skips, keeping Size at 8 for every array.
        writer.Write((byte)1);
        for (int i = 0; i < 6; i++)
            writer.Write((byte)0);
    }

    /// <summary>
    /// Prints the array in row-major order, with ',' between columns and ';' between rows. For
    /// example, 2 rows by 2 columns holding 1, 2, 3, 4 gives {1,2;3,4}. items must hold at least
    /// Rows * Columns entries, or indexing throws.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder text = new System.Text.StringBuilder();
        text.Append('{');
        for (int row = 0; row < Rows; row++)
        {
            if (row > 0)
                text.Append(';');
            for (int col = 0; col < Columns; col++)
            {
                if (col > 0)
                    text.Append(',');
                // Row-major index. With 3 columns, row 1 and col 2 give 1*3+2 = 5.
                int index = row * Columns + col;
                text.Append(this.items[index].ToString());
            }
        }
        text.Append('}');
        return text.ToString();
    }

    // add item - original numeric, cached values - string
    public void AddValue(string value)
    {
        // "TRUE", "FALSE"
        if (value.ToLower().Equals("true"))
        {
            this.items.Add(true);
            return;
        }
        else if (value.ToLower().Equals("false"))
        {
            this.items.Add(false);
            return;
        }

        // Numbers are parsed with the invariant culture, so "1.5" is read the same way whatever
        // the current culture is.
        if (digitReg.IsMatch(value))
        {
            this.items.Add(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return;
        }
        // "NULL", "DIV", "VALUE", "REF", "NAME", "NUM", "N/A"
        if (value.Equals("NULL"))
        {
            // Each error name is stored as a byte. WriteValue and GetItemLength recognise error
            // items by their byte type, so these codes must stay bytes and not ints.
            this.items.Add((byte)0x00);
            return;
        }
        if (value.Equals("DIV"))
        {
            this.items.Add((byte)0x07);
            return;
        }
        if (value.Equals("VALUE"))
        {
            this.items.Add((byte)0x0f);
            return;
        }
        if (value.Equals("REF"))
        {
            this.items.Add((byte)0x17);
            return;
        }
        if (value.Equals("NAME"))
        {
            this.items.Add((byte)0x1d);
            return;
        }
        if (value.Equals("NUM"))
        {
            this.items.Add((byte)0x24);
            return;
        }
        if (value.Equals("N/A"))
        {
            this.items.Add((byte)0x2a);
            return;
        }
        // "a string"
        if (!string.IsNullOrEmpty(value))
        {
            // Any other non-empty text is kept as a string constant.
            this.items.Add(value);
            return;
        }

        // uninitialized
        this.items.Add(null);
    }

    // Returns the length of the Array item in bytes.
    private int GetItemLength(object item)
    {
        // Undefined, boolean, error and numeric items all take 1 type byte plus 8 data bytes.
        if (item == null || item is bool || item is byte || item is double)
            return 9;
        else if (item is string)
            return 1 + SaveStringOrGetLength(null, (string)item);
        // undefined type
        return 5;
    }

    // Returns the length of the Array in bytes.
    private int ItemsLength
    {
        get {
            // Starts at 3 for the 1-byte column count and the 2-byte row count written by
            // WriteArray.
            int length = 3;
            for (int i = 0; i < this.items.Count; i++)
                length += GetItemLength(this.items[i]);
            return length;
        }
    }

    // Reads items from BinaryReader using the XLS format.
    internal void ReadArray(BinaryReader reader)
    {
        // The stream stores each dimension minus one. A column byte of 0 and a row value of 0 mean
        // a 1x1 array. This gives at most 256 columns and 65536 rows.
        this.Columns = reader.ReadByte() + 1;
        this.Rows = reader.ReadUInt16() + 1;
        int num = this.Columns * this.Rows;
        for (int i = 0; i < num; i++)
        {
            // Reading stops at the first unknown item type, so items can end up with fewer than
            // Columns * Rows entries.
            if (!ReadValue(i, reader))
                break;
        }
    }

    // Reads a Array item from BinaryReader using the XLS format.
    internal bool ReadValue(int index, BinaryReader reader)
    {
        object item = null;
        CellValueType type = (CellValueType)reader.ReadByte();
        switch (type)
        {
            // Undefined items add null and skip their 8 data bytes.
            case CellValueType.Undefined: // undefined
                reader.BaseStream.Position += 8;
                break;
            case CellValueType.Numeric: // numeric constant
                item = reader.ReadDouble();
                break;
            case CellValueType.String: // string constant
                item = ReadStringFromReader(reader);
                break;
            case CellValueType.Boolean: // boolean 
                item = reader.ReadBoolean();
                // A boolean uses 1 byte of the 8-byte slot, and the other 7 are skipped. The same
                // holds for the error byte below.
                reader.BaseStream.Position += 7;
                break;
            case CellValueType.Error: // byte error value.
                item = reader.ReadByte();
                reader.BaseStream.Position += 7;
                break;
            default:
                // An unknown type skips only 4 bytes and returns false, which ends ReadArray.
                reader.BaseStream.Position += 4;
                return false;
        }
        this.items.Add(item);
        return true;
    }

    // Writes the Array using the native Excel file format.
    internal void WriteArray(BinaryWriter writer)
    {
        // Writes the dimensions minus one, the inverse of ReadArray. Columns must be within 1..256
        // and Rows within 1..65536 for the casts to hold the values.
        writer.Write((byte)(Columns - 1));
        writer.Write((ushort)(Rows - 1));
        int num = Columns * Rows;
        for (int i = 0; i < num; i++)
            WriteValue(i, writer);
    }

    // Writes one item of the Array using the native Excel file format.
    internal void WriteValue(int index, BinaryWriter writer)
    {
        // items must hold Columns * Rows entries, or this indexing throws.
        object item = this.items[index];
        if (item == null)
        {
            writer.Write((byte)0); // undefined
            for (int i = 0; i < 8; i++)
                writer.Write((byte)0);
        }
        else if (item is double)
        {
            writer.Write((byte)1); // numeric constant
            writer.Write((double)item);
        }
        else if (item is string)
        {
            writer.Write((byte)2); // string constant
            SaveStringOrGetLength(writer, (string)item);
        }
        else if (item is bool)
        {
            writer.Write((byte)4); // boolean
            writer.Write((bool)item);
            for (int i = 0; i < 7; i++)
                writer.Write((byte)0);
        }
        else if (item is byte)
        {
            writer.Write((byte)16); // error value
            writer.Write((byte)item);
            for (int i = 0; i < 7; i++)
                writer.Write((byte)0);
        }
    }

    // Reads a string from a Array using the native Excel file format.
    private string ReadStringFromReader(BinaryReader reader)
    {
        // The string is decoded by BiffReader directly from the underlying stream, so the stream
        // position moves past it.
        BiffReader xlStr = new BiffReader(reader.BaseStream, (RecordType)0x201);
        return xlStr.Value();
    }

    // Save string to XLS format or return length of string in bytes
    private int SaveStringOrGetLength(BinaryWriter writer, string str)
    {
        int length = 0;
        using (var memStream = new MemoryStream())
        {
            // The string is encoded into a scratch stream, so the same code gives both the byte
            // count and the bytes. The encoding uses a two-byte length prefix.
            BiffWriter xStr = new BiffWriter(memStream, -1);
            xStr.SetWordSize(RecordType.TWOBYTELEN);
            xStr.Value(str, true);

            xStr.Complete();
            length = (int)memStream.Length;
            if (writer != null)
                writer.Write(memStream.ToArray());
        }
        return length;
    }
}

// The Name token is when a constant value has been defined for a cell or range using
// the Excel name command. When Excel encounters a Name token, it looks up the constant
// value from its internal table of defined constant values. 
internal class NameToken : OperandToken
{
    private int nameIndex;

    // Constructs a Name token.
    public NameToken(C1XLBook book) : this(book, -1, (TokenClass)1)
    {
    }

    // Constructs a Name token with the specified index.
    public NameToken(C1XLBook book, int index) : this(book, index, (TokenClass)1)
    {
    }

    // Constructs a name token with the specified index, and explicitly specifies
    // the class as Reference, Value, or Array.
    public NameToken(C1XLBook book, int index, TokenClass tokenClass) : base(book)
    {
        // The raw value is kept as given. Clamping happens only when NameIndex is read.
        this.NameIndex = index;
        this.mLockState = tokenClass;
    }

    // Gets or sets the index of the NameToken.
    // NameIndex is the 1-based index (in the list of names) of this name
    public int NameIndex
    {
        get
        {
            if (this.Book != null)
            {
                // The index is clamped into 1..NamedRanges.Count. If there are no names, Min gives
                // 0 or less and Max raises the result to 1.
                return Math.Max(1, Math.Min(this.nameIndex, this.Book.NamedRanges.Count));
            }
            return this.nameIndex;
        }
        set { this.nameIndex = value; }
    }

    // Gets the Type of the NameToken.
    public override TokenType Type
    {
        get { return TokenType.Name; }
    }

    // Gets the length of the NameToken in bytes.
    public override int Size
    {
        get { return 1 + 2 + 2; }
    }

    // Loads the NameToken from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // The index on disk is 1-based and unsigned, and it is stored as is.
        this.NameIndex = reader.ReadUInt16();
        // Skips the 2 reserved bytes.
        reader.BaseStream.Position += 2; // reserved: 0x0000
    }

    // Saves the NameToken to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        // Writes the clamped getter value, so an out-of-range field is saved as a valid 1-based
        // index.
        writer.Write((ushort)this.NameIndex);
        writer.Write((ushort)0);
    }

    public override string ToString()
    {
        // Uses the raw field and not the clamped property, so an out-of-range index prints as an
        // empty string rather than as another name.
        if (this.nameIndex > 0 && this.nameIndex <= Book.NamedRanges.Count)
        {
            XLNamedRange name = Book.NamedRanges[this.nameIndex - 1];
            var nameString = name.Name;
            if (name.IsHiddenName)
                nameString = nameString.Substring(6);
            return XLCellRange.QuoteRangeIfNeeded(nameString, true);
        }
        return string.Empty;
    }
}

// The Reference token points to a single cell.
internal class RefToken : OperandToken
{
    private int row;
    private int col;
    private XLReferenceType colRef;
    private XLReferenceType rowRef;

    // Constructs a Reference token.
    public RefToken(C1XLBook book) : base(book)
    {
        // -1 marks a reference not yet loaded. Read and the string constructor replace it.
        this.RowIndex = -1;
        this.ColumnIndex = -1;
        this.ColumnRefType = XLReferenceType.Relative;
        this.RowRefType = XLReferenceType.Relative;
        base.mLockState = TokenClass.IsReferenceTokenClassRelative;
    }

    // Constructs a Reference token using the specified Excel cell reference, e.g. "A1".
    public RefToken(C1XLBook book, string txt) : base(book)
    {
        // The address is parsed in the book's current reference mode.
        CellRef cellRef = new CellRef(txt, book.ReferenceMode);
        this.RowIndex = cellRef.Row;
        this.ColumnIndex = cellRef.Column;
        this.ColumnRefType = cellRef.ColumnRefType;
        this.RowRefType = cellRef.RowRefType;

        base.mLockState = TokenClass.IsReferenceTokenClassRelative;
    }

    // Gets or sets the 0-based row of the reference.
    public int RowIndex
    {
        get { return this.row; }
        set { this.row = value; }
    }

    // Gets or sets the 0-based column of the reference.
    public int ColumnIndex
    {
        get { return this.col; }
        set { this.col = value; }
    }

    // Gets or sets the column reference type (relative or absolute).
    public XLReferenceType ColumnRefType
    {
        get { return this.colRef; }
        set { this.colRef = value; }
    }

    // Gets or sets the row reference type (relative or absolute).
    public XLReferenceType RowRefType
    {
        get { return this.rowRef; }
        set { this.rowRef = value; }
    }

    // Gets the length of the Reference token in bytes.
    public override int Size
    {
        get { return 1 + 2 + 2; }
    }

    // Gets the type of the Reference token.
    public override TokenType Type
    {
        get { return TokenType.Ref; }
    }

    // Loads the Reference token from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // The row is an unsigned 16-bit value, so 0..65535.
        this.RowIndex = reader.ReadUInt16();
        ushort value = reader.ReadUInt16();
        // The low 14 bits hold the column. Bit 15 sets ColumnRefType and bit 14 sets RowRefType,
        // where a set bit reads as enum value 1.
        this.ColumnIndex = value & 0x3fff;
        this.ColumnRefType = (XLReferenceType)((value & (0x0001 << 15)) >> 15);
        this.RowRefType = (XLReferenceType)((value & (0x0001 << 14)) >> 14);
    }

    // Saves the Reference token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write((ushort)this.RowIndex);
        ushort value = (ushort)this.ColumnIndex;
        // A Relative ref type sets its flag bit. Write only compares with Relative, so any other
        // value leaves the bit clear. ColumnIndex must stay below 0x4000, or it would overwrite
        // the flag bits.
        if (this.ColumnRefType == XLReferenceType.Relative)
            value |= (0x0001 << 15);
        if (this.RowRefType == XLReferenceType.Relative)
            value |= (0x0001 << 14);
        writer.Write(value);
    }

    // Converts the reference to its string equivalent. 
    public override string ToString()
    {
        return new CellRef(this.RowIndex, this.ColumnIndex, this.ColumnRefType, this.RowRefType).ToString();
    }

    // Called when rows are rearranged
    internal override void ShiftRows(XLSheet sheet, int index, int count)
    {
        if (sheet == null || index < 0 || count == 0)
            return;
        // Only references at or after the insertion index move. A negative count moves them back.
        // Nothing here stops the row from going below 0.
        if (index <= this.row)
            this.row += count;
    }

    // Called when columns are rearranged
    internal override void ShiftColumns(XLSheet sheet, int index, int count)
    {
        if (sheet == null || index < 0 || count == 0)
            return;
        if (index <= this.col)
            this.col += count;
    }

    // Converts the reference to one relative to the specified cell.
    public RefToken ToRelative(int row, int col)
    {
        // Builds a RelativeRefToken whose indices are offsets from (row, col). Negative offsets
        // wrap around the sheet size.
        RelativeRefToken find = new RelativeRefToken(base.Book);
        find.RowIndex = this.RowIndex;
        find.ColumnIndex = this.ColumnIndex;
        find.ColumnRefType = this.ColumnRefType;
        find.RowRefType = this.RowRefType;
        if (find.ColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            // The row becomes an offset when ColumnRefType is Relative. With maxRows 65536,
            // RowIndex 3 and row 10, the offset is 65536+3-10 = 65529, which
            // RelativeRefToken.ToRelative turns back into 3.
            find.RowIndex =
                (this.RowIndex == row)
                    ? 0
                    : ((row > this.RowIndex) && (row < (maxRows/2)))
                          ? maxRows + this.RowIndex - row
                          : this.RowIndex - row;
        }
        if (find.RowRefType == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            // The column offset uses the same wrap as the row. With maxCols 256, ColumnIndex 1 and
            // col 4, it gives 256+1-4 = 253.
            find.ColumnIndex = (this.ColumnIndex == col)
                           ? 0
                           : ((col > this.ColumnIndex) && (col < (maxCols/2)))
                                 ? maxCols + this.ColumnIndex - col
                                 : this.ColumnIndex - col;
        }
        // Keeps the lock class, so the converted token is written with the same tag.
        find.mLockState = mLockState;
        return find;
    }
}

// The Area Token defines a rectangular range of cells.
internal class AreaToken : RefToken 
{
    private int lastRow;
    private int lastCol;
    private XLReferenceType lastColRef;
    private XLReferenceType lastRowRef;

    // Constructs a Area token.
    public AreaToken(C1XLBook book) : base(book)
    {
        // In AreaToken, the ColumnIndex property holds the last row's ref type, and ColumnRefType
        // returns the cell count. RefToken.ColumnIndex and RefToken.ColumnRefType are reached
        // through base or a cast.
        this.LastRow = -1;
        this.LastColumn = -1;
        this.LastColumnRefType = XLReferenceType.Relative;
        this.ColumnIndex = XLReferenceType.Relative;
    }

    // Constructs a Area token using the specified Excel cell reference,
    // e.g. "A1:A4", "A1:C3".
    public AreaToken(C1XLBook book, string txt) : base(book)
    {
        AreaRef pair = new AreaRef(txt, book.ReferenceMode);
        // These four lines fill the first cell through the RefToken members. RowRefType is not
        // hidden here, so this.RowRefType is the first cell's row type.
        base.RowIndex = pair.Cells[0].Row;                // first
        base.ColumnIndex = pair.Cells[0].Column;          // cell
        base.ColumnRefType = pair.Cells[0].ColumnRefType;
        this.RowRefType = pair.Cells[0].RowRefType;
        this.LastRow = pair.Cells[1].Row;                 // last
        this.LastColumn = pair.Cells[1].Column;           // cell
        this.LastColumnRefType = pair.Cells[1].ColumnRefType;
        // The last cell's RowRefType is stored in the ColumnIndex property of this class.
        this.ColumnIndex = pair.Cells[1].RowRefType;

        // ColumnRefType here is the cell count, so the value lock class is used only for areas of
        // more than one cell whose first column and row types are both Relative.
        if (this.ColumnRefType > 1 && base.ColumnRefType == XLReferenceType.Relative && this.RowRefType == XLReferenceType.Relative)
        {
            base.mLockState = TokenClass.IsValueTokenClassRelative;
        }
    }

    // Gets or sets the last row of the Area.
    public int LastRow
    {
        get { return this.lastRow; }
        set { this.lastRow = value; }
    }

    // Gets or sets the last column of the Area.
    public int LastColumn
    {
        get { return this.lastCol; }
        set { this.lastCol = value; }
    }

    // Gets or sets the last column reference type of the Area. 
    public XLReferenceType LastColumnRefType
    {
        get { return this.lastColRef; }
        set { this.lastColRef = value; }
    }

    // Gets or sets the last row reference type of the Area.
    public new XLReferenceType ColumnIndex
    {
        get { return this.lastRowRef; }
        set { this.lastRowRef = value; }
    }

    // Gets the number of cells of the Area.
    public new int ColumnRefType
    {
        // For example, rows 0..2 and columns 1..3 give 3*3 = 9 cells. A reversed area gives 0 or a
        // negative count.
        get { return (this.LastRow - base.RowIndex + 1) * (this.LastColumn - base.ColumnIndex + 1); }
    }

    // Gets the length of the Area token in bytes.
    public override int Size
    {
        get { return 1 + 2 + 2 + 2 + 2; }
    }

    // Gets the type of the Area token.
    public override TokenType Type
    {
        get { return TokenType.Area; }
    }

    // Loads the Area token from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        // Reads the tag byte itself instead of calling base.Read, because RefToken.Read would take
        // the next 4 bytes as a single cell.
        reader.ReadByte();
        base.RowIndex = reader.ReadUInt16();
        this.LastRow = reader.ReadUInt16();
        ushort firstCol = reader.ReadUInt16();
        ushort lastCol = reader.ReadUInt16();
        // The layout is first row, last row, then two 16-bit column words. Each word uses the same
        // bit layout as in RefToken.
        base.ColumnIndex = firstCol & 0x3fff;
        this.LastColumn = lastCol & 0x3fff;
        base.ColumnRefType = (XLReferenceType)((firstCol & (0x0001 << 15)) >> 15);
        this.RowRefType = (XLReferenceType)((firstCol & (0x0001 << 14)) >> 14);
        this.LastColumnRefType = (XLReferenceType)((lastCol & (0x0001 << 15)) >> 15);
        this.ColumnIndex = (XLReferenceType)((lastCol & (0x0001 << 14)) >> 14);
    }

    // Saves the Area token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        // Writes the tag directly rather than through base.Write, so the RefToken layout is not
        // emitted. The order must match Read.
        writer.Write(this.TokenClassTag);
        ushort firstCol = (ushort)0;
        ushort lastCol = (ushort)0;
        if (base.ColumnRefType == XLReferenceType.Relative)
            firstCol |= (0x0001 << 15);
        if (this.RowRefType == XLReferenceType.Relative)
            firstCol |= (0x0001 << 14);
        if (this.LastColumnRefType == XLReferenceType.Relative)
            lastCol |= (0x0001 << 15);
        if (this.ColumnIndex == XLReferenceType.Relative)
            lastCol |= (0x0001 << 14);
        writer.Write((ushort)base.RowIndex);
        writer.Write((ushort)this.LastRow);
        // The column index is OR'ed in after the flags, so it must stay below 0x4000.
        firstCol |= (ushort)base.ColumnIndex;
        lastCol |= (ushort)this.LastColumn;
        writer.Write(firstCol);
        writer.Write(lastCol);
    }

    // Converts the Area token to its string equivalent.
    public override string ToString()
    {
        CellRef fromCell = new CellRef(base.RowIndex, base.ColumnIndex, base.ColumnRefType, this.RowRefType);
        // The fourth argument is the last cell's row ref type, held in this class's ColumnIndex.
        CellRef toCell = new CellRef(this.LastRow, this.LastColumn, this.LastColumnRefType, this.ColumnIndex);
        return fromCell.ToString() + ":" + toCell.ToString();
    }

    // Called when rows are rearranged
    internal override void ShiftRows(XLSheet sheet, int index, int count)
    {
        if (sheet == null || index < 0 || count == 0)
            return;
        base.ShiftRows(sheet, index, count);
        // On deletion (count < 0), the last row moves when it is at or after index+count. For
        // index 5 and count -2, the first row moves when it is 5 or more, and the last row moves
        // when it is 3 or more.
        if ((index + (count < 0 ? count : 0)) <= this.lastRow)
            this.lastRow += count;
    }

    // Called when columns are rearranged
    internal override void ShiftColumns(XLSheet sheet, int index, int count)
    {
        if (sheet == null || index < 0 || count == 0)
            return;
        base.ShiftColumns(sheet, index, count);
        if ((index + (count < 0 ? count : 0)) <= this.lastCol)
            this.lastCol += count;
    }

    // Converts the area to one relative to the specified cell.
    public new AreaToken ToRelative(int row, int col)
    {
        // Converts both corners to offsets from (row, col) in the same way as RefToken.ToRelative.
        RelativeAreaToken find = new RelativeAreaToken(base.Book);
        find.RowIndex = base.RowIndex;
        ((RefToken)find).ColumnIndex = base.ColumnIndex;
        find.LastRow = this.LastRow;
        find.LastColumn = this.LastColumn;
        ((RefToken)find).ColumnRefType = base.ColumnRefType;
        find.RowRefType = this.RowRefType;
        find.LastColumnRefType = this.LastColumnRefType;
        find.ColumnIndex = this.ColumnIndex;
        if (((RefToken)find).ColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            // For the first row and column, the wrap is chosen by comparing the index with
            // maxCount minus row. The last cell uses half the maximum instead.
            find.RowIndex = (base.RowIndex == row) ? 0 : ((row > base.RowIndex) && (base.RowIndex < (maxRows - row)))
                                                       ? maxRows + base.RowIndex - row : base.RowIndex - row;
        }
        if (find.RowRefType == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            ((RefToken)find).ColumnIndex = (base.ColumnIndex == col) ? 0 : ((col > base.ColumnIndex) && (base.ColumnIndex < (maxCols - col)))
                                                     ? maxCols + base.ColumnIndex - col : base.ColumnIndex - col;
        }
        if (find.LastColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            find.LastRow = (this.LastRow == row) ? 0 : ((row > this.LastRow) && (row < (maxRows / 2)))
                                                       ? maxRows + this.LastRow - row : this.LastRow - row;
        }
        if (find.ColumnIndex == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            find.LastColumn = (this.LastColumn == col) ? 0 : ((col > this.LastColumn) && (col < (maxCols / 2)))
                                                     ? maxCols + this.LastColumn - col : this.LastColumn - col;
        }
        // Keeps the lock class of the source token.
        find.mLockState = mLockState;
        return find;
    }
}

// The MemArea token is the output of a membership operation stored in a Defined Name.
// This token can contain many area references, but only uses space for one 4-byte
// pointer in addition to the RefU tokens coming before it.  More RefU tags in
// support of this token make the formula look a lot like an array.
internal class MemAreaToken : OperandToken
{
    /// <summary>
    /// The 4 reserved bytes are read and written back unchanged.
    /// </summary>
    private int reserved;
    private int numRanges;

    // Constructs a MemArea token.
    public MemAreaToken(C1XLBook book) : base(book)
    {
        base.mLockState = TokenClass.IsReferenceTokenClassRelative;
    }

    // Gets or sets the number of ranges.
    public int RefCount
    {
        get { return this.numRanges; }
        set { this.numRanges = value; }
    }

    // Gets the length of the MemArea token in bytes.
    public override int Size
    {
        get { return 1 + 4 + 2; }
    }

    // Gets the Type of the MemArea token.
    public override TokenType Type
    {
        get { return TokenType.MemArea; }
    }

    // Loads the MemArea token from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        this.reserved = reader.ReadInt32();
        // The range count is read as a signed 16-bit value.
        this.numRanges = reader.ReadInt16();
    }

    // Saves the MemArea token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        // Writes the tag directly. base.Write is not called here, unlike in Read.
        writer.Write(this.TokenClassTag);
        writer.Write(this.reserved);
        writer.Write((Int16)this.numRanges);
    }

    // Converts the MemArea token to its string equivalent. 
    public override string ToString()
    {
        return string.Empty;
    }
}

// Same as Ref class, except this reference is at a Defined Name.
internal class RelativeRefToken : RefToken
{
    public RelativeRefToken(C1XLBook book) : base(book)
    {
    }

    public RelativeRefToken(C1XLBook book, string address) : base(book, address)
    {
    }

    // Gets the type of the RefN token.
    public override TokenType Type
    {
        get { return TokenType.RefN; }
    }

    // Saves the RefN token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        // Saves the indices, because the block below changes them only for the duration of the
        // write.
        int row = this.RowIndex;
        int col = this.ColumnIndex;
        // With lock state 0, an index beyond the smaller sheet limit is lowered by the difference
        // between the two limits. This keeps a wrapped negative offset negative within the smaller
        // grid.
        if ((int)this.LockState == 0)
        {
            if (this.RowIndex > C1XLBook.GetMaxRows(CompatibilityMode.Excel2003))
            {
                this.RowIndex -= (C1XLBook.GetMaxRows(CompatibilityMode.Excel2007) - C1XLBook.GetMaxRows(CompatibilityMode.Excel2003));
            }
            if (this.ColumnIndex > C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003))
            {
                this.ColumnIndex -= (C1XLBook.GetMaxColumns(CompatibilityMode.Excel2007) - C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003));
            }
        }
        base.Write(writer);
        // Restores the in-memory indices, so Write has no lasting effect on the token.
        this.RowIndex = row;
        this.ColumnIndex = col;
    }

    // Converts the relative reference to an absolute one at the specified cell.
    public new RefToken ToRelative(int row, int col)
    {
        // The inverse of RefToken.ToRelative. An offset of maxCount/2 or more counts as negative.
        // With maxRows 65536, offset 65529 and row 10, it gives 10+65529-65536 = 3.
        RefToken find = new RefToken(base.Book);
        find.RowIndex = this.RowIndex;
        find.ColumnIndex = this.ColumnIndex;
        find.ColumnRefType = this.ColumnRefType;
        find.RowRefType = this.RowRefType;
        if (find.ColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            find.RowIndex = (this.RowIndex == 0) ? row : (this.RowIndex < (maxRows/2) ? row + this.RowIndex : row + this.RowIndex - maxRows);
        }
        if (find.RowRefType == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            find.ColumnIndex = (this.ColumnIndex == 0) ? col : (this.ColumnIndex < (maxCols/2) ? col + this.ColumnIndex : col + this.ColumnIndex - maxCols);
        }
        find.mLockState = mLockState;
        return find;
    }
}

// Same as Area class, except this reference is at a Defined Name.
internal class RelativeAreaToken : AreaToken
{
    public RelativeAreaToken(C1XLBook book) : base(book)
    {
    }

    public RelativeAreaToken(C1XLBook book, string address) : base(book, address)
    {
    }

    // Gets the type of the AreaN token. 
    public override TokenType Type
    {
        get { return TokenType.AreaN; }
    }

    // Saves the AreaN token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        // The four corner indices are saved and restored around the write, as in
        // RelativeRefToken.Write.
        int firstRow = this.RowIndex;
        int firstCol = ((RefToken)this).ColumnIndex;
        int lastRow = this.LastRow;
        int lastCol = this.LastColumn;
        if ((int)this.LockState == 0)
        {
            if (this.RowIndex > C1XLBook.GetMaxRows(CompatibilityMode.Excel2003))
            {
                this.RowIndex = this.RowIndex - (C1XLBook.GetMaxRows(CompatibilityMode.Excel2007) - C1XLBook.GetMaxRows(CompatibilityMode.Excel2003));
            }
            if (((RefToken)this).ColumnIndex > C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003))
            {
                ((RefToken)this).ColumnIndex = ((RefToken)this).ColumnIndex - (C1XLBook.GetMaxColumns(CompatibilityMode.Excel2007) - C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003));
            }
            if (this.LastRow > C1XLBook.GetMaxRows(CompatibilityMode.Excel2003))
            {
                this.LastRow -= (C1XLBook.GetMaxRows(CompatibilityMode.Excel2007) - C1XLBook.GetMaxRows(CompatibilityMode.Excel2003));
            }
            if (this.LastColumn > C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003))
            {
                this.LastColumn -= (C1XLBook.GetMaxColumns(CompatibilityMode.Excel2007) - C1XLBook.GetMaxColumns(CompatibilityMode.Excel2003));
            }
        }
        base.Write(writer);
        this.RowIndex = firstRow;
        ((RefToken)this).ColumnIndex = firstCol;
        this.LastRow = lastRow;
        this.LastColumn = lastCol;
    }

    // Converts the relative area to an absolute one at the specified cell.
    public new AreaToken ToRelative(int row, int col)
    {
        // The inverse of AreaToken.ToRelative, applying the same half-size rule to each corner.
        AreaToken find = new AreaToken(base.Book);
        find.RowIndex = this.RowIndex;
        ((RefToken)find).ColumnIndex = ((RefToken)this).ColumnIndex;
        find.LastRow = this.LastRow;
        find.LastColumn = this.LastColumn;
        ((RefToken)find).ColumnRefType = ((RefToken)this).ColumnRefType;
        find.RowRefType = this.RowRefType;
        find.LastColumnRefType = this.LastColumnRefType;
        find.ColumnIndex = this.ColumnIndex;
        if (((RefToken)find).ColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            find.RowIndex = (this.RowIndex == 0) ? row : (this.RowIndex < (maxRows / 2) ? row + this.RowIndex : row + this.RowIndex - maxRows);
        }
        if (find.RowRefType == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            int firstCol = ((RefToken)this).ColumnIndex;
            ((RefToken)find).ColumnIndex = (firstCol == 0) ? col : (firstCol < (maxCols / 2) ? col + firstCol : col + firstCol - maxCols);
        }
        if (find.LastColumnRefType == XLReferenceType.Relative)
        {
            int maxRows = base.Book.MaxRowCount;
            // The last row is converted when LastColumnRefType is Relative, and the last column
            // when this class's ColumnIndex (the last row's ref type) is Relative.
            find.LastRow = (this.LastRow == 0) ? row : (this.LastRow < (maxRows / 2) ? row + this.LastRow : row + this.LastRow - maxRows);
        }
        if (find.ColumnIndex == XLReferenceType.Relative)
        {
            int maxCols = base.Book.MaxColumnCount;
            find.LastColumn = (this.LastColumn == 0) ? col : (this.LastColumn < (maxCols / 2) ? col + this.LastColumn : col + this.LastColumn - maxCols);
        }
        find.mLockState = mLockState;
        return find;
    }
}

// Same as MemArea class, except this reference is at a Defined Name.
internal class RelativeMemAreaToken : MemAreaToken
{
    public RelativeMemAreaToken(C1XLBook book) : base(book)
    {
    }

    // Gets the type of the MemAreaN token.
    public override TokenType Type
    {
        get { return TokenType.MemAreaN; }
    }
}

internal class MemFuncToken : OperandToken
{
    private int reserved;

    public MemFuncToken(C1XLBook book) : this(book, 0)
    {
    }

    public MemFuncToken(C1XLBook book, int n) : base(book)
    {
        base.mLockState = TokenClass.IsReferenceTokenClassRelative;
        // The value is written back as a signed 16-bit length.
        this.reserved = n;
    }

    public int ExpressionLength
    {
        get { return this.reserved; }
        set { this.reserved = value; }
    }

    public override int Size
    {
        get { return 1 + 2; }
    }

    public override TokenType Type
    {
        get { return TokenType.MemFunc; }
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        this.reserved = reader.ReadInt16();
    }

    public override void Write(BinaryWriter writer)
    {
        // Writes the tag directly, followed by the 2-byte length, to match Size.
        writer.Write(this.TokenClassTag);
        writer.Write((Int16)reserved);
    }

    public override string ToString()
    {
        return string.Empty;
    }
}

internal class MemErrToken : OperandToken
{
    private int errorCode;

    public MemErrToken(C1XLBook book) : base(book)
    {
        // -1 marks an error code not yet read.
        this.errorCode = -1;
    }

    public override int Size
    {
        get { return 1 + 4 + 2; }
    }

    public override TokenType Type
    {
        get { return TokenType.MemErr; }
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        // Skips the 4 unused bytes. Write emits 4 zero bytes in their place, because the 0 is an
        // int.
        reader.BaseStream.Position += 4;
        this.errorCode = reader.ReadInt16();
    }

    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(0);
        writer.Write((Int16)this.errorCode);
    }

    public override string ToString()
    {
        return "ERR#";
    }
}

// Same as Ref class, except this cell reference is invalid.
internal class RefErrToken : RefToken
{
    public RefErrToken(C1XLBook book) : base(book)
    {
        // The base constructor's -1 defaults are replaced with 0 and absolute types.
        this.RowRefType = XLReferenceType.Absolute;
        this.ColumnRefType = XLReferenceType.Absolute;
        this.ColumnIndex = 0;
        this.RowIndex = 0;
        base.mLockState = TokenClass.IsValueTokenClassRelative;
    }

    public override TokenType Type
    {
        get { return TokenType.RefErr; }
    }

    public override string ToString()
    {
        return "#REF!";
    }
}

// Same as Area class, except that one or both cell references are invalid.
internal class AreaErrToken : AreaToken
{
    // Constructs an AreaErr token.
    public AreaErrToken(C1XLBook book) : base(book)
    {
    }

    // Constructs an AreaErr token using the specified Excel cell reference,
    // e.g. "A1:A4", "A1:C3".
    public AreaErrToken(C1XLBook book, string txt) : base(book, txt)
    {
    }

    // Gets the type of the AreaErr token.
    public override TokenType Type
    {
        get { return TokenType.AreaErr; }
    }

    // Converts the AreaErr token to its string equivalent.
    public override string ToString()
    {
        return "#REF!";
    }
}

internal abstract class ExtendedToken : OperandToken
{
    public ExtendedToken(C1XLBook book) : base(book)
    {
    }

    public override void Write(BinaryWriter writer)
    {
        // Extended tokens start with only the tag byte. Subclasses append their own fields.
        writer.Write(TokenClassTag);
    }
}

// The NameIndex specifies which name in the table is used.
internal class ExternalNameToken : ExtendedToken
{
    private int externSheetIndex;
    private int nameIndex;

    // Constructs a NameX Token.
    public ExternalNameToken(C1XLBook book)
        : base(book)
    {
        base.mLockState = TokenClass.IsValueTokenClassRelative;
        this.ExternSheetIndex = -1;
        // -1 marks both indices as unset. ToString then shows no sheet prefix, and Sheets returns
        // an empty array.
        this.NameIndex = -1;
    }

    public ExternalNameToken(C1XLBook book, int sheetIndex, int nameIndex)
        : this(book)
    {
        this.ExternSheetIndex = sheetIndex;
        this.NameIndex = nameIndex;
    }

    // Gets or sets the index to External Sheet table.
    public int ExternSheetIndex
    {
        get { return externSheetIndex; }
        set { externSheetIndex = value; }
    }

    // Gets or sets the index to Name table
    public int NameIndex
    {
        get { return this.nameIndex; }
        set { this.nameIndex = value; }
    }

    /// <summary>
    /// Array of sheet part for the extended name
    /// </summary>
    public XLSheet[] Sheets
    {
        get
        {
            List<XLSheet> sheets = new List<XLSheet>();
            if (ExternSheetIndex >= 0 && ExternSheetIndex < Book.sheetRecords.Count)
            {
                ExternSheet scrap = Book.sheetRecords[ExternSheetIndex];
                // Each sheet from the first to the last index, inclusive, is added, so these
                // indices must be valid in Book.Sheets.
                for (int i = scrap.FirstSheetIndex; i <= scrap.LastSheetIndex; i++)
                    sheets.Add(Book.Sheets[i]);
            }
            return sheets.ToArray();
        }
    }

    // Gets the length of the NameX token in bytes.
    public override int Size
    {
        get { return 1 + 2 + 2 + 2; }
    }

    // Gets the Type of the NameX token.
    public override TokenType Type
    {
        get { return TokenType.NameX; }
    }

    // Loads the NameX token from a BinaryReader.
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        this.ExternSheetIndex = reader.ReadUInt16();
        // The name index is 1-based on disk and stored 0-based here. Write adds the 1 back.
        this.NameIndex = reader.ReadUInt16() - 1;
        reader.BaseStream.Position += 2; // reserved: 0x0000
    }

    // Saves the NameX token to a BinaryWriter.
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write((ushort)ExternSheetIndex);
        writer.Write((ushort)(NameIndex + 1));
        writer.Write((ushort)0);
    }

    // Converts the NameX token to its string equivalent.
    public override string ToString()
    {
        // drawingRecords is checked first. NamedRanges is used only when the index falls outside
        // it.
        if ((NameIndex >= 0) && (NameIndex < Book.drawingRecords.Count))
        {
            ExternName name = Book.drawingRecords[NameIndex];
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
            // A name equal to "#REF!" prints only its SupBookName, without the '!' separator.
            if (name.Name.Equals("#REF!"))
            {
                sbuilder.Append(name.SupBookName);
            }
            else
            {
                if (ExternSheetIndex != -1)
                    sbuilder.Append(name.SupBookName).Append('!');
                sbuilder.Append(name.Name);
            }
            return sbuilder.ToString();
        }
        else if (NameIndex >= 0 && NameIndex < Book.NamedRanges.Count)
        {
            var name = Book.NamedRanges[NameIndex];
            if (!name.IsEmpty)
            {
                System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
                // The sheet prefix is added only when the name's Sheet points to an existing
                // sheet.
                if (name.Sheet >= 0 && name.Sheet < Book.Sheets.Count)
                    sbuilder.Append(Book.Sheets[name.Sheet].Name).Append('!');
                sbuilder.Append(name.Name);
                return sbuilder.ToString();
            }
        }
        return string.Empty;
    }
}
