/*
 * Holds one optional reference for each of many element types, plus an untyped object list. It
 * mirrors Drawing2, which keeps a list for each of those types except Placement2 and FillFormat.
 * Shape2 and Drawing2 can reference each other, and Group2, Line2, Border, Reflection and other
 * types hold Shape2 values, so a tree of shapes can form. Every slot is a plain reference set
 * through its property. Clone copies only the object list and leaves every typed slot shared.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Shape2
    {
        /// <summary>
        /// Created on first read of Objects. There is no setter, so callers can fill this list but
        /// cannot replace it or set it to null.
        /// </summary>
        private List<object> objects;

        private Placement2 primary;

        private AccentElement bullet;

        private BarElement indent;

        private BoxElement numbering;

        private BorderBoxElement tab;

        private PlotArea plotArea;

        private SeriesCollection seriesCollection;

        private DataLabel dataLabel;

        private Border border;

        private Trendline trendline;

        private Shadow shadow;

        private Reflection reflection;

        private Paragraph paragraph;

        private Group2 group;

        private MathEquationPart bevel;

        private MathBorderSet scene;

        private MathScriptGroup camera;

        private MathDelimiterGroup lighting;

        private MathMatrixGroup material;

        private MathFractionGroup texture;

        private MathShapeInfo pattern;

        private MathParagraph sprite;

        private Drawing2 drawing;

        private FillFormat format;

        /// <summary>
        /// Each Alias property reads and writes through the matching property, so both names always
        /// refer to the same field, and a value set through one is seen through the other.
        /// </summary>
        public Placement2 Primary { get => primary; set => primary = value; }

        public Placement2 PrimaryAlias { get => Primary; set => Primary = value; }

        public AccentElement Bullet { get => bullet; set => bullet = value; }

        public AccentElement BulletAlias { get => Bullet; set => Bullet = value; }

        public BarElement Indent { get => indent; set => indent = value; }

        public BarElement IndentAlias { get => Indent; set => Indent = value; }

        public BoxElement Numbering { get => numbering; set => numbering = value; }

        public BoxElement NumberingAlias { get => Numbering; set => Numbering = value; }

        public BorderBoxElement Tab { get => tab; set => tab = value; }

        public BorderBoxElement TabAlias { get => Tab; set => Tab = value; }

        public PlotArea PlotArea { get => plotArea; set => plotArea = value; }

        public PlotArea PlotAreaAlias { get => PlotArea; set => PlotArea = value; }

        public SeriesCollection SeriesCollection { get => seriesCollection; set => seriesCollection = value; }

        public SeriesCollection SeriesCollectionAlias { get => SeriesCollection; set => SeriesCollection = value; }

        public DataLabel DataLabel { get => dataLabel; set => dataLabel = value; }

        public DataLabel DataLabelAlias { get => DataLabel; set => DataLabel = value; }

        public Border Border { get => border; set => border = value; }

        public Border BorderAlias { get => Border; set => Border = value; }

        public Trendline Trendline { get => trendline; set => trendline = value; }

        public Trendline TrendlineAlias { get => Trendline; set => Trendline = value; }

        public Shadow Shadow { get => shadow; set => shadow = value; }

        public Shadow ShadowAlias { get => Shadow; set => Shadow = value; }

        public Reflection Reflection { get => reflection; set => reflection = value; }

        public Reflection ReflectionAlias { get => Reflection; set => Reflection = value; }

        public Paragraph Paragraph { get => paragraph; set => paragraph = value; }

        public Paragraph ParagraphAlias { get => Paragraph; set => Paragraph = value; }

        public Group2 Group { get => group; set => group = value; }

        public Group2 GroupAlias { get => Group; set => Group = value; }

        public MathEquationPart Bevel { get => bevel; set => bevel = value; }

        public MathEquationPart BevelAlias { get => Bevel; set => Bevel = value; }

        public MathBorderSet Scene { get => scene; set => scene = value; }

        public MathBorderSet SceneAlias { get => Scene; set => Scene = value; }

        public MathScriptGroup Camera { get => camera; set => camera = value; }

        public MathScriptGroup CameraAlias { get => Camera; set => Camera = value; }

        public MathDelimiterGroup Lighting { get => lighting; set => lighting = value; }

        public MathDelimiterGroup LightingAlias { get => Lighting; set => Lighting = value; }

        public MathMatrixGroup Material { get => material; set => material = value; }

        public MathMatrixGroup MaterialAlias { get => Material; set => Material = value; }

        public MathFractionGroup Texture { get => texture; set => texture = value; }

        public MathFractionGroup TextureAlias { get => Texture; set => Texture = value; }

        public MathShapeInfo Pattern { get => pattern; set => pattern = value; }

        public MathShapeInfo PatternAlias { get => Pattern; set => Pattern = value; }

        public MathParagraph Sprite { get => sprite; set => sprite = value; }

        public MathParagraph SpriteAlias { get => Sprite; set => Sprite = value; }

        public Drawing2 Drawing { get => drawing; set => drawing = value; }

        public Drawing2 DrawingAlias { get => Drawing; set => Drawing = value; }

        public FillFormat Format { get => format; set => format = value; }

        public FillFormat FormatAlias { get => Format; set => Format = value; }

        public List<object> Objects { get => objects ?? (objects = new List<object>()); }

        /// <summary>
        /// Returns the same list instance as Objects, including its lazy creation on first read.
        /// </summary>
        public List<object> ObjectsAlias { get => Objects; }

        /// <summary>
        /// MemberwiseClone copies every typed slot by reference, so the clone's Paragraph, Group,
        /// Drawing and the rest are the same objects the original points to. Only the object list
        /// is copied into a new List holding the same elements, so adding or removing entries
        /// through the clone's Objects leaves the original's list alone.
        /// </summary>
        public Shape2 Clone()
        {
            Shape2 clone = (Shape2)MemberwiseClone();
            // When the original never read Objects, the field is null, so the clone keeps null and
            // creates its own list on its first read.
            if (objects != null)
            {
                clone.objects = new List<object>(objects);
            }
            return clone;
        }
    }
}
