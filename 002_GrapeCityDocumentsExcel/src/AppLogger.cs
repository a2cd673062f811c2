/*
 * Hands out loggers from a settable process-wide factory, and returns the no-op NullLogger while
 * no factory has been assigned.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;

namespace GrapeCity.Documents.Excel
{
    internal static class AppLogger
    {
        public static ILoggerFactory LoggerFactory { get; set; }

        //A generic logger for specified category
        public static ILogger CreateLogger<T>()
        {
            // The property is copied into a local first, so a reassignment to null between the
            // check and the call cannot cause a null dereference.
            ILoggerFactory factory = LoggerFactory;
            if (factory == null)
                return NullLogger.Instance;
            return factory.CreateLogger<T>();
        }

        public static ILogger CreateLogger(Type type)
        {
            return LoggerFactory?.CreateLogger(type) ?? NullLogger.Instance;
        }
    }
}
