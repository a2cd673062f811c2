using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// A part of the workbook kept as JSON (colours, timelines, chartEx, styles ...): its name,
    /// how it is read and written, and what it declares about itself — the folders it sits in
    /// (<see cref="AddFolderNames"/>), the converters it needs (<see cref="AddConverters"/>) and
    /// the JSON schema of its types (<see cref="RegisterSchemas"/>), gathered by
    /// <see cref="Describe"/>.
    /// </summary>
    internal abstract class SerializablePart
    {
        public abstract string PartName { get; }

        public abstract void Load(Stream stream);

        public abstract void Save(Stream stream);

        /// <summary>
        /// The folders the part sits in; by default the folder named as the part.
        /// </summary>
        protected virtual void AddFolderNames(ContentNameList names)
        {
            names.FolderNames.Add(PartName);
        }

        /// <summary>
        /// The converters the part is read and written with; by default those its schemas declare.
        /// </summary>
        protected virtual void AddConverters(PartContext context)
        {
            RegisterSchemas(context.Schemas);
        }

        /// <summary>
        /// Declares the JSON form of the part's types. A part that declares none has none.
        /// </summary>
        protected virtual void RegisterSchemas(SchemaBuilder builder)
        {
        }

        /// <summary>
        /// What the part declares about itself.
        /// </summary>
        public PartContext Describe()
        {
            PartContext context = new PartContext();
            AddFolderNames(context.Names);
            AddConverters(context);
            return context;
        }
    }

    /// <summary>
    /// What a part declares: its converters (b), the schemas of its types and its folders.
    /// </summary>
    internal class PartContext
    {
        public List<object> Converters { get; } = new List<object>();

        public SchemaBuilder Schemas { get; } = new SchemaBuilder();

        public ContentNameList Names { get; } = new ContentNameList();
    }

    /// <summary>
    /// The names of the folders (or content kinds) a part sits in, in order (c).
    /// </summary>
    internal class ContentNameList
    {
        public List<string> FolderNames { get; } = new List<string>();
    }

    /// <summary>
    /// The JSON schemas of a part's types, one a type; declaring a type again adds to its schema.
    /// </summary>
    internal class SchemaBuilder
    {
        private readonly Dictionary<Type, object> schemas = new Dictionary<Type, object>();

        public TypeSchema<T> a<T>(Action<TypeSchema<T>> define)
        {
            TypeSchema<T> schema = Get<T>();
            define(schema);
            return schema;
        }

        /// <summary>
        /// The schema of a type; an empty one when the type has not been declared.
        /// </summary>
        public TypeSchema<T> Get<T>()
        {
            object schema;
            if (!schemas.TryGetValue(typeof(T), out schema))
            {
                schema = new TypeSchema<T>();
                schemas.Add(typeof(T), schema);
            }
            return (TypeSchema<T>)schema;
        }

        public bool IsDeclared(Type type) => schemas.ContainsKey(type);
    }

    /// <summary>
    /// How a member is written: a value (string, number, flag), an object of its own schema, or a
    /// list of them.
    /// </summary>
    internal enum MemberKind
    {
        Value,
        Object,
        List,
    }

    /// <summary>
    /// The JSON schema of a type: its schema type name (WithTypeName) and its members, each a value
    /// (b, Property), an object (c, ObjectProperty) or a list (g, ListProperty) under a JSON name.
    /// </summary>
    internal class TypeSchema<T>
    {
        private readonly List<MemberSchema> members = new List<MemberSchema>();

        public string TypeName { get; private set; }

        public IReadOnlyList<MemberSchema> Members => members;

        public TypeSchema<T> WithTypeName(string typeName)
        {
            TypeName = typeName;
            return this;
        }

        public MemberSchema<TP> b<TP>(Expression<Func<T, TP>> member) => Add<TP>(member, MemberKind.Value);

        public MemberSchema<TP> c<TP>(Expression<Func<T, TP>> member) => Add<TP>(member, MemberKind.Object);

        public MemberSchema<TP> g<TP>(Expression<Func<T, IEnumerable<TP>>> member) => Add<TP>(member, MemberKind.List);

        public MemberSchema<TP> Property<TP>(Expression<Func<T, TP>> member) => b(member);

        public MemberSchema<TP> ObjectProperty<TP>(Expression<Func<T, TP>> member) => c(member);

        public MemberSchema<TP> ListProperty<TP>(Expression<Func<T, IEnumerable<TP>>> member) => g(member);

        /// <summary>
        /// The member of that JSON name, or null.
        /// </summary>
        public MemberSchema Find(string jsonName)
        {
            foreach (MemberSchema member in members)
            {
                if (member.JsonKey == jsonName)
                {
                    return member;
                }
            }
            return null;
        }

        private MemberSchema<TP> Add<TP>(LambdaExpression member, MemberKind kind)
        {
            MemberSchema<TP> schema = new MemberSchema<TP>(MemberName(member), kind);
            members.Add(schema);
            return schema;
        }

        internal static string MemberName(LambdaExpression member)
        {
            Expression body = member.Body;
            while (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            MemberExpression access = body as MemberExpression;
            return access != null ? access.Member.Name : body.ToString();
        }
    }

    /// <summary>
    /// A member of a type's schema: the member, how it is written, its JSON name (a), the pattern
    /// its text must match (WithPattern), the texts of true and false (e), the value it has when
    /// absent (WithDefault), and which member of its value takes each kind of JSON token
    /// (WithRoutes).
    /// </summary>
    internal abstract class MemberSchema
    {
        protected MemberSchema(string memberName, MemberKind kind)
        {
            MemberName = memberName;
            Kind = kind;
        }

        public string MemberName { get; }

        public MemberKind Kind { get; }

        public string JsonKey { get; protected set; }

        public string Pattern { get; protected set; }

        public string TrueText { get; protected set; }

        public string FalseText { get; protected set; }

        public string DefaultText { get; protected set; }

        /// <summary>
        /// The texts the value is limited to, when the schema lists them (null: any).
        /// </summary>
        public object[] AllowedValues { get; protected set; }

        /// <summary>
        /// The member of the value that takes each kind of token (a JSON integer or text).
        /// </summary>
        public Dictionary<JTokenType, string> Routes { get; } = new Dictionary<JTokenType, string>();

        /// <summary>
        /// The schema of the value for each kind of token it may come as.
        /// </summary>
        public Dictionary<JTokenType, object> Shapes { get; } = new Dictionary<JTokenType, object>();

        /// <summary>
        /// Whether the value is kept as the JSON it was read as and written back unchanged.
        /// </summary>
        public bool IsRaw { get; protected set; }
    }

    internal class MemberSchema<TP> : MemberSchema
    {
        public MemberSchema(string memberName, MemberKind kind)
            : base(memberName, kind)
        {
        }

        public MemberSchema<TP> a(string jsonName)
        {
            JsonKey = jsonName;
            return this;
        }

        public MemberSchema<TP> JsonName(string jsonName) => a(jsonName);

        public MemberSchema<TP> WithPattern(string pattern)
        {
            Pattern = pattern;
            return this;
        }

        public MemberSchema<TP> e(string trueText, string falseText)
        {
            TrueText = trueText;
            FalseText = falseText;
            return this;
        }

        /// <summary>
        /// The only texts the member's value may take (an enumeration of the schema).
        /// </summary>
        public MemberSchema<TP> e(object[] allowedValues)
        {
            AllowedValues = allowedValues;
            return this;
        }

        public MemberSchema<TP> WithDefault(string defaultText)
        {
            DefaultText = defaultText;
            return this;
        }

        public MemberSchema<TP> WithRoutes(Action<ListWriter<TP>> routes)
        {
            routes(new ListWriter<TP>(Routes, Shapes));
            return this;
        }

        public MemberSchema<TP> ConfigureItems(Action<ListWriter<TP>> routes) => WithRoutes(routes);

        public MemberSchema<TP> Raw()
        {
            IsRaw = true;
            return this;
        }
    }

    /// <summary>
    /// Declares how a member's value is read from each kind of JSON token: a(kind).b(member) names
    /// the member of the value a token of that kind goes to; Items(kind) gives the schema of the
    /// value when it comes as that kind (an array whose items are its members by position).
    /// </summary>
    internal class ListWriter<TP>
    {
        private readonly Dictionary<JTokenType, string> routes;

        private readonly Dictionary<JTokenType, object> shapes;

        public ListWriter(Dictionary<JTokenType, string> routes, Dictionary<JTokenType, object> shapes)
        {
            this.routes = routes;
            this.shapes = shapes;
        }

        public TokenRoute Route(JTokenType kind) => new TokenRoute(routes, kind);

        public TypeSchema<TP> Items(JTokenType kind)
        {
            object schema;
            if (!shapes.TryGetValue(kind, out schema))
            {
                schema = new TypeSchema<TP>();
                shapes[kind] = schema;
            }
            return (TypeSchema<TP>)schema;
        }

        internal class TokenRoute
        {
            private readonly Dictionary<JTokenType, string> routes;

            private readonly JTokenType kind;

            public TokenRoute(Dictionary<JTokenType, string> routes, JTokenType kind)
            {
                this.routes = routes;
                this.kind = kind;
            }

            public void b<TV>(Expression<Func<TP, TV>> member)
            {
                routes[kind] = TypeSchema<TP>.MemberName(member);
            }
        }
    }
}
