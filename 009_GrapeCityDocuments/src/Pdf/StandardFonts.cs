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
    /// The font's <see cref="GrapeCity.Documents.Text.Font.Tag"/> holds its <see cref="ok"/>.
    /// </summary>
    public static class StandardFonts
    {
        /// <summary>
        /// The font program of a standard font when it is embedded: the data of the font file that
        /// stands for it (a TrueType program, so Length1 is its length and the others are 0).
        /// </summary>
        internal sealed class b
        {
            /// <summary>The font program.</summary>
            public byte[] d;
            /// <summary>Length1.</summary>
            public int aqv;
            /// <summary>Length2.</summary>
            public int aqw;
            /// <summary>Length3.</summary>
            public int c;
        }

        /// <summary>
        /// A standard font: its BaseFont name, and the font file of the machine that stands for it,
        /// read when it is first used.
        /// </summary>
        internal sealed class ok
        {
            /// <summary>The BaseFont name (Times-Roman, Helvetica-Bold...).</summary>
            public readonly string a;
            private readonly string[] m_FileNames;
            private b m_Program;
            private GrapeCity.Documents.Text.Font m_Font;

            internal ok(string baseFont, params string[] fileNames)
            {
                a = baseFont;
                m_FileNames = fileNames;
            }

            /// <summary>The font program.</summary>
            public b b
            {
                get
                {
                    EnsureLoaded();
                    return m_Program;
                }
            }

            /// <summary>The font of the machine that stands for the standard font.</summary>
            public GrapeCity.Documents.Text.Font c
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
                        throw new FileNotFoundException(string.Format("No font file for the standard PDF font {0} ({1}) was found in the font folders.", a, string.Join(", ", m_FileNames)));
                    var program = new b { d = File.ReadAllBytes(path) };
                    program.aqv = program.d.Length;
                    var font = GrapeCity.Documents.Text.Font.FromArray(program.d);
                    font.Tag = this;
                    m_Program = program;
                    m_Font = font;
                }
            }
        }

        /// <summary>The standard fonts by BaseFont name.</summary>
        internal static readonly Dictionary<string, ok> o = new Dictionary<string, ok>(StringComparer.Ordinal)
        {
            { "Times-Roman", new ok("Times-Roman", "LiberationSerif-Regular.ttf") },
            { "Times-Bold", new ok("Times-Bold", "LiberationSerif-Bold.ttf") },
            { "Times-Italic", new ok("Times-Italic", "LiberationSerif-Italic.ttf") },
            { "Times-BoldItalic", new ok("Times-BoldItalic", "LiberationSerif-BoldItalic.ttf") },
            { "Helvetica", new ok("Helvetica", "LiberationSans-Regular.ttf") },
            { "Helvetica-Bold", new ok("Helvetica-Bold", "LiberationSans-Bold.ttf") },
            { "Helvetica-Oblique", new ok("Helvetica-Oblique", "LiberationSans-Italic.ttf") },
            { "Helvetica-BoldOblique", new ok("Helvetica-BoldOblique", "LiberationSans-BoldItalic.ttf") },
            { "Courier", new ok("Courier", "LiberationMono-Regular.ttf") },
            { "Courier-Bold", new ok("Courier-Bold", "LiberationMono-Bold.ttf") },
            { "Courier-Oblique", new ok("Courier-Oblique", "LiberationMono-Italic.ttf") },
            { "Courier-BoldOblique", new ok("Courier-BoldOblique", "LiberationMono-BoldItalic.ttf") },
            { "Symbol", new ok("Symbol", "DejaVuSans.ttf") },
            { "ZapfDingbats", new ok("ZapfDingbats", "DejaVuSans.ttf") },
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
        public static GrapeCity.Documents.Text.Font Times => o["Times-Roman"].c;
        /// <summary>Times-Bold.</summary>
        public static GrapeCity.Documents.Text.Font TimesBold => o["Times-Bold"].c;
        /// <summary>Times-Italic.</summary>
        public static GrapeCity.Documents.Text.Font TimesItalic => o["Times-Italic"].c;
        /// <summary>Times-BoldItalic.</summary>
        public static GrapeCity.Documents.Text.Font TimesBoldItalic => o["Times-BoldItalic"].c;
        /// <summary>Helvetica.</summary>
        public static GrapeCity.Documents.Text.Font Helvetica => o["Helvetica"].c;
        /// <summary>Helvetica-Bold.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaBold => o["Helvetica-Bold"].c;
        /// <summary>Helvetica-Oblique.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaItalic => o["Helvetica-Oblique"].c;
        /// <summary>Helvetica-BoldOblique.</summary>
        public static GrapeCity.Documents.Text.Font HelveticaBoldItalic => o["Helvetica-BoldOblique"].c;
        /// <summary>Courier.</summary>
        public static GrapeCity.Documents.Text.Font Courier => o["Courier"].c;
        /// <summary>Courier-Bold.</summary>
        public static GrapeCity.Documents.Text.Font CourierBold => o["Courier-Bold"].c;
        /// <summary>Courier-Oblique.</summary>
        public static GrapeCity.Documents.Text.Font CourierItalic => o["Courier-Oblique"].c;
        /// <summary>Courier-BoldOblique.</summary>
        public static GrapeCity.Documents.Text.Font CourierBoldItalic => o["Courier-BoldOblique"].c;
        /// <summary>Symbol.</summary>
        public static GrapeCity.Documents.Text.Font Symbol => o["Symbol"].c;
        /// <summary>ZapfDingbats.</summary>
        public static GrapeCity.Documents.Text.Font ZapfDingbats => o["ZapfDingbats"].c;
    }
}
