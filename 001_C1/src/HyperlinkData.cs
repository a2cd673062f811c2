/*
 * Holds one hyperlink attached to a block of cells and converts it to and from a binary hyperlink
 * record. Read takes the four block bounds, then hands the rest to Load. Load reads a header, an
 * option word and, depending on its flag bits, optional location and description strings, the link
 * target and an anchor. BuildBytes goes the other way: it derives the flags from the target,
 * location and description, splits the target at its last '#', and writes the pieces in the order
 * Load expects. ToBytes and ReadAddress use the same encoding for a bare target with no block
 * bounds.
 */
using System;
using System.IO;
using System.Text;

internal class HyperlinkData
{
    #region fields
    /// <summary>
    /// Inclusive bounds of the cell block; Write emits them as unsigned 16-bit values, so larger
    /// values wrap.
    /// </summary>
    internal int RowFirst;
    internal int RowLast;
    internal int ColumnFirst;
    internal int ColumnLast;
    /// <summary>
    /// The link target, including any '#anchor' part; Url returns it unchanged.
    /// </summary>
    internal string Address;
    /// <summary>
    /// Location and Description are optional and are written only when non-empty.
    /// </summary>
    internal string Location;
    internal string Description;
    #endregion

    #region ctor
    internal HyperlinkData(int row, int col, string url)
    {
        this.RowFirst = this.RowLast = row;
        this.ColumnFirst = this.ColumnLast = col;
        this.Address = url;
    }

    internal HyperlinkData(int row, int col, int rowSpan, int colSpan, string url)
    {
        this.RowFirst = row;
        // Spans below 1 count as 1; for example, rowSpan 0 or 3 at row 5 gives RowLast 5 or 7.
        this.RowLast = row + Math.Max(1, rowSpan) - 1;
        this.ColumnFirst = col;
        this.ColumnLast = col + Math.Max(1, colSpan) - 1;
        this.Address = url;
    }

    internal HyperlinkData(BiffReader reader)
    {
        this.Read(reader);
    }
    #endregion

    #region Object Model
    public string Url
    {
        get
        {
            return this.Address;
        }
    }
    #endregion

    #region readwrite
    internal void Read(BiffReader reader)
    {
        // Bounds are read in the same order Write emits them.
        this.RowFirst = reader.ReadShort();
        this.RowLast = reader.ReadShort();
        this.ColumnFirst = reader.ReadShort();
        this.ColumnLast = reader.ReadShort();

        //read link string
        this.Address = Load(reader, out this.Location, out this.Description);
    }

    internal static string ReadAddress(BiffReader reader)
    {
        string location, description;
        return Load(reader, out location, out description);
    }

