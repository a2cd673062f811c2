/*
 * Copies package parts that the spreadsheet model keeps as raw bytes between an IPackage and a
 * SpreadsheetDocument. ReadPackage parses the content-type entries once and hands them to the
 * readers that need them. It then pulls ActiveX, optional VBA, embedded, toolbar, model item data
 * and label info parts into document fields. PackageModelWriter writes those byte fields back
 * under their part names and also serialises each worksheet's form control state as a numbered
 * ctrlProps part through FormControlWriter. The vba flag gates the VBA parts on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel;

internal partial class PackageModelReader : PackageHelpers
{
	/// <summary>
	/// The content-type list is read a single time and shared by ReadContentTypes, ReadActiveXParts
	/// and ReadToolbar.
	/// </summary>
	public static void ReadPackage(IPackage package, SpreadsheetDocument output, bool vba)
	{
		IReadOnlyList<ContentTypeEntry> readOnlyList = ContentTypesReader.ReadEntries(package);
		ReadContentTypes(output, readOnlyList);
		ReadActiveXParts(package, output, readOnlyList);
		if (vba)
		{
			ReadVbaParts(package, output);
		}
		ReadEmbeddings(package, output);
		ReadToolbar(readOnlyList, package, output);
		ReadModelItemData(package, output);
		ReadLabelInfo(package, output);
	}

	/// <summary>
	/// Stores the part's bytes unparsed; x stays untouched when the part is missing.
	/// </summary>
	private static void ReadModelItemData(IPackage parts, SpreadsheetDocument output)
	{
		IPackageEntry opcPart = parts.GetEntry("xl/model/item.data");
		if (opcPart != null)
		{
			output.x = ReadAllBytes(opcPart);
		}
	}

	/// <summary>
	/// A present but empty part leaves z unset, which matches the writer skipping null or empty
	/// text.
	/// </summary>
	private static void ReadLabelInfo(IPackage parts, SpreadsheetDocument output)
	{
		IPackageEntry opcPart = parts.GetEntry("docMetadata/LabelInfo.xml");
		if (opcPart != null)
		{
			byte[] array = ReadAllBytes(opcPart);
			if (array != null && array.Length != 0)
			{
				output.z = System.Text.Encoding.UTF8.GetString(array);
			}
		}
	}

	/// <summary>
	/// Only the first entry with the attached-toolbars content type is kept, stored together with
	/// its part name as given in the content types so the writer can reuse that name.
	/// </summary>
	private static void ReadToolbar(IReadOnlyList<ContentTypeEntry> contentTypes, IPackage parts, SpreadsheetDocument output)
	{
		foreach (ContentTypeEntry contentTypeEntry in contentTypes)
		{
			if (!(contentTypeEntry.ContentType != "application/vnd.ms-excel.attachedToolbars"))
			{
				string partName = contentTypeEntry.PartName;
				output.n = new NamedBinaryPart(contentTypeEntry.PartName, ReadAllBytes(parts.GetEntry(PackageHelpers.a(partName))));
				break;
			}
		}
	}

	/// <summary>
	/// Upserts one PartContentInfo per extension into NamedStyleMap; entries without an extension
	/// are skipped, and a repeated extension keeps its first object but takes the last content type
	/// seen.
	/// </summary>
	private static void ReadContentTypes(SpreadsheetDocument document, IReadOnlyList<ContentTypeEntry> entries)
	{
		Dictionary<string, PartContentInfo> contentTypes = document.NamedStyleMap;
		foreach (ContentTypeEntry item in entries)
		{
			if (!string.IsNullOrEmpty(item.Extension))
			{
				if (!contentTypes.TryGetValue(item.Extension, out var value))
				{
					value = new PartContentInfo();
					value.Extension = item.Extension;
					contentTypes.Add(item.Extension, value);
				}
				value.ContentType = item.ContentType;
			}
		}
	}

	/// <summary>
	/// The three collections are replaced on every call. For each Override entry with the ActiveX
	/// XML content type, the XML part goes into j keyed by its resolved name, and Dictionary.Add
	/// throws on a repeated name. A sibling .bin part (xl/activeX/activeX1.xml gives
	/// xl/activeX/activeX1.bin) goes into l, and a .rels part into k, each only when present.
	/// </summary>
	private static void ReadActiveXParts(IPackage package, SpreadsheetDocument document, IReadOnlyList<ContentTypeEntry> entries)
	{
		document.l = new List<KeyValuePair<string, byte[]>>();
		document.j = new Dictionary<string, byte[]>();
		document.k = new List<KeyValuePair<string, byte[]>>();
		foreach (ContentTypeEntry item in entries)
		{
			if (!(item.Kind != "Override") && !(item.ContentType != "application/vnd.ms-office.activeX+xml"))
			{
				string text = item.PartName;
				text = PackageHelpers.a(text);
				IPackageEntry xmlPart = package.GetEntry(text);
				document.j.Add(text, ReadAllBytes(xmlPart));
				string partName = Path.ChangeExtension(text, ".bin");
				IPackageEntry binPart = package.GetEntry(partName);
				if (binPart != null)
				{
					document.l.Add(new KeyValuePair<string, byte[]>(partName, ReadAllBytes(binPart)));
				}
				string relsPath = GetRelsPath(text);
				IPackageEntry relsPart = package.GetEntry(relsPath);
				if (relsPart != null)
				{
					document.k.Add(new KeyValuePair<string, byte[]>(relsPath, ReadAllBytes(relsPart)));
				}
			}
		}
	}

	/// <summary>
	/// Inserts a _rels folder before the file name and appends .rels: xl/activeX/activeX1.xml gives
	/// xl/activeX/_rels/activeX1.xml.rels; a name without a slash gives _rels/name.rels.
	/// </summary>
	internal static string GetRelsPath(string name)
	{
		int num = name.LastIndexOf('/') + 1;
		string folder = name.Substring(0, num);
		string fileName = name.Substring(num) + ".rels";
		return folder + "_rels/" + fileName;
	}

	/// <summary>
	/// Each of the five VBA parts is read independently, and a missing one leaves its field
	/// unchanged.
	/// </summary>
	private static void ReadVbaParts(IPackage parts, SpreadsheetDocument output)
	{
		IPackageEntry projectPart = parts.GetEntry("xl/vbaProject.bin");
		if (projectPart != null)
		{
			output.o = ReadAllBytes(projectPart);
		}
		IPackageEntry relsPart = parts.GetEntry("xl/_rels/vbaProject.bin.rels");
		if (relsPart != null)
		{
			output.s = ReadAllBytes(relsPart);
		}
		IPackageEntry signaturePart = parts.GetEntry("xl/vbaProjectSignature.bin");
		if (signaturePart != null)
		{
			output.p = ReadAllBytes(signaturePart);
		}
		IPackageEntry agileSignaturePart = parts.GetEntry("xl/vbaProjectSignatureAgile.bin");
		if (agileSignaturePart != null)
		{
			output.q = ReadAllBytes(agileSignaturePart);
		}
		IPackageEntry v3SignaturePart = parts.GetEntry("xl/vbaProjectSignatureV3.bin");
		if (v3SignaturePart != null)
		{
			output.r = ReadAllBytes(v3SignaturePart);
		}
	}

	/// <summary>
	/// Every entry whose name starts with xl/embeddings/ is kept under its full name, so the writer
	/// puts it back at the same path.
	/// </summary>
	private static void ReadEmbeddings(IPackage parts, SpreadsheetDocument output)
	{
		output.m = new List<KeyValuePair<string, byte[]>>();
		foreach (IPackageEntry item in GetPartsWithPrefix(parts, "xl/embeddings/"))
		{
			output.m.Add(new KeyValuePair<string, byte[]>(item.Name, ReadAllBytes(item)));
		}
	}

	/// <summary>
	/// Asks for exactly the length the entry reports; BinaryReader.ReadBytes returns a shorter
	/// array if the stream ends early.
	/// </summary>
	public static byte[] ReadAllBytes(IPackageEntry part)
	{
		using Stream baseStream = part.Open();
		using BinaryReader binaryReader = new BinaryReader(baseStream);
		return binaryReader.ReadBytes(Convert.ToInt32(part.Length));
	}

	/// <summary>
	/// The prefix match is ordinal and case-sensitive, and the query runs lazily as the caller
	/// enumerates it.
	/// </summary>
	private static IEnumerable<IPackageEntry> GetPartsWithPrefix(IPackage package, string prefix)
	{
		return package.GetEntries().Where((IPackageEntry p) => p.Name.StartsWith(prefix, StringComparison.Ordinal));
	}
}
internal class PackageModelWriter : PackageHelpers
{
	/// <summary>
	/// VBA relationships are not written here but through WriteVbaRelationships.
	/// </summary>
	public static void WriteParts(IPackage package, SpreadsheetDocument document, bool vba)
	{
		WriteActiveXParts(package, document);
		WriteControlProperties(package, document);
		if (vba)
		{
			WriteVbaParts(package, document);
		}
		if (document.m != null)
		{
			foreach (KeyValuePair<string, byte[]> ole2Record in document.m)
			{
				WritePart(package, ole2Record.Key, ole2Record.Value);
			}
		}
		NamedBinaryPart toolbar = document.n;
		if (toolbar != null)
		{
			WritePart(package, PackageHelpers.a(toolbar.PartName), toolbar.Bytes);
		}
		WriteModelParts(package, document);
	}

	/// <summary>
	/// Item data is written only when document.a() returns true; label info only when the text is
	/// non-empty, encoded back as UTF-8.
	/// </summary>
	private static void WriteModelParts(IPackage package, SpreadsheetDocument document)
	{
		if (document.a())
		{
			WritePart(package, "xl/model/item.data", document.x);
		}
		string labelInfo = document.z;
		if (!string.IsNullOrEmpty(labelInfo))
		{
			WritePart(package, "docMetadata/LabelInfo.xml", System.Text.Encoding.UTF8.GetBytes(labelInfo));
		}
	}

	/// <summary>
	/// Each collection filled by ReadActiveXParts is written back unchanged under its stored name;
	/// a null collection is skipped.
	/// </summary>
	private static void WriteActiveXParts(IPackage package, SpreadsheetDocument document)
	{
		if (document.l != null)
		{
			foreach (KeyValuePair<string, byte[]> activeXBinRecord in document.l)
			{
				WritePart(package, activeXBinRecord.Key, activeXBinRecord.Value);
			}
		}
		if (document.j != null)
		{
			foreach (KeyValuePair<string, byte[]> activeXRecord in document.j)
			{
				WritePart(package, activeXRecord.Key, activeXRecord.Value);
			}
		}
		if (document.k != null)
		{
			foreach (KeyValuePair<string, byte[]> activeXRelsRecord in document.k)
			{
				WritePart(package, activeXRelsRecord.Key, activeXRelsRecord.Value);
			}
		}
	}

	/// <summary>
	/// The counter runs across all worksheets and is not reset per sheet, so two controls on the
	/// first sheet and one on the second become ctrlProp1.xml to ctrlProp3.xml.
	/// </summary>
	private static void WriteControlProperties(IPackage package, SpreadsheetDocument document)
	{
		int index = 1;
		foreach (Worksheet2 worksheet in document.Worksheets2)
		{
			foreach (ControlProperties control in worksheet.Extents.ce)
			{
				string name = $"xl/ctrlProps/ctrlProp{index++}.xml";
				using Stream stream = package.OpenEntry(name).Open();
				FormControlWriter.Write(control.h, stream);
			}
		}
	}

	/// <summary>
	/// Each part is written only when its own condition holds, independent of the others.
	/// </summary>
	private static void WriteVbaParts(IPackage package, SpreadsheetDocument document)
	{
		if (document.IsFinalized)
		{
			WritePart(package, "xl/vbaProject.bin", document.o);
		}
		if (document.t)
		{
			WritePart(package, "xl/vbaProjectSignature.bin", document.p);
		}
		if (document.u)
		{
			WritePart(package, "xl/vbaProjectSignatureAgile.bin", document.q);
		}
		if (document.v)
		{
			WritePart(package, "xl/vbaProjectSignatureV3.bin", document.r);
		}
	}

	/// <summary>
	/// Kept apart from WriteParts so callers decide when this part is emitted; it needs both the
	/// vba flag and w to be true.
	/// </summary>
	public static void WriteVbaRelationships(IPackage package, SpreadsheetDocument document, bool vba)
	{
		if (vba && document.w)
		{
			WritePart(package, "xl/_rels/vbaProject.bin.rels", document.s);
		}
	}

	/// <summary>
	/// Opens the named entry and writes the whole array to it, disposing the stream afterwards.
	/// </summary>
	private static void WritePart(IPackage package, string name, byte[] value)
	{
		using Stream stream = package.OpenEntry(name).Open();
		stream.Write(value, 0, value.Length);
	}
}
