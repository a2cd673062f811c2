using System.Text;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// Holds a member and how to resolve serialize/deserialize of this member.
    /// </summary>
    internal class GeneratorBinding
    {
        private readonly ICodeWriter generator;
        private readonly TypeModel model;

        /// <summary>
        /// The parameter names do not match the fields: logicConverter is stored as the generator
        /// and memberConverter as the model.
        /// </summary>
        public GeneratorBinding(ICodeWriter logicConverter, TypeModel memberConverter)
        {
            generator = logicConverter;
            model = memberConverter;
        }

        /// <summary>
        /// The code generator. Never null.
        /// </summary>
        public ICodeWriter Generator
        {
            get { return generator; }
        }

        /// <summary>
        /// Gets the type to serialize/deserialize. Never null.
        /// </summary>
        public TypeModel Model
        {
            get { return model; }
        }
    }

    /// <summary>
    /// Context information of a type to generate auto serializer/deserializer.
    /// </summary>
    internal class GenerationContext
    {
        private readonly StringBuilder output;
        private readonly TypeModel model;
        private CodeLanguage language;

        /// <summary>
        /// The same StringBuilder is shared across generators, so each one appends its methods to a
        /// single output.
        /// </summary>
        public GenerationContext(StringBuilder stringBuilder, TypeModel typeContext, CodeLanguage lang)
        {
            output = stringBuilder;
            model = typeContext;
            Language = lang;
        }

        /// <summary>
        /// Gets the string buffer to coonstruct whole code.
        /// </summary>
        public StringBuilder Output
        {
            get { return output; }
        }

        /// <summary>
        /// Gets the target type.
        /// </summary>
        public TypeModel Model
        {
            get { return model; }
        }

        /// <summary>
        /// Gets the object model language.
        /// </summary>
        public CodeLanguage Language
        {
            get { return language; }
            // The language is settable after construction. Generators read it on every BeginObject
            // and EndObject call, so changing it between calls switches the emitted language.
            set { language = value; }
        }
    }
}
