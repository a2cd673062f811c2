using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A shape's geometry (a:custGeom, or a preset's definition): its adjust values (g, avLst)
    /// and its guides (h, gdLst), each a list of named formulas ("val 16667").
    /// </summary>
    internal class CustomGeometry
    {
        /// <summary>avLst</summary>
        public GuideList g;
        /// <summary>gdLst</summary>
        public GuideList h;
        /// <summary>ahLst</summary>
        public AdjustHandleList i;
        /// <summary>cxnLst</summary>
        public ConnectionSiteList j;
        /// <summary>rect</summary>
        public TextRectangle k;
        /// <summary>pathLst</summary>
        public System.Collections.Generic.List<GeometryPath> l;
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The adjust values a preset geometry starts with (its avLst in the DrawingML preset shape
    /// definitions), which a shape's Adjustments hold until the file or the program sets others:
    /// the rounded rectangle's corner, the brackets' and braces' curves, the arc's angles, the
    /// callouts' line points and the bent and curved connectors' bends. A preset without adjust
    /// values (a rectangle, a straight connector) has an empty list.
    /// </summary>
    internal sealed class PresetGeometryDefaults
    {
        internal static readonly PresetGeometryDefaults Default = new PresetGeometryDefaults();

        /// <summary>The geometry of the preset an auto shape type is written with.</summary>
        public OOModels.CustomGeometry ForAutoShape(AutoShapeType type)
        {
            return this.ForPreset(AnchorFlagsConverter.ToShapeGeometry(type));
        }

        /// <summary>The geometry of a preset with its adjust values as the preset defines them.</summary>
        public OOModels.CustomGeometry ForPreset(OOModels.PresetShapeType preset)
        {
            OOModels.CustomGeometry geometry = new OOModels.CustomGeometry();
            geometry.g = new OOModels.GuideList();
            foreach (string[] guide in Guides(preset))
            {
                geometry.g.c.Add(new OOModels.ShapeGuide { c = guide[0], d = "val " + guide[1] });
            }
            return geometry;
        }

        private static IEnumerable<string[]> Guides(OOModels.PresetShapeType preset)
        {
            switch (preset)
            {
                case OOModels.PresetShapeType.roundRect:
                case OOModels.PresetShapeType.bracketPair:
                    return new[] { new[] { "adj", "16667" } };
                case OOModels.PresetShapeType.bracePair:
                case OOModels.PresetShapeType.leftBracket:
                case OOModels.PresetShapeType.rightBracket:
                    return new[] { new[] { "adj", "8333" } };
                case OOModels.PresetShapeType.leftBrace:
                case OOModels.PresetShapeType.rightBrace:
                    return new[] { new[] { "adj1", "8333" }, new[] { "adj2", "50000" } };
                case OOModels.PresetShapeType.arc:
                    return new[] { new[] { "adj1", "16200000" }, new[] { "adj2", "0" } };
                case OOModels.PresetShapeType.borderCallout1:
                case OOModels.PresetShapeType.accentCallout1:
                case OOModels.PresetShapeType.callout1:
                case OOModels.PresetShapeType.accentBorderCallout1:
                    return new[] { new[] { "adj1", "18750" }, new[] { "adj2", "-8333" }, new[] { "adj3", "112500" }, new[] { "adj4", "-38333" } };
                case OOModels.PresetShapeType.borderCallout2:
                case OOModels.PresetShapeType.accentCallout2:
                case OOModels.PresetShapeType.callout2:
                case OOModels.PresetShapeType.accentBorderCallout2:
                    return new[] { new[] { "adj1", "18750" }, new[] { "adj2", "-8333" }, new[] { "adj3", "18750" }, new[] { "adj4", "-16667" }, new[] { "adj5", "112500" }, new[] { "adj6", "-46667" } };
                case OOModels.PresetShapeType.borderCallout3:
                case OOModels.PresetShapeType.accentCallout3:
                case OOModels.PresetShapeType.callout3:
                case OOModels.PresetShapeType.accentBorderCallout3:
                    return new[] { new[] { "adj1", "18750" }, new[] { "adj2", "-8333" }, new[] { "adj3", "18750" }, new[] { "adj4", "-16667" }, new[] { "adj5", "100000" }, new[] { "adj6", "-16667" }, new[] { "adj7", "112963" }, new[] { "adj8", "-8333" } };
                case OOModels.PresetShapeType.bentConnector3:
                case OOModels.PresetShapeType.curvedConnector3:
                    return new[] { new[] { "adj1", "50000" } };
                case OOModels.PresetShapeType.bentConnector4:
                case OOModels.PresetShapeType.curvedConnector4:
                    return new[] { new[] { "adj1", "50000" }, new[] { "adj2", "50000" } };
                case OOModels.PresetShapeType.bentConnector5:
                case OOModels.PresetShapeType.curvedConnector5:
                    return new[] { new[] { "adj1", "50000" }, new[] { "adj2", "50000" }, new[] { "adj3", "50000" } };
                default:
                    return new string[0][];
            }
        }
    }
}
