namespace GrapeCity.Documents.Excel.Expressions
{
    using System;

    /// <summary>
    /// The external workbook a reference or name points into: by index ([1]), by name ([Book1.xlsx]),
    /// by file path (C:\dir\[Book1.xlsx]) or by web address (https://host/dir/[Book1.xlsx]).
    /// </summary>
    public sealed class WorkbookReference : IEquatable<WorkbookReference>
    {
        private readonly int m_index;
        private readonly string m_name;
        private readonly string m_baseUri;
        private readonly bool m_isUri;

        private WorkbookReference(int index, string name, string baseUri, bool isUri)
        {
            m_index = index;
            m_name = name;
            m_baseUri = baseUri;
            m_isUri = isUri;
        }

        /// <summary>
        /// Gets the workbook's index in the external link list, or 0 when it is given by name.
        /// </summary>
        public int Index
        {
            get { return m_index; }
        }

        /// <summary>
        /// Gets the workbook's name (the file name for a path or web address), or null for an
        /// index.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the folder or web address the workbook is in, or null.
        /// </summary>
        public string BaseUri
        {
            get { return m_baseUri; }
        }

        public static WorkbookReference FromIndex(int index)
        {
            return new WorkbookReference(index, null, null, false);
        }

        public static WorkbookReference FromName(string name)
        {
            return new WorkbookReference(0, name, null, false);
        }

        /// <summary>
        /// Splits a file path into its folder and its file name.
        /// </summary>
        public static WorkbookReference FromFilePath(string path)
        {
            return new WorkbookReference(0, PathHelper.GetFileName(path), PathHelper.GetDirectory(path), false);
        }

        public static WorkbookReference FromUri(string uri)
        {
            return FromUri(new Uri(uri, UriKind.Absolute));
        }

        /// <summary>
        /// The last segment of the address is the name and everything before the last '/' the
        /// base, e.g. https://host/dir/[Book1.xlsx]Sheet1 gives https://host/dir and
        /// [Book1.xlsx]Sheet1.
        /// </summary>
        internal static WorkbookReference FromUri(Uri uri)
        {
            string text = uri.OriginalString.TrimEnd('/');
            int slash = text.LastIndexOf('/');
            string name = Uri.UnescapeDataString(text.Substring(slash + 1));
            return new WorkbookReference(0, name, text.Substring(0, slash), true);
        }

        /// <summary>
        /// The workbook part of a formula, as written before a sheet name.
        /// </summary>
        public override string ToString()
        {
            if (m_name == null)
            {
                return "[" + m_index.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
            }
            if (string.IsNullOrEmpty(m_baseUri))
            {
                return "[" + m_name + "]";
            }
            string separator = m_isUri ? "/" : (m_baseUri.EndsWith("\\", StringComparison.Ordinal) || m_baseUri.EndsWith("/", StringComparison.Ordinal) ? string.Empty : System.IO.Path.DirectorySeparatorChar.ToString());
            return m_baseUri + separator + "[" + m_name + "]";
        }

        public bool Equals(WorkbookReference other)
        {
            if (other == null)
            {
                return false;
            }
            return m_index == other.m_index && m_isUri == other.m_isUri
                && string.Equals(m_name, other.m_name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_baseUri, other.m_baseUri, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WorkbookReference);
        }

        public override int GetHashCode()
        {
            return m_index ^ (m_name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(m_name));
        }
    }
}
