using System.ComponentModel;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// Specifies Word document layout settings.
  /// </summary>
  public class WordLayoutSettings
  {
    /// <summary>
    /// Every new instance gets this array as DefaultFontFamilies by reference, not as a copy.
    /// Changing its elements through the property changes the list for every instance still holding
    /// it.
    /// </summary>
    private static readonly string[] _defaultFontFamilies = new[]
    {
      "Calibri",
      "Yu Mincho", "Times New Roman", "Yu Gothic Light", "Calibri Light", "Helvetica",
      "Geneva",
      "Nimbus Sans L", "Liberation Sans", "DejaVu Sans", "FreeSans"
    };

    /// <summary>
    /// Shared the same way as the default list: each new instance references this array directly.
    /// </summary>
    private static readonly string[] _fallbackFontFamilies = new[]
    {
      "Arial", "Batang", "Calibri", "Calibri Light", "Cambria", "Cambria Math", "Candara", "Corbel",
      "Courier New", "DejaVu Sans", "Dotum", "Ebrima", "FreeSans", "Gadugi", "Geneva", "Gulim", "Gungsuh",
      "Helvetica", "Javanese Text", "Khmer UI", "Lao UI", "Leelawadee UI", "Liberation Sans", "Lucida Sans Unicode",
      "Malgun Gothic", "Meiryo", "Microsoft Himalaya", "Microsoft JhengHei", "Microsoft New Tai Lue", "Microsoft PhagsPa",
      "Microsoft Tai Le", "Microsoft YaHei", "Microsoft Yi Baiti", "MingLiU", "Mongolian Baiti", "MS PMincho", "MS UI Gothic",
      "MV Boli", "Myanmar Text", "Nimbus Sans L", "Nirmala UI", "Segoe MDL2 Assets", "Segoe UI", "Segoe UI Emoji",
      "Segoe UI Historic", "Segoe UI Symbol", "SimHei", "SimSun", "Symbol", "Tahoma",
      "Times New Roman", "Trebuchet MS", "Verdana", "Yu Gothic", "Yu Gothic Light", "Yu Mincho"
    };

    /// <summary>
    /// A single shared instance, so a setting changed on it is seen by every caller of
    /// DefaultInstance.
    /// </summary>
    internal static readonly WordLayoutSettings DefaultInstance = new WordLayoutSettings();

    /// <summary>
    /// FontCollection and FontDirectory stay null until a caller sets them; nothing here supplies a
    /// default.
    /// </summary>
    private FontCollection _fontCollection;
    private string _fontDirectory;
    private string[] _fallbackFonts;
    private string[] _defaultFonts;
    private PostLayoutDelegate _postLayout;
    /// <summary>
    /// Comments are rendered in full unless another mode is chosen.
    /// </summary>
    private WordCommentMode _commentMode = WordCommentMode.Full;

    /// <summary>
    /// Initializes a new instance of the <see cref="WordLayoutSettings"/> class.
    /// </summary>
    public WordLayoutSettings()
    {
      FallbackFontFamilies = _fallbackFontFamilies;
      DefaultFontFamilies = _defaultFontFamilies;
    }

    /// <summary>
    /// Gets or sets the desired comment rendering mode.
    /// </summary>
    public WordCommentMode CommentMode { get => _commentMode; set => _commentMode = value; }

    /// <summary>
    /// Gets or sets the <see cref="GrapeCity.Documents.Text.FontCollection"/> used for font substitution.
    /// </summary>
    public FontCollection FontCollection { get => _fontCollection; set => _fontCollection = value; }

    /// <summary>
    /// Gets or sets the font directory used to load system or user fonts.
    /// </summary>
    public string FontDirectory { get => _fontDirectory; set => _fontDirectory = value; }

    /// <summary>
    /// Gets or sets the font family names which will be used instead when text form is non-installed.
    /// </summary>
    public string[] FallbackFontFamilies
    {
      get => _fallbackFonts;
      set => _fallbackFonts = value;
    }

    /// <summary>
    /// Gets or sets the default font family names which be used instead when text form is East Asian.
    /// </summary>
    public string[] DefaultFontFamilies
    {
      get => _defaultFonts;
      set => _defaultFonts = value;
    }

    /// <summary>
    /// Gets or sets the post-layout callback.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PostLayoutDelegate PostLayout { get => _postLayout; set => _postLayout = value; }
  }
}
