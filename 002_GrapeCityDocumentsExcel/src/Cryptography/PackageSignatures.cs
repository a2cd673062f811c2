/*
 * Reads, computes, checks, adds and removes the XML digital signatures of a zip package. The
 * package's parts are passed around either as a name-to-bytes dictionary or as a readPart callback
 * that returns null for a missing part. ReadAll turns a package stream into parts. Sign digests
 * every part except the content types and the signature parts into a manifest, then signs that
 * manifest and the office details with the certificate's key. AddSignaturePart stores the result
 * with its origin and content-type entries before WriteAll rewrites the stream. FindSignatureParts
 * follows the package relationships to the signature parts, and Read recovers each one's details
 * and sets IsValid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace GrapeCity.Documents.Excel.Cryptography
{
    /// <summary>
    /// One XML signature of the package as its part holds it: the signer's certificate, the
    /// signing time, the office details (signature line setup id, the signed text or image,
    /// comments, whether it belongs to a signature line), whether it holds against the package
    /// (IsValid), and its part name once it stands in the package.
    /// </summary>
    internal sealed class PackageSignature
    {
        public X509Certificate2 Certificate;
        /// <summary>
        /// Null means not known: Sign then stamps the current UTC time, and Read leaves it null
        /// when the SignatureTime value is missing or does not parse.
        /// </summary>
        public DateTime? SignDate;
        /// <summary>
        /// Guid.Empty is written as an empty SetupID element; Read sets this field only when the
        /// element parses as a GUID.
        /// </summary>
        public Guid SetupId;
        public string SignatureText;
        public byte[] SignatureImage;
        public string Comments;
        /// <summary>
        /// Written as SignatureType 2 when true and 1 otherwise; Read takes only the exact text 2
        /// as true.
        /// </summary>
        public bool IsSignatureLine;
        /// <summary>
        /// Set only by Read, from the certificate check of the signed info and the recomputed
        /// digest of every manifest part.
        /// </summary>
        public bool IsValid;
        public string PartName;
    }

    /// <summary>
    /// The package's XML digital signatures (OPC: _xmlsignatures/origin.sigs and its signature
    /// parts) as parts: where they stand, how a signature is computed over the package's parts and
    /// how it is checked again, and how signature parts are added to and removed from a package.
    /// A signature signs two objects: the package object (a manifest of every part of the package
    /// but the content types and the signatures themselves, each by its SHA-256 digest; the
    /// relationship parts through the relationship transform, which keeps the relationships that
    /// are no signatures, in Id order) with the signing time, and the office object (the signature
    /// details: setup id, text or image of a signature line, comments, kind).
    /// </summary>
    internal static class PackageSignatureParts
    {
        internal const string OriginRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";
        internal const string SignatureRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature";
        internal const string OriginContentType = "application/vnd.openxmlformats-package.digital-signature-origin";
        internal const string SignatureContentType = "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml";
        internal const string RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";
        internal const string ContentTypesNamespace = "http://schemas.openxmlformats.org/package/2006/content-types";
        internal const string PackageSignatureNamespace = "http://schemas.openxmlformats.org/package/2006/digital-signature";
        internal const string OfficeSignatureNamespace = "http://schemas.microsoft.com/office/2006/digsig";
        internal const string RelationshipTransform = "http://schemas.openxmlformats.org/package/2006/RelationshipTransform";
        /// <summary>
        /// The origin part is always written empty; it serves only as the source of the signature
        /// relationships kept in OriginRelationshipsPart.
        /// </summary>
        internal const string OriginPart = "_xmlsignatures/origin.sigs";
        internal const string OriginRelationshipsPart = "_xmlsignatures/_rels/origin.sigs.rels";
        internal const string PackageRelationshipsPart = "_rels/.rels";
        internal const string ContentTypesPart = "[Content_Types].xml";
        /// <summary>
        /// The pattern written into the SignatureTime Format element; the Value beside it is always
        /// the UTC time with a literal trailing Z.
        /// </summary>
        private const string SignatureTimeFormat = "YYYY-MM-DDThh:mm:ssTZD";

        /// <summary>The part names of the package's signatures, in the origin's relationship order.</summary>
        internal static List<string> FindSignatureParts(Func<string, byte[]> readPart)
        {
            // Stays empty when the package relationships are missing or hold no origin
            // relationship; a null part from readPart reads as no relationships rather than an
            // error.
            List<string> parts = new List<string>();
            // Only the first origin relationship counts, resolved against the root: an origin at
            // _xmlsignatures/origin.sigs has the relationships part
            // _xmlsignatures/_rels/origin.sigs.rels.
            string origin = ReadRelationships(readPart(PackageRelationshipsPart), "")
                .Where(r => r.Type == OriginRelationshipType).Select(r => r.Target).FirstOrDefault();
            if (origin == null)
            {
                return parts;
            }
            string originRels = RelationshipsPartOf(origin);
            // Signature targets are relative to the origin's folder: target sig1.xml from
            // _xmlsignatures/origin.sigs becomes _xmlsignatures/sig1.xml, the key the parts
            // dictionary uses.
            foreach (Relationship relationship in ReadRelationships(readPart(originRels), FolderOf(origin)))
            {
                if (relationship.Type == SignatureRelationshipType)
                {
                    parts.Add(relationship.Target);
                }
            }
            return parts;
        }

        /// <summary>A relationship of a relationships part: its id, type, target (resolved against the source's folder) and target mode.</summary>
        internal sealed class Relationship
        {
            public string Id;
            public string Type;
            public string Target;
            /// <summary>
            /// The target exactly as written, kept so the relationship transform can output it
            /// unchanged while Target holds the resolved part name.
            /// </summary>
            public string RawTarget;
            /// <summary>
            /// Internal when the attribute is absent, so the transform's output always carries an
            /// explicit TargetMode.
            /// </summary>
            public string TargetMode;
        }

        /// <summary>
        /// Parses a relationships part into entries in document order; a null part gives an empty
        /// list, so callers can pass a missing part straight from readPart or a dictionary lookup.
        /// </summary>
        internal static List<Relationship> ReadRelationships(byte[] part, string sourceFolder)
        {
            List<Relationship> list = new List<Relationship>();
            if (part == null)
            {
                return list;
            }
            // A part that is not well-formed XML makes XDocument.Load throw; nothing here catches
            // it.
            XDocument doc = XDocument.Load(new MemoryStream(part));
            foreach (XElement element in doc.Root.Elements(XName.Get("Relationship", RelationshipsNamespace)))
            {
                string target = (string)element.Attribute("Target") ?? "";
                string mode = (string)element.Attribute("TargetMode") ?? "Internal";
                // External targets name no part and stay as written; only internal targets are
                // resolved to part names.
                list.Add(new Relationship
                {
                    Id = (string)element.Attribute("Id"),
                    Type = (string)element.Attribute("Type"),
                    RawTarget = target,
                    TargetMode = mode,
                    Target = mode == "External" ? target : ResolvePart(sourceFolder, target),
                });
            }
            return list;
        }

        /// <summary>A part name (without the leading slash) from a target relative to a folder ("" the root).</summary>
        internal static string ResolvePart(string folder, string target)
        {
            // A leading slash makes the target relative to the package root and discards the
            // folder; otherwise the target is joined to the folder, which is empty for the root.
            string path = target.StartsWith("/", StringComparison.Ordinal) ? target.Substring(1) : (folder.Length == 0 ? target : folder + "/" + target);
            List<string> segments = new List<string>();
            // Empty and . segments are dropped, and .. removes the previous segment but never
            // climbs above the root: folder xl/worksheets with target ../styles.xml gives
            // xl/styles.xml, and ../../a.xml from xl gives a.xml.
            foreach (string segment in path.Split('/'))
            {
                if (segment == "..")
                {
                    if (segments.Count > 0)
                    {
                        segments.RemoveAt(segments.Count - 1);
                    }
                }
                else if (segment.Length > 0 && segment != ".")
                {
                    segments.Add(segment);
                }
            }
            return string.Join("/", segments);
        }

        /// <summary>
        /// The folder of a part name, or "" for a part at the root: xl/workbook.xml gives xl.
        /// </summary>
        internal static string FolderOf(string part)
        {
            int slash = part.LastIndexOf('/');
            return slash < 0 ? "" : part.Substring(0, slash);
        }

        /// <summary>The relationships part of a part: "a/b.xml" gives "a/_rels/b.xml.rels".</summary>
        internal static string RelationshipsPartOf(string part)
        {
            string folder = FolderOf(part);
            // The name inside the folder; for a root part such as x.xml nothing is skipped, giving
            // _rels/x.xml.rels.
            string name = part.Substring(folder.Length == 0 ? 0 : folder.Length + 1);
            return (folder.Length == 0 ? "" : folder + "/") + "_rels/" + name + ".rels";
        }

        /// <summary>The part a relationships part belongs to ("" for the package's own).</summary>
        private static string SourceOf(string relationshipsPart)
        {
            // Inverts RelationshipsPartOf: xl/_rels/workbook.xml.rels gives owner workbook.xml in
            // folder xl, so xl/workbook.xml, and _rels/.rels gives "". The name must lie inside a
            // folder, since one character past the folder is always skipped.
            string folder = FolderOf(relationshipsPart);
            string name = relationshipsPart.Substring(folder.Length + 1);
            string owner = name.Substring(0, name.Length - ".rels".Length);
            string ownerFolder = FolderOf(folder);
            return (ownerFolder.Length == 0 ? "" : ownerFolder + "/") + owner;
        }

        private static bool IsSignaturePart(string part)
        {
            // Case-insensitive, so every part under the signature folder, whatever its case, stays
            // out of the manifest.
            return part.StartsWith("_xmlsignatures/", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSignatureRelationship(string type)
        {
            // Origin, signature and certificate relationships are the ones that adding or removing
            // a signature changes, so signing leaves them out of what is digested.
            return type == OriginRelationshipType || type == SignatureRelationshipType
                || type == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/certificate";
        }

        /// <summary>
        /// The relationship transform's output, canonical: the relationships of the given ids (all
        /// that are no signatures when null) in Id order, each with its TargetMode.
        /// </summary>
        internal static byte[] TransformRelationships(byte[] part, ICollection<string> ids, ICollection<string> types = null)
        {
            // Null ids and types select every relationship that is not a signature relationship;
            // otherwise a relationship is kept when its Id is among ids or its Type among types,
            // with no signature filter. Ordinal Id order makes the output independent of the
            // part's order: rId10 sorts before rId2.
            List<Relationship> relationships = ReadRelationships(part, "")
                .Where(r => ids == null && types == null ? !IsSignatureRelationship(r.Type) : (ids != null && ids.Contains(r.Id)) || (types != null && types.Contains(r.Type)))
                .OrderBy(r => r.Id, StringComparer.Ordinal).ToList();
            StringBuilder text = new StringBuilder();
            // Written by hand in canonical form: no XML declaration, attributes in name order,
            // empty elements as start and end tags, and values escaped by Escape. The same
            // relationships therefore always give the same bytes and the same digest.
            text.Append("<Relationships xmlns=\"").Append(RelationshipsNamespace).Append("\">");
            foreach (Relationship relationship in relationships)
            {
                text.Append("<Relationship Id=\"").Append(Escape(relationship.Id))
                    .Append("\" Target=\"").Append(Escape(relationship.RawTarget))
                    .Append("\" TargetMode=\"").Append(Escape(relationship.TargetMode))
                    .Append("\" Type=\"").Append(Escape(relationship.Type))
                    .Append("\"></Relationship>");
            }
            text.Append("</Relationships>");
            // UTF-8 without a byte order mark, as canonical XML is encoded.
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        /// <summary>An attribute value as canonical XML writes it.</summary>
        private static string Escape(string value)
        {
            // Ampersand, less-than and quote become entity references, and tab, line feed and
            // carriage return become character references, as canonical XML writes attribute
            // values; greater-than stays as is. Null becomes empty, so a missing Id or Type still
            // yields an attribute.
            return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;")
                .Replace("\t", "&#x9;").Replace("\n", "&#xA;").Replace("\r", "&#xD;");
        }

        /// <summary>The content type of each part: its Override, else the Default of its extension.</summary>
        internal static Dictionary<string, string> ReadContentTypes(byte[] part, IEnumerable<string> parts)
        {
            // Both tables compare case-insensitively, and a later Default or Override for the same
            // key replaces the earlier one.
            Dictionary<string, string> defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (part != null)
            {
                XDocument doc = XDocument.Load(new MemoryStream(part));
                foreach (XElement element in doc.Root.Elements())
                {
                    if (element.Name.LocalName == "Default")
                    {
                        defaults[(string)element.Attribute("Extension") ?? ""] = (string)element.Attribute("ContentType");
                    }
                    else if (element.Name.LocalName == "Override")
                    {
                        // Override part names are stored without their leading slash, to match the
                        // part names used as keys.
                        overrides[((string)element.Attribute("PartName") ?? "").TrimStart('/')] = (string)element.Attribute("ContentType");
                    }
                }
            }
            Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in parts)
            {
                string type;
                // An Override wins; otherwise the text after the last dot is the extension, and a
                // name with no dot looks up the empty extension. For example, xl/workbook.xml with
                // no Override uses the Default for xml.
                if (!overrides.TryGetValue(name, out type))
                {
                    int dot = name.LastIndexOf('.');
                    defaults.TryGetValue(dot < 0 ? "" : name.Substring(dot + 1), out type);
                }
                // A part with neither an Override nor a matching Default gets
                // application/octet-stream; a null content-types part gives that type for every
                // part.
                types[name] = type ?? "application/octet-stream";
            }
            return types;
        }

        /// <summary>
        /// The package object's manifest: a reference to every signed part with its digest (a
        /// relationships part through the relationship transform over its relationships that are
        /// no signatures), and the signing time.
        /// </summary>
        internal static XmlElement BuildPackageObject(XmlDocument doc, Func<string, byte[]> readPart, IEnumerable<string> partNames, DateTime signTime)
        {
            // The content types and everything under the signature folder are excluded because
            // adding or removing a signature changes them. The remaining parts are sorted
            // ordinally, so the manifest order does not depend on the order of partNames.
            List<string> parts = partNames.Where(p => !IsSignaturePart(p) && !string.Equals(p, ContentTypesPart, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p, StringComparer.Ordinal).ToList();
            Dictionary<string, string> types = ReadContentTypes(readPart(ContentTypesPart), parts);
            XmlElement obj = doc.CreateElement("Object", SignedXml.XmlDsigNamespaceUrl);
            // Declares the default namespace explicitly so it is written on the Object element
            // itself.
            obj.SetAttribute("xmlns", SignedXml.XmlDsigNamespaceUrl);
            obj.SetAttribute("Id", "idPackageObject");
            XmlElement manifest = doc.CreateElement("Manifest", SignedXml.XmlDsigNamespaceUrl);
            obj.AppendChild(manifest);
            foreach (string part in parts)
            {
                byte[] data = readPart(part);
                // A name in partNames that readPart cannot supply is skipped rather than
                // referenced.
                if (data == null)
                {
                    continue;
                }
                XmlElement reference = doc.CreateElement("Reference", SignedXml.XmlDsigNamespaceUrl);
                // The content type goes into the URI's query; Check strips everything from the
                // question mark onward before reading the part.
                reference.SetAttribute("URI", "/" + part + "?ContentType=" + types[part]);
                // Relationships parts are digested through the relationship transform instead of
                // as raw bytes. Adding the origin relationship to _rels/.rels, or reformatting a
                // relationships part, therefore leaves their digest unchanged.
                if (part.EndsWith(".rels", StringComparison.OrdinalIgnoreCase))
                {
                    // The ids recorded in the transform are the same ids passed to
                    // TransformRelationships below, so Check, rebuilding the output from the
                    // recorded ids, hashes the same bytes as here.
                    List<string> ids = ReadRelationships(data, "").Where(r => !IsSignatureRelationship(r.Type))
                        .Select(r => r.Id).OrderBy(id => id, StringComparer.Ordinal).ToList();
                    XmlElement transforms = doc.CreateElement("Transforms", SignedXml.XmlDsigNamespaceUrl);
                    XmlElement relationshipTransform = doc.CreateElement("Transform", SignedXml.XmlDsigNamespaceUrl);
                    relationshipTransform.SetAttribute("Algorithm", RelationshipTransform);
                    foreach (string id in ids)
                    {
                        XmlElement source = doc.CreateElement("mdssi", "RelationshipReference", PackageSignatureNamespace);
                        source.SetAttribute("xmlns:mdssi", PackageSignatureNamespace);
                        source.SetAttribute("SourceId", id);
                        relationshipTransform.AppendChild(source);
                    }
                    transforms.AppendChild(relationshipTransform);
                    // The canonicalization transform follows the relationship transform;
                    // TransformRelationships already writes canonical output, so the digest is
                    // taken over those bytes directly.
                    XmlElement canonical = doc.CreateElement("Transform", SignedXml.XmlDsigNamespaceUrl);
                    canonical.SetAttribute("Algorithm", SignedXml.XmlDsigC14NTransformUrl);
                    transforms.AppendChild(canonical);
                    reference.AppendChild(transforms);
                    data = TransformRelationships(data, ids);
                }
                AppendDigest(doc, reference, data);
                manifest.AppendChild(reference);
            }
            XmlElement properties = doc.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
            XmlElement property = doc.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
            property.SetAttribute("Id", "idSignatureTime");
            // Points at the Signature element's Id, which Sign sets to idPackageSignature.
            property.SetAttribute("Target", "#idPackageSignature");
            XmlElement time = doc.CreateElement("mdssi", "SignatureTime", PackageSignatureNamespace);
            time.SetAttribute("xmlns:mdssi", PackageSignatureNamespace);
            XmlElement format = doc.CreateElement("mdssi", "Format", PackageSignatureNamespace);
            format.InnerText = SignatureTimeFormat;
            XmlElement value = doc.CreateElement("mdssi", "Value", PackageSignatureNamespace);
            // Converted to UTC and written with a literal Z; Read parses it back as universal
            // time.
            value.InnerText = signTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            time.AppendChild(format);
            time.AppendChild(value);
            property.AppendChild(time);
            properties.AppendChild(property);
            obj.AppendChild(properties);
            return obj;
        }

        /// <summary>
        /// Appends the SHA-256 DigestMethod and then the Base64 digest of the given bytes to a
        /// manifest Reference, in the order XML signatures require: method before value.
        /// </summary>
        private static void AppendDigest(XmlDocument doc, XmlElement reference, byte[] data)
        {
            XmlElement method = doc.CreateElement("DigestMethod", SignedXml.XmlDsigNamespaceUrl);
            method.SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            reference.AppendChild(method);
            XmlElement value = doc.CreateElement("DigestValue", SignedXml.XmlDsigNamespaceUrl);
            value.InnerText = Convert.ToBase64String(SHA256.HashData(data));
            reference.AppendChild(value);
        }

        /// <summary>The office object: the signature's details (SignatureInfoV1).</summary>
        internal static XmlElement BuildOfficeObject(XmlDocument doc, PackageSignature signature)
        {
            XmlElement obj = doc.CreateElement("Object", SignedXml.XmlDsigNamespaceUrl);
            obj.SetAttribute("xmlns", SignedXml.XmlDsigNamespaceUrl);
            obj.SetAttribute("Id", "idOfficeObject");
            XmlElement properties = doc.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
            XmlElement property = doc.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
            property.SetAttribute("Id", "idOfficeV1Details");
            property.SetAttribute("Target", "#idPackageSignature");
            XmlElement info = doc.CreateElement("SignatureInfoV1", OfficeSignatureNamespace);
            info.SetAttribute("xmlns", OfficeSignatureNamespace);
            // Each detail becomes a child element in the office namespace; null text becomes an
            // empty element, which Read turns back into null.
            Action<string, string> add = (name, text) =>
            {
                XmlElement element = doc.CreateElement(name, OfficeSignatureNamespace);
                element.InnerText = text ?? "";
                info.AppendChild(element);
            };
            // The setup id is written in braces and upper case, or as empty text for Guid.Empty.
            add("SetupID", signature.SetupId == Guid.Empty ? "" : signature.SetupId.ToString("B").ToUpperInvariant());
            add("SignatureText", signature.SignatureText);
            // The image bytes are stored as Base64; no image leaves the element empty.
            add("SignatureImage", signature.SignatureImage == null ? "" : Convert.ToBase64String(signature.SignatureImage));
            add("SignatureComments", signature.Comments);
            add("SignatureType", signature.IsSignatureLine ? "2" : "1");
            property.AppendChild(info);
            properties.AppendChild(property);
            obj.AppendChild(properties);
            return obj;
        }

        /// <summary>
        /// The signature part of a signature over the package, signed with the certificate's
        /// private key (RSA or ECDSA, SHA-256).
        /// </summary>
        internal static byte[] Sign(Func<string, byte[]> readPart, IEnumerable<string> partNames, PackageSignature signature, X509Certificate2 certificate)
        {
            // Whitespace is preserved so the objects keep exactly the text their digests are
            // computed over.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            SignedXml signed = new SignedXml(doc);
            // An RSA key is used when the certificate has one, else an ECDSA key; the cast gives
            // both operands of ?? one type.
            AsymmetricAlgorithm key = (AsymmetricAlgorithm)certificate.GetRSAPrivateKey() ?? certificate.GetECDsaPrivateKey();
            if (key == null)
            {
                throw new ArgumentException("The certificate has no private key to sign with.", nameof(certificate));
            }
            signed.SigningKey = key;
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            // The signature method must match the key type: RSA with SHA-256, otherwise ECDSA with
            // SHA-256.
            signed.SignedInfo.SignatureMethod = key is RSA ? SignedXml.XmlDsigRSASHA256Url : "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256";
            // Both SignatureProperty elements target this Id.
            signed.Signature.Id = "idPackageSignature";
            XmlElement packageObject = BuildPackageObject(doc, readPart, partNames, signature.SignDate ?? DateTime.UtcNow);
            XmlElement officeObject = BuildOfficeObject(doc, signature);
            // Each object is added to the signature and referenced by its Id, so SignedXml finds
            // it among the signature's own objects when digesting. Both objects must be added
            // before ComputeSignature.
            foreach (XmlElement element in new[] { packageObject, officeObject })
            {
                DataObject data = new DataObject();
                data.LoadXml(element);
                signed.AddObject(data);
                Reference reference = new Reference("#" + element.GetAttribute("Id"))
                {
                    DigestMethod = SignedXml.XmlDsigSHA256Url,
                    Type = "http://www.w3.org/2000/09/xmldsig#Object",
                };
                signed.AddReference(reference);
            }
            System.Security.Cryptography.Xml.KeyInfo keyInfo = new System.Security.Cryptography.Xml.KeyInfo();
            // The certificate travels in KeyInfo, where Read looks for it when checking the
            // signature.
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.KeyInfo = keyInfo;
            signed.ComputeSignature();
            XmlDocument result = new XmlDocument { PreserveWhitespace = true };
            // Imported into a fresh document so the part holds only the Signature element.
            result.AppendChild(result.ImportNode(signed.GetXml(), true));
            using (MemoryStream stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so all its output is flushed into the
                // stream.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    result.Save(writer);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a signature part into the signature: its certificate, time and details, and
        /// whether it holds: its signed info (the two objects) against the certificate, and every
        /// part of the manifest against the package.
        /// </summary>
        internal static void Read(byte[] part, Func<string, byte[]> readPart, PackageSignature signature)
        {
            // Whitespace is preserved on load so the signed objects canonicalize to the same bytes
            // they were signed as.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(part));
            XmlNamespaceManager names = new XmlNamespaceManager(doc.NameTable);
            names.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            names.AddNamespace("mdssi", PackageSignatureNamespace);
            names.AddNamespace("o", OfficeSignatureNamespace);
            XmlElement root = doc.DocumentElement;
            // Only the first certificate in KeyInfo is read; without one, Certificate stays null
            // and Check reports the signature invalid.
            XmlNode certificateNode = root.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", names);
            if (certificateNode != null)
            {
                signature.Certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(certificateNode.InnerText.Trim()));
            }
            XmlNode time = root.SelectSingleNode(".//mdssi:SignatureTime/mdssi:Value", names);
            DateTime signTime;
            // AssumeUniversal reads a value without a zone as UTC, and AdjustToUniversal returns
            // UTC; an unparseable value leaves SignDate unchanged.
            if (time != null && DateTime.TryParse(time.InnerText.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out signTime))
            {
                signature.SignDate = signTime;
            }
            XmlNode info = root.SelectSingleNode(".//o:SignatureInfoV1", names);
            if (info != null)
            {
                Guid setup;
                // A missing or malformed SetupID leaves SetupId as it was.
                if (Guid.TryParse(info.SelectSingleNode("o:SetupID", names)?.InnerText ?? "", out setup))
                {
                    signature.SetupId = setup;
                }
                signature.SignatureText = NullIfEmpty(info.SelectSingleNode("o:SignatureText", names)?.InnerText);
                string image = info.SelectSingleNode("o:SignatureImage", names)?.InnerText;
                // Blank image text means no image; otherwise the trimmed text is decoded from
                // Base64.
                signature.SignatureImage = string.IsNullOrWhiteSpace(image) ? null : Convert.FromBase64String(image.Trim());
                signature.Comments = NullIfEmpty(info.SelectSingleNode("o:SignatureComments", names)?.InnerText);
                signature.IsSignatureLine = info.SelectSingleNode("o:SignatureType", names)?.InnerText == "2";
            }
            // Checked last, after the certificate has been read, because Check verifies against
            // that certificate.
            signature.IsValid = Check(doc, root, names, readPart, signature.Certificate);
        }

        private static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;

        private static bool Check(XmlDocument doc, XmlElement root, XmlNamespaceManager names, Func<string, byte[]> readPart, X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return false;
            }
            try
            {
                // CheckSignature with verifySignatureOnly true checks the signature value and the
                // digests of the two referenced objects against the certificate's public key. It
                // does not validate the certificate chain.
                SignedXml signed = new SignedXml(doc);
                signed.LoadXml(root);
                if (!signed.CheckSignature(certificate, true))
                {
                    return false;
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
            // SignedXml digests the package object as a whole but does not follow the references
            // inside its manifest, so each named part is read and digested again here. Any
            // mismatch makes the whole signature invalid; an empty manifest passes.
            foreach (XmlElement reference in root.SelectNodes("ds:Object/ds:Manifest/ds:Reference", names))
            {
                string uri = reference.GetAttribute("URI");
                int query = uri.IndexOf('?');
                // The query and leading slash are removed and percent escapes decoded:
                // /xl/workbook.xml?ContentType=... gives xl/workbook.xml, the name readPart
                // expects.
                string partName = (query < 0 ? uri : uri.Substring(0, query)).TrimStart('/');
                byte[] data = readPart(Uri.UnescapeDataString(partName));
                if (data == null)
                {
                    // A part the manifest names but the package no longer holds makes the
                    // signature invalid.
                    return false;
                }
                XmlNode relationshipTransform = reference.SelectSingleNode("ds:Transforms/ds:Transform[@Algorithm='" + RelationshipTransform + "']", names);
                if (relationshipTransform != null)
                {
                    // The relationships are chosen by id (RelationshipReference SourceId) or by
                    // type (RelationshipsGroupReference SourceType).
                    List<string> ids = new List<string>();
                    List<string> types = new List<string>();
                    foreach (XmlElement source in relationshipTransform.SelectNodes("mdssi:RelationshipReference", names))
                    {
                        ids.Add(source.GetAttribute("SourceId"));
                    }
                    foreach (XmlElement source in relationshipTransform.SelectNodes("mdssi:RelationshipsGroupReference", names))
                    {
                        types.Add(source.GetAttribute("SourceType"));
                    }
                    // Both lists are non-null here, so only relationships named by id or by type
                    // are kept; signature relationships are not filtered out as they are when
                    // signing.
                    data = TransformRelationships(data, ids, types);
                }
                string algorithm = (reference.SelectSingleNode("ds:DigestMethod", names) as XmlElement)?.GetAttribute("Algorithm");
                byte[] digest;
                // Only SHA-256, SHA-1 and SHA-512 are recognized; a missing or other digest method
                // makes the signature invalid.
                switch (algorithm)
                {
                    case SignedXml.XmlDsigSHA256Url: digest = SHA256.HashData(data); break;
                    case SignedXml.XmlDsigSHA1Url: digest = SHA1.HashData(data); break;
                    case SignedXml.XmlDsigSHA512Url: digest = SHA512.HashData(data); break;
                    default: return false;
                }
                string expected = reference.SelectSingleNode("ds:DigestValue", names)?.InnerText.Trim();
                // The computed digest is compared as Base64 text with the trimmed DigestValue; a
                // missing DigestValue fails.
                if (expected == null || Convert.ToBase64String(digest) != expected)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Reads all entries of a zip package into part names and bytes.</summary>
        internal static Dictionary<string, byte[]> ReadAll(Stream stream)
        {
            Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            // Rewinds first so a stream already read or written can be read again; the stream must
            // be seekable, and leaveOpen keeps it usable after the archive is disposed.
            stream.Position = 0L;
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Names ending in a slash are folder entries with no data and are skipped.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    using (Stream data = entry.Open())
                    using (MemoryStream copy = new MemoryStream())
                    {
                        data.CopyTo(copy);
                        // Keys are entry names as stored, compared case-insensitively; a later
                        // entry with the same name replaces an earlier one.
                        parts[entry.FullName] = copy.ToArray();
                    }
                }
            }
            return parts;
        }

        /// <summary>Writes the parts back as the whole zip package in the stream.</summary>
        internal static void WriteAll(Stream stream, Dictionary<string, byte[]> parts)
        {
            // Emptied first so no bytes of an older, possibly longer package remain after the new
            // archive.
            stream.Position = 0L;
            stream.SetLength(0L);
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> part in parts)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(part.Key, CompressionLevel.Optimal);
                    using (Stream data = entry.Open())
                    {
                        data.Write(part.Value, 0, part.Value.Length);
                    }
                }
            }
            // Left open and rewound so the caller can read the new package straight away.
            stream.Position = 0L;
        }

        /// <summary>
        /// Adds a signature part to the parts: the origin (and the package's relationship to it)
        /// when the package has none, the signature's relationship from the origin and its content
        /// type. Returns the signature part's name.
        /// </summary>
        internal static string AddSignaturePart(Dictionary<string, byte[]> parts, byte[] signature)
        {
            // Takes the first free number: with sig1.xml and sig2.xml present, the new part is
            // sig3.xml. The lookup is case-insensitive when the dictionary comes from ReadAll.
            int number = 1;
            while (parts.ContainsKey("_xmlsignatures/sig" + number + ".xml"))
            {
                number++;
            }
            string name = "_xmlsignatures/sig" + number + ".xml";
            parts[name] = signature;
            byte[] packageRels;
            parts.TryGetValue(PackageRelationshipsPart, out packageRels);
            // With no origin relationship, one is added to _rels/.rels and an empty origin part is
            // created; if the relationship exists but the origin part is missing, only the part is
            // created.
            if (!ReadRelationships(packageRels, "").Any(r => r.Type == OriginRelationshipType))
            {
                parts[PackageRelationshipsPart] = AddRelationship(packageRels, OriginRelationshipType, OriginPart);
                parts[OriginPart] = new byte[0];
            }
            else if (!parts.ContainsKey(OriginPart))
            {
                parts[OriginPart] = new byte[0];
            }
            byte[] originRels;
            parts.TryGetValue(OriginRelationshipsPart, out originRels);
            // The target is relative to the origin's folder, matching how FindSignatureParts
            // resolves it.
            parts[OriginRelationshipsPart] = AddRelationship(originRels, SignatureRelationshipType, "sig" + number + ".xml");
            byte[] contentTypes;
            parts.TryGetValue(ContentTypesPart, out contentTypes);
            // Changing the package relationships and content types after signing does not break
            // the signature: the origin relationship is a signature relationship that the
            // transform leaves out, and the content types are not in the manifest.
            parts[ContentTypesPart] = AddContentTypes(contentTypes, "/" + name);
            return name;
        }

        /// <summary>
        /// Removes a signature part: its relationship from the origin and its content type; with
        /// no signature left the origin goes too, with the package's relationship to it.
        /// </summary>
        internal static void RemoveSignaturePart(Dictionary<string, byte[]> parts, string name)
        {
            // A name not among the parts leaves everything unchanged.
            if (!parts.Remove(name))
            {
                return;
            }
            byte[] originRels;
            if (parts.TryGetValue(OriginRelationshipsPart, out originRels))
            {
                XDocument doc = XDocument.Load(new MemoryStream(originRels));
                doc.Root.Elements(XName.Get("Relationship", RelationshipsNamespace))
                    .Where(e => ResolvePart("_xmlsignatures", (string)e.Attribute("Target") ?? "") == name).Remove();
                parts[OriginRelationshipsPart] = Save(doc);
                // When the origin has no relationship left, the origin part, its relationships
                // part and the package's origin relationship are all removed.
                if (!doc.Root.Elements().Any())
                {
                    parts.Remove(OriginRelationshipsPart);
                    parts.Remove(OriginPart);
                    byte[] packageRels;
                    if (parts.TryGetValue(PackageRelationshipsPart, out packageRels))
                    {
                        XDocument package = XDocument.Load(new MemoryStream(packageRels));
                        package.Root.Elements(XName.Get("Relationship", RelationshipsNamespace))
                            .Where(e => (string)e.Attribute("Type") == OriginRelationshipType).Remove();
                        parts[PackageRelationshipsPart] = Save(package);
                    }
                }
            }
            byte[] contentTypes;
            if (parts.TryGetValue(ContentTypesPart, out contentTypes))
            {
                XDocument doc = XDocument.Load(new MemoryStream(contentTypes));
                // Only the Override for this part goes; the sigs Default stays.
                doc.Root.Elements(XName.Get("Override", ContentTypesNamespace))
                    .Where(e => string.Equals(((string)e.Attribute("PartName") ?? "").TrimStart('/'), name, StringComparison.OrdinalIgnoreCase)).Remove();
                parts[ContentTypesPart] = Save(doc);
            }
        }

        private static byte[] AddRelationship(byte[] part, string type, string target)
        {
            // A missing relationships part starts as an empty Relationships root.
            XDocument doc = part == null
                ? new XDocument(new XElement(XName.Get("Relationships", RelationshipsNamespace)))
                : XDocument.Load(new MemoryStream(part));
            HashSet<string> ids = new HashSet<string>(doc.Root.Elements().Select(e => (string)e.Attribute("Id") ?? ""));
            int number = 1;
            // The first unused rIdN: with rId1 and rId3 present, the new relationship is rId2.
            while (ids.Contains("rId" + number))
            {
                number++;
            }
            doc.Root.Add(new XElement(XName.Get("Relationship", RelationshipsNamespace),
                new XAttribute("Id", "rId" + number), new XAttribute("Type", type), new XAttribute("Target", target)));
            return Save(doc);
        }

        private static byte[] AddContentTypes(byte[] part, string signaturePart)
        {
            XDocument doc = part == null
                ? new XDocument(new XElement(XName.Get("Types", ContentTypesNamespace)))
                : XDocument.Load(new MemoryStream(part));
            XName defaultName = XName.Get("Default", ContentTypesNamespace);
            if (!doc.Root.Elements(defaultName).Any(e => string.Equals((string)e.Attribute("Extension"), "sigs", StringComparison.OrdinalIgnoreCase)))
            {
                // The Default for the sigs extension gives the origin part its content type; it is
                // added only once, and AddFirst keeps it ahead of the Override elements.
                doc.Root.AddFirst(new XElement(defaultName, new XAttribute("Extension", "sigs"), new XAttribute("ContentType", OriginContentType)));
            }
            // Appended without looking for an existing Override; AddSignaturePart always passes a
            // part name it has just chosen as unused.
            doc.Root.Add(new XElement(XName.Get("Override", ContentTypesNamespace),
                new XAttribute("PartName", signaturePart), new XAttribute("ContentType", SignatureContentType)));
            return Save(doc);
        }

        /// <summary>
        /// Serializes as UTF-8 without a byte order mark; the writer is disposed before ToArray so
        /// its buffered output reaches the stream.
        /// </summary>
        private static byte[] Save(XDocument doc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    doc.Save(writer);
                }
                return stream.ToArray();
            }
        }
    }
}
