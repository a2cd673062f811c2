/*
 * Writes a CMap program as text into a stream: WriteCMapBody emits the header and the name,
 * system-info, type and writing-mode entries; the mapping writers add one line per code or range;
 * WriteEndCMap closes the program with the trailer. The writers share the base stream and reuse a
 * caller-supplied StringBuilder, so the caller decides the order of sections. Any IPdfObject
 * written here must be direct, because the overrides reject indirect objects.
 */
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.CMap;
using GrapeCity.Documents.Pdf.Writer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GrapeCity.Documents.ColorSpaces
{
    internal class CMapStreamWriter : PdfStreamWriterBase
    {
        public CMapStreamWriter(System.IO.Stream stream): base(null, stream) { }

        /// <summary>
        /// Output goes through the handler for unencrypted data, so strings and names are written
        /// as-is.
        /// </summary>
        private protected override SecurityHandlerBase SecurityHandler => SecurityHandlerBase.DataNotEncrypted;

        public void WriteCMapBody(IPdfObject cmapName, PdfDict cidSystemInfo, DictSyntaxType syntaxType, IPdfObject cmapType, IPdfObject wMode)
        {
            // Order matters: the header comes first, then the CMapName entry, then CIDSystemInfo,
            // CMapType and WMode; a null cmapName, cmapType or wMode is left out because
            // WriteEntry skips null values.
            Write(CMapTokens.Header);
            WriteEntry(PdfName.Std.CMapName, cmapName);
            if (cidSystemInfo != null)
            {
                switch (syntaxType)
                {
                    // Writes the key, the entry count and the begin token, then one "key value
                    // def" line per entry. A syntaxType not handled by this switch writes no
                    // CIDSystemInfo at all.
                    case DictSyntaxType.BeginEnd:
                        {
                            Write((IPdfObject)PdfName.Std.CIDSystemInfo);
                            WriteInt(cidSystemInfo.Count);
                            Write(CMapTokens.BeginEndDictOpen);
                            WriteCRLF();
                            foreach (var de in cidSystemInfo)
                            {
                                WriteEntry(de.Key, de.Value);
                            }
                            Write(CMapTokens.BeginEndDictClose);
                            WriteCRLF();
                        }
                        break;
                    case DictSyntaxType.Pdf:
                        {
                            // Writes the dictionary between the open and close tokens, one entry
                            // per line, with no CIDSystemInfo key and no count written first.
                            Write(CMapTokens.PdfDictOpen);
                            WriteCRLF();
                            foreach (var de in cidSystemInfo)
                            {
                                AddDictEntry(de.Key, de.Value);
                                WriteCRLF();
                            }
                            Write(CMapTokens.PdfDictClose);
                            WriteCRLF();
                        }
                        break;
                }
            }
            WriteEntry(PdfName.Std.CMapType, cmapType);
            WriteEntry(PdfName.Std.WMode, wMode);
        }

        public void WriteEndCMap()
        {
            Write(CMapTokens.Trailer);
        }

        public void WriteUnicodeMapping(uint index, string format, string str, StringBuilder sb)
        {
            sb.Clear();
            sb.Append('<');
            sb.Append(index.ToString(format));
            sb.Append("> <");
            for (int i = 0; i < str.Length; i++)
                sb.Append(((int)str[i]).ToString("X4"));
            sb.Append('>');
            WriteLine(sb.ToString());
        }

        public void WriteCidMapping(uint begin, string format, ushort code, StringBuilder ss)
        {
            ss.Clear();
            ss.Append('<');
            ss.Append(begin.ToString(format));
            ss.Append("> ");
            // The CID is written in decimal, so begin 0x20, format "X4" and code 3 give "<0020>
            // 3".
            ss.Append(code.ToString());
            WriteLine(ss.ToString());
        }

        public void WriteCidRangeEntry(uint beginAndEnd, string format, ushort code, StringBuilder ss)
        {
            // A one-code range uses the same start and end, so 0x20 with "X4" and code 5 gives
            // "<0020> <0020> 5".
            string str = beginAndEnd.ToString(format);
            ss.Clear();
            ss.Append('<');
            ss.Append(str);
            ss.Append("> <");
            ss.Append(str);
            ss.Append("> ");
            ss.Append(code.ToString());
            WriteLine(ss.ToString());
        }

        public void WriteCodeMappings(List<CMapTable.CMapPair>[] tables, int count)
        {
            // The count is written as given and is not checked against the number of lines written
            // below.
            WriteCountAndKeyword(CMapTokens.BeginCodeSpaceRange, count);
            for (int i = 0; i < tables.Length; i++)
            {
                if (tables[i] != null)
                {
                    // Table i holds codes that are i+1 bytes wide, so i = 1 gives "X4" and code
                    // 0x41 is written as "0041"; null tables are skipped.
                    var format = $"X{(i + 1) * 2}";
                    foreach (var item in tables[i])
                    {
                        WriteLine($"<{item.code.ToString(format)}> <{item.unicode.ToString(format)}>");
                    }
                }
            }
            WriteKeyword(CMapTokens.EndCodeSpaceRange);
        }
        public void WriteEntry(PdfName key, IPdfObject obj)
        {
            if (obj == null)
                return;
            key.WriteTo(this);
            obj.Write(this);
            // Byte 32 is a space, which separates the value from the def token.
            WriteByte(32);
            Write(CMapTokens.Def);
            WriteCRLF();
        }
        public void WriteCountAndKeyword(byte[] key, int value)
        {
            // Writes the count, then the keyword, for example "3 " followed by the token.
            WriteIntValue(value);
            WriteByte(32);
            Write(key);
            WriteCRLF();
        }
        public void WriteKeyword(byte[] key)
        {
            Write(key);
            WriteCRLF();
        }
        /// <summary>
        /// Writes the specified object to the output.
        /// </summary>
        public override void Write(IPdfObject obj)
        {
            if (obj == null)
                WriteNull();
            else
            {
                // Indirect objects throw InvalidOperationException, so only direct values can be
                // written inline here.
                if (obj.Indirect)
                    throw new InvalidOperationException();
                obj.Write(this);
            }
        }

        /// <summary>
        /// Adds the given dictionary entry to the output.
        /// </summary>
        public override void AddDictEntry(PdfName key, IPdfObject value)
        {
            if (value == null)
                return;
            // Null values are skipped rather than written as null, unlike Write.
            if (value.Indirect)
                throw new InvalidOperationException();
            BeginEntry(key);
            value.Write(this);
            EndEntry();
        }
    }
}
