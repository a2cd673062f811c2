/*
 * Two delegate shapes: a converter taking one argument plus params extras, and a parameterless
 * factory.
 */
namespace GrapeCity.Documents.Excel
{
    internal delegate TResult ParameterizedConverter<T, TResult>(T arg, params object[] additionalArgs);


    internal delegate T ValueFactory<T>();
}
