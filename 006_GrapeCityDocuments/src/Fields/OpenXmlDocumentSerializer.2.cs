/*
 * Moves font-table entries and numbering definitions between the library's Word object model and
 * Open XML Wordprocessing elements. On the font side, CreateFont builds a w:font from a FontInfo
 * and hands its character set, signature and embedded faces to helpers, while the Read* helpers
 * parse the hex text attributes back into the model. WriteMainNumbering and WriteGlossaryNumbering
 * pass every child of a numbering part to ReadNumberingElement, which either registers or restores
 * list templates. GetOrCreateNumberingPart goes the other way and rebuilds the part from the
 * collection. Both directions set the shared currentNumberingPart, and parts already consumed are
 * removed from pendingParts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Word;
using OpenXmlPart = DocumentFormat.OpenXml.Packaging.OpenXmlPart;
using W = DocumentFormat.OpenXml.Wordprocessing;
namespace GrapeCity.Documents.Fields
{
    internal partial class OpenXmlDocumentSerializer
    {
		/// <summary>
		/// Each optional child is emitted only when the matching Has flag is set or the collection
		/// is non-empty, so a sparse font is written back just as sparse. Every embedded style
		/// found in Embedded becomes its own font part through EmbedFont.
		/// </summary>
		private W.Font CreateFont(GrapeCity.Documents.Word.FontInfo fontInfo, DocumentFormat.OpenXml.Packaging.FontTablePart fontTablePart)
		{
			W.Font font = new W.Font();
			font.Name = (DocumentFormat.OpenXml.StringValue)fontInfo.Name;
			if (fontInfo.HasFamily)
			{
				W.FontFamily fontFamily = new W.FontFamily();
				fontFamily.Val = (DocumentFormat.OpenXml.EnumValue<W.FontFamilyValues>)fontInfo.Family;
				font.FontFamily = fontFamily;
			}
			if (fontInfo.HasTrueType)
			{
				W.NotTrueType notTrueType = new W.NotTrueType();
				// The element is negated: a TrueType value of true writes Val false.
				notTrueType.Val = (DocumentFormat.OpenXml.OnOffValue)(!fontInfo.TrueType);
				font.NotTrueType = notTrueType;
			}
			if (fontInfo.HasPitch)
			{
				W.Pitch pitch = new W.Pitch();
				pitch.Val = (DocumentFormat.OpenXml.EnumValue<W.FontPitchValues>)fontInfo.Pitch;
				font.Pitch = pitch;
			}
			// One w:charset element carries both the hex code and the strict character set, so
			// either flag is enough to emit it.
			if (fontInfo.HasCharSet || fontInfo.HasCharSetCode)
			{
				font.FontCharSet = CreateFontCharSet(fontInfo);
			}
			if (fontInfo.AlternateNames.Count > 0)
			{
				W.AltName altName = new W.AltName();
				// Names are joined with bare commas, the separator that ReadAlternateNames splits
				// on.
				altName.Val = (DocumentFormat.OpenXml.StringValue)string.Join(",", fontInfo.AlternateNames);
				font.AltName = altName;
			}
			if (fontInfo.HasPanose)
			{
				W.Panose1Number panose1Number = new W.Panose1Number();
				panose1Number.Val = (DocumentFormat.OpenXml.HexBinaryValue)ToHexString(fontInfo.Panose);
				font.Panose1Number = panose1Number;
			}
			if (fontInfo.Signature.HasData)
			{
				font.FontSignature = CreateFontSignature(fontInfo.Signature);
			}
			if (fontInfo.Embedded.TryGetValue(GrapeCity.Documents.Word.EmbeddedFontType.Regular, out GrapeCity.Documents.Word.EmbeddedFont regular))
			{
				font.EmbedRegularFont = EmbedFont<W.EmbedRegularFont>(regular, fontTablePart);
			}
			if (fontInfo.Embedded.TryGetValue(GrapeCity.Documents.Word.EmbeddedFontType.Bold, out GrapeCity.Documents.Word.EmbeddedFont bold))
			{
				font.EmbedBoldFont = EmbedFont<W.EmbedBoldFont>(bold, fontTablePart);
			}
			if (fontInfo.Embedded.TryGetValue(GrapeCity.Documents.Word.EmbeddedFontType.Italic, out GrapeCity.Documents.Word.EmbeddedFont italic))
			{
				font.EmbedItalicFont = EmbedFont<W.EmbedItalicFont>(italic, fontTablePart);
			}
			if (fontInfo.Embedded.TryGetValue(GrapeCity.Documents.Word.EmbeddedFontType.BoldItalic, out GrapeCity.Documents.Word.EmbeddedFont boldItalic))
			{
				font.EmbedBoldItalicFont = EmbedFont<W.EmbedBoldItalicFont>(boldItalic, fontTablePart);
			}
			return font;
		}

		/// <summary>
		/// Null elements and blank values add nothing. Given "Arial,,Helvetica", empty entries are
		/// dropped and "Arial" and "Helvetica" are appended. Entries are not trimmed, so "Arial,
		/// Helvetica" adds " Helvetica" with its leading space.
		/// </summary>
		private void ReadAlternateNames(W.AltName altName, IList<string> names)
		{
			string text = altName?.Val?.Value;
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			string[] parts = text.Split(new char[]
			{
				','
			}, int.MaxValue, StringSplitOptions.RemoveEmptyEntries);
			foreach (string name in parts)
			{
				if (!string.IsNullOrWhiteSpace(name))
				{
					names.Add(name);
				}
			}
		}

		/// <summary>
		/// Val is read as a hex byte: "CC" gives 204. Text that is blank, not hex, or above FF
		/// leaves CharSetCode unchanged. StrictCharacterSet is copied only when the attribute
		/// carries a value.
		/// </summary>
		private void ReadFontCharSet(W.FontCharSet fontCharSet, GrapeCity.Documents.Word.FontInfo fontInfo)
		{
			string text = fontCharSet?.Val?.Value;
			byte result;
			if (!string.IsNullOrWhiteSpace(text) && byte.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
			{
				fontInfo.CharSetCode = result;
			}
			if ((fontCharSet?.StrictCharacterSet?.HasValue).GetValueOrDefault())
			{
				fontInfo.CharSet = fontCharSet.StrictCharacterSet.Value;
			}
		}

		private W.FontCharSet CreateFontCharSet(GrapeCity.Documents.Word.FontInfo fontInfo)
		{
			W.FontCharSet fontCharSet = new W.FontCharSet();
			if (fontInfo.HasCharSetCode)
			{
				byte charSetCode = fontInfo.CharSetCode;
				// X2 writes two uppercase hex digits (204 becomes "CC"), the form ReadFontCharSet
				// parses.
				fontCharSet.Val = (DocumentFormat.OpenXml.StringValue)charSetCode.ToString("X2");
			}
			if (fontInfo.HasCharSet)
			{
				fontCharSet.StrictCharacterSet = (DocumentFormat.OpenXml.EnumValue<W.StrictCharacterSet>)fontInfo.CharSet;
			}
			return fontCharSet;
		}

		/// <summary>
		/// Panose text must be exactly 10 bytes written as 20 hex digits. Any other length or any
		/// non-hex character leaves the list untouched rather than partly filled. The list is
		/// indexed rather than appended to, so it must already hold 10 items.
		/// </summary>
		private void ReadPanose(string text, IList<byte> panose)
		{
			byte[] bytes = ParseHexBytes(text, 10);
			if (bytes == null)
			{
				return;
			}
			for (int i = 0; i < 10; i++)
			{
				panose[i] = bytes[i];
			}
		}

		/// <summary>
		/// Each of the six fields is parsed on its own, so a missing or malformed attribute leaves
		/// only that target field as it was.
		/// </summary>
		private void ReadFontSignature(W.FontSignature source, GrapeCity.Documents.Word.FontSignature target)
		{
			if (source == null)
			{
				return;
			}
			if (TryParseUnicodeRange(source.UnicodeSignature0, out uint result))
			{
				target.UnicodeRange1 = result;
			}
			if (TryParseUnicodeRange(source.UnicodeSignature1, out result))
			{
				target.UnicodeRange2 = result;
			}
			if (TryParseUnicodeRange(source.UnicodeSignature2, out result))
			{
				target.UnicodeRange3 = result;
			}
			if (TryParseUnicodeRange(source.UnicodeSignature3, out result))
			{
				target.UnicodeRange4 = result;
			}
			if (TryParseUnicodeRange(source.CodePageSignature0, out result))
			{
				target.CodePageRange1 = result;
			}
			if (TryParseUnicodeRange(source.CodePageSignature1, out result))
			{
				target.CodePageRange2 = result;
			}
		}

		/// <summary>
		/// All six fields are always written as eight uppercase hex digits, so 0x1F becomes
		/// "0000001F". CreateFont calls this only when the signature HasData.
		/// </summary>
		private W.FontSignature CreateFontSignature(GrapeCity.Documents.Word.FontSignature signature)
		{
			W.FontSignature fontSignature = new W.FontSignature();
			fontSignature.UnicodeSignature0 = (DocumentFormat.OpenXml.HexBinaryValue)signature.UnicodeRange1.ToString("X8");
			fontSignature.UnicodeSignature1 = (DocumentFormat.OpenXml.HexBinaryValue)signature.UnicodeRange2.ToString("X8");
			fontSignature.UnicodeSignature2 = (DocumentFormat.OpenXml.HexBinaryValue)signature.UnicodeRange3.ToString("X8");
			fontSignature.UnicodeSignature3 = (DocumentFormat.OpenXml.HexBinaryValue)signature.UnicodeRange4.ToString("X8");
			fontSignature.CodePageSignature0 = (DocumentFormat.OpenXml.HexBinaryValue)signature.CodePageRange1.ToString("X8");
			fontSignature.CodePageSignature1 = (DocumentFormat.OpenXml.HexBinaryValue)signature.CodePageRange2.ToString("X8");
			return fontSignature;
		}

		/// <summary>
		/// The check returns false and leaves result at 0 for null, blank or non-hex text, and for
		/// values over 32 bits such as "100000000".
		/// </summary>
		private bool TryParseUnicodeRange(DocumentFormat.OpenXml.HexBinaryValue value, out uint result)
		{
			result = 0u;
			return !string.IsNullOrWhiteSpace((value != null) ? value.Value : null) && uint.TryParse(value.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// The relationship id is resolved against fontTablePart, the target must be a FontPart,
		/// and all of its bytes are added to embeddedFonts under fontType. If any step fails, the
		/// method returns without adding anything.
		/// </summary>
		private void ReadEmbeddedFont(W.FontRelationshipType fontRelationship, GrapeCity.Documents.Word.EmbeddedFontCollection embeddedFonts, GrapeCity.Documents.Word.EmbeddedFontType fontType, DocumentFormat.OpenXml.Packaging.FontTablePart fontTablePart)
		{
			if (fontRelationship == null)
			{
				return;
			}
			string id = fontRelationship.Id?.Value;
			if (string.IsNullOrWhiteSpace(id))
			{
				return;
			}
			if (!fontTablePart.TryGetPartById(id, out OpenXmlPart part))
			{
				return;
			}
			DocumentFormat.OpenXml.Packaging.FontPart fontPart = part as DocumentFormat.OpenXml.Packaging.FontPart;
			if (fontPart == null)
			{
				return;
			}
			byte[] data = null;
			using (Stream stream = fontPart.GetStream(FileMode.Open, FileAccess.Read))
			{
				// The stream length is recorded before reading. If ReadAll hands back a different
				// length, the font is skipped.
				int length = (int)stream.Length;
				data = StreamBytesReader.ReadAll(stream, ref length);
				if (length != (int)stream.Length)
				{
					return;
				}
			}
			// The font key stays Guid.Empty when the attribute is absent, and also when it is not
			// a GUID, because a failed TryParse writes Empty.
			System.Guid fontKey = System.Guid.Empty;
			if (!string.IsNullOrWhiteSpace(fontRelationship.FontKey?.Value))
			{
				System.Guid.TryParse(fontRelationship.FontKey.Value, out fontKey);
			}
			GrapeCity.Documents.Word.EmbeddedFont embeddedFont = embeddedFonts.AddFont(fontType, GetFontDataType(fontPart), data, fontKey);
			// Storing the id lets EmbedFont reuse it on write, so the relationship id survives a
			// round trip.
			embeddedFont.RelationshipId = id;
			if (fontRelationship.Subsetted != null)
			{
				embeddedFont.Subsetted = fontRelationship.Subsetted.Value;
			}
			pendingParts.Remove(fontPart);
		}

		/// <summary>
		/// Adds a font part under the font's stored relationship id and returns a relationship
		/// element of the requested style. When the id is null, the package assigns one and it is
		/// written back to embeddedFont, so later writes reuse it.
		/// </summary>
		private TRelationship EmbedFont<TRelationship>(GrapeCity.Documents.Word.EmbeddedFont embeddedFont, DocumentFormat.OpenXml.Packaging.FontTablePart fontTablePart) where TRelationship : W.FontRelationshipType, new()
		{
			DocumentFormat.OpenXml.Packaging.FontPart fontPart = fontTablePart.AddFontPart(embeddedFont.DataType, embeddedFont.RelationshipId);
			if (embeddedFont.Data != null)
			{
				using (MemoryStream stream = new MemoryStream(embeddedFont.Data))
				{
					fontPart.FeedData(stream);
				}
			}
			if (embeddedFont.RelationshipId == null)
			{
				embeddedFont.RelationshipId = fontTablePart.GetIdOfPart(fontPart);
			}
			TRelationship result = new TRelationship();
			result.Id = (DocumentFormat.OpenXml.StringValue)embeddedFont.RelationshipId;
			if (embeddedFont.ObfuscationKey != System.Guid.Empty)
			{
				// The key is written in braced, uppercase GUID form. When the key is Guid.Empty,
				// the attribute is omitted, matching how ReadEmbeddedFont defaults it.
				result.FontKey = (DocumentFormat.OpenXml.StringValue)embeddedFont.ObfuscationKey.ToString("B", CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture);
			}
			if (embeddedFont.HasSubsetted)
			{
				result.Subsetted = (DocumentFormat.OpenXml.OnOffValue)embeddedFont.Subsetted;
			}
			return result;
		}

		/// <summary>
		/// After trimming, the text must hold exactly 2×count hex digits. Null or empty text, a
		/// wrong length, or any character outside 0-9, A-F and a-f returns null.
		/// </summary>
		private byte[] ParseHexBytes(string text, int count)
		{
			text = text?.Trim();
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			if (text.Length != count * 2)
			{
				return null;
			}
			byte[] bytes = new byte[count];
			for (int i = 0; i < count; i++)
			{
				// i << 1 is i × 2, so byte i is built from characters 2i and 2i+1.
				int high = text[i << 1];
				int low = text[(i << 1) + 1];
				// The character-code ranges '0'-'9', 'A'-'F' and 'a'-'f' map to 0-15 by
				// subtracting 48, 55 or 87. For "1F", '1' (49) gives 1 and 'F' (70) gives 15, so
				// the byte is 16 + 15 = 31.
				if (high >= 48 && high < 58)
				{
					high -= 48;
				}
				else if (high >= 65 && high < 71)
				{
					high -= 55;
				}
				else
				{
					if (high < 97 || high >= 103)
					{
						// Clearing bytes before the break makes the whole result null rather than
						// a partly filled array.
						bytes = null;
						break;
					}
					high -= 87;
				}
				if (low >= 48 && low < 58)
				{
					low -= 48;
				}
				else if (low >= 65 && low < 71)
				{
					low -= 55;
				}
				else
				{
					if (low < 97 || low >= 103)
					{
						bytes = null;
						break;
					}
					low -= 87;
				}
				bytes[i] = (byte)((high << 4) + low);
			}
			return bytes;
		}

		/// <summary>
		/// Writes two uppercase digits per byte with no separator, so 10 Panose bytes make the 20
		/// characters that ParseHexBytes accepts.
		/// </summary>
		private string ToHexString(IList<byte> bytes)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int i = 0; i < bytes.Count; i++)
			{
				builder.Append(bytes[i].ToString("X2"));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Only the two listed content types are matched; any other type, including an unexpected
		/// one, maps to the remaining FontDataType value.
		/// </summary>
		private GrapeCity.Documents.Word.FontDataType GetFontDataType(DocumentFormat.OpenXml.Packaging.FontPart fontPart)
		{
			return ((DocumentFormat.OpenXml.Packaging.OpenXmlPart)fontPart).ContentType switch
			{
				"application/x-fontdata" => GrapeCity.Documents.Word.FontDataType.FontData, 
				"application/x-font-ttf" => GrapeCity.Documents.Word.FontDataType.TrueTypeFont, 
				_ => GrapeCity.Documents.Word.FontDataType.ObfuscatedTrueTypeFont, 
			};
		}

		private void WriteMainNumbering(DocumentFormat.OpenXml.Packaging.MainDocumentPart mainPart, GrapeCity.Documents.Word.BrabeVelDocument document, bool restoring)
		{
			if (mainPart?.NumberingDefinitionsPart == null)
			{
				return;
			}
			// In restore mode, PartId is set to null rather than the part's real relationship id.
			string idOfPart = restoring ? null : mainPart.GetIdOfPart(mainPart.NumberingDefinitionsPart);
			WriteNumberingPart(mainPart.NumberingDefinitionsPart, idOfPart, document, restoring);
		}

		private void WriteGlossaryNumbering(DocumentFormat.OpenXml.Packaging.GlossaryDocumentPart glossaryPart, GrapeCity.Documents.Word.GlossaryDocument glossary)
		{
			if (glossaryPart?.NumberingDefinitionsPart == null)
			{
				return;
			}
			// Glossary numbering is always read in register mode, with its real part id.
			string idOfPart = glossaryPart.GetIdOfPart(glossaryPart.NumberingDefinitionsPart);
			WriteNumberingPart(glossaryPart.NumberingDefinitionsPart, idOfPart, glossary, false);
		}

		/// <summary>
		/// currentNumberingPart and PartId are set before the null check, so they change even when
		/// the part has no Numbering root. In that case the part also stays in pendingParts.
		/// CompleteRestore runs only once every element has been read in restore mode.
		/// </summary>
		private void WriteNumberingPart(DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart numberingPart, string partId, GrapeCity.Documents.Word.DocumentBase document, bool restoring)
		{
			currentNumberingPart = numberingPart;
			ListTemplateCollection listTemplates = document.ListTemplates;
			listTemplates.PartId = partId;
			W.Numbering numbering = numberingPart?.Numbering;
			if (numbering == null)
			{
				return;
			}
			foreach (DocumentFormat.OpenXml.OpenXmlElement item in numbering.Elements())
			{
				ReadNumberingElement(item, listTemplates, restoring);
			}
			if (restoring)
			{
				listTemplates.CompleteRestore();
			}
			pendingParts.Remove(numberingPart);
		}

		private void ReadNumberingElement(DocumentFormat.OpenXml.OpenXmlElement element, ListTemplateCollection listTemplates, bool restoring)
		{
			// Children with any other local name are ignored.
			switch (element.LocalName)
			{
				case "abstractNum":
					ReadAbstractNum(element as W.AbstractNum, listTemplates, restoring);
					break;
				case "num":
					ReadNumberingInstance(element as W.NumberingInstance, listTemplates, restoring);
					break;
				case "numPicBullet":
					ImportPictureBullet(element as W.NumberingPictureBullet, listTemplates, restoring);
					break;
				case "numIdMacAtCleanup":
					W.NumberingIdMacAtCleanup numberingIdMacAtCleanup = element as W.NumberingIdMacAtCleanup;
					if (numberingIdMacAtCleanup != null && numberingIdMacAtCleanup.Val != null)
					{
						listTemplates.MacCleanupNumberingId = numberingIdMacAtCleanup.Val.Value;
					}
					break;
			}
		}

		/// <summary>
		/// Returns null and creates nothing when the collection is empty and no template entry is
		/// used. Otherwise it reuses the first numbering part or adds one under the stored PartId,
		/// and replaces its root with a fresh w:numbering, dropping any previous content. The calls
		/// run in this order: entries, picture bullets, abstract definitions, instances. The
		/// instances step needs the set WriteAbstractNums returns.
		/// </summary>
		private DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart GetOrCreateNumberingPart(DocumentFormat.OpenXml.Packaging.OpenXmlPart part, DocumentBase document)
		{
			ListTemplateCollection listTemplates = document.ListTemplates;
			if (listTemplates.Count == 0 && document.ListTemplates.TemplateEntries.Values.FirstOrDefault((NumberingTemplateEntry s) => s.IsUsed()) == null)
			{
				return null;
			}
			DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart numberingPart = part.GetPartsOfType<DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart>().FirstOrDefault((DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart s) => s != null) ?? part.AddNewPart<DocumentFormat.OpenXml.Packaging.NumberingDefinitionsPart>(listTemplates.PartId);
			currentNumberingPart = numberingPart;
			if (listTemplates.PartId == null)
			{
				listTemplates.PartId = part.GetIdOfPart(numberingPart);
			}
			W.Numbering numbering = (numberingPart.Numbering = new W.Numbering());
			PrepareRootElement(numbering);
			WriteTemplateEntries(numberingPart, (from g in listTemplates.TemplateEntries
				where g.Value.IsUsed()
				select g).ToDictionary((KeyValuePair<string, NumberingTemplateEntry> g) => g.Key, (KeyValuePair<string, NumberingTemplateEntry> g) => g.Value));
			AddPictureBullets(numbering, listTemplates);
			HashSet<ListTemplate> abstractNums = WriteAbstractNums(numbering, listTemplates);
			WriteNumberingInstances(numbering, abstractNums, listTemplates);
			// Zero means unset, so the element is omitted; reading a numIdMacAtCleanup element
			// sets this value.
			if (listTemplates.MacCleanupNumberingId != 0)
			{
				W.NumberingIdMacAtCleanup numberingIdMacAtCleanup = new W.NumberingIdMacAtCleanup();
				numberingIdMacAtCleanup.Val = (DocumentFormat.OpenXml.Int32Value)listTemplates.MacCleanupNumberingId;
				numbering.AppendChild(numberingIdMacAtCleanup);
			}
			numbering.Save();
			return numberingPart;
		}

		private void ReadAbstractNum(W.AbstractNum abstractNum, ListTemplateCollection listTemplates, bool restoring)
		{
			if (abstractNum == null)
			{
				return;
			}
			// An abstractNum without an id is skipped entirely, so its levels are never read.
			if (abstractNum.AbstractNumberId == null)
			{
				return;
			}
			ListTemplate listTemplate = new ListTemplate(listTemplates.Document);
			listTemplate.AbstractId = abstractNum.AbstractNumberId.Value;
			foreach (DocumentFormat.OpenXml.OpenXmlElement item in abstractNum.Elements())
			{
				ReadListTemplateProperty(item, listTemplate);
			}
			if (restoring)
			{
				listTemplates.RestoreTemplate(listTemplate);
			}
			else
			{
				listTemplates.Register(listTemplate);
			}
		}

		private void ReadListTemplateProperty(DocumentFormat.OpenXml.OpenXmlElement element, ListTemplate listTemplate)
		{
			switch (element.LocalName)
			{
				case "lvl":
					ReadListLevel(element as W.Level, listTemplate);
					break;
				case "name":
					W.AbstractNumDefinitionName abstractNumDefinitionName = element as W.AbstractNumDefinitionName;
					if (abstractNumDefinitionName != null && abstractNumDefinitionName.Val != null)
					{
						listTemplate.SetName(abstractNumDefinitionName.Val.Value);
					}
					break;
				case "tmpl":
					W.TemplateCode templateCode = element as W.TemplateCode;
					int templateCodeValue;
					// tmpl and nsid are hex strings that parse into an int, so "FFFFFFFF" yields
					// -1. Unparsable values leave the property unchanged.
					if (templateCode != null && templateCode.Val != null && int.TryParse(templateCode.Val.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out templateCodeValue))
					{
						listTemplate.TemplateCode = templateCodeValue;
					}
					break;
				case "nsid":
					W.Nsid nsid = element as W.Nsid;
					int nsidValue;
					if (nsid != null && nsid.Val != null && int.TryParse(nsid.Val.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nsidValue))
					{
						listTemplate.Nsid = nsidValue;
					}
					break;
				case "numStyleLink":
					W.NumberingStyleLink numberingStyleLink = element as W.NumberingStyleLink;
					if (numberingStyleLink != null && numberingStyleLink.Val != null)
					{
						listTemplate.NumberingStyleLinkName = numberingStyleLink.Val.Value;
					}
					break;
				case "styleLink":
					W.StyleLink styleLink = element as W.StyleLink;
					if (styleLink != null && styleLink.Val != null)
					{
						listTemplate.StyleLinkName = styleLink.Val.Value;
					}
					break;
				case "multiLevelType":
					W.MultiLevelType multiLevelType = element as W.MultiLevelType;
					if (multiLevelType != null && (object)multiLevelType.Val != null)
					{
						// Any value other than hybridMultilevel sets IsHybrid to false.
						listTemplate.IsHybrid = multiLevelType.Val.Value == W.MultiLevelValues.HybridMultilevel;
					}
					break;
			}
		}

		/// <summary>
		/// First, each template still at AbstractId -1 is given a fresh id from NextAbstractId and
		/// its resolved form is registered. Then one abstractNum is written per abstract template.
		/// When FindByAbstractId returns exactly one match, that match is written instead. If the
		/// match is a different object from the template, it is added to the returned set, which
		/// uses ListTemplateComparer.
		/// </summary>
		private HashSet<ListTemplate> WriteAbstractNums(W.Numbering numbering, ListTemplateCollection listTemplates)
		{
			foreach (ListTemplate item in (IEnumerable<ListTemplate>)listTemplates)
			{
				if (item.AbstractId == -1)
				{
					item.AbstractId = listTemplates.NextAbstractId();
					listTemplates.Register(item.Resolve());
				}
			}
			HashSet<ListTemplate> hashSet = new HashSet<ListTemplate>(ListTemplateComparer.Instance);
			foreach (ListTemplate template in listTemplates.AbstractTemplates)
			{
				ListTemplate[] matches = listTemplates.FindByAbstractId(template.AbstractId);
				ListTemplate listTemplate = ((matches.Length == 1) ? matches[0] : template);
				numbering.AppendChild(CreateAbstractNum(listTemplate));
				if ((object)listTemplate != template)
				{
					hashSet.Add(listTemplate);
				}
			}
			return hashSet;
		}
	}
}