    private static string Load(BiffReader reader, out string location, out string description)
    {
        string strUrl = string.Empty;
        location = description = null;

        // The header block is consumed without being checked, and one int is skipped before the
        // option flags.
        byte[] headerBytes = reader.ReadByteArray(HEADER.Length);
        reader.ReadInt();
        LinkFlags linkType = (LinkFlags)reader.ReadInt();

        // Optional parts come in a fixed order: location, description, target, anchor. Each string
        // is preceded by a count that includes its terminating null.
        if ((linkType & LinkFlags.HasLocation) == LinkFlags.HasLocation)
        {
            location = ReadChars(reader, reader.ReadInt(), true);
        }

        if ((linkType & LinkFlags.HasDescription) == LinkFlags.HasDescription)
        {
            description = ReadChars(reader, reader.ReadInt(), true);
        }

        // A UNC target is stored inline. Otherwise, a relative-path flag means a moniker block
        // follows, identified by its 16-byte type header.
        if ((linkType & LinkFlags.UncPath) == LinkFlags.UncPath)
        {
            strUrl = ReadChars(reader, reader.ReadInt(), true);
        }
        else if ((linkType & LinkFlags.RelativePath) == LinkFlags.RelativePath)
        {
            // compare the GUID to the file moniker and URL moniker GUIDs
            headerBytes = reader.ReadByteArray(HyperlinkData.HEADER.Length);
            if (CompareArrays(headerBytes, HyperlinkData.HEADER_URI))
            {
                // File moniker layout: a 16-bit up-level count (read and discarded), a byte count,
                // the narrow path bytes, 24 skipped bytes, then an optional wide-character copy of
                // the path.
                reader.ReadInt16();
                int cbBytes = reader.ReadInt();
                byte[] urlBytes = ReadBytes(reader, cbBytes);
                reader.ReadByteArray(24);
                if (reader.ReadInt() > 0)
                {
                    int byteLength = reader.ReadInt();
                    reader.ReadInt16();
                    string strWorkbook = "file:///" + ReadChars(reader, byteLength / 2, false);
                    strUrl = strWorkbook;
                }
                else
                {
                    // Without the wide copy, the narrow bytes are decoded as ASCII.
                    strUrl = "file:///" + System.Text.Encoding.ASCII.GetString(urlBytes);
                }
            }
            else if (CompareArrays(headerBytes, HyperlinkData.HEADER_URL))
            {
                // url char range
                int charCount = reader.ReadInt();
                // The stored value is a byte count, halved into characters, and everything from
                // the first embedded null onward is cut off.
                strUrl = ReadChars(reader, charCount / 2, true);
                strUrl = strUrl.Split('\0')[0];
            }
        }

        // Read the anchor value
        if ((linkType & LinkFlags.HasSubAddress) == LinkFlags.HasSubAddress)
        {
            // The anchor count includes its null, which ReadChars drops, and the anchor is
            // appended after a '#'.
            int count = reader.ReadInt();
            string val = ReadChars(reader, count, true);
            strUrl += "#" + val;
        }

        return strUrl;
    }

    internal void Write(BiffWriter writer)
    {
        // The casts keep the low 16 bits, matching the ReadShort calls in Read.
        writer.Write((ushort)this.RowFirst);
        writer.Write((ushort)this.RowLast);
        writer.Write((ushort)this.ColumnFirst);
        writer.Write((ushort)this.ColumnLast);
        writer.Write(BuildBytes(this.Address, this.Location, this.Description));
    }

    //helpers
    internal static byte[] ToBytes(string url)
    {
        return BuildBytes(url, null, null);
    }

