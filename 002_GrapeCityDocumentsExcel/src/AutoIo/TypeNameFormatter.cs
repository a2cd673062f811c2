/*
 * Turns System.Type objects into type names for generated source. One recursive typeNameCore
 * yields C# names or Visual Basic friendly identifiers, and a second overload yields Java class
 * names with primitives boxed. Arrays, Nullable<T>, generic types and nested types are handled by
 * recursing into their element or argument types. Names use CLR spellings such as Int32 rather
 * than language keywords. The Java side also builds a converter's getDefault expression and picks
 * the Gson JsonReader next method for a type.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// This class is defined to share code in this assembly. Do not use in other assembly.
    /// </summary>
    internal class TypeNameFormatter
    {
        /// <summary>
        /// Gets C# type name.
        /// If the type is &lt;see cref="Nullable{T}"/&gt;, returns its type argument appended by "?".
        /// </summary>
        public static string GetCSharpName(Type type)
        {
            return typeNameCore(type, true);
        }

        /// <summary>
        /// Gets Visual Basic friendly type name.
        /// If the type is &lt;see cref="Nullable{T}"/&gt;, returns the name of its type argument.
        /// </summary>
        public static string GetVisualBasicName(Type type)
        {
            return typeNameCore(type, false);
        }

        /// <summary>
        /// Checks element types first, then generic types, then nesting, so a nested generic type
        /// is named by the generic branch.
        /// </summary>
        private static string typeNameCore(Type type, bool asCs)
        {
            if (type.HasElementType)
            {
                var elementType = type.GetElementType();

                if (type.IsArray)
                {
                    if (asCs)
                    {
                        // int[][] recurses twice, giving "Int32[][]" for C# and "Int32ArrayArray"
                        // for the identifier form.
                        return typeNameCore(elementType, asCs) + "[]";
                    }

                    return typeNameCore(elementType, asCs) + "Array";
                }
                else if (type.IsByRef)
                {
                    // A by-ref int gives "ref Int32" in C# and "ByRefInt32" otherwise. Pointers
                    // below follow the same pattern with "*" and "Ptr".
                    if (asCs)
                    {
                        return "ref " + typeNameCore(elementType, asCs);
                    }

                    return "ByRef" + typeNameCore(elementType, asCs);
                }
                else if (type.IsPointer)
                {
                    if (asCs)
                    {
                        return typeNameCore(elementType, asCs) + "*";
                    }

                    return typeNameCore(elementType, asCs) + "Ptr";
                }
                else
                {
                    return type.Name;
                }
            }

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // int? gives "Int32?" for C# and plain "Int32" for the Visual Basic form.
                    var nullable = asCs ? "?" : string.Empty;
                    return typeNameCore(type.GenericTypeArguments[0], asCs) + nullable;
                }

                var typeArgs = type.GetGenericArguments();
                // The backtick suffix of the CLR name is cut off, so Dictionary`2 becomes
                // Dictionary. That then gives Dictionary<String,Int32> in C# or
                // DictionaryOfStringAndInt32 otherwise.
                var typeName = type.Name.Substring(0, type.Name.LastIndexOf('`'));

                if (asCs)
                {
                    return typeName + "<" + string.Join(",", typeArgs.Select(a => typeNameCore(a, asCs))) + ">";
                }

                return typeName + "Of" + string.Join("And", typeArgs.Select(a => typeNameCore(a, asCs)));
            }

            if (type.IsNested)
            {
                if (!asCs)
                {
                    return type.Name;
                }

                // For Ns.Outer+Inner, the text after the last dot is Outer+Inner, and replacing
                // '+' yields Outer.Inner. The Visual Basic form above returns just Inner.
                var name = type.FullName;
                var index = name.LastIndexOf('.');
                if (index >= 0)
                {
                    name = name.Substring(index + 1);
                }
                return name.Replace('+', '.');
            }

            return type.Name;
        }

        /// <summary>
        /// Gets Java expression of the default instance of the converter.
        /// Type arguments of a generic converter type are passed as class literals.
        /// </summary>
        public static string GetConverterDefaultExpression(ConverterInfo argument)
        {
            // If argument.c is a generic type with arguments int and string, the argument list
            // becomes "Integer.class,String.class". A non-generic type gets an empty list, giving
            // getDefault().
            Type type = argument.c;
            string typeArgsNames = null;

            if (type.IsGenericType)
            {
                typeArgsNames = string.Join(",", type.GenericTypeArguments.Select(a => GetJavaTypeName(a) + ".class"));
            }
            else
            {
                typeArgsNames = string.Empty;
            }

            // The text in front of .getDefault comes from argument.a applied with
            // GetJavaRawTypeName, which drops type arguments from generic names.
            return argument.a(GetJavaRawTypeName) + ".getDefault(" + typeArgsNames + ")";
        }

        /// <summary>
        /// Gets nextXXX method name of JsonReader from type.
        /// This method only supports int?, bool?, double?, long? and string type.
        /// </summary>
        public static string GetJavaRandomMethod(Type type)
        {
            // Both the plain and the nullable form are accepted for each value type. Any other
            // type, such as float, throws NotSupportedException.
            if (type == typeof(int) || type == typeof(int?))
            {
                return "nextInt";
            }
            else if (type == typeof(bool) || type == typeof(bool?))
            {
                return "nextBoolean";
            }
            else if (type == typeof(string))
            {
                return "nextString";
            }
            else if (type == typeof(double) || type == typeof(double?))
            {
                return "nextDouble";
            }
            else if (type == typeof(long) || type == typeof(long?))
            {
                return "nextLong";
            }
            else
            {
                throw new NotSupportedException("The type " + type.Name + " is not supported by Gson.");
            }
        }

        /// <summary>
        /// Gets Java class name.
        /// Primitive types and their nullable types are shown as boxed class names.
        /// If the type is nested class, '+' are replaced by '.'.
        /// </summary>
        public static string GetJavaTypeName(Type type)
        {
            // Both public Java methods pass asJava as true. Only asShort differs, and it decides
            // whether generic type arguments are kept.
            return typeNameCore(type, true, false);
        }

        /// <summary>
        /// Gets Java class name without type arguments.
        /// If the type is nested class, '+' are replaced by '.'.
        /// </summary>
        public static string GetJavaRawTypeName(Type type)
        {
            return typeNameCore(type, true, true);
        }

        /// <summary>
        /// Unlike the C# overload, plain primitive types are boxed too, so int and int[] give
        /// Integer and Integer[].
        /// </summary>
        private static string typeNameCore(Type type, bool asJava, bool asShort)
        {
            if (type.HasElementType)
            {
                var elementType = type.GetElementType();

                if (type.IsArray)
                {
                    if (asJava)
                    {
                        return typeNameCore(elementType, asJava, asShort) + "[]";
                    }

                    return typeNameCore(elementType, asJava, asShort) + "Array";
                }
                else if (type.IsByRef)
                {
                    // By-ref and pointer types have no Java form and throw ArgumentException.
                    throw new ArgumentException("ByRef is not supported in Java.");
                }
                else if (type.IsPointer)
                {
                    throw new ArgumentException("Pointer is not supported in Java.");
                }
                else
                {
                    return type.Name;
                }
            }

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var typeArg = type.GenericTypeArguments[0];
                    // The nullable must wrap one of the types boxedTypeName knows. For example,
                    // decimal? throws ArgumentException with "Decimal is not supported in Java."
                    return boxedTypeName(typeArg) ?? throw new ArgumentException(typeArg.Name + " is not supported in Java.");
                }

                var typeArgs = type.GetGenericArguments();
                var typeName = type.Name.Substring(0, type.Name.LastIndexOf('`'));

                if (asShort)
                {
                    // Raw form for GetJavaRawTypeName: List<int> gives just "List".
                    return typeName;
                }

                if (asJava)
                {
                    // The type-argument list follows the name, so List<int> gives
                    // "List<Integer>".
                    return typeName + "<" + string.Join(",", typeArgs.Select(a => typeNameCore(a, asJava, asShort))) + ">";
                }

                return typeName + "Of" + string.Join("And", typeArgs.Select(a => typeNameCore(a, asJava, asShort)));
            }

            if (type.IsNested)
            {
                if (!asJava)
                {
                    return type.Name;
                }

                var name = type.FullName;
                var index = name.LastIndexOf('.');
                if (index >= 0)
                {
                    name = name.Substring(index + 1);
                }
                // Gives the same Outer.Inner result as the C# overload, since Java also references
                // nested classes with dots.
                return name.Replace('+', '.');
            }

            // Types outside the boxing table fall back to the CLR name; for example, string gives
            // String.
            return boxedTypeName(type) ?? type.Name;
        }

        /// <summary>
        /// Maps six primitive types to Java wrapper names and returns null for any other type. Each
        /// caller decides what to do with null: the Nullable branch throws, and the plain path
        /// falls back to type.Name.
        /// </summary>
        private static string boxedTypeName(Type type)
        {
            if (type == typeof(short))
            {
                return "Short";
            }

            if (type == typeof(int))
            {
                return "Integer";
            }

            if (type == typeof(long))
            {
                return "Long";
            }

            if (type == typeof(float))
            {
                return "Float";
            }

            if (type == typeof(double))
            {
                return "Double";
            }

            if (type == typeof(bool))
            {
                return "Boolean";
            }

            return null;
        }
    }
}
