/*
 * Loads the workbook's person list from the fixed part xl/persons/person.xml into workbook.ba.d
 * when that part is present. ReadPersonList walks the root's children and hands each person
 * element to ReadPerson, which fills a Person from the element's attributes.
 */
using System;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    class PersonsPartReader
    {
        static string PersonsPartPath = "xl/persons/person.xml";
        public static void Read(OutputPackage package, Workbook2 workbook)
        {
            // When f returns null for this path, the method returns and workbook.ba.d is left
            // unchanged.
            PackagePart part = package.f(PersonsPartPath);
            if (part == null)
            {
                return;
            }

            var bindings = workbook.ba;
            using (XmlReader reader = XmlReader.Create(part.b()))
            {
                reader.MoveToContent();
                bindings.d = PersonsPartReader.ReadPersonList(reader);
            }
        }

        /// <summary>
        /// Stops at the root's end tag by comparing depths before and after each step. Elements
        /// other than person are passed over, and a self-closing root gives an empty list.
        /// </summary>
        static PersonList ReadPersonList(XmlReader reader)
        {
            PersonList persons = new PersonList();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return persons;
            }

            if (reader.IsEmptyElement)
            {
                return persons;
            }
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string localName = reader.LocalName;
                    if (localName.Equals("person"))
                    {
                        persons.c.Add(ReadPerson(reader));
                    }
                }
                if (reader.Depth <= depth) break;
            }
            reader.MoveToElement();
            return persons;
        }

        /// <summary>
        /// Only attributes are read; child elements are not visited. Attributes other than the four
        /// below are ignored, and their fields keep their defaults.
        /// </summary>
        static Person ReadPerson(XmlReader reader)
        {
            Person person = new Person();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return person;
            }
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "displayName":
                        person.g = reader.ReadContentAsString();
                        break;
                    case "providerId":
                        person.j = reader.ReadContentAsString();
                        break;
                    case "id":
                        // The id loses its first and last characters, so {ABC} is stored as ABC. A
                        // value shorter than two characters makes Substring throw
                        // ArgumentOutOfRangeException.
                        string text = reader.ReadContentAsString();
                        person.h = text.Substring(1, text.Length - 2);
                        break;
                    case "userId":
                        person.i = reader.ReadContentAsString();
                        break;
                }
            }
            reader.MoveToElement();
            return person;
        }
    }
}
