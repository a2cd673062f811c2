/*
 * Reads and writes a color scheme as a JSON part named "Colors", keeping the result in Style. Load
 * parses a stream into Style, and Save writes Style back out, so Style is the only state the two
 * share. Save must come after Load or after Style has been assigned, since it writes whatever
 * Style holds. RegisterSchemas declares a schema block for each color type in the Colors
 * namespace, reached from ColorScheme through its Entries and the "c_" collections of the other
 * types.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#nullable enable
namespace GrapeCity.Documents.Excel.AutoIo;

internal class ColorsPart : SerializablePart
{
	/// <summary>
	/// Backing store for Style, which Load replaces and Save reads; nothing else in this class
	/// touches it.
	/// </summary>
	private Colors.ColorScheme _style;
	public Colors.ColorScheme Style
	{
		get
		{
			return _style;
		}
		set
		{
			_style = value;
		}
	}

	public override string PartName => "Colors";

	/// <summary>
	/// Replaces Style with the scheme parsed from the stream; disposing the JsonTextReader also
	/// closes the StreamReader and, with Json.NET's default CloseInput, the caller's stream, so
	/// that stream can't be read again afterwards.
	/// </summary>
	public override void Load(Stream stream)
	{
		using JsonTextReader reader = new JsonTextReader(new StreamReader(stream));
		// Json.NET would otherwise turn date-like strings into DateTime tokens, which would change
		// string values such as names before the color reader sees them.
		reader.DateParseHandling = DateParseHandling.None;
		// A new ChartReadContext is made on each call, so no read state carries over from one Load
		// to the next.
		Style = SjsColorReader.ReadColorStyle(reader, new ChartReadContext());
	}

	/// <summary>
	/// Writes the current Style as JSON; disposing the writer flushes the buffered StreamWriter,
	/// and without that the output could stay unwritten. With Json.NET's default CloseOutput the
	/// target stream is closed too.
	/// </summary>
	public override void Save(Stream stream)
	{
		using JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream));
		// Style is passed as is, with no null check here, so an unset Style reaches
		// WriteColorReference unchanged.
		ColorJsonWriter.WriteColorReference(writer, Style);
	}

	/// <summary>
	/// Adds this part's converter first and then calls the base, so ChartRelation comes before any
	/// converters the base adds to the same list.
	/// </summary>
	protected override void AddConverters(PartContext context)
	{
		context.Converters.Add(new ChartRelation());
		base.AddConverters(context);
	}

	/// <summary>
	/// Each block below targets one color type, and every block pairs a string member with "n_" and
	/// the hex-only pattern. Blocks for NamedColor, SchemeColor and ThemeColorSet set no type name,
	/// while the others do.
	/// </summary>
	protected override void RegisterSchemas(SchemaBuilder builder)
	{
		builder.a(delegate(TypeSchema<Colors.ColorScheme> schema)
		{
			schema.WithTypeName("CT_ColorStyle");
			// The pattern accepts only hexadecimal digits and also the empty string: "1F" and ""
			// match, while "1G" does not.
			schema.b<string>(e => e.Description).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.b<string>(e => e.Name).a("meth");
			schema.b<int?>(e => e.Index).a("id");
			schema.g<Colors.ThemeColorSet>(e => e.Entries).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.ColorGradient> schema)
		{
			schema.WithTypeName("CT_ScRgbColor");
			schema.b<string>(e => e.Kind).a("n_").WithPattern("^[0-9a-fA-F]*$");
			// The routes pair a JSON token type with a member of a matching CLR type: a Float
			// token such as 0.25 goes to the double? member c, and a String token such as "x" goes
			// to the string member d. ElementModelAlt routes list no Integer token type here.
			schema.c<ElementModelAlt>(e => e.StartColor).a("r").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.MidColor).a("g").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.EndColor).a("b").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			// Stops is a GradientStop2 collection under "c_", the same element type that most
			// other blocks use for their "c_" collections.
			schema.g<Colors.GradientStop2>(e => e.Stops).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.NamedColor> schema)
		{
			schema.b<string>(e => e.Name).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.c<ElementModelAlt>(e => e.Color).a("val").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
		});
		builder.a(delegate(TypeSchema<Colors.SchemeColor> schema)
		{
			schema.b<string>(e => e.Scheme).a("n_").WithPattern("^[0-9a-fA-F]*$");
			// SchemeColor uses ElementModel, whose routes take an Integer token into the long?
			// member c rather than a Float into a double?, so a value like 25 goes to c and 0.25
			// is not listed.
			schema.c<ElementModel>(e => e.Value).a("val").WithRoutes(delegate(ListWriter<ElementModel> list)
			{
				list.Route(JTokenType.Integer).b<long?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
		});
		builder.a(delegate(TypeSchema<Colors.GradientStop2> schema)
		{
			schema.WithTypeName("EG_ColorTransform");
			schema.b<string>(e => e.Name).a("n_").WithPattern("^[0-9a-fA-F]*$");
			// ColorTransform is the one member with three routes: Float to Amount, String to
			// Method and Integer to Offset, so 0.5, "x" and 5 each go to a different member.
			schema.c<Colors.ColorTransform>(e => e.Transform).a("val").WithRoutes(delegate(ListWriter<Colors.ColorTransform> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.Amount);
				list.Route(JTokenType.String).b<string>(e => e.Method);
				list.Route(JTokenType.Integer).b<long?>(e => e.Offset);
			});
		});
		builder.a(delegate(TypeSchema<Colors.ColorDefinition> schema)
		{
			schema.WithTypeName("CT_SRgbColor");
			schema.b<string>(e => e.Name).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.b<string>(e => e.Code).a("val");
			schema.g<Colors.GradientStop2>(e => e.Components).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.ColorFill> schema)
		{
			schema.WithTypeName("CT_HslColor");
			schema.b<string>(e => e.Kind).a("n_").WithPattern("^[0-9a-fA-F]*$");
			// Hue is an ElementModel with Integer and String routes, while sat and lum below are
			// ElementModelAlt with Float and String routes, the same split used again in
			// ThemeColorSet.
			schema.c<ElementModel>(e => e.Primary).a("hue").WithRoutes(delegate(ListWriter<ElementModel> list)
			{
				list.Route(JTokenType.Integer).b<long?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.Secondary).a("sat").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.Tertiary).a("lum").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.g<Colors.GradientStop2>(e => e.Stops).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.ColorMix> schema)
		{
			schema.WithTypeName("CT_SystemColor");
			schema.b<string>(e => e.Red).a("n_").WithPattern("^[0-9a-fA-F]*$");
			// The names listed with "val" are passed as plain strings, and matching on them is
			// case-sensitive only if the receiving code makes it so; this block is the only one
			// that also pairs a member with "lastClr" besides ThemeColorSet.
			schema.b<string>(e => e.Green).a("val").e(new object[]
			{
				"scrollBar", "background", "activeCaption", "inactiveCaption", "menu", "window", "windowFrame", "menuText", "windowText", "captionText",
				"activeBorder", "inactiveBorder", "appWorkspace", "highlight", "highlightText", "btnFace", "btnShadow", "grayText", "btnText", "inactiveCaptionText",
				"btnHighlight", "3dDkShadow", "3dLight", "infoText", "infoBk", "hotLight", "gradientActiveCaption", "gradientInactiveCaption", "menuHighlight", "menuBar"
			});
			schema.b<string>(e => e.Blue).a("lastClr");
			schema.g<Colors.GradientStop2>(e => e.Swatches).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.ColorBlend> schema)
		{
			schema.WithTypeName("CT_SchemeColor");
			schema.b<string>(e => e.Source).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.b<string>(e => e.Target).a("val").e(new object[]
			{
				"bg1", "tx1", "bg2", "tx2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6",
				"hlink", "folHlink", "phClr", "dk1", "lt1", "dk2", "lt2"
			});
			schema.g<Colors.GradientStop2>(e => e.Steps).a("c_");
		});
		builder.a(delegate(TypeSchema<Colors.ColorShade> schema)
		{
			schema.WithTypeName("CT_PresetColor");
			schema.b<string>(e => e.Base).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.b<string>(e => e.Overlay).a("val").e(new object[]
			{
				"aliceBlue", "antiqueWhite", "aqua", "aquamarine", "azure", "beige", "bisque", "black", "blanchedAlmond", "blue",
				"blueViolet", "brown", "burlyWood", "cadetBlue", "chartreuse", "chocolate", "coral", "cornflowerBlue", "cornsilk", "crimson",
				"cyan", "darkBlue", "darkCyan", "darkGoldenrod", "darkGray", "darkGrey", "darkGreen", "darkKhaki", "darkMagenta", "darkOliveGreen",
				"darkOrange", "darkOrchid", "darkRed", "darkSalmon", "darkSeaGreen", "darkSlateBlue", "darkSlateGray", "darkSlateGrey", "darkTurquoise", "darkViolet",
				"dkBlue", "dkCyan", "dkGoldenrod", "dkGray", "dkGrey", "dkGreen", "dkKhaki", "dkMagenta", "dkOliveGreen", "dkOrange",
				"dkOrchid", "dkRed", "dkSalmon", "dkSeaGreen", "dkSlateBlue", "dkSlateGray", "dkSlateGrey", "dkTurquoise", "dkViolet", "deepPink",
				"deepSkyBlue", "dimGray", "dimGrey", "dodgerBlue", "firebrick", "floralWhite", "forestGreen", "fuchsia", "gainsboro", "ghostWhite",
				"gold", "goldenrod", "gray", "grey", "green", "greenYellow", "honeydew", "hotPink", "indianRed", "indigo",
				"ivory", "khaki", "lavender", "lavenderBlush", "lawnGreen", "lemonChiffon", "lightBlue", "lightCoral", "lightCyan", "lightGoldenrodYellow",
				"lightGray", "lightGrey", "lightGreen", "lightPink", "lightSalmon", "lightSeaGreen", "lightSkyBlue", "lightSlateGray", "lightSlateGrey", "lightSteelBlue",
				"lightYellow", "ltBlue", "ltCoral", "ltCyan", "ltGoldenrodYellow", "ltGray", "ltGrey", "ltGreen", "ltPink", "ltSalmon",
				"ltSeaGreen", "ltSkyBlue", "ltSlateGray", "ltSlateGrey", "ltSteelBlue", "ltYellow", "lime", "limeGreen", "linen", "magenta",
				"maroon", "medAquamarine", "medBlue", "medOrchid", "medPurple", "medSeaGreen", "medSlateBlue", "medSpringGreen", "medTurquoise", "medVioletRed",
				"mediumAquamarine", "mediumBlue", "mediumOrchid", "mediumPurple", "mediumSeaGreen", "mediumSlateBlue", "mediumSpringGreen", "mediumTurquoise", "mediumVioletRed", "midnightBlue",
				"mintCream", "mistyRose", "moccasin", "navajoWhite", "navy", "oldLace", "olive", "oliveDrab", "orange", "orangeRed",
				"orchid", "paleGoldenrod", "paleGreen", "paleTurquoise", "paleVioletRed", "papayaWhip", "peachPuff", "peru", "pink", "plum",
				"powderBlue", "purple", "red", "rosyBrown", "royalBlue", "saddleBrown", "salmon", "sandyBrown", "seaGreen", "seaShell",
				"sienna", "silver", "skyBlue", "slateBlue", "slateGray", "slateGrey", "snow", "springGreen", "steelBlue", "tan",
				"teal", "thistle", "tomato", "turquoise", "violet", "wheat", "white", "whiteSmoke", "yellow", "yellowGreen"
			});
			schema.g<Colors.GradientStop2>(e => e.Tones).a("c_");
		});
		// ThemeColorSet is the element type of ColorScheme.Entries, so its schema governs each
		// item under the scheme's "c_" key. It combines the r/g/b and hue/sat/lum members of the
		// gradient and fill blocks above.
		builder.a(delegate(TypeSchema<Colors.ThemeColorSet> schema)
		{
			schema.c<ElementModelAlt>(e => e.PrimaryColor).a("r").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.SecondaryColor).a("g").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.TertiaryColor).a("b").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModel>(e => e.AltColor).a("hue").WithRoutes(delegate(ListWriter<ElementModel> list)
			{
				list.Route(JTokenType.Integer).b<long?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.AltSecondaryColor).a("sat").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			schema.c<ElementModelAlt>(e => e.AltTertiaryColor).a("lum").WithRoutes(delegate(ListWriter<ElementModelAlt> list)
			{
				list.Route(JTokenType.Float).b<double?>(e => e.c);
				list.Route(JTokenType.String).b<string>(e => e.d);
			});
			// Pattern sits under "lastClr" with no pattern or value list, unlike Theme, which gets
			// the hex-only pattern below.
			schema.b<string>(e => e.Pattern).a("lastClr");
			schema.b<string>(e => e.Theme).a("n_").WithPattern("^[0-9a-fA-F]*$");
			schema.b<string>(e => e.Variant).a("val");
			// Nested Gradients reuse GradientStop2, so each nested entry is checked against the
			// EG_ColorTransform block, including its three token routes.
			schema.g<Colors.GradientStop2>(e => e.Gradients).a("c_");
		});
	}
}