    internal static byte[] BuildBytes(string url, string location, string description)
    {
        // Everything is written into the writer's underlying MemoryStream, whose contents are
        // returned at the end.
        BiffWriter writer = new BiffWriter(null, -1);
        //write header
        writer.WriteRecordHeader(RecordType.HLINK);
        writer.Write(HEADER);
        writer.Write(2);

        //write hlink Options
        LinkFlags hyperlinkOptions = GetHyperlinkTypes(url, location, description);
        writer.Write((int)hyperlinkOptions);

        //write strings
        if ((hyperlinkOptions & LinkFlags.HasLocation) == LinkFlags.HasLocation)
        {
            // Each length counts the characters plus the terminating null that WriteString
            // appends.
            writer.Write(location.Length + 1);
            WriteString(writer, location, true);
        }

        if ((hyperlinkOptions & LinkFlags.HasDescription) == LinkFlags.HasDescription)
        {
            writer.Write(description.Length + 1);
            WriteString(writer, description, true);
        }

        url = url ?? string.Empty;
        string anchorValue = string.Empty;
        // Only the last '#' splits target from anchor: a#b#c gives target a#b and anchor c. For
        // #Sheet1!A1, the target becomes empty and only the anchor is written.
        int iAnchor = url.LastIndexOf('#');
        if (iAnchor > -1)
        {
            anchorValue = url.Substring(iAnchor + 1);
            url = url.Substring(0, iAnchor);
        }

        //save moniker urls
        if ((hyperlinkOptions & LinkFlags.UncPath) == LinkFlags.UncPath)
        {
            writer.Write(url.Length + 1);
            WriteString(writer, url, true);
        }
        else if ((hyperlinkOptions & LinkFlags.RelativePath) == LinkFlags.RelativePath)
        {
            if (IsUriOnly(url))
            {
                writer.Write(HyperlinkData.HEADER_URL);
                writer.Write(2 * (url.Length + 1));
                WriteString(writer, url, true);
            }
            else if (url.Length > 0) // External reference, at least the filename
            {
                writer.Write(HyperlinkData.HEADER_URI);
                // Forward slashes become backslashes before leading ..\ segments are counted and
                // stripped; for example, ../../a.xls gives upCount 2 and refUrl a.xls.
                url = url.Replace('/', '\\');

                int upCount = 0;
                string refUrl = url;
                while (refUrl.StartsWith("..\\"))
                {
                    refUrl = refUrl.Substring(3);
                    upCount++;
                }
                writer.Write((short)upCount);
                // The narrow copy uses Encoding.Default, and its stored length counts the zero
                // byte written after it.
                byte[] bytesFile = Encoding.Default.GetBytes(refUrl);
                writer.Write((bytesFile.Length + 1));
                writer.Write(bytesFile);
                writer.Write((byte)0); //null terminator

                writer.Write((byte)0xff);
                writer.Write((byte)0xff);
                writer.Write((byte)0xad);
                writer.Write((byte)0xde);

                for (int i = 0; i < 20; i++)
                {
                    writer.Write((byte)0);
                }

                // Save the filename in Unicode for better compatability
                writer.Write(6 + (refUrl.Length * 2));
                writer.Write(refUrl.Length * 2);
                writer.Write((short)3);
                WriteString(writer, refUrl, false);
            }
        }

        //write the anchor
        if ((hyperlinkOptions & LinkFlags.HasSubAddress) == LinkFlags.HasSubAddress)
        {
            writer.Write(anchorValue.Length + 1);
            WriteString(writer, anchorValue, true);
        }

        //get the bytes from the writer
        MemoryStream ms = writer.BaseWriter.BaseStream as MemoryStream;
        byte[] bytes = ms.ToArray();
        ms.Dispose();
        return bytes;
    }

    private static bool CompareArrays(byte[] target, byte[] pattern)
    {
        // Only 16-byte arrays can match, and every header compared here is 16 bytes long.
        if (target.Length != 16 || pattern.Length != 16)
        {
            return false;
        }

        for (int i = 0; i < 16; i++)
        {
            if (target[i] != pattern[i])
            {
                return false;
            }
        }

        return true;
    }

    private static string ReadChars(BiffReader reader, int charCount, bool hasTerminatingNull)
    {
        // grow with the data actually present instead of trusting the stored count
        StringBuilder chars = new StringBuilder();
        for (int i = 0; i < charCount; i++)
        {
            // Each character is one 16-bit unit, so charCount is measured in characters, not
            // bytes.
            chars.Append((char)reader.ReadShort());
        }

        // Math.Max keeps a zero count from producing a negative length when a null is expected; 4
        // units with a null give a 3-character string.
        int length = chars.Length - (hasTerminatingNull ? 1 : 0);
        return chars.ToString(0, Math.Max(0, length));
    }

    private static byte[] ReadBytes(BiffReader reader, int count)
    {
        // A zero or negative count goes straight to ReadByteArray. Larger counts are read in
        // chunks of at most 4096 bytes, stopping early if a read returns nothing.
        if (count <= 0)
        {
            return reader.ReadByteArray(count);
        }

        using (MemoryStream ms = new MemoryStream())
        {
            while (count > 0)
            {
                byte[] chunk = reader.ReadByteArray(Math.Min(count, 4096));
                if (chunk == null || chunk.Length == 0)
                {
                    break;
                }

                ms.Write(chunk, 0, chunk.Length);
                count -= chunk.Length;
            }

            return ms.ToArray();
        }
    }

    private static void WriteString(BiffWriter writer, string text, bool hasNullTerm)
    {
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            writer.Write((ushort)chars[i]);
        }

