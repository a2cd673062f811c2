/*
 * Declares only contracts, with no behaviour: a writer interface with object begin and end calls
 * taking a generation context and reporting JSON tokens and supported languages, a language
 * enumeration, and a shape document holding shapes, an anchor and a name.
 */
namespace GrapeCity.Documents.Excel.AutoIo
{
    internal interface ICodeWriter
    {
        string Serialize(string data);
        void BeginObject(GenerationContext data);
        void EndObject(GenerationContext data);
        System.Collections.Generic.IEnumerable<Newtonsoft.Json.JsonToken> GetTokens();
        bool SupportsLanguage(CodeLanguage data);
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    internal enum CodeLanguage
    {
        /// <summary>
        /// None is zero, so an unset or default CodeLanguage value means no language.
        /// </summary>
        None = 0,
        CSharp,
        Java
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Drawing
{
    using GrapeCity.Documents.Excel.AutoIo.Styles;

    internal interface IShapeDocument
    {
        System.Collections.Generic.IReadOnlyList<dro> Shapes { get; set; }

        dxk Anchor { get; set; }

        string Name { get; set; }
    }
}
