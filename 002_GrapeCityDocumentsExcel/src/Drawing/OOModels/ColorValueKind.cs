/*
 * Lists the named colours as enum members. Each name is spelled as the member that stands for it,
 * so a member's ToString gives back the same text. Some colours have more than one member: the
 * gray and grey spellings, and dark/dk, light/lt and medium/med pairs, are all kept as separate
 * members.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The preset colour names of a DrawingML preset colour (a:prstClr val), as the colours part's
    /// schema lists them (AutoIo/ColorsPart.cs, CT_PresetColor), in that order; the chart part
    /// reader parses val into it (ChartXmlReader.ReadColorTransform2).
    /// </summary>
    internal enum ColorValueKind
    {
        /// <summary>
        /// Members take implicit values from 0 in the listed order, so aliceBlue is 0, blue 9 and
        /// blueViolet 10; inserting or reordering a name shifts every later value.
        /// </summary>
        aliceBlue, antiqueWhite, aqua, aquamarine, azure, beige, bisque, black, blanchedAlmond, blue,
        blueViolet, brown, burlyWood, cadetBlue, chartreuse, chocolate, coral, cornflowerBlue, cornsilk, crimson,
        cyan, darkBlue, darkCyan, darkGoldenrod, darkGray, darkGrey, darkGreen, darkKhaki, darkMagenta, darkOliveGreen,
        darkOrange, darkOrchid, darkRed, darkSalmon, darkSeaGreen, darkSlateBlue, darkSlateGray, darkSlateGrey, darkTurquoise, darkViolet,
        /// <summary>
        /// The dk names are separate members from the dark names above, so darkBlue and dkBlue
        /// compare unequal even if they stand for one colour.
        /// </summary>
        dkBlue, dkCyan, dkGoldenrod, dkGray, dkGrey, dkGreen, dkKhaki, dkMagenta, dkOliveGreen, dkOrange,
        dkOrchid, dkRed, dkSalmon, dkSeaGreen, dkSlateBlue, dkSlateGray, dkSlateGrey, dkTurquoise, dkViolet, deepPink,
        deepSkyBlue, dimGray, dimGrey, dodgerBlue, firebrick, floralWhite, forestGreen, fuchsia, gainsboro, ghostWhite,
        gold, goldenrod, gray, grey, green, greenYellow, honeydew, hotPink, indianRed, indigo,
        ivory, khaki, lavender, lavenderBlush, lawnGreen, lemonChiffon, lightBlue, lightCoral, lightCyan, lightGoldenrodYellow,
        lightGray, lightGrey, lightGreen, lightPink, lightSalmon, lightSeaGreen, lightSkyBlue, lightSlateGray, lightSlateGrey, lightSteelBlue,
        lightYellow, ltBlue, ltCoral, ltCyan, ltGoldenrodYellow, ltGray, ltGrey, ltGreen, ltPink, ltSalmon,
        ltSeaGreen, ltSkyBlue, ltSlateGray, ltSlateGrey, ltSteelBlue, ltYellow, lime, limeGreen, linen, magenta,
        /// <summary>
        /// The med names are likewise distinct from the medium names on the next row.
        /// </summary>
        maroon, medAquamarine, medBlue, medOrchid, medPurple, medSeaGreen, medSlateBlue, medSpringGreen, medTurquoise, medVioletRed,
        mediumAquamarine, mediumBlue, mediumOrchid, mediumPurple, mediumSeaGreen, mediumSlateBlue, mediumSpringGreen, mediumTurquoise, mediumVioletRed, midnightBlue,
        mintCream, mistyRose, moccasin, navajoWhite, navy, oldLace, olive, oliveDrab, orange, orangeRed,
        orchid, paleGoldenrod, paleGreen, paleTurquoise, paleVioletRed, papayaWhip, peachPuff, peru, pink, plum,
        powderBlue, purple, red, rosyBrown, royalBlue, saddleBrown, salmon, sandyBrown, seaGreen, seaShell,
        sienna, silver, skyBlue, slateBlue, slateGray, slateGrey, snow, springGreen, steelBlue, tan,
        teal, thistle, tomato, turquoise, violet, wheat, white, whiteSmoke, yellow, yellowGreen
    }
}