        if (hasNullTerm)
        {
            // The terminator is a single 16-bit zero, which ReadChars later drops as one trailing
            // unit.
            writer.Write((ushort)0);
        }
    }
    #endregion

    #region helpers
    // This method determines whether the hyperlink is just a URI
    private static bool IsUriOnly(string url)
    {
        if (url == null || url.Length == 0)
        {
            return false;
        }

        // Matching is case-insensitive; a scheme prefix or a web-page suffix is enough, so
        // report.aspx counts as a URI while report.xlsx does not.
        string urlLower = url.ToLower();
        if (urlLower.StartsWith("http:") ||
            urlLower.StartsWith("https:") ||
            urlLower.StartsWith("mailto:") ||
            urlLower.StartsWith("ftp:") ||
            urlLower.StartsWith("file:"))
        {
            return true;
        }

        if (urlLower.EndsWith("/") ||
            urlLower.EndsWith(".htm") ||
            urlLower.EndsWith(".html") ||
            urlLower.EndsWith(".asp") ||
            urlLower.EndsWith(".aspx"))
        {
            return true;
        }

        return false;
    }

    // Gets the types of a hyperlink given the parameters
    private static LinkFlags GetHyperlinkTypes(string url, string location, string description)
    {
        if (url == null)
        {
            url = string.Empty;
        }

        LinkFlags hyperlinkOptions = 0;
        // Every target not starting with '#' gets RelativePath, even an empty one. A purely
        // internal link such as #Sheet1!A1 gets only HasSubAddress.
        if (!url.StartsWith("#"))
        {
            hyperlinkOptions |= LinkFlags.RelativePath;
        }

        // A leading double backslash marks a UNC path, which BuildBytes writes inline rather than
        // as a moniker.
        if (url.StartsWith("\\\\"))
        {
            hyperlinkOptions |= LinkFlags.AbsolutePath | LinkFlags.UncPath;
        }

        if (url != null && url.IndexOf("#") > -1)
        {
            hyperlinkOptions |= LinkFlags.HasSubAddress;
        }

        if (IsUriOnly(url))
        {
            hyperlinkOptions |= LinkFlags.AbsolutePath;
        }

        // Drive-letter paths such as C:\x, and parent-relative paths starting with ..\ or ../,
        // also get AbsolutePath.
        if (url.Length >= 3 && (url[1] == ':'))
        {
            if (url[2] == '\\' || url[2] == '/')
            {
                hyperlinkOptions |= LinkFlags.AbsolutePath;
            }
        }

        if (url.Length >= 3 && (url[0] == '.' && url[1] == '.'))
        {
            if (url[2] == '\\' || url[2] == '/')
            {
                hyperlinkOptions |= LinkFlags.AbsolutePath;
            }
        }

        if (!string.IsNullOrEmpty(location))
        {
            hyperlinkOptions |= LinkFlags.HasLocation;
        }

        if (!string.IsNullOrEmpty(description))
        {
            hyperlinkOptions |= LinkFlags.HasDescription;
        }

        return hyperlinkOptions;
    }
    #endregion

    #region constants
    // {79EAC9D0-BAF9-11CE-8C82-00AA004BA90B}
    private static byte[] HEADER = new byte[] { 0xd0, 0xc9, 0xea, 0x79, 0xf9, 0xba, 0xce, 0x11, 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b };

    // URL Moniker
    // {79EAC9E0-BAF9-11CE-8C82-00AA004BA90B}
    private static byte[] HEADER_URL = new byte[] { 0xe0, 0xc9, 0xea, 0x79, 0xf9, 0xba, 0xce, 0x11, 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b };

    // File Moniker
    // {00000303-0000-0000-C000-000000000046}
    private static byte[] HEADER_URI = new byte[] { 0x03, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 };

    /// <summary>
    /// Flags are tested by full-mask equality throughout, so a flag counts as set only when all of
    /// its bits are present.
    /// </summary>
    [Flags]
    private enum LinkFlags
    {
        RelativePath = 0x01,
        AbsolutePath = 0x02,
        HasLocation = 0x14,
        HasSubAddress = 0x08,
        HasDescription = 0x80,
        UncPath = 0x100,
    }
    #endregion
}
