// The picture, shape and serializer code of another version names the drawing model's static
// converter LineDashConverter; the shape list, the comment shapes and the shape serializer name it
// AnchorFlagsConverter: one class.
global using LineDashConverter = GrapeCity.Documents.Excel.Drawing.AnchorFlagsConverter;

using System;
using System.IO;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The drawing model's conversions between the shapes and their file models: the shape an
    /// anchor of the drawing part holds (CreateShape), how a shape follows its cells and the
    /// anchor's editAs (bc, bd), the VML line and fill of notes and thread shapes against the line
    /// format (line style, dash style, opacity in 1/65536 and transparency), and the image type of a file
    /// path or a content type.
    /// </summary>
    internal static class AnchorFlagsConverter
    {
        /// <summary>
        /// The shape an anchor of a sheet's (or a chart's) drawing part holds, loaded from it: a
        /// picture (pic), a group (grpSp), a connector (cxnSp), a chart (graphicFrame), a shape
        /// (sp), or alternate content, kept as it came (GenericShape). An anchor that holds none of
        /// them gives null. The shape is made on the sheet (for a chart's user shapes, the sheet the
        /// chart stands on) and reads the anchor in the workbook's context.
        /// </summary>
        internal static Shape2 CreateShape(IDrawingHost sheet, OOModels.DrawingAnchor anchor, Chart2 chart)
        {
            if (sheet == null || anchor == null)
            {
                return null;
            }
            IDrawingAnchor anchorSheet = sheet as IDrawingAnchor;
            Shape2 shape = null;
            if (anchor.v != null)
            {
                shape = PictureShape.Create(sheet);
            }
            else if (anchor.b != null)
            {
                shape = new ShapeGroup(sheet);
            }
            else if (anchorSheet == null)
            {
                // The other kinds are made on a sheet's anchors only.
                return null;
            }
            else if (anchor.e != null)
            {
                shape = new ConnectorShape(anchorSheet);
            }
            else if (anchor.c != null)
            {
                shape = new ChartShape(anchorSheet);
            }
            else if (anchor.a != null)
            {
                shape = new AutoShapeElement(anchorSheet);
            }
            else if (anchor.w != null)
            {
                shape = new GenericShape(anchorSheet);
            }
            if (shape == null)
            {
                return null;
            }
            shape.LoadFromModel(anchor, sheet.Workbook);
            return shape;
        }

        /// <summary>
        /// The preset geometry a shape of an auto shape type is written with (a picture's frame, a
        /// shape's spPr): the brackets, braces, arc and line callouts by their office names (the
        /// fourth line callout as the third: the file format has three), the inverse line, the
        /// rounded rectangle; a
        /// rectangle for the others.
        /// </summary>
        internal static OOModels.PresetShapeType ToShapeGeometry(AutoShapeType type)
        {
            switch (type)
            {
                case AutoShapeType.RoundedRectangle:
                    return OOModels.PresetShapeType.roundRect;
                case AutoShapeType.DoubleBracket:
                    return OOModels.PresetShapeType.bracketPair;
                case AutoShapeType.Arc:
                    return OOModels.PresetShapeType.arc;
                case AutoShapeType.DoubleBrace:
                    return OOModels.PresetShapeType.bracePair;
                case AutoShapeType.LeftBracket:
                    return OOModels.PresetShapeType.leftBracket;
                case AutoShapeType.RightBracket:
                    return OOModels.PresetShapeType.rightBracket;
                case AutoShapeType.LeftBrace:
                    return OOModels.PresetShapeType.leftBrace;
                case AutoShapeType.RightBrace:
                    return OOModels.PresetShapeType.rightBrace;
                case AutoShapeType.LineCallout1:
                    return OOModels.PresetShapeType.borderCallout1;
                case AutoShapeType.LineCallout2:
                    return OOModels.PresetShapeType.borderCallout2;
                case AutoShapeType.LineCallout3:
                case AutoShapeType.LineCallout4:
                    return OOModels.PresetShapeType.borderCallout3;
                case AutoShapeType.LineCallout1AccentBar:
                    return OOModels.PresetShapeType.accentCallout1;
                case AutoShapeType.LineCallout2AccentBar:
                    return OOModels.PresetShapeType.accentCallout2;
                case AutoShapeType.LineCallout3AccentBar:
                case AutoShapeType.LineCallout4AccentBar:
                    return OOModels.PresetShapeType.accentCallout3;
                case AutoShapeType.LineCallout1NoBorder:
                    return OOModels.PresetShapeType.callout1;
                case AutoShapeType.LineCallout2NoBorder:
                    return OOModels.PresetShapeType.callout2;
                case AutoShapeType.LineCallout3NoBorder:
                case AutoShapeType.LineCallout4NoBorder:
                    return OOModels.PresetShapeType.callout3;
                case AutoShapeType.LineCallout1BorderandAccentBar:
                    return OOModels.PresetShapeType.accentBorderCallout1;
                case AutoShapeType.LineCallout2BorderandAccentBar:
                    return OOModels.PresetShapeType.accentBorderCallout2;
                case AutoShapeType.LineCallout3BorderandAccentBar:
                case AutoShapeType.LineCallout4BorderandAccentBar:
                    return OOModels.PresetShapeType.accentBorderCallout3;
                case AutoShapeType.LineInverse:
                    return OOModels.PresetShapeType.lineInv;
                default:
                    return OOModels.PresetShapeType.rect;
            }
        }

        /// <summary>
        /// The auto shape type of a preset geometry read from a file: the presets ToShapeGeometry
        /// writes (a rectangle for rect, the rounded rectangle, brackets, braces, arc, callouts and
        /// the inverse line); any other preset is NotPrimitive, so its stored geometry is written
        /// back as it was read.
        /// </summary>
        internal static AutoShapeType ToAutoShapeType(OOModels.PresetShapeType preset)
        {
            switch (preset)
            {
                case OOModels.PresetShapeType.rect:
                    return AutoShapeType.Rectangle;
                case OOModels.PresetShapeType.roundRect:
                    return AutoShapeType.RoundedRectangle;
                case OOModels.PresetShapeType.bracketPair:
                    return AutoShapeType.DoubleBracket;
                case OOModels.PresetShapeType.arc:
                    return AutoShapeType.Arc;
                case OOModels.PresetShapeType.bracePair:
                    return AutoShapeType.DoubleBrace;
                case OOModels.PresetShapeType.leftBracket:
                    return AutoShapeType.LeftBracket;
                case OOModels.PresetShapeType.rightBracket:
                    return AutoShapeType.RightBracket;
                case OOModels.PresetShapeType.leftBrace:
                    return AutoShapeType.LeftBrace;
                case OOModels.PresetShapeType.rightBrace:
                    return AutoShapeType.RightBrace;
                case OOModels.PresetShapeType.borderCallout1:
                    return AutoShapeType.LineCallout1;
                case OOModels.PresetShapeType.borderCallout2:
                    return AutoShapeType.LineCallout2;
                case OOModels.PresetShapeType.borderCallout3:
                    return AutoShapeType.LineCallout3;
                case OOModels.PresetShapeType.accentCallout1:
                    return AutoShapeType.LineCallout1AccentBar;
                case OOModels.PresetShapeType.accentCallout2:
                    return AutoShapeType.LineCallout2AccentBar;
                case OOModels.PresetShapeType.accentCallout3:
                    return AutoShapeType.LineCallout3AccentBar;
                case OOModels.PresetShapeType.callout1:
                    return AutoShapeType.LineCallout1NoBorder;
                case OOModels.PresetShapeType.callout2:
                    return AutoShapeType.LineCallout2NoBorder;
                case OOModels.PresetShapeType.callout3:
                    return AutoShapeType.LineCallout3NoBorder;
                case OOModels.PresetShapeType.accentBorderCallout1:
                    return AutoShapeType.LineCallout1BorderandAccentBar;
                case OOModels.PresetShapeType.accentBorderCallout2:
                    return AutoShapeType.LineCallout2BorderandAccentBar;
                case OOModels.PresetShapeType.accentBorderCallout3:
                    return AutoShapeType.LineCallout3BorderandAccentBar;
                case OOModels.PresetShapeType.lineInv:
                    return AutoShapeType.LineInverse;
                default:
                    return AutoShapeType.NotPrimitive;
            }
        }

        /// <summary>
        /// Whether an adjustment of a shape is an angle (in 60000ths of a degree) rather than a
        /// fraction (in 100000ths): both adjustments of an arc are its start and end angles.
        /// </summary>
        internal static bool IsAngleAdjustment(AutoShapeType type, int index)
        {
            return type == AutoShapeType.Arc && (index == 0 || index == 1);
        }

        /// <summary>
        /// The preset a connector is written with: straightConnector1 for a straight one, and for an
        /// elbow (bent) or curved one the preset of its number of segments (kind: 2 to 5).
        /// </summary>
        internal static OOModels.PresetShapeType ToConnectorPreset(ConnectorType type, int kind)
        {
            int segments = Math.Max(2, Math.Min(5, kind));
            switch (type)
            {
                case ConnectorType.Elbow:
                    return OOModels.PresetShapeType.bentConnector2 + (segments - 2);
                case ConnectorType.Curve:
                    return OOModels.PresetShapeType.curvedConnector2 + (segments - 2);
                default:
                    return OOModels.PresetShapeType.straightConnector1;
            }
        }

        /// <summary>The kind of connector a preset draws: elbow for bentConnector2..5, curve for curvedConnector2..5, straight otherwise.</summary>
        internal static ConnectorType ToConnectorType(OOModels.PresetShapeType preset)
        {
            if (preset >= OOModels.PresetShapeType.bentConnector2 && preset <= OOModels.PresetShapeType.bentConnector5)
            {
                return ConnectorType.Elbow;
            }
            if (preset >= OOModels.PresetShapeType.curvedConnector2 && preset <= OOModels.PresetShapeType.curvedConnector5)
            {
                return ConnectorType.Curve;
            }
            return ConnectorType.Straight;
        }

        /// <summary>The number of segments of a bent or curved connector's preset (2 to 5); 2 for any other preset.</summary>
        internal static int GetConnectorSegments(OOModels.PresetShapeType preset)
        {
            if (preset >= OOModels.PresetShapeType.bentConnector2 && preset <= OOModels.PresetShapeType.bentConnector5)
            {
                return 2 + (preset - OOModels.PresetShapeType.bentConnector2);
            }
            if (preset >= OOModels.PresetShapeType.curvedConnector2 && preset <= OOModels.PresetShapeType.curvedConnector5)
            {
                return 2 + (preset - OOModels.PresetShapeType.curvedConnector2);
            }
            return 2;
        }

        /// <summary>The anchor's editAs for how a shape follows its cells.</summary>
        internal static OOModels.EditAsMode ToEditAs(Placement placement)
        {
            switch (placement)
            {
                case Placement.Move:
                    return OOModels.EditAsMode.oneCell;
                case Placement.FreeFloating:
                    return OOModels.EditAsMode.absolute;
                default:
                    return OOModels.EditAsMode.twoCell;
            }
        }

        /// <summary>How a shape follows its cells, for the anchor's editAs.</summary>
        internal static Placement ToPlacement(OOModels.EditAsMode editAs)
        {
            switch (editAs)
            {
                case OOModels.EditAsMode.oneCell:
                    return Placement.Move;
                case OOModels.EditAsMode.absolute:
                    return Placement.FreeFloating;
                default:
                    return Placement.MoveAndSize;
            }
        }

        /// <summary>The line style of a VML stroke's linestyle (the same five, in the same order).</summary>
        internal static LineStyle ToLineStyle(StrokeDashType style)
        {
            switch (style)
            {
                case StrokeDashType.thinThin:
                    return LineStyle.ThinThin;
                case StrokeDashType.thinThick:
                    return LineStyle.ThinThick;
                case StrokeDashType.thickThin:
                    return LineStyle.ThickThin;
                case StrokeDashType.thickBetweenThin:
                    return LineStyle.ThickBetweenThin;
                default:
                    return LineStyle.Single;
            }
        }

        /// <summary>The VML stroke's linestyle of a line style.</summary>
        internal static StrokeDashType FromLineStyle(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.ThinThin:
                    return StrokeDashType.thinThin;
                case LineStyle.ThinThick:
                    return StrokeDashType.thinThick;
                case LineStyle.ThickThin:
                    return StrokeDashType.thickThin;
                case LineStyle.ThickBetweenThin:
                    return StrokeDashType.thickBetweenThin;
                default:
                    return StrokeDashType.single;
            }
        }

        /// <summary>
        /// The dash style of a VML stroke's dashstyle: the short dashes and dots are the system
        /// dashes (shortdashdotdot, which has none, the long-less DashDotDot); dot is the round dot.
        /// </summary>
        internal static LineDashStyle ToDashStyle(FillType2 dash)
        {
            switch (dash)
            {
                case FillType2.shortdash:
                    return LineDashStyle.SysDash;
                case FillType2.shortdot:
                    return LineDashStyle.SysDot;
                case FillType2.shortdashdot:
                    return LineDashStyle.SysDashDot;
                case FillType2.shortdashdotdot:
                    return LineDashStyle.DashDotDot;
                case FillType2.dot:
                    return LineDashStyle.RoundDot;
                case FillType2.dash:
                    return LineDashStyle.Dash;
                case FillType2.longdash:
                    return LineDashStyle.LongDash;
                case FillType2.dashdot:
                    return LineDashStyle.DashDot;
                case FillType2.longdashdot:
                    return LineDashStyle.LongDashDot;
                case FillType2.longdashdotdot:
                    return LineDashStyle.LongDashDotDot;
                default:
                    return LineDashStyle.Solid;
            }
        }

        /// <summary>The VML stroke's dashstyle of a dash style (the square dot as the short dot).</summary>
        internal static FillType2 FromDashStyle(LineDashStyle dash)
        {
            switch (dash)
            {
                case LineDashStyle.SquareDot:
                case LineDashStyle.SysDot:
                    return FillType2.shortdot;
                case LineDashStyle.RoundDot:
                    return FillType2.dot;
                case LineDashStyle.Dash:
                    return FillType2.dash;
                case LineDashStyle.DashDot:
                    return FillType2.dashdot;
                case LineDashStyle.DashDotDot:
                    return FillType2.shortdashdotdot;
                case LineDashStyle.LongDash:
                    return FillType2.longdash;
                case LineDashStyle.LongDashDot:
                    return FillType2.longdashdot;
                case LineDashStyle.LongDashDotDot:
                    return FillType2.longdashdotdot;
                case LineDashStyle.SysDash:
                    return FillType2.shortdash;
                case LineDashStyle.SysDashDot:
                    return FillType2.shortdashdot;
                default:
                    return FillType2.solid;
            }
        }

        /// <summary>The VML unit of opacity: a fixed-point fraction in 1/65536 (65536 opaque).</summary>
        private const double OpacityUnit = 65536d;

        /// <summary>
        /// The transparency (0 opaque .. 1 clear) of a VML opacity (in 1/65536: 65536 opaque .. 0
        /// clear), as the stroke and fill models keep it.
        /// </summary>
        internal static double ToTransparency(int opacity)
        {
            return Math.Max(0d, Math.Min(1d, 1d - opacity / OpacityUnit));
        }

        /// <summary>The VML opacity (in 1/65536) of a transparency.</summary>
        internal static int FromTransparency(double transparency)
        {
            return (int)Math.Round(Math.Max(0d, Math.Min(1d, 1d - transparency)) * OpacityUnit);
        }

        /// <summary>The image type of a file by its extension; Unknown for another or none.</summary>
        /// <summary>
        /// A picture's brightness or contrast (0 to 1; 0.5 unchanged) of the luminance effect's bright
        /// or contrast (a:lum, in 1000ths of a percent, -100000 to 100000; 0 unchanged).
        /// </summary>
        internal static double FromLuminanceValue(int value)
        {
            return (value / 100000.0 + 1.0) / 2.0;
        }

        /// <summary>The luminance effect's bright or contrast (1000ths of a percent) of a picture's brightness or contrast (0 to 1).</summary>
        internal static int ToLuminanceValue(double value)
        {
            return (int)Math.Round((value * 2.0 - 1.0) * 100000.0);
        }

        internal static ImageType GetImageType(string path)
        {
            string extension = string.IsNullOrEmpty(path) ? string.Empty : Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            switch (extension)
            {
                case "png":
                    return ImageType.PNG;
                case "jpg":
                    return ImageType.JPG;
                case "jpeg":
                    return ImageType.JPEG;
                case "gif":
                    return ImageType.GIF;
                case "ico":
                    return ImageType.ICO;
                case "svg":
                    return ImageType.SVG;
                case "emf":
                    return ImageType.EMF;
                case "wmf":
                    return ImageType.WMF;
                default:
                    return ImageType.Unknown;
            }
        }

        /// <summary>The image type of a content type (image/png, image/svg+xml, image/x-emf ...); Unknown for another.</summary>
        internal static ImageType ParseImageType(string contentType)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                return ImageType.Unknown;
            }
            string subtype = contentType.Substring(contentType.IndexOf('/') + 1).ToLowerInvariant();
            if (subtype.StartsWith("x-", StringComparison.Ordinal))
            {
                subtype = subtype.Substring(2);
            }
            switch (subtype)
            {
                case "svg+xml":
                    return ImageType.SVG;
                case "vnd.microsoft.icon":
                case "icon":
                    return ImageType.ICO;
                default:
                    return GetImageType("." + subtype);
            }
        }
    }
}
