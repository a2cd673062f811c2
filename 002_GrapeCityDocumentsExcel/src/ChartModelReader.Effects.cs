using System;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The element readers the drawing JSON reader (DrawingSave.ve.cs: the colours, effects, 3-D
    /// scene and shape parts) calls by letter, each the model part read whole from the value the
    /// reader stands at (as the chart part readers of ChartJsonParts.cs do).
    /// </summary>
    internal partial class ChartModelReader
    {
        /// <summary>scrgbClr</summary>
        static RgbColor u(JsonTokenReader a) => ChartModelJson.Read<RgbColor>(a);

        /// <summary>srgbClr</summary>
        static ExtendedColor v(JsonTokenReader a) => ChartModelJson.Read<ExtendedColor>(a);

        /// <summary>sysClr</summary>
        static SystemColor z(JsonTokenReader a) => ChartModelJson.Read<SystemColor>(a);

        /// <summary>prstClr (the colour's preset slot, ColorTransforms)</summary>
        static ColorTransforms ad(JsonTokenReader a) => ChartModelJson.Read<ColorTransforms>(a);

        /// <summary>
        /// schemeClr in a colour's scheme slot (PresetColor: the scheme name bf and its changes), as
        /// the slot is written; the chart style's scheme colour list reads it as SchemeColor (ab).
        /// </summary>
        static PresetColor ReadSchemeSlot(JsonTokenReader a) => ChartModelJson.Read<PresetColor>(a);

        /// <summary>A colour (the choice of the six kinds): a colour change's from and to, a 3-D shape's extrusion and contour colours.</summary>
        static ColorChoice an(JsonTokenReader a) => ChartModelJson.Read<ColorChoice>(a);

        /// <summary>A colour of a duotone's pair (ColorList.c, the entry form of the six kinds).</summary>
        static ColorEntry ReadColorEntry(JsonTokenReader a) => ChartModelJson.Read<ColorEntry>(a);

        /// <summary>extLst</summary>
        static ExtensionList ae(JsonTokenReader a) => ChartModelJson.Read<ExtensionList>(a);

        /// <summary>A backdrop's anchor point (x, y, z).</summary>
        static Point3D ai(JsonTokenReader a) => ChartModelJson.Read<Point3D>(a);

        /// <summary>A backdrop's normal or up vector (dx, dy, dz).</summary>
        static Vector3D aj(JsonTokenReader a) => ChartModelJson.Read<Vector3D>(a);

        /// <summary>rot (a light rig's or camera's rotation).</summary>
        static CameraRotation ak(JsonTokenReader a) => ChartModelJson.Read<CameraRotation>(a);

        /// <summary>camera</summary>
        static Camera3D lq(JsonTokenReader a) => ChartModelJson.Read<Camera3D>(a);

        /// <summary>
        /// A whole number (an angle, an amount, a position): a number, or text; where mayBePercent
        /// is set, text such as "50%" is a percentage, in the thousandths of a percent DrawingML
        /// keeps (50000).
        /// </summary>
        static int i(JsonTokenReader a, bool mayBePercent)
        {
            if (a.nw == JsonToken.PropertyName || a.nw == JsonToken.None)
            {
                a.abq();
            }
            object raw = a.nx;
            if (raw is string text)
            {
                text = text.Trim();
                if (mayBePercent && text.EndsWith("%", StringComparison.Ordinal))
                {
                    double percent = double.Parse(text.Substring(0, text.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture);
                    return (int)Math.Round(percent * 1000d);
                }
                return (int)Math.Round(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            return raw == null ? 0 : Convert.ToInt32(raw, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The JSON token reader's letters the drawing JSON reader calls.</summary>
    internal static class JsonTokenReaderLetters
    {
        /// <summary>Steps over the value the reader stands at, with all it holds (Skip).</summary>
        public static void o(this JsonTokenReader reader) => reader.Skip();
    }
}
