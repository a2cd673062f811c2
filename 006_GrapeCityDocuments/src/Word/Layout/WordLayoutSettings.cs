using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Word.Layout
{
    /// <summary>
    /// Specifies layout settings of the <see cref="Document"/> class.
    /// </summary>
    public class WordLayoutSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WordLayoutSettings"/> class.
        /// </summary>
        public WordLayoutSettings()
        {
            // The instance references the static arrays themselves, not copies. Writing into an
            // element of the array returned by FallbackFontFamilies or DefaultFontFamilies changes
            // it for every instance still using the defaults.
            fallbackFontFamilies = FallbackFonts;
            defaultFontFamilies = DefaultFonts;
        }


        /// <summary>
        /// Every font-related setter below clears this, so a collection cached under old values is
        /// not reused. Culture and CommentMode leave it unchanged.
        /// </summary>
        internal FontCollection CachedFonts { get; set; }

        private FontCollection fontCollection;
        private string fontDirectory;
        private string[] fallbackFontFamilies;
        private string[] defaultFontFamilies;
        private System.Globalization.CultureInfo culture;

        /// <summary>
        /// Gets or sets culture to use in the layout.
        /// </summary>
        public System.Globalization.CultureInfo Culture
        {
            get { return culture; }
            set { culture = value; }
        }

        /// <summary>
        /// Comments are shown in full unless this is changed.
        /// </summary>
        private WordCommentMode commentMode = WordCommentMode.Full;

        /// <summary>
        /// Gets or sets the option of showing inline comment balloons.
        /// </summary>
        public WordCommentMode CommentMode
        {
            get { return commentMode; }
            set { commentMode = value; }
        }

        /// <summary>
        /// Specifies the <see cref="Text.FontCollection"/> that represents the fonts to be used for document layout calculation.
        /// </summary>
        public FontCollection FontCollection
        {
            get { return fontCollection; }
            set
            {
                fontCollection = value;
                CachedFonts = null;
            }
        }

        /// <summary>
        /// Gets or sets font paths for rendering. Multiple paths separated by ';' can be set.
        /// </summary>
        public string FontDirectory
        {
            get { return fontDirectory; }
            set
            {
                fontDirectory = value;
                CachedFonts = null;
            }
        }


        /// <summary>
        /// Gets or sets the family names of the fallback fonts that will be used when the <see cref="FontCollection"/> does not contain appropriate fonts for a given character.
        /// </summary>
        public string[] FallbackFontFamilies
        {
            get { return fallbackFontFamilies; }
            set
            {
                fallbackFontFamilies = value;
                CachedFonts = null;
            }
        }

        /// <summary>
        /// Gets or sets the family name of the default fonts that will be used when a requested font is not available.
        /// </summary>
        public string[] DefaultFontFamilies
        {
            get { return defaultFontFamilies; }
            set
            {
                defaultFontFamilies = value;
                CachedFonts = null;
            }
        }


        /// <summary>
        /// Delegate to apply additional layout settings after loading the document.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PostLayoutDelegate PostLayout { get; set; }

        private static readonly string[] DefaultFonts = new string[]
        {
            "Calibri",
            "Yu Mincho",
            "Times New Roman",
            "Yu Gothic Light",
            "Calibri Light",
            "Helvetica",
            "Geneva",
            "Nimbus Sans L",
            "Liberation Sans",
            "DejaVu Sans",
            "FreeSans",
        };

        private static readonly string[] FallbackFonts = new string[]
        {
            "Arial",
            "Batang",
            "Calibri",
            "Calibri Light",
            "Cambria",
            "Cambria Math",
            "Candara",
            "Corbel",
            "Courier New",
            "DejaVu Sans",
            "Dotum",
            "Ebrima",
            "FreeSans",
            "Gadugi",
            "Geneva",
            "Gulim",
            "Gungsuh",
            "Helvetica",
            "Javanese Text",
            "Khmer UI",
            "Lao UI",
            "Leelawadee UI",
            "Liberation Sans",
            "Lucida Sans Unicode",
            "Malgun Gothic",
            "Meiryo",
            "Microsoft Himalaya",
            "Microsoft JhengHei",
            "Microsoft New Tai Lue",
            "Microsoft PhagsPa",
            "Microsoft Tai Le",
            "Microsoft YaHei",
            "Microsoft Yi Baiti",
            "MingLiU",
            "Mongolian Baiti",
            "MS PMincho",
            "MS UI Gothic",
            "MV Boli",
            "Myanmar Text",
            "Nimbus Sans L",
            "Nirmala UI",
            "Segoe MDL2 Assets",
            "Segoe UI",
            "Segoe UI Emoji",
            "Segoe UI Historic",
            "Segoe UI Symbol",
            "SimHei",
            "SimSun",
            "Symbol",
            "Tahoma",
            "Times New Roman",
            "Trebuchet MS",
            "Verdana",
            "Yu Gothic",
            "Yu Gothic Light",
            "Yu Mincho",
        };

        /// <summary>
        /// Static initializers run in declaration order, so this field must stay below DefaultFonts
        /// and FallbackFonts. If it were placed above them, its constructor would copy null
        /// references.
        /// </summary>
        internal static readonly WordLayoutSettings Shared = new WordLayoutSettings();
    }
}
