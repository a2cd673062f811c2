/*
 * Chooses how a JSON value is deserialized by scanning its property names. An array request with
 * no document-wide SpreadsheetDocument.JsonSerializer gets an ArrayJsonSerializer that shares the
 * reader opened here. Otherwise, the first error property, richText property, image-typed
 * richDataType or name of IMAGE decides at once. Failing those, the document-wide serializer wins,
 * then a name/blob/dataUrl trio selects raw preservation, and anything else yields
 * NullJsonSerializer.Instance.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal class SerializerFactory
    {
        public IJsonSerializer CreateSerializer(string json, bool asArray)
        {
            IJsonSerializer jsonSerializer = SpreadsheetDocument.JsonSerializer;
            var reader = new JsonTokenReader(new StringReader(json));
            bool hasName = false;
            bool hasBlob = false;
            bool hasDataUrl = false;
            // With a document-wide serializer set, an array is scanned like an object and ends up
            // with that serializer unless a special property matches first.
            if (asArray && jsonSerializer == null)
            {
                return new ArrayJsonSerializer(reader);
            }

            // Property names are matched at any nesting depth because nz is not checked, so
            // {"a":{"richText":...}} also selects RichTextSerializer. A continue inside the switch
            // restarts this loop and keeps scanning.
            while (reader.abq())
            {
                if (reader.nw != JsonTokenType2.PropertyName)
                    continue;

                switch (reader.nx as string)
                {
                    case "_error":
                    case "_calcError":
                    case "error":
                        reader.abq();
                        // The value after an error key becomes the error text, or null when it is
                        // not a string.
                        return new ErrorSerializer(reader.nx as string);

                    case "richText":
                        reader.abq();
                        return new RichTextSerializer();

                    case "richDataType":
                        {
                            string text = reader.abs();
                            // Compared ignoring case, while the IMAGE test for "name" is
                            // case-sensitive; a mismatch continues scanning.
                            if (!string.Equals("Image", text, StringComparison.OrdinalIgnoreCase))
                                continue;

                            return new RichImageSerializer();
                        }
                    case "name":
                        {
                            hasName = true;
                            string text2 = reader.abs();
                            if (!string.Equals("IMAGE", text2))
                                continue;

                            return new NamedImageSerializer();
                        }
                    case "blob":
                        hasBlob = true;
                        break;
                    case "dataUrl":
                        hasDataUrl = true;
                        break;
                }
            }

            if (jsonSerializer != null)
            {
                return jsonSerializer;
            }

            // Example: {"name":"logo","blob":...,"dataUrl":...} reaches here and keeps the text as
            // a RawJsonResult; if any one of the three is missing, the result is
            // NullJsonSerializer.Instance.
            if (hasName && hasBlob && hasDataUrl)
            {
                return new RawJsonDeserializer();
            }

            return NullJsonSerializer.Instance;
        }
    }
}
