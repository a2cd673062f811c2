using System;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The library's loggers under the names its classes ask for them by (LoggerFactory.a&lt;T&gt;,
    /// LoggerFactory.b(type), LoggerFactory.CreateLogger&lt;T&gt;): AppLogger's, so one factory (or
    /// none: no-op loggers) serves every class. Being a member of this namespace it is found
    /// before Microsoft.Extensions.Logging's LoggerFactory by the files that import both.
    /// </summary>
    internal static class LoggerFactory
    {
        public static ILogger a<T>() => AppLogger.CreateLogger<T>();

        public static ILogger b(Type type) => AppLogger.CreateLogger(type);

        public static ILogger CreateLogger<T>() => AppLogger.CreateLogger<T>();
    }
}
