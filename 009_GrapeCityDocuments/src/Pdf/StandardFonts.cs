using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The 14 standard fonts of PDF (Times, Helvetica, Courier with their bold and italic faces,
    /// Symbol and ZapfDingbats). A PDF that uses one names it by its BaseFont and does not embed
    /// it. To measure and draw the text, each stands for a metric-compatible font of the machine:
    /// Liberation Serif, Sans and Mono for Times, Helvetica and Courier, DejaVu for the symbols.
    /// The font's <see cref="GrapeCity.Documents.Text.Font.Tag"/> holds its <see cref="StandardFont"/>.
    /// </summary>
    public static class StandardFonts
    {
        /// <summary>
        /// The font program of a standard font when it is embedded: the data of the font file that
        /// stands for it (a TrueType program, so Length1 is its length and the others are 0).
        /// </summary>
        internal sealed class FontProgram
        {
            /// <summary>The font program.</summary>
            public byte[] Data;
            /// <summary>Length1.</summary>
            public int Length1;
            /// <summary>Length2.</summary>
            public int Length2;
            /// <summary>Length3.</summary>
            public int Length3;
        }

        /// <summary>
        /// A standard font: its BaseFont name, and the font file of the machine that stands for it,
        /// read when it is first used.
        /// </summary>
        internal sealed class StandardFont
        {
            /// <summary>The BaseFont name (Times-Roman, Helvetica-Bold...).</summary>
            public readonly string BaseFont;
            private readonly string[] m_FileNames;
            private FontProgram m_Program;
            private GrapeCity.Documents.Text.Font m_Font;

            internal StandardFont(string baseFont, params string[] fileNames)
            {
                BaseFont = baseFont;
                m_FileNames = fileNames;
            }

            /// <summary>The font program.</summary>
            public FontProgram Program
            {
                get
                {
                    EnsureLoaded();
                    return m_Program;
                }
            }

            /// <summary>The font of the machine that stands for the standard font.</summary>
            public GrapeCity.Documents.Text.Font Font
            {
                get
                {
                    EnsureLoaded();
                    return m_Font;
                }
            }

            /// <summary>Reads the font file; throws when none of its files is on the machine.</summary>
            private void EnsureLoaded()
            {
                lock (this)
                {
                    if (m_Font != null)
                        return;
                    var path = FindFontFile(m_FileNames);
                    if (path == null)
                        throw new FileNotFoundException(string.Format("No font file for the standard PDF font {0} ({1}) was found in the font folders.", BaseFont, string.Join(", ", m_FileNames)));
                    var program = new FontProgram { Data = File.ReadAllBytes(path) };
                    program.Length1 = program.Data.Length;
                    var font = GrapeCity.Documents.Text.Font.FromArray(program.Data);
                    font.Tag = this;
                    m_Program = program;
                    m_Font = font;
                }
            }
        }

        /// <summary>The standard fonts by BaseFont name.</summary>
        internal static readonly Dictionary<string, StandardFont> ByName = new Dictionary<string, StandardFont>(StringComparer.Ordinal)
        {
            { "Times-Roman", new StandardFont("Times-Roman", "LiberationSerif-Regular.ttf") },
            { "Times-Bold", new StandardFont("Times-Bold", "LiberationSerif-Bold.ttf") },
            { "Times-Italic", new StandardFont("Times-Italic", "LiberationSerif-Italic.ttf") },
            { "Times-BoldItalic", new StandardFont("Times-BoldItalic", "LiberationSerif-BoldItalic.ttf") },
            { "Helvetica", new StandardFont("Helvetica", "LiberationSans-Regular.ttf") },
            { "Helvetica-Bold", new StandardFont("Helvetica-Bold", "LiberationSans-Bold.ttf") },
            { "Helvetica-Oblique", new StandardFont("Helvetica-Oblique", "LiberationSans-Italic.ttf") },
            { "Helvetica-BoldOblique", new StandardFont("Helvetica-BoldOblique", "LiberationSans-BoldItalic.ttf") },
            { "Courier", new StandardFont("Courier", "LiberationMono-Regular.ttf") },
            { "Courier-Bold", new StandardFont("Courier-Bold", "LiberationMono-Bold.ttf") },
            { "Courier-Oblique", new StandardFont("Courier-Oblique", "LiberationMono-Italic.ttf") },
            { "Courier-BoldOblique", new StandardFont("Courier-BoldOblique", "LiberationMono-BoldItalic.ttf") },
            { "Symbol", new StandardFont("Symbol", "DejaVuSans.ttf") },
            { "ZapfDingbats", new StandardFont("ZapfDingbats", "DejaVuSans.ttf") },
        };

        /// <summary>The font folders searched, in order.</summary>
        private static IEnumerable<string> FontFolders()
        {
            yield return "/usr/share/fonts";
            yield return "/usr/local/share/fonts";
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!string.IsNullOrEmpty(home))
            {
                yield return Path.Combine(home, ".fonts");
                yield return Path.Combine(home, ".local", "share", "fonts");
            }
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (!string.IsNullOrEmpty(windows))
                yield return windows;
        }

        private static string FindFontFile(string[] fileNames)
        {
            foreach (var folder in FontFolders())
            {
                if (!Directory.Exists(folder))
                    continue;
                foreach (var fileName in fileNames)
                {
                    try
                    {
                        foreach (var path in Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories))
                            return path;
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>Times-Roman.</summary>
        public static GrapeCity.Documents.Text.Font Times => ByName["Times-Roman"].Font;
        /// <summary>Times-Bold.</summary>
        public static GrapeCity.Documents.Text.Font TimesBold => ByName["Times-Bold"].Font;
        /// <summary>Times-Italic.</summary>
        public static GrapeCity.Documents.Text.Font TimesItalic => ByName["Times-Italic"].Font;
        /// <summary>Times-BoldItalic.</summary>
        public static GrapeCity.Documents.Text.Font TimesBoldItalic => ByName["Times-BoldItalic"].Font;
        /// <summary>Helvetica.</summary>
        public static GrapeCity.Documents.Text.Font Helvetica => ByName["Helvetica"].Font;
        /// <summary>Helvetica-Bold.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaBold => ByName["Helvetica-Bold"].Font;
        /// <summary>Helvetica-Oblique.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaItalic => ByName["Helvetica-Oblique"].Font;
        /// <summary>Helvetica-BoldOblique.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaBoldItalic => ByName["Helvetica-BoldOblique"].Font;
        /// <summary>Courier.</summary>
        public static GrapeCity.Documents.Text.Font Courier => ByName["Courier"].Font;
        /// <summary>Courier-Bold.</summary>
        public static GrapeCity.Documents.Text.Font CourierBold => ByName["Courier-Bold"].Font;
        /// <summary>Courier-Oblique.</summary>
        public static GrapeCity.Documents.Text.Font CourierItalic => ByName["Courier-Oblique"].Font;
        /// <summary>Courier-BoldOblique.</summary>
        public static GrapeCity.Documents.Text.Font CourierBoldItalic => ByName["Courier-BoldOblique"].Font;
        /// <summary>Symbol.</summary>
        public static GrapeCity.Documents.Text.Font Symbol => ByName["Symbol"].Font;
        /// <summary>ZapfDingbats.</summary>
        public static GrapeCity.Documents.Text.Font ZapfDingbats => ByName["ZapfDingbats"].Font;
    }
}
