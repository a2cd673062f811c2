/*
 * Collects elements into 23 separate lists: one for untyped objects and one for each element type,
 * including nested Drawing2 instances. Each list field stays null until its property is first
 * read, and each setter accepts any list or null. Shape2 holds single slots for the same element
 * types, apart from Placement2 and FillFormat, which have no list here. Clone gives the copy a new
 * list for every list already created, each holding the same elements. The two drawings can then
 * grow or shrink separately while still sharing every element object.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Drawing2
    {
        /// <summary>
        /// This list is untyped, so it can hold values of any type, including the element classes
        /// below, and nothing here checks what is added.
        /// </summary>
        private List<object> objects;

        private List<AccentElement> bullets;

        private List<BarElement> indents;

        private List<BoxElement> numberings;

        private List<BorderBoxElement> tabs;

        private List<PlotArea> plotAreas;

        private List<SeriesCollection> seriesCollections;

        private List<DataLabel> dataLabels;

        private List<Border> borders;

        private List<Trendline> trendlines;

        private List<Shadow> shadows;

        private List<Reflection> reflections;

        private List<Paragraph> paragraphs;

        private List<Group2> groups;

        private List<MathEquationPart> bevels;

        private List<MathBorderSet> scenes;

        private List<MathScriptGroup> cameras;

        private List<MathDelimiterGroup> lightings;

        private List<MathMatrixGroup> materials;

        private List<MathFractionGroup> textures;

        private List<MathShapeInfo> patterns;

        private List<MathParagraph> sprites;

        /// <summary>
        /// Holds child Drawing2 instances, which lets drawings nest. Clone does not walk this tree,
        /// so child drawings are shared between a drawing and its clone.
        /// </summary>
        private List<Drawing2> drawings;

        /// <summary>
        /// Each getter uses ?? to create and store an empty list on first read, so reading never
        /// returns null. Assigning null through a setter just resets the field, and the next read
        /// creates a fresh empty list without the old contents. For example, Bullets = null
        /// followed by Bullets.Add(x) leaves Bullets holding only x.
        /// </summary>
        public List<AccentElement> Bullets { get => bullets ?? (bullets = new List<AccentElement>()); set => bullets = value; }

        public List<BarElement> Indents { get => indents ?? (indents = new List<BarElement>()); set => indents = value; }

        public List<BoxElement> Numberings { get => numberings ?? (numberings = new List<BoxElement>()); set => numberings = value; }

        public List<BorderBoxElement> Tabs { get => tabs ?? (tabs = new List<BorderBoxElement>()); set => tabs = value; }

        public List<PlotArea> PlotAreas { get => plotAreas ?? (plotAreas = new List<PlotArea>()); set => plotAreas = value; }

        public List<SeriesCollection> SeriesCollections { get => seriesCollections ?? (seriesCollections = new List<SeriesCollection>()); set => seriesCollections = value; }

        public List<DataLabel> DataLabels { get => dataLabels ?? (dataLabels = new List<DataLabel>()); set => dataLabels = value; }

        public List<Border> Borders { get => borders ?? (borders = new List<Border>()); set => borders = value; }

        public List<Trendline> Trendlines { get => trendlines ?? (trendlines = new List<Trendline>()); set => trendlines = value; }

        public List<Shadow> Shadows { get => shadows ?? (shadows = new List<Shadow>()); set => shadows = value; }

        public List<Reflection> Reflections { get => reflections ?? (reflections = new List<Reflection>()); set => reflections = value; }

        public List<Paragraph> Paragraphs { get => paragraphs ?? (paragraphs = new List<Paragraph>()); set => paragraphs = value; }

        public List<Group2> Groups { get => groups ?? (groups = new List<Group2>()); set => groups = value; }

        public List<MathEquationPart> Bevels { get => bevels ?? (bevels = new List<MathEquationPart>()); set => bevels = value; }

        public List<MathBorderSet> Scenes { get => scenes ?? (scenes = new List<MathBorderSet>()); set => scenes = value; }

        public List<MathScriptGroup> Cameras { get => cameras ?? (cameras = new List<MathScriptGroup>()); set => cameras = value; }

        public List<MathDelimiterGroup> Lightings { get => lightings ?? (lightings = new List<MathDelimiterGroup>()); set => lightings = value; }

        public List<MathMatrixGroup> Materials { get => materials ?? (materials = new List<MathMatrixGroup>()); set => materials = value; }

        public List<MathFractionGroup> Textures { get => textures ?? (textures = new List<MathFractionGroup>()); set => textures = value; }

        public List<MathShapeInfo> Patterns { get => patterns ?? (patterns = new List<MathShapeInfo>()); set => patterns = value; }

        public List<MathParagraph> Sprites { get => sprites ?? (sprites = new List<MathParagraph>()); set => sprites = value; }

        public List<Drawing2> Drawings { get => drawings ?? (drawings = new List<Drawing2>()); set => drawings = value; }

        public List<object> Objects { get => objects ?? (objects = new List<object>()); set => objects = value; }

        /// <summary>
        /// Clone reads the fields, not the properties, so lists that were never read stay null in
        /// the clone rather than being allocated. A list that exists, even an empty one, is copied
        /// into a new List of the same type.
        /// </summary>
        public Drawing2 Clone()
        {
            // After MemberwiseClone, the copy holds the same list references as the original. Each
            // line below swaps one of them for a new list, so Add or Remove on the clone does not
            // reach the original.
            Drawing2 clone = (Drawing2)MemberwiseClone();
            clone.objects = objects == null ? null : new List<object>(objects);
            clone.bullets = this.bullets == null ? null : new List<AccentElement>(this.bullets);
            clone.indents = this.indents == null ? null : new List<BarElement>(this.indents);
            clone.numberings = this.numberings == null ? null : new List<BoxElement>(this.numberings);
            clone.tabs = this.tabs == null ? null : new List<BorderBoxElement>(this.tabs);
            // For example, with plotAreas holding P1 and P2, the clone's PlotAreas is a new list
            // [P1, P2]. Removing P2 from it keeps both entries in the original. Changing
            // P1.Layout, however, is seen by both, since PlotArea objects are not cloned.
            clone.plotAreas = plotAreas == null ? null : new List<PlotArea>(plotAreas);
            clone.seriesCollections = seriesCollections == null ? null : new List<SeriesCollection>(seriesCollections);
            clone.dataLabels = dataLabels == null ? null : new List<DataLabel>(dataLabels);
            clone.borders = borders == null ? null : new List<Border>(borders);
            clone.trendlines = trendlines == null ? null : new List<Trendline>(trendlines);
            clone.shadows = shadows == null ? null : new List<Shadow>(shadows);
            clone.reflections = reflections == null ? null : new List<Reflection>(reflections);
            clone.paragraphs = paragraphs == null ? null : new List<Paragraph>(paragraphs);
            clone.groups = groups == null ? null : new List<Group2>(groups);
            clone.bevels = bevels == null ? null : new List<MathEquationPart>(bevels);
            clone.scenes = scenes == null ? null : new List<MathBorderSet>(scenes);
            clone.cameras = cameras == null ? null : new List<MathScriptGroup>(cameras);
            clone.lightings = lightings == null ? null : new List<MathDelimiterGroup>(lightings);
            clone.materials = materials == null ? null : new List<MathMatrixGroup>(materials);
            clone.textures = textures == null ? null : new List<MathFractionGroup>(textures);
            clone.patterns = patterns == null ? null : new List<MathShapeInfo>(patterns);
            clone.sprites = sprites == null ? null : new List<MathParagraph>(sprites);
            // The nested drawings are copied as references, not cloned, so a child Drawing2 and
            // all of its lists are the same objects in both trees.
            clone.drawings = drawings == null ? null : new List<Drawing2>(drawings);
            return clone;
        }
    }
}
