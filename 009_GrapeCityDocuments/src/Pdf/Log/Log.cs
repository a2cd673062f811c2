using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Log
{
    public enum LogEntrySeverity
    {
        Info,
        Warning,
        Error,
    }

    public interface ILogEntry
    {
        LogEntrySeverity Severity { get; }
        string Message { get; }
    }

    /// <summary>
    /// One message of the log kept while a document is read.
    /// </summary>
    public class LogEntry : ILogEntry
    {
        public LogEntry(LogEntrySeverity severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        public LogEntrySeverity Severity { get; }

        public string Message { get; }

        /// <summary>What was being read when the entry was made (see Log.OperationStack).</summary>
        public string[] Operations { get; internal set; }

        public override string ToString() => Severity + ": " + Message;
    }

    /// <summary>
    /// A fault in the file syntax, with the byte position it was found at (-1 when unknown).
    /// </summary>
    public class LogEntryParser : LogEntry
    {
        public LogEntryParser(LogEntrySeverity severity, string message)
            : this(severity, message, -1L)
        {
        }

        public LogEntryParser(LogEntrySeverity severity, string message, long position)
            : base(severity, message)
        {
            Position = position;
        }

        public long Position { get; }

        public override string ToString() => Position >= 0 ? base.ToString() + " (offset " + Position + ")" : base.ToString();
    }

    /// <summary>An exception caught while reading; it is logged and the reading goes on.</summary>
    public class LogEntryException : LogEntry
    {
        public LogEntryException(Exception exception)
            : this(LogEntrySeverity.Error, exception?.Message, exception)
        {
        }

        public LogEntryException(LogEntrySeverity severity, string message, Exception exception)
            : base(severity, message)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>An object whose content breaks the rules of its type.</summary>
    public class LogEntryInvalidObjectContent : LogEntry
    {
        public LogEntryInvalidObjectContent(PdfWrapperBase obj, string message)
            : base(LogEntrySeverity.Warning, message)
        {
            Object = obj;
        }

        public PdfWrapperBase Object { get; }
    }

    /// <summary>An object of a kind this library does not handle; it is kept but not used.</summary>
    public class LogEntryObjectNotImplemented : LogEntry
    {
        public LogEntryObjectNotImplemented(PdfWrapperBase obj)
            : base(LogEntrySeverity.Warning, obj?.GetType().Name)
        {
            Object = obj;
        }

        public PdfWrapperBase Object { get; }
    }

    /// <summary>
    /// The messages gathered while a document is read, and the stack of the objects being read
    /// (BeginParseValue / EndOperation), copied into each entry so a message tells where it came from.
    /// </summary>
    public class Log
    {
        private readonly List<ILogEntry> m_Items = new List<ILogEntry>();
        private readonly Stack<string> m_OperationStack = new Stack<string>();

        public IReadOnlyList<ILogEntry> Items => m_Items;

        public Stack<string> OperationStack => m_OperationStack;

        public bool HasErrors
        {
            get
            {
                foreach (var e in m_Items)
                    if (e.Severity == LogEntrySeverity.Error)
                        return true;
                return false;
            }
        }

        public void AddItem(ILogEntry entry)
        {
            if (entry == null)
                return;
            if (entry is LogEntry le && le.Operations == null && m_OperationStack.Count > 0)
                le.Operations = m_OperationStack.ToArray();
            m_Items.Add(entry);
        }

        /// <summary>Notes that an object of the given type is read from the dictionary.</summary>
        public void BeginParseValue(Type type, IPdfDict dict)
        {
            var id = dict != null && dict.Indirect ? " " + dict.ObjID.ToString() : string.Empty;
            m_OperationStack.Push(type?.Name + id);
        }

        public void BeginOperation(string operation) => m_OperationStack.Push(operation);

        public void EndOperation()
        {
            if (m_OperationStack.Count > 0)
                m_OperationStack.Pop();
        }

        public void Clear()
        {
            m_Items.Clear();
            m_OperationStack.Clear();
        }
    }
}
