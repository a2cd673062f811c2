/*
 * Reads relationship XML from a package entry's stream and picks out every element whose local
 * name is "Relationship", at any depth and in any namespace. ReadTargetMap keeps Id-to-Target
 * pairs, and ReadRelationships keeps each element's Id, Type and Target. A null entry gives an
 * empty result.
 */
using System.Collections.Generic;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
  internal static class RelationshipReader
  {
    public static Dictionary<string, string> ReadTargetMap(IPackageEntry pkgPart)
    {
      var result = new Dictionary<string, string>();

      if (pkgPart != null) {
        using (XmlReader reader = XmlReader.Create(pkgPart.Open())) {
          while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Relationship") {
              string rId = null;
              if (reader.MoveToAttribute("Id")) {
                rId = reader.ReadContentAsString();
              }
              string target = null;
              if (reader.MoveToAttribute("Target")) {
                target = reader.ReadContentAsString();
              }
              // Elements missing either attribute are dropped. A repeated Id makes Dictionary.Add
              // throw ArgumentException.
              if (rId != null && target != null) {
                result.Add(rId, target);
              }
              // Moves back from the attribute to the element so the next Read continues from
              // there.
              reader.MoveToElement();
            }
          }
        }
      }
      return result;
    }

    public static IList<Relationship> ReadRelationships(IPackageEntry pkgPart)
    {
      var relationships = new List<Relationship>();
      if (pkgPart != null) {
        using (XmlReader reader = XmlReader.Create(pkgPart.Open())) {
          while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Relationship") {
              var rel = new Relationship();
              if (reader.MoveToAttribute("Id")) {
                rel.Id = reader.ReadContentAsString();
              }
              if (reader.MoveToAttribute("Type")) {
                rel.Type = reader.ReadContentAsString();
              }
              if (reader.MoveToAttribute("Target")) {
                rel.Target = reader.ReadContentAsString();
              }

              // Every Relationship element is kept, and any absent attribute leaves its field
              // null.
              relationships.Add(rel);
              reader.MoveToElement();
            }
          }
        }
      }
      return relationships;

    }

  }

  internal class Relationship
  {
    public string Id; // "Id"  attribute
    public string Type; // "Type" attribute
    public string Target; // "Target" attribute
  }
}
