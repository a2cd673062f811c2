/*
 * Three export parts write the workbook's document properties as streams. Each one builds a
 * DocPropsSerializer of a single JsonType, fills its App, Core or Custom member from
 * DocumentPropertiesConverter, and saves it to the given stream. The parts hold only the workbook
 * they were made with and read its properties when WriteContent runs, so the state at that call is
 * what gets written.
 */
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel.Writer
{
    /// <summary>
    /// The app and core property parts pick their output through JsonType, not through the name
    /// passed to the base class.
    /// </summary>
    internal class DocPropsAppPart : ExportPart
    {
        readonly SpreadsheetDocument workbook;

        public DocPropsAppPart(SpreadsheetDocument workbook)
            : base("DocPropsApp")
        {
            this.workbook = workbook;
        }

        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsApp)
            {
                // Only App is filled here, and it is built from the whole workbook.
                App = DocumentPropertiesConverter.CreateApp(this.workbook)
            }.Save(stream);
        }
    }

    internal class DocPropsCorePart : ExportPart
    {
        readonly SpreadsheetDocument workbook;

        /// <summary>
        /// Passes the same base name as the app part. Only the serializer type set below makes this
        /// part write core properties.
        /// </summary>
        public DocPropsCorePart(SpreadsheetDocument workbook)
            : base("DocPropsApp")
        {
            this.workbook = workbook;
        }

        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            // The DocPropsCore type, not the shared base name, makes this part write core
            // properties.
            new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsCore) 
            { 
                Core = DocumentPropertiesConverter.CreateCore(this.workbook)
            }.Save(stream);
        }
    }

    internal class CustomPropsPart : ExportPart
    {
        readonly SpreadsheetDocument workbook;

        /// <summary>
        /// This part passes its own path-style base name instead of the app part's name.
        /// </summary>
        public CustomPropsPart(SpreadsheetDocument workbook)
            : base("docProps/custom")
        {
            this.workbook = workbook;
        }

        public override bool IsStreamBased
        {
            get
            {
                return true;
            }
        }

        public override void WriteContent(Stream stream)
        {
            new DocPropsSerializer(DocPropsSerializer.JsonType.DocPropsCustom)
            {
                // Custom properties come from the workbook's CustomDocumentProperties collection
                // alone, not from the whole workbook as App and Core do.
                Custom = DocumentPropertiesConverter.CreateCustom(this.workbook.CustomDocumentProperties)
            }.Save(stream);
        }
    }
}
