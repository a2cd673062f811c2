/*
 * Reads the persons part at xl/persons/person.xml, when the package has one, into
 * book.ObjectModel.Names as DefinedName2 items; without that part Names is left as it was.
 */
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal class PersonListReader
    {
        public static void ReadPersons(IPackage typeToPackagePartMap, SpreadsheetDocument book)
        {
            var part = typeToPackagePartMap.GetEntry(PersonPartPath);
            if (part == null)
            {
                return;
            }

            var defStore = book.ObjectModel;
            using (var defReader = XmlReader.Create(part.Open()))
            {
                defReader.MoveToContent();
                defStore.Names = ReadPersonCollection(defReader);
            }
        }

        /// <summary>
        /// Retrieves Persons from XmlReader(with skipping start tag).
        /// </summary>
        private static DefinedNameCollection ReadPersonCollection(XmlReader reader)
        {
            // Collects person elements until the depth falls back to the root's; a self-closing
            // root yields an empty collection, which still replaces Names.
            var db = new DefinedNameCollection();

            //"/>の場合、<persons />の場合は処理しない
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return db;
            }

            if (reader.IsEmptyElement)
            {
                return db;
            }

            int startingDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth <= startingDepth)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.LocalName.Equals("person"))
                    {
                        db.Items.Add(ReadPerson(reader));
                    }
                }

                if (reader.Depth <= startingDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return db;
        }

        /// <summary>
        /// Maps displayName to Name, providerId to Visibility, id to Id and userId to Guid; other
        /// attributes are skipped, and a self-closing element without attributes gives an empty
        /// entry.
        /// </summary>
        private static DefinedName2 ReadPerson(XmlReader reader)
        {
            var p = new DefinedName2();

            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return p;
            }

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "displayName":
                        p.Name = reader.ReadContentAsString();
                        break;

                    case "providerId":
                        p.Visibility = reader.ReadContentAsString();
                        break;

                    case "id":
                        {
                            string context = reader.ReadContentAsString();
                            // Drops the first and last characters, so "{AB12}" becomes "AB12"; an
                            // id shorter than two characters makes Substring throw.
                            p.Id = context.Substring(1, context.Length - 2);
                        }
                        break;

                    case "userId":
                        p.Guid = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();

            return p;
        }

        private static readonly string PersonPartPath = "xl/persons/person.xml";
    }
}
