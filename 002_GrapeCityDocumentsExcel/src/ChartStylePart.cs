/*
 * Turns an in-memory chart document into a tree of XML element objects and saves that tree to a
 * stream during workbook export. The constructor captures the chart and style model. It also
 * registers a numbered colors entry in the shared export context, but only when the chart's colour
 * block has specs or groups, and it builds the relationships element that points at that entry.
 * WriteContent starts at CreateChartModel and CreateChartSpace, and control then descends through
 * the private Create builders one level at a time: chart, plot area, chart groups, series, points
 * and labels, axes, extensions. Nearly every builder returns null for a null input, so a missing
 * model part becomes a null slot rather than an exception. Shape and text properties are handed to
 * DrawingXmlPart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Chart;
using GrapeCity.Documents.Excel.AutoIo.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// chart1.xml 的包装器。
    /// </summary>
    internal class ChartStylePart : ExportPart
    {
        /// <summary>
        /// Taken from p.e with an as cast, so it is null whenever p.e is not a ChartDocument.
        /// CreateChartModel tests for that before building anything.
        /// </summary>
        private readonly ChartDocument chart;
        /// <summary>
        /// Passed through untouched into the e slot of the model that WriteContent saves. No
        /// builder in this class reads or converts it.
        /// </summary>
        private readonly AnimationModel styleModel;
        /// <summary>
        /// Built once in the constructor and reused on every WriteContent call. Repeated writes
        /// therefore refer to the same colors name instead of registering a new one each time.
        /// </summary>
        private readonly RelationshipsXml colorRelationships;


        /// <summary>
        /// Builds the colour relationships at once, so the context's ItemSequence and Relationships
        /// list change as soon as the part is constructed, whether or not it is ever written. The
        /// base constructor receives null.
        /// </summary>
        public ChartStylePart(fst p, WorkbookExportContext context)
            : base(null)
        {
            // The chart taken here has its ao member read a few steps later, so construction needs
            // p.e to hold a ChartDocument.
            this.chart = p.e as ChartDocument;
            this.styleModel = p.d;

            // colorsN.xml
            this.colorRelationships = ChartStylePart.CreateColorStyleRelationships(this.chart.ao, context);
        }

        public override bool IsSelfContained => true;


        /// <summary>
        /// Rebuilds the whole XML tree from the chart's current state on each call and saves it in
        /// one step. The style model and colour relationships are the ones captured at
        /// construction.
        /// </summary>
        public override void WriteContent(Stream stream)
        {
            var settings = new AutoIoSettings { Chart = this.CreateChartModel(this.chart) };
            settings.Save(stream);
        }

        /// <summary>
        /// Combines three pieces: the chart space built from the chart, the style model as stored,
        /// and the colour relationships. The colour relationships are null when the colour block
        /// had neither specs nor groups.
        /// </summary>
        private AutoIo.Chart.ChartModel CreateChartModel(ChartDocument p)
        {
            if (p == null)
            {
                return null;
            }
            return new AutoIo.Chart.ChartModel
            {
                d = this.CreateChartSpace(p),
                e = this.styleModel,
                f = this.colorRelationships
            };
        }

        /// <summary>
        /// The test reads as p == null || (no specs &amp;&amp; no groups), because &amp;&amp; binds
        /// tighter than ||. A block with two specs and no groups therefore still gets a
        /// relationship, and only a block empty in both lists is skipped. When the method skips, it
        /// neither touches the context nor returns a relationship.
        /// </summary>
        public static RelationshipsXml CreateColorStyleRelationships(DataLabelBlock p, WorkbookExportContext context)
        {
            if (p == null || p.ColorSpecs.Count < 1 && p.ColorGroups.Count < 1)
            {
                return null;
            }
            // The counter is incremented before the name is formed. With ItemSequence at 3 it
            // becomes 4, the name is colors4 and the target below is colors4.xml. Because the
            // counter lives in the shared context, successive calls in one export get successive
            // numbers.
            context.ItemSequence++;
            string name = $"colors{context.ItemSequence}";
            // Stores the name together with the colour block in the context's Relationships list.
            // The target written below is that same name plus .xml, so the two must stay in step
            // if either is changed.
            context.Relationships.Add((name, p));
            return new RelationshipsXml
            {
                d = "Relationships",
                e = "http://schemas.openxmlformats.org/package/2006/relationships",
                f = new RelationshipXml[]
                {
                    new RelationshipXml
                    {
                        // Exactly one relationship is produced. Its id is fixed at rId1, since
                        // this relationships element never holds any entry other than the colour
                        // style one.
                        f = "Relationship",
                        g = "rId1",
                        h = "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle",
                        i = name + ".xml"
                    }
                }
            };
        }

        /// <summary>
        /// Maps each top-level chart member to its XML slot. Boolean members go through
        /// BoolAttribute.ToElement, shape and text properties go through DrawingXmlPart, and the
        /// rest go through the builders below. A null member leaves its slot null, except user
        /// shapes: that wrapper is always created, with a null relationship id when p.ak is null,
        /// so CreateUserShapes never receives null from here.
        /// </summary>
        private ChartSpaceXml CreateChartSpace(ChartDocument p)
        {
            if (p == null)
            {
                return null;
            }
            return new ChartSpaceXml
            {
                n = BoolAttribute.ToElement(p.v),
                o = this.CreateRoundedCorners(p.w),
                p = BoolAttribute.ToElement(p.x),
                q = this.CreateStyle(p.y),
                r = this.CreateColorMapOverride(p.ac),
                s = this.CreateProtection(p.ae),
                t = this.CreateChart(p.af),
                u = DrawingXmlPart.CreateShapeProperties(p.ag, null, false),
                v = DrawingXmlPart.CreateTextProperties(p.ah, null),
                w = this.CreateExternalData(p.ai),
                x = this.CreatePrintSettings(p.aj),
                y = this.CreateUserShapes(new UserShapesReference { RelationshipId = p.ak?.d }),
                z = this.CreateExtensionList(p.al)
            };
        }

        /// <summary>
        /// Copies the single b value into a ValueXml without converting it.
        /// </summary>
        private ValueXml CreateRoundedCorners(LanguageValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ValueXml { b = p.b };
        }

        /// <summary>
        /// The style number p.aj is written as text through ElementModel.ToInvariantText.
        /// </summary>
        private StyleXml CreateStyle(ChartStyle p)
        {
            if (p == null)
            {
                return null;
            }
            return new StyleXml { b = ElementModel.ToInvariantText(p.aj) };
        }

        /// <summary>
        /// Each of the twelve mapped values is written with ToString, one slot per value in a fixed
        /// order from o to z. Changing the order here changes which slot receives which value.
        /// </summary>
        private ColorMapOverrideXml CreateColorMapOverride(ColorMapOverride p)
        {
            if (p == null)
            {
                return null;
            }
            return new ColorMapOverrideXml
            {
                m = p.o.ToString(),
                n = p.p.ToString(),
                o = p.q.ToString(),
                p = p.r.ToString(),
                q = p.s.ToString(),
                r = p.t.ToString(),
                s = p.u.ToString(),
                t = p.v.ToString(),
                u = p.w.ToString(),
                v = p.x.ToString(),
                w = p.y.ToString(),
                x = p.z.ToString()
            };
        }

        /// <summary>
        /// Five members, f to j, map one to one onto the protection slots through
        /// BoolAttribute.ToElement.
        /// </summary>
        private ProtectionXml CreateProtection(ChartProtection p)
        {
            if (p == null)
            {
                return null;
            }
            return new ProtectionXml
            {
                f = BoolAttribute.ToElement(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.ToElement(p.h),
                i = BoolAttribute.ToElement(p.i),
                j = BoolAttribute.ToElement(p.j)
            };
        }

        /// <summary>
        /// The three surface slots p, q and r are all built by CreateSurface, from p.s, p.t and p.u
        /// in turn. The title, 3-D view, plot area and legend each have their own builder, and the
        /// two boolean members go through ToElement.
        /// </summary>
        private ChartXml CreateChart(Drawing.OOModels.ChartModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ChartXml
            {
                m = this.CreateTitle(p.o),
                n = BoolAttribute.ToElement(p.p),
                o = this.CreateView3D(p.r),
                p = this.CreateSurface(p.s),
                q = this.CreateSurface(p.t),
                r = this.CreateSurface(p.u),
                s = this.CreatePlotArea(p.v),
                t = this.CreateLegend(p.w),
                u = BoolAttribute.ToElement(p.x),
                v = this.CreateDisplayBlanksAs(p.y),
                w = BoolAttribute.ToElement(p.z),
                x = this.CreateExtensionList(p.ab)
            };
        }

        /// <summary>
        /// A title combines optional text, a manual layout, a boolean overlay value, shape and text
        /// properties, and an extension list. Each piece is null when its member is null.
        /// </summary>
        private TitleXml CreateTitle(ChartTitleModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new TitleXml
            {
                g = this.CreateText(p.i),
                h = this.CreateLayout(p.j),
                i = BoolAttribute.ToElement(p.k),
                j = DrawingXmlPart.CreateShapeProperties(p.l, null, false),
                k = DrawingXmlPart.CreateTextProperties(p.m, null),
                l = this.CreateExtensionList(p.n)
            };
        }

        /// <summary>
        /// Keeps only two things from the text model: its string reference and its text properties.
        /// </summary>
        private ChartTextXml CreateText(SeriesText p)
        {
            if (p == null)
            {
                return null;
            }
            return new ChartTextXml
            {
                c = this.CreateStringReference(p.d),
                d = DrawingXmlPart.CreateTextProperties(p.e, null)
            };
        }

        /// <summary>
        /// The reference formula p.d is wrapped in a TextContentXml. The cached values and the
        /// extension list are built by their own builders.
        /// </summary>
        private StringReferenceXml CreateStringReference(StringReference p)
        {
            if (p == null)
            {
                return null;
            }
            return new StringReferenceXml
            {
                d = new TextContentXml(p.d),
                e = this.CreateStringCache(p.e),
                f = this.CreateExtensionList(p.f)
            };
        }

        /// <summary>
        /// The point's index p.d is written through ElementModel.ToInvariantText, and its text p.c
        /// is wrapped in a TextContentXml.
        /// </summary>
        private StringPointXml CreateStringPoint(NamedItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new StringPointXml
            {
                c = ElementModel.ToInvariantText(p.d),
                d = new TextContentXml(p.c)
            };
        }

        /// <summary>
        /// The point count comes from CreateIndexValue. The points come from passing p.e and
        /// CreateStringPoint to StringPointsXml().b, whose result is cast back to StringPointsXml.
        /// </summary>
        private StringCacheXml CreateStringCache(fgm p)
        {
            if (p == null)
            {
                return null;
            }
            return new StringCacheXml
            {
                d = this.CreateIndexValue(p.d),
                e = (StringPointsXml)new StringPointsXml().b<NamedItem>(p.e, this.CreateStringPoint),
                f = this.CreateExtensionList(p.f)
            };
        }

        /// <summary>
        /// Used by every chart group for its axis id list and by the axes for their own ids. The id
        /// p.b is written as text.
        /// </summary>
        private IntegerValueXml CreateAxisId(IndexedItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new IntegerValueXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Shared by many builders wherever a DataPointIndex is written as a plain integer element:
        /// point indexes, series index and order, counts and band indexes. For example, a
        /// DataPointIndex whose b holds 2 yields an IntegerValueXml whose b is the text produced by
        /// ElementModel.ToInvariantText(2).
        /// </summary>
        private IntegerValueXml CreateIndexValue(DataPointIndex p)
        {
            if (p == null)
            {
                return null;
            }
            return new IntegerValueXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Only one of the two payloads is produced. If p.g is a FlagExtensionContent, the text branch is never
        /// tried, even when the FlagExtensionContent yields no flag.
        /// </summary>
        private ExtensionXml CreateExtension(ExtensionEntry p)
        {
            // A null entry yields a null element rather than an empty one.
            if (p == null)
            {
                return null;
            }
            ExtensionFlagXml flagElement = null;
            ExtensionTextXml textElement = null;
            FlagExtensionContent flagModel = p.g as FlagExtensionContent;
            ValueXml valueElement;
            if (flagModel != null)
            {
                // The flag element is written only when Flag.d is set, and Flag.c then picks the
                // text. So d true with c false gives "0", and d false gives no flag element
                // whatever c holds.
                if (flagModel.Flag != null && flagModel.Flag.d)
                {
                    flagElement = new ExtensionFlagXml { b = new FlagXml { b = flagModel.Flag.c ? "1" : "0" } };
                }
            }
            else
            {
                // Reached only when p.g is not a FlagExtensionContent. A payload of neither type,
                // or a TextExtensionContent with null Text, leaves both payload elements null. An
                // empty Text string still produces an element.
                TextExtensionContent textModel = p.g as TextExtensionContent;
                if (textModel != null && textModel.Text != null)
                {
                    textElement = new ExtensionTextXml { b = new ExtensionTextValueXml { b = textModel.Text } };
                }
            }
            valueElement = null;
            // p.f follows the same d-then-c rule as the flag above. It is read for every entry,
            // whichever payload branch ran.
            if (p.f != null && p.f.d)
            {
                valueElement = new ValueXml { b = p.f.c ? "1" : "0" };
            }
            return new ExtensionXml
            {
                e = p.h,
                f = flagElement,
                h = textElement,
                g = valueElement
            };
        }

        /// <summary>
        /// Returns null for an empty entry list as well as a missing one, so a model with zero
        /// extensions yields no list wrapper at all. The chart and data-label extension list
        /// builders further down test only for null.
        /// </summary>
        private ExtensionListXml CreateExtensionList(ExtensionModel p)
        {
            if (p == null || p.c == null || p.c.Count == 0)
            {
                return null;
            }
            return new ExtensionListXml
            {
                b = new ExtensionItemsXml { acx = BoolAttribute.n<ExtensionXml, ExtensionEntry>(p.c, this.CreateExtension) }
            };
        }

        /// <summary>
        /// Wraps an optional manual layout and an extension list. A layout object with both members
        /// null still yields a non-null LayoutXml.
        /// </summary>
        private LayoutXml CreateLayout(ChartLayout p)
        {
            if (p == null)
            {
                return null;
            }
            return new LayoutXml
            {
                c = this.CreateManualLayout(p.c),
                d = this.CreateExtensionList(p.d)
            };
        }

        /// <summary>
        /// Of the nine model members that are mapped, the layout target comes first, then four mode
        /// values through CreateLayoutMode, then four numbers through CreateDoubleValue, in the
        /// order p.l to p.t. The extension list comes last.
        /// </summary>
        private ManualLayoutXml CreateManualLayout(ManualLayout p)
        {
            if (p == null)
            {
                return null;
            }
            return new ManualLayoutXml
            {
                k = this.CreateLayoutTarget(p.l),
                l = this.CreateLayoutMode(p.m),
                m = this.CreateLayoutMode(p.n),
                n = this.CreateLayoutMode(p.o),
                o = this.CreateLayoutMode(p.p),
                p = this.CreateDoubleValue(p.q),
                q = this.CreateDoubleValue(p.r),
                r = this.CreateDoubleValue(p.s),
                s = this.CreateDoubleValue(p.t),
                t = this.CreateExtensionList(p.u)
            };
        }

        /// <summary>
        /// The target value p.b is written with ToString.
        /// </summary>
        private LayoutTargetXml CreateLayoutTarget(LayoutTargetElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LayoutTargetXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Shared by the mode slots of a manual layout. Each mode value is written with ToString.
        /// </summary>
        private LayoutModeXml CreateLayoutMode(LayoutModeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LayoutModeXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Places the raw number p.b into BoxSizeInfo.c without formatting it. CreateLogBase,
        /// CreateAxisUnit and CreatePageMargins wrap their numbers the same way.
        /// </summary>
        private DoubleValueXml CreateDoubleValue(DoubleValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new DoubleValueXml { b = new BoxSizeInfo { c = p.b } };
        }

        /// <summary>
        /// Each rotation, percentage and perspective value has its own small builder. The boolean
        /// member p.l goes straight through ToElement.
        /// </summary>
        private View3DXml CreateView3D(View3D p)
        {
            if (p == null)
            {
                return null;
            }
            return new View3DXml
            {
                h = this.CreateRotationX(p.h),
                i = this.CreateHeightPercent(p.i),
                j = this.CreateRotationY(p.j),
                k = this.CreateDepthPercent(p.k),
                l = BoolAttribute.ToElement(p.l),
                m = this.CreatePerspective(p.m),
                n = this.CreateExtensionList(p.n)
            };
        }

        /// <summary>
        /// The rotation p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private RotationXXml CreateRotationX(RotationXElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new RotationXXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The height percentage p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private HeightPercentXml CreateHeightPercent(HeightPercentElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new HeightPercentXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The rotation p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private RotationYXml CreateRotationY(RotationYElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new RotationYXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The depth percentage p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private DepthPercentXml CreateDepthPercent(DepthPercentElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new DepthPercentXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The perspective value p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private PerspectiveXml CreatePerspective(PerspectiveElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new PerspectiveXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Used for all three surface slots of the chart. The thickness, shape properties and
        /// extension list are each optional, and member p.g is not mapped.
        /// </summary>
        private SurfaceXml CreateSurface(WallModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new SurfaceXml
            {
                d = this.CreateThickness(p.e),
                e = DrawingXmlPart.CreateShapeProperties(p.f, null, false),
                f = this.CreateExtensionList(p.h)
            };
        }

        /// <summary>
        /// Reads the same DataPointIndex type as CreateIndexValue but writes a ThicknessXml.
        /// </summary>
        private ThicknessXml CreateThickness(DataPointIndex p)
        {
            if (p == null)
            {
                return null;
            }
            return new ThicknessXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The first id slot j is always given a new IntegerValueXml here, with b null when p.v is
        /// null, instead of going through CreateAxisId. The second id slot w does use CreateAxisId.
        /// Members a to d hold the value-axis specifics; members v to al follow the layout shared
        /// with the other axis builders.
        /// </summary>
        private ValueAxisXml CreateValueAxis(ValueAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new ValueAxisXml
            {
                e = this.CreateCrossBetween(p.a),
                f = this.CreateAxisUnit(p.b),
                g = this.CreateAxisUnit(p.c),
                h = this.CreateDisplayUnits(p.d),
                i = this.CreateExtensionList(p.al),
                j = new IntegerValueXml { b = p.v == null ? null : ElementModel.ToInvariantText(p.v.b) },
                k = this.CreateScaling(p.x),
                l = BoolAttribute.ToElement(p.y),
                m = this.CreateAxisPosition(p.z),
                n = this.CreateChartLines(p.aa),
                o = this.CreateChartLines(p.ab),
                p = this.CreateTitle(p.ac),
                q = this.CreateNumberFormat(p.ad),
                r = this.CreateTickMark(p.ae),
                s = this.CreateTickMark(p.af),
                t = this.CreateTickLabelPosition(p.ag),
                u = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                v = DrawingXmlPart.CreateTextProperties(p.ai, null),
                w = this.CreateAxisId(p.w),
                x = this.CreateCrosses(p.aj),
                y = this.CreateDoubleValue(p.ak)
            };
        }

        /// <summary>
        /// The two skip slots h and i are both built by CreateSkip, from p.d and p.e. From v to al
        /// the members follow the same layout as the value, date and series axes, so a change to
        /// that shared layout must be made in all four builders.
        /// </summary>
        private CategoryAxisXml CreateCategoryAxis(CategoryAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new CategoryAxisXml
            {
                e = BoolAttribute.ToElement(p.a),
                f = this.CreateLabelAlignment(p.b),
                g = this.CreateLabelOffset(p.c),
                h = this.CreateSkip(p.d),
                i = this.CreateSkip(p.e),
                j = BoolAttribute.ToElement(p.f),
                k = this.CreateExtensionList(p.al),
                l = this.CreateAxisId(p.v),
                m = this.CreateScaling(p.x),
                n = BoolAttribute.ToElement(p.y),
                o = this.CreateAxisPosition(p.z),
                p = this.CreateChartLines(p.aa),
                q = this.CreateChartLines(p.ab),
                r = this.CreateTitle(p.ac),
                s = this.CreateNumberFormat(p.ad),
                t = this.CreateTickMark(p.ae),
                u = this.CreateTickMark(p.af),
                v = this.CreateTickLabelPosition(p.ag),
                w = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                x = DrawingXmlPart.CreateTextProperties(p.ai, null),
                y = this.CreateAxisId(p.w),
                z = this.CreateCrosses(p.aj),
                aa = this.CreateDoubleValue(p.ak)
            };
        }

        /// <summary>
        /// Three time-unit values (p.c, p.e, p.g) alternate with two unit amounts (p.d, p.f). The
        /// remaining slots follow the shared axis layout, starting with the axis id from p.v.
        /// </summary>
        private DateAxisXml CreateDateAxis(DateAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new DateAxisXml
            {
                e = BoolAttribute.ToElement(p.a),
                f = this.CreateLabelOffset(p.b),
                g = this.CreateTimeUnit(p.c),
                h = this.CreateAxisUnit(p.d),
                i = this.CreateTimeUnit(p.e),
                j = this.CreateAxisUnit(p.f),
                k = this.CreateTimeUnit(p.g),
                l = this.CreateExtensionList(p.al),
                m = this.CreateAxisId(p.v),
                n = this.CreateScaling(p.x),
                o = BoolAttribute.ToElement(p.y),
                p = this.CreateAxisPosition(p.z),
                q = this.CreateChartLines(p.aa),
                r = this.CreateChartLines(p.ab),
                s = this.CreateTitle(p.ac),
                t = this.CreateNumberFormat(p.ad),
                u = this.CreateTickMark(p.ae),
                v = this.CreateTickMark(p.af),
                w = this.CreateTickLabelPosition(p.ag),
                x = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                y = DrawingXmlPart.CreateTextProperties(p.ai, null),
                z = this.CreateAxisId(p.w),
                aa = this.CreateCrosses(p.aj),
                ab = this.CreateDoubleValue(p.ak)
            };
        }

        /// <summary>
        /// Two skip values come from p.a and p.b. Everything else uses the shared axis layout that
        /// the other three axis builders also follow.
        /// </summary>
        private SeriesAxisXml CreateSeriesAxis(SeriesAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new SeriesAxisXml
            {
                e = this.CreateSkip(p.a),
                f = this.CreateSkip(p.b),
                g = this.CreateExtensionList(p.al),
                h = this.CreateAxisId(p.v),
                i = this.CreateScaling(p.x),
                j = BoolAttribute.ToElement(p.y),
                k = this.CreateAxisPosition(p.z),
                l = this.CreateChartLines(p.aa),
                m = this.CreateChartLines(p.ab),
                n = this.CreateTitle(p.ac),
                o = this.CreateNumberFormat(p.ad),
                p = this.CreateTickMark(p.ae),
                q = this.CreateTickMark(p.af),
                r = this.CreateTickLabelPosition(p.ag),
                s = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                t = DrawingXmlPart.CreateTextProperties(p.ai, null),
                u = this.CreateAxisId(p.w),
                v = this.CreateCrosses(p.aj),
                w = this.CreateDoubleValue(p.ak)
            };
        }

        /// <summary>
        /// The element name is fixed as plotArea. The child elements come from CreatePlotAreaItems
        /// as one flat ordered list.
        /// </summary>
        private PlotAreaXml CreatePlotArea(PlotArea p)
        {
            if (p == null)
            {
                return null;
            }
            return new PlotAreaXml
            {
                ba = "plotArea",
                bb = this.CreatePlotAreaItems(p)
            };
        }

        /// <summary>
        /// Builds the children in a fixed order: layout, then one item per chart group, then one
        /// per axis, then shape properties, then the extension list. Every item sets a single slot,
        /// so the list order is the element order.
        /// </summary>
        private IReadOnlyList<PlotAreaItemXml> CreatePlotAreaItems(PlotArea p)
        {
            var items = new List<PlotAreaItemXml>();
            // Added even when p.h is null. The list therefore always has at least three items:
            // this one and the two appended at the end.
            items.Add(new PlotAreaItemXml { x = this.CreateLayout(p.h) });
            // Each group gets its own item, which is added before its type is tested. A group that
            // matches none of the tests below leaves an item with no chart slot set.
            if (p.i != null && p.i.Count > 0)
            {
                foreach (ChartGroup group in p.i)
                {
                    var item = new PlotAreaItemXml();
                    items.Add(item);
                    // The type tests run in order and stop at the first match. If one of these
                    // classes derives from another, the earlier test decides which builder and
                    // slot are used.
                    if (group is fkd areaChart)
                        item.y = this.CreateAreaChart(areaChart);
                    else if (group is fke area3DChart)
                        item.z = this.CreateArea3DChart(area3DChart);
                    else if (group is fka barChart)
                        item.ai = this.CreateBarChart(barChart);
                    else if (group is fkb bar3DChart)
                        item.aj = this.CreateBar3DChart(bar3DChart);
                    else if (group is fjk lineChart)
                        item.aa = this.CreateLineChart(lineChart);
                    else if (group is fjl line3DChart)
                        item.ab = this.CreateLine3DChart(line3DChart);
                    else if (group is fjm stockChart)
                        item.ac = this.CreateStockChart(stockChart);
                    else if (group is fjs radarChart)
                        item.ad = this.CreateRadarChart(radarChart);
                    else if (group is fjp scatterChart)
                        item.ae = this.CreateScatterChart(scatterChart);
                    else if (group is fkg pieChart)
                        item.af = this.CreatePieChart(pieChart);
                    else if (group is fkl ofPieChart)
                        item.ak = this.CreateOfPieChart(ofPieChart);
                    else if (group is fki doughnutChart)
                        item.ah = this.CreateDoughnutChart(doughnutChart);
                    else if (group is fkh pie3DChart)
                        item.ag = this.CreatePie3DChart(pie3DChart);
                    else if (group is fkq surfaceChart)
                        item.al = this.CreateSurfaceChart(surfaceChart);
                    else if (group is fkr surface3DChart)
                        item.am = this.CreateSurface3DChart(surface3DChart);
                    else if (group is fkm bubbleChart)
                        item.an = this.CreateBubbleChart(bubbleChart);
                }
            }
            // Axes always follow every chart group. CategoryAxis, DateAxis and SeriesAxis are
            // tested before ValueAxis, and an Axis2 of any other type leaves an empty item.
            if (p.aa != null && p.aa.Count > 0)
            {
                foreach (Axis2 axis in p.aa)
                {
                    var item = new PlotAreaItemXml();
                    items.Add(item);
                    if (axis is CategoryAxis categoryAxis)
                        item.ao = this.CreateCategoryAxis(categoryAxis);
                    else if (axis is DateAxis dateAxis)
                        item.aq = this.CreateDateAxis(dateAxis);
                    else if (axis is SeriesAxis seriesAxis)
                        item.ar = this.CreateSeriesAxis(seriesAxis);
                    else if (axis is ValueAxis valueAxis)
                        item.ap = this.CreateValueAxis(valueAxis);
                }
            }
            // These two items are appended unconditionally, even when their values are null.
            // Example: one bar group and two axes give six items in all: layout, bar chart, two
            // axes, shape properties and extension list.
            items.Add(new PlotAreaItemXml { @as = DrawingXmlPart.CreateShapeProperties(p.ag, null, false) });
            items.Add(new PlotAreaItemXml { at = this.CreateExtensionList(p.ah) });
            return items;
        }

        /// <summary>
        /// The point's index p.i and the count-like value p.m both go through CreateIndexValue. The
        /// marker, the two booleans, the shape properties and the extension list are each optional.
        /// </summary>
        private DataPointXml CreateDataPoint(Drawing.OOModels.DataPoint p)
        {
            if (p == null)
            {
                return null;
            }
            return new DataPointXml
            {
                h = this.CreateIndexValue(p.i),
                i = BoolAttribute.ToElement(p.j),
                j = this.CreateMarker(p.k),
                k = BoolAttribute.ToElement(p.l),
                l = this.CreateIndexValue(p.m),
                m = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                n = this.CreateExtensionList(p.p)
            };
        }

        /// <summary>
        /// The name p.m is set through an initializer rather than the TextContentXml constructor
        /// used elsewhere. The three numeric members r, s and t all use CreateDoubleValue.
        /// </summary>
        private TrendlineXml CreateTrendline(TrendlineModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new TrendlineXml
            {
                m = new TextContentXml { b = p.m },
                n = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                o = this.CreateTrendlineType(p.o),
                p = this.CreateTrendlineOrder(p.p),
                q = this.CreateTrendlinePeriod(p.q),
                r = this.CreateDoubleValue(p.r),
                s = this.CreateDoubleValue(p.s),
                t = this.CreateDoubleValue(p.t),
                u = BoolAttribute.ToElement(p.u),
                v = BoolAttribute.ToElement(p.v),
                w = this.CreateTrendlineLabel(p.w),
                x = this.CreateExtensionList(p.x)
            };
        }

        /// <summary>
        /// Both custom number sources p.n and p.o use CreateNumberDataSource, and the fixed amount
        /// p.p uses CreateDoubleValue. The direction, bar type and value type each have their own
        /// enum-style builder.
        /// </summary>
        private ErrorBarsXml CreateErrorBars(ErrorBarsModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ErrorBarsXml
            {
                j = this.CreateErrorBarDirection(p.j),
                k = this.CreateErrorBarType(p.k),
                l = this.CreateErrorValueType(p.l),
                m = BoolAttribute.ToElement(p.m),
                n = this.CreateNumberDataSource(p.n),
                o = this.CreateNumberDataSource(p.o),
                p = this.CreateDoubleValue(p.p),
                q = DrawingXmlPart.CreateShapeProperties(p.q, null, false),
                r = this.CreateExtensionList(p.r)
            };
        }

        /// <summary>
        /// The casts pick base-class members hidden by the series type. ((BarSeriesModel)p).a
        /// supplies the category data, and ((DataLabelsBase)p).a and .b supply the two index
        /// values. The uncast p.b is the numeric data. Error bars go through ErrorBarsListXml().b,
        /// whose result is cast back.
        /// </summary>
        private AreaSeriesXml CreateAreaSeries(PictureSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new AreaSeriesXml
            {
                c = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                d = this.CreateDataLabels(p.g),
                e = BoolAttribute.n<TrendlineXml, TrendlineModel>(p.r, this.CreateTrendline),
                f = (ErrorBarsListXml)new ErrorBarsListXml().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                g = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                h = this.CreateNumberDataSource(p.b),
                i = this.CreateExtensionList(p.t),
                j = this.CreateIndexValue(((DataLabelsBase)p).a),
                k = this.CreateIndexValue(((DataLabelsBase)p).b),
                l = this.CreateReferenceData(p.c),
                m = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// Axis ids come from p.a through CreateAxisId. The series come from p.h through
        /// CreateAreaSeries. The remaining slots are optional grouping, a boolean, data labels and
        /// chart lines.
        /// </summary>
        private AreaChartXml CreateAreaChart(fkd p)
        {
            if (p == null)
            {
                return null;
            }
            return new AreaChartXml
            {
                c = BoolAttribute.n<IntegerValueXml, IndexedItem>(p.a, this.CreateAxisId),
                d = this.CreateExtensionList(p.b),
                e = this.CreateGrouping(p.f),
                f = BoolAttribute.ToElement(p.g),
                g = BoolAttribute.n<AreaSeriesXml, PictureSeriesElement>(p.h, this.CreateAreaSeries),
                h = this.CreateDataLabels(p.i),
                i = this.CreateChartLines(p.j)
            };
        }

        /// <summary>
        /// The grouping value p.b is written with ToString.
        /// </summary>
        private GroupingXml CreateGrouping(GroupingElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new GroupingXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Holds either a string reference or literal text. Both are built whenever the model is
        /// present, so each part is null only when its own member is.
        /// </summary>
        private ReferenceDataXml CreateReferenceData(SeriesText2 p)
        {
            if (p == null)
            {
                return null;
            }
            return new ReferenceDataXml
            {
                c = this.CreateStringReference(p.c),
                d = new TextContentXml(p.d)
            };
        }

        /// <summary>
        /// Combines an optional symbol style, a size, shape properties and an extension list.
        /// </summary>
        private MarkerXml CreateMarker(MarkerElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new MarkerXml
            {
                e = this.CreateMarkerStyle(p.e),
                f = this.CreateMarkerSize(p.f),
                g = DrawingXmlPart.CreateShapeProperties(p.g, null, false),
                h = this.CreateExtensionList(p.h)
            };
        }

        /// <summary>
        /// The symbol value p.b is written with ToString.
        /// </summary>
        private MarkerStyleXml CreateMarkerStyle(MarkerSymbolElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new MarkerStyleXml { b = p.b.ToString() };
        }

        private MarkerSizeXml CreateMarkerSize(MarkerSizeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new MarkerSizeXml
            {
                b = new BoxSizeInfo { c = Convert.ToDouble(p.b, CultureInfo.InvariantCulture) }
            };
        }

        /// <summary>
        /// Slot g is set only when p.n is non-null, so ToElement never sees a null there. The
        /// extension list uses the chart-specific builder instead of CreateExtensionList. The six
        /// booleans s to x map in order to slots n to s.
        /// </summary>
        private DataLabelXml CreateDataLabel(ChartDataLabel p)
        {
            if (p == null)
            {
                return null;
            }
            return new DataLabelXml
            {
                e = this.CreateIndexValue(p.a),
                f = this.CreateChartExtensionList(p.d),
                g = p.n != null ? BoolAttribute.ToElement(p.n) : null,
                h = this.CreateLayout(p.b),
                i = this.CreateText(p.c),
                j = this.CreateNumberFormat(p.o),
                k = DrawingXmlPart.CreateShapeProperties(p.p, null, false),
                l = DrawingXmlPart.CreateTextProperties(p.q, null),
                m = this.CreateDataLabelPosition(p.r),
                n = BoolAttribute.ToElement(p.s),
                o = BoolAttribute.ToElement(p.t),
                p = BoolAttribute.ToElement(p.u),
                q = BoolAttribute.ToElement(p.v),
                r = BoolAttribute.ToElement(p.w),
                s = BoolAttribute.ToElement(p.x),
                t = new TextContentXml(p.y)
            };
        }

        /// <summary>
        /// Only a null model returns null. An empty entry list still yields a wrapper with an empty
        /// item list, unlike CreateExtensionList.
        /// </summary>
        private ExtensionListXml CreateChartExtensionList(ChartExtensionListModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ExtensionListXml
            {
                b = new ExtensionItemsXml { acx = BoolAttribute.n<ExtensionXml, ChartExtensionModel>(p.c, this.CreateChartExtension) }
            };
        }

        /// <summary>
        /// Writes only the identifier p.h and a flag from p.g. There is no flag-or-text payload
        /// branch as in CreateExtension.
        /// </summary>
        private ExtensionXml CreateChartExtension(ChartExtensionModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ExtensionXml
            {
                e = p.h,
                g = this.CreateChartExtensionFlag(p.g)
            };
        }

        /// <summary>
        /// Reads c directly, without the d test CreateExtension applies. So c true gives "1" and c
        /// false gives "0" whenever the value object exists.
        /// </summary>
        private ValueXml CreateChartExtensionFlag(BooleanValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ValueXml { b = p.c ? "1" : "0" };
        }

        /// <summary>
        /// Mirrors CreateDataLabel for the group-level labels. It adds the per-label list from p.a,
        /// a boolean from p.b and chart lines from p.c. The extension list comes from the
        /// data-label-specific builder.
        /// </summary>
        private DataLabelsXml CreateDataLabels(DataLabels p)
        {
            if (p == null)
            {
                return null;
            }
            return new DataLabelsXml
            {
                e = BoolAttribute.n<DataLabelXml, ChartDataLabel>(p.a, this.CreateDataLabel),
                f = this.CreateDataLabelExtensionList(p.d),
                g = p.n != null ? BoolAttribute.ToElement(p.n) : null,
                h = BoolAttribute.ToElement(p.b),
                i = this.CreateChartLines(p.c),
                j = this.CreateNumberFormat(p.o),
                k = DrawingXmlPart.CreateShapeProperties(p.p, null, false),
                l = DrawingXmlPart.CreateTextProperties(p.q, null),
                m = this.CreateDataLabelPosition(p.r),
                n = BoolAttribute.ToElement(p.s),
                o = BoolAttribute.ToElement(p.t),
                p = BoolAttribute.ToElement(p.u),
                q = BoolAttribute.ToElement(p.v),
                r = BoolAttribute.ToElement(p.w),
                s = BoolAttribute.ToElement(p.x),
                t = new TextContentXml(p.y)
            };
        }

        /// <summary>
        /// As with the chart extension list, only a null model yields null. An empty entry list
        /// produces an empty wrapper.
        /// </summary>
        private ExtensionListXml CreateDataLabelExtensionList(DataLabelExtensionListModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ExtensionListXml
            {
                b = new ExtensionItemsXml { acx = BoolAttribute.n<ExtensionXml, DataLabelExtensionModel>(p.c, this.CreateDataLabelExtension) }
            };
        }

        /// <summary>
        /// The identifier comes from p.l and the flag from p.h. No other member of the model is
        /// mapped.
        /// </summary>
        private ExtensionXml CreateDataLabelExtension(DataLabelExtensionModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ExtensionXml
            {
                e = p.l,
                g = this.CreateDataLabelExtensionFlag(p.h)
            };
        }

        /// <summary>
        /// Same rule as CreateChartExtensionFlag: c alone picks "1" or "0", with no d test.
        /// </summary>
        private ValueXml CreateDataLabelExtensionFlag(BooleanValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ValueXml { b = p.c ? "1" : "0" };
        }

        /// <summary>
        /// The format code p.d is copied as is. The second value goes through BoolAttribute.ToText
        /// with null as its second argument.
        /// </summary>
        private NumberFormatXml CreateNumberFormat(ChartNumberFormat p)
        {
            if (p == null)
            {
                return null;
            }
            return new NumberFormatXml
            {
                c = p.d,
                d = BoolAttribute.ToText(p.e, null)
            };
        }

        /// <summary>
        /// The position value p.b is written with ToString.
        /// </summary>
        private DataLabelPositionXml CreateDataLabelPosition(DataLabelPositionValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new DataLabelPositionXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Only the shape properties p.c are mapped. Grid lines, drop lines and similar line slots
        /// all share this builder.
        /// </summary>
        private ChartLinesXml CreateChartLines(ChartLines p)
        {
            if (p == null)
            {
                return null;
            }
            return new ChartLinesXml { b = DrawingXmlPart.CreateShapeProperties(p.c, null, false) };
        }

        /// <summary>
        /// Reads p.c, not p.b as most of the enum-style builders here do, and writes it with
        /// ToString.
        /// </summary>
        private TrendlineTypeXml CreateTrendlineType(TrendlineTypeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TrendlineTypeXml { b = p.c.ToString() };
        }

        /// <summary>
        /// The order value p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private TrendlineOrderXml CreateTrendlineOrder(TrendlineOrderElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TrendlineOrderXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Reads p.c, not p.b, and writes it through ElementModel.ToInvariantText.
        /// </summary>
        private TrendlinePeriodXml CreateTrendlinePeriod(TrendlinePeriodElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TrendlinePeriodXml { b = ElementModel.ToInvariantText(p.c) };
        }

        /// <summary>
        /// Has the same shape as a title: layout, text, number format, shape and text properties,
        /// and an extension list.
        /// </summary>
        private TrendlineLabelXml CreateTrendlineLabel(TrendlineLabelElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TrendlineLabelXml
            {
                g = this.CreateLayout(p.g),
                h = this.CreateText(p.h),
                i = this.CreateNumberFormat(p.i),
                j = DrawingXmlPart.CreateShapeProperties(p.j, null, false),
                k = DrawingXmlPart.CreateTextProperties(p.k, null),
                l = this.CreateExtensionList(p.l)
            };
        }

        /// <summary>
        /// The direction value p.b is written with ToString.
        /// </summary>
        private ErrorBarDirectionXml CreateErrorBarDirection(ErrorDirectionElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ErrorBarDirectionXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The bar type value p.b is written with ToString.
        /// </summary>
        private ErrorBarTypeXml CreateErrorBarType(ErrorBarTypeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ErrorBarTypeXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The value type p.b is written with ToString.
        /// </summary>
        private ErrorValueTypeXml CreateErrorValueType(ErrorValueTypeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ErrorValueTypeXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Holds a reference p.c or literal data p.d. Both builders run, and each returns null for
        /// a missing member.
        /// </summary>
        private NumberDataSourceXml CreateNumberDataSource(NumberSource p)
        {
            if (p == null)
            {
                return null;
            }
            return new NumberDataSourceXml
            {
                c = this.CreateNumberReference(p.c),
                d = this.CreateNumberData(p.d)
            };
        }

        /// <summary>
        /// The formula p.e is wrapped as text. The cached numbers p.g go through CreateNumberData,
        /// the same builder used for literal data.
        /// </summary>
        private NumberReferenceXml CreateNumberReference(NumberReference p)
        {
            if (p == null)
            {
                return null;
            }
            return new NumberReferenceXml
            {
                d = new TextContentXml(p.e),
                e = this.CreateNumberData(p.g),
                f = this.CreateExtensionList(p.h)
            };
        }

        /// <summary>
        /// The index p.e is written through ElementModel.ToInvariantText. The two text slots take
        /// p.f and p.d in that order.
        /// </summary>
        private NumberPointXml CreateNumberPoint(LabeledItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new NumberPointXml
            {
                d = ElementModel.ToInvariantText(p.e),
                e = new TextContentXml(p.f),
                f = new TextContentXml(p.d)
            };
        }

        /// <summary>
        /// The format code p.e is wrapped as text. The point count p.f goes through
        /// CreateIndexValue, and the points p.g are passed with CreateNumberPoint to
        /// BoolAttribute.n.
        /// </summary>
        private NumberDataXml CreateNumberData(NumberCache p)
        {
            if (p == null)
            {
                return null;
            }
            return new NumberDataXml
            {
                e = new TextContentXml(p.e),
                f = this.CreateIndexValue(p.f),
                g = BoolAttribute.n<NumberPointXml, LabeledItem>(p.g, this.CreateNumberPoint),
                h = this.CreateExtensionList(p.h)
            };
        }

        /// <summary>
        /// Five alternative sources are mapped side by side: multi-level strings, a number
        /// reference, literal numbers, a string reference and literal strings. Each comes out null
        /// when its member is null.
        /// </summary>
        private AxisDataSourceXml CreateAxisDataSource(SeriesDataSource p)
        {
            if (p == null)
            {
                return null;
            }
            return new AxisDataSourceXml
            {
                f = this.CreateMultiLevelStringReference(p.f),
                g = this.CreateNumberReference(p.g),
                h = this.CreateNumberData(p.h),
                i = this.CreateStringReference(p.i),
                j = this.CreateStringCache(p.j)
            };
        }

        /// <summary>
        /// The formula p.d is wrapped as text. The multi-level cache and the extension list are
        /// built by their own builders.
        /// </summary>
        private MultiLevelStringReferenceXml CreateMultiLevelStringReference(MultiLevelStringReference p)
        {
            if (p == null)
            {
                return null;
            }
            return new MultiLevelStringReferenceXml
            {
                d = new TextContentXml(p.d),
                e = this.CreateMultiLevelStringCache(p.e),
                f = this.CreateExtensionList(p.f)
            };
        }

        /// <summary>
        /// The level list starts out null and is filled only when p.e exists. A present but empty
        /// p.e therefore gives an empty list rather than null.
        /// </summary>
        private MultiLevelStringCacheXml CreateMultiLevelStringCache(MultiLevelStringCache p)
        {
            if (p == null)
            {
                return null;
            }
            MultiLevelStringCacheXml cache = new MultiLevelStringCacheXml
            {
                d = this.CreateIndexValue(p.d),
                e = null,
                f = this.CreateExtensionList(p.f)
            };
            if (p.e != null)
            {
                var levels = new List<StringLevelXml>();
                // Each level's own points come from its e member, so one StringLevelXml is added
                // per level, in the source order.
                foreach (fgm level in p.e)
                {
                    StringLevelXml levelElement = new StringLevelXml { b = BoolAttribute.n<StringPointXml, NamedItem>(level.e, this.CreateStringPoint) };
                    levels.Add(levelElement);
                }
                cache.e = levels;
            }
            return cache;
        }

        /// <summary>
        /// p.a here is this type's own gap amount, while the cast to ChartGroup reaches the hidden
        /// base member a that holds the axis ids. The uncast p.b is the group's extension list.
        /// </summary>
        private Area3DChartXml CreateArea3DChart(fke p)
        {
            if (p == null)
            {
                return null;
            }
            return new Area3DChartXml
            {
                c = this.CreateGapAmount(p.a),
                d = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                e = this.CreateExtensionList(p.b),
                f = this.CreateGrouping(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.n<AreaSeriesXml, PictureSeriesElement>(p.h, this.CreateAreaSeries),
                i = this.CreateDataLabels(p.i),
                j = this.CreateChartLines(p.j)
            };
        }

        /// <summary>
        /// The gap value p.b is written through ElementModel.ToInvariantText. The 3-D charts,
        /// up-down bars and of-pie charts all use this builder.
        /// </summary>
        private GapAmountXml CreateGapAmount(GapAmountElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new GapAmountXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The casts to BarSeriesModel pick the category and numeric data from the base members a
        /// and b. The uncast p.b is a different member, passed to ToElement. The casts to
        /// DataLabelsBase supply the two index values.
        /// </summary>
        private LineSeriesXml CreateLineSeries(LineSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LineSeriesXml
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<TrendlineXml, TrendlineModel>(p.r, this.CreateTrendline),
                g = (ErrorBarsListXml)new ErrorBarsListXml().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                i = this.CreateNumberDataSource(((BarSeriesModel)p).b),
                j = BoolAttribute.ToElement(p.b),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// The two chart-line slots come from p.a and p.j. The casts to ChartGroup are needed
        /// because this type's own a holds chart lines rather than axis ids.
        /// </summary>
        private LineChartXml CreateLineChart(fjk p)
        {
            if (p == null)
            {
                return null;
            }
            return new LineChartXml
            {
                c = this.CreateChartLines(p.a),
                d = this.CreateUpDownBars(p.b),
                e = BoolAttribute.ToElement(p.c),
                f = BoolAttribute.ToElement(p.d),
                g = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                h = this.CreateExtensionList(((ChartGroup)p).b),
                i = this.CreateGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<LineSeriesXml, LineSeriesElement>(p.h, this.CreateLineSeries),
                l = this.CreateDataLabels(p.i),
                m = this.CreateChartLines(p.j)
            };
        }

        /// <summary>
        /// The gap amount and the two bar formats p.f and p.g are each optional.
        /// </summary>
        private UpDownBarsXml CreateUpDownBars(UpDownBars p)
        {
            if (p == null)
            {
                return null;
            }
            return new UpDownBarsXml
            {
                e = this.CreateGapAmount(p.e),
                f = this.CreateUpDownBar(p.f),
                g = this.CreateUpDownBar(p.g),
                h = this.CreateExtensionList(p.h)
            };
        }

        /// <summary>
        /// Only the shape properties p.b of one bar are mapped.
        /// </summary>
        private UpDownBarXml CreateUpDownBar(UpDownBar p)
        {
            if (p == null)
            {
                return null;
            }
            return new UpDownBarXml { b = DrawingXmlPart.CreateShapeProperties(p.b, null, false) };
        }

        /// <summary>
        /// Has the same structure as CreateArea3DChart: p.a is the gap amount, and the ChartGroup
        /// cast reaches the axis ids.
        /// </summary>
        private Line3DChartXml CreateLine3DChart(fjl p)
        {
            if (p == null)
            {
                return null;
            }
            return new Line3DChartXml
            {
                c = this.CreateGapAmount(p.a),
                d = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                e = this.CreateExtensionList(p.b),
                f = this.CreateGrouping(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.n<LineSeriesXml, LineSeriesElement>(p.h, this.CreateLineSeries),
                i = this.CreateDataLabels(p.i),
                j = this.CreateChartLines(p.j)
            };
        }

        /// <summary>
        /// The series use the line series builder. The two chart-line slots come from p.h and p.i,
        /// and the up-down bars from p.j. The axis ids and extension list come through the
        /// ChartGroup casts.
        /// </summary>
        private StockChartXml CreateStockChart(fjm p)
        {
            if (p == null)
            {
                return null;
            }
            return new StockChartXml
            {
                h = BoolAttribute.n<LineSeriesXml, LineSeriesElement>(p.a, this.CreateLineSeries),
                i = this.CreateDataLabels(p.b),
                j = this.CreateChartLines(p.h),
                k = this.CreateChartLines(p.i),
                l = this.CreateUpDownBars(p.j),
                m = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                n = this.CreateExtensionList(((ChartGroup)p).b)
            };
        }

        /// <summary>
        /// Unlike line series, there are no trendlines or error bars. The category data comes
        /// through the BarSeriesModel cast, while the uncast p.b is the numeric data.
        /// </summary>
        private RadarSeriesXml CreateRadarSeries(CategorySeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new RadarSeriesXml
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                g = this.CreateNumberDataSource(p.b),
                h = this.CreateExtensionList(p.t),
                i = this.CreateIndexValue(((DataLabelsBase)p).a),
                j = this.CreateIndexValue(((DataLabelsBase)p).b),
                k = this.CreateReferenceData(p.c),
                l = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// The style p.a, a boolean p.e, the series p.f and the labels p.g are read from this type.
        /// The axis ids come from the base group through the cast.
        /// </summary>
        private RadarChartXml CreateRadarChart(fjs p)
        {
            if (p == null)
            {
                return null;
            }
            return new RadarChartXml
            {
                g = this.CreateRadarStyle(p.a),
                h = BoolAttribute.ToElement(p.e),
                i = BoolAttribute.n<RadarSeriesXml, CategorySeriesElement>(p.f, this.CreateRadarSeries),
                j = this.CreateDataLabels(p.g),
                k = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                l = this.CreateExtensionList(p.b)
            };
        }

        /// <summary>
        /// The style value p.b is written with ToString.
        /// </summary>
        private RadarStyleXml CreateRadarStyle(RadarStyleElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new RadarStyleXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The casts to ScatterSeriesModel supply the x and y data from its a and b members. The
        /// uncast p.b is a separate member written through ToElement.
        /// </summary>
        private ScatterSeriesXml CreateScatterSeries(ScatterSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ScatterSeriesXml
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<TrendlineXml, TrendlineModel>(p.r, this.CreateTrendline),
                g = (ErrorBarsListXml)new ErrorBarsListXml().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((ScatterSeriesModel)p).a),
                i = this.CreateNumberDataSource(((ScatterSeriesModel)p).b),
                j = BoolAttribute.ToElement(p.b),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// Has the same layout as CreateRadarChart, with the scatter style from p.a and scatter
        /// series from p.f.
        /// </summary>
        private ScatterChartXml CreateScatterChart(fjp p)
        {
            if (p == null)
            {
                return null;
            }
            return new ScatterChartXml
            {
                g = this.CreateScatterStyle(p.a),
                h = BoolAttribute.ToElement(p.e),
                i = BoolAttribute.n<ScatterSeriesXml, ScatterSeriesElement>(p.f, this.CreateScatterSeries),
                j = this.CreateDataLabels(p.g),
                k = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                l = this.CreateExtensionList(p.b)
            };
        }

        /// <summary>
        /// The style value p.b is written with ToString.
        /// </summary>
        private ScatterStyleXml CreateScatterStyle(ScatterStyleElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ScatterStyleXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The uncast p.a is an index value written first, while ((BarSeriesModel)p).a is the
        /// category data. The same name reaches two different members through member hiding.
        /// </summary>
        private PieSeriesXml CreatePieSeries(PieSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new PieSeriesXml
            {
                c = this.CreateIndexValue(p.a),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                g = this.CreateNumberDataSource(p.b),
                h = this.CreateExtensionList(p.t),
                i = this.CreateIndexValue(((DataLabelsBase)p).a),
                j = this.CreateIndexValue(((DataLabelsBase)p).b),
                k = this.CreateReferenceData(p.c),
                l = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// The first slice angle is read from p.g. The series in p.e and the labels in p.f use the
        /// shared pie builders.
        /// </summary>
        private PieChartXml CreatePieChart(fkg p)
        {
            if (p == null)
            {
                return null;
            }
            return new PieChartXml
            {
                c = this.CreateFirstSliceAngle(p.g),
                d = this.CreateExtensionList(p.b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<PieSeriesXml, PieSeriesElement>(p.e, this.CreatePieSeries),
                g = this.CreateDataLabels(p.f)
            };
        }

        /// <summary>
        /// The angle p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private FirstSliceAngleXml CreateFirstSliceAngle(FirstSliceAngleElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new FirstSliceAngleXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Like CreatePieChart but with no first slice angle slot.
        /// </summary>
        private Pie3DChartXml CreatePie3DChart(fkh p)
        {
            if (p == null)
            {
                return null;
            }
            return new Pie3DChartXml
            {
                c = this.CreateExtensionList(p.b),
                d = BoolAttribute.ToElement(p.a),
                e = BoolAttribute.n<PieSeriesXml, PieSeriesElement>(p.e, this.CreatePieSeries),
                f = this.CreateDataLabels(p.f)
            };
        }

        /// <summary>
        /// This type's own a is the hole size, so the cast to fkf is needed to reach the base
        /// member a that is passed to ToElement.
        /// </summary>
        private DoughnutChartXml CreateDoughnutChart(fki p)
        {
            if (p == null)
            {
                return null;
            }
            return new DoughnutChartXml
            {
                c = this.CreateFirstSliceAngle(p.g),
                d = this.CreateHoleSize(p.a),
                e = this.CreateExtensionList(p.b),
                f = BoolAttribute.ToElement(((fkf)p).a),
                g = BoolAttribute.n<PieSeriesXml, PieSeriesElement>(p.e, this.CreatePieSeries),
                h = this.CreateDataLabels(p.f)
            };
        }

        /// <summary>
        /// The hole size p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private HoleSizeXml CreateHoleSize(HoleSizeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new HoleSizeXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The uncast p.f is this type's own member, passed to CreateShape. The cast to
        /// DataLabelsBase reaches the hidden base f holding the data points. Slot g is assigned
        /// last in the initializer, and initializer assignments run in the order written.
        /// </summary>
        private BarSeriesXml CreateBarSeries(BarSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BarSeriesXml
            {
                c = BoolAttribute.ToElement(p.a),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(((DataLabelsBase)p).f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<TrendlineXml, TrendlineModel>(p.r, this.CreateTrendline),
                h = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                i = this.CreateNumberDataSource(p.b),
                j = this.CreateShape(p.f),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false),
                g = (ErrorBarsListXml)new ErrorBarsListXml().b<ErrorBarsModel>(p.s, this.CreateErrorBars)
            };
        }

        /// <summary>
        /// Gap amount p.j and overlap p.a are read first. The chart-line list p.b goes through
        /// BoolAttribute.n, and axis ids and extensions come from the base group through casts.
        /// </summary>
        private BarChartXml CreateBarChart(fka p)
        {
            if (p == null)
            {
                return null;
            }
            return new BarChartXml
            {
                c = this.CreateGapAmount(p.j),
                d = this.CreateOverlap(p.a),
                e = BoolAttribute.n<ChartLinesXml, ChartLines>(p.b, this.CreateChartLines),
                f = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                g = this.CreateExtensionList(((ChartGroup)p).b),
                h = this.CreateBarDirection(p.e),
                i = this.CreateBarGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<BarSeriesXml, BarSeriesElement>(p.h, this.CreateBarSeries),
                l = this.CreateDataLabels(p.i)
            };
        }

        /// <summary>
        /// Reads p.c, not p.b, and writes it with ToString.
        /// </summary>
        private BarDirectionXml CreateBarDirection(BarDirectionElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BarDirectionXml { b = p.c.ToString() };
        }

        /// <summary>
        /// Reads p.c and writes it with ToString.
        /// </summary>
        private BarGroupingXml CreateBarGrouping(BarGroupingElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BarGroupingXml { b = p.c.ToString() };
        }

        /// <summary>
        /// Shared by the bar series and the 3-D bar chart. The value p.b is written with ToString.
        /// </summary>
        private ShapeXml CreateShape(FlowEnumElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new ShapeXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The overlap p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private OverlapXml CreateOverlap(OverlapElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new OverlapXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// CreateGapAmount is used twice, for p.j and p.a, and the shape comes from p.b. The
        /// remaining slots match CreateBarChart, minus the overlap and chart lines.
        /// </summary>
        private Bar3DChartXml CreateBar3DChart(fkb p)
        {
            if (p == null)
            {
                return null;
            }
            return new Bar3DChartXml
            {
                c = this.CreateGapAmount(p.j),
                d = this.CreateGapAmount(p.a),
                e = this.CreateShape(p.b),
                f = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                g = this.CreateExtensionList(((ChartGroup)p).b),
                h = this.CreateBarDirection(p.e),
                i = this.CreateBarGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<BarSeriesXml, BarSeriesElement>(p.h, this.CreateBarSeries),
                l = this.CreateDataLabels(p.i)
            };
        }

        /// <summary>
        /// Members a to g are this type's own, covering the type, gap, split settings, second pie
        /// size and chart lines. Casts to ChartGroup and fkf reach the extension list, a boolean,
        /// the series and the labels.
        /// </summary>
        private OfPieChartXml CreateOfPieChart(fkl p)
        {
            if (p == null)
            {
                return null;
            }
            return new OfPieChartXml
            {
                c = this.CreateOfPieType(p.a),
                d = this.CreateGapAmount(p.b),
                e = this.CreateSplitType(p.c),
                f = this.CreateDoubleValue(p.d),
                g = this.CreateCustomSplit(p.e),
                h = this.CreateSecondPieSize(p.f),
                i = BoolAttribute.n<ChartLinesXml, ChartLines>(p.g, this.CreateChartLines),
                j = this.CreateExtensionList(((ChartGroup)p).b),
                k = BoolAttribute.ToElement(((fkf)p).a),
                l = BoolAttribute.n<PieSeriesXml, PieSeriesElement>(((fkf)p).e, this.CreatePieSeries),
                m = this.CreateDataLabels(((fkf)p).f)
            };
        }

        /// <summary>
        /// Reads p.c and writes it with ToString.
        /// </summary>
        private OfPieTypeXml CreateOfPieType(OfPieTypeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new OfPieTypeXml { b = p.c.ToString() };
        }

        /// <summary>
        /// The split type p.b is written with ToString.
        /// </summary>
        private SplitTypeXml CreateSplitType(SplitTypeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new SplitTypeXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Each custom split point in p.b is passed with CreateIndexValue to BoolAttribute.n.
        /// </summary>
        private CustomSplitXml CreateCustomSplit(CustomSplitElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new CustomSplitXml { b = BoolAttribute.n<IntegerValueXml, DataPointIndex>(p.b, this.CreateIndexValue) };
        }

        /// <summary>
        /// The size p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private SecondPieSizeXml CreateSecondPieSize(SecondPieSizeElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new SecondPieSizeXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Surface series carry only data, an extension list, index values, reference data and
        /// shape properties. No markers, labels, trendlines or error bars are written.
        /// </summary>
        private SurfaceSeriesXml CreateSurfaceSeries(RadarSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new SurfaceSeriesXml
            {
                c = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                d = this.CreateNumberDataSource(p.b),
                e = this.CreateExtensionList(p.t),
                f = this.CreateIndexValue(((DataLabelsBase)p).a),
                g = this.CreateIndexValue(((DataLabelsBase)p).b),
                h = this.CreateReferenceData(p.c),
                i = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// A boolean p.a, the series p.b and the band formats p.d are read from this type. The axis
        /// ids and extension list come from the base group.
        /// </summary>
        private SurfaceChartXml CreateSurfaceChart(fkq p)
        {
            if (p == null)
            {
                return null;
            }
            return new SurfaceChartXml
            {
                c = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                d = this.CreateExtensionList(((ChartGroup)p).b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<SurfaceSeriesXml, RadarSeriesElement>(p.b, this.CreateSurfaceSeries),
                g = this.CreateBandFormats(p.d)
            };
        }

        /// <summary>
        /// Each band pairs an index value p.c with shape properties p.d.
        /// </summary>
        private BandFormatXml CreateBandFormat(BandFormat p)
        {
            if (p == null)
            {
                return null;
            }
            return new BandFormatXml
            {
                c = this.CreateIndexValue(p.c),
                d = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        /// <summary>
        /// The band list p.c is passed with CreateBandFormat to BoolAttribute.n.
        /// </summary>
        private BandFormatsXml CreateBandFormats(BandFormats p)
        {
            if (p == null)
            {
                return null;
            }
            return new BandFormatsXml { b = BoolAttribute.n<BandFormatXml, BandFormat>(p.c, this.CreateBandFormat) };
        }

        /// <summary>
        /// Has the same structure as CreateSurfaceChart, written to the 3-D surface element
        /// instead.
        /// </summary>
        private Surface3DChartXml CreateSurface3DChart(fkr p)
        {
            if (p == null)
            {
                return null;
            }
            return new Surface3DChartXml
            {
                c = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                d = this.CreateExtensionList(((ChartGroup)p).b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<SurfaceSeriesXml, RadarSeriesElement>(p.b, this.CreateSurfaceSeries),
                g = this.CreateBandFormats(p.d)
            };
        }

        /// <summary>
        /// Two number sources are written: p.b and the bubble-size source p.c. The x data comes
        /// through the ScatterSeriesModel cast, and the indexes, reference data and shape
        /// properties come through DataLabelsBase casts.
        /// </summary>
        private BubbleSeriesXml CreateBubbleSeries(BubbleSeriesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BubbleSeriesXml
            {
                c = BoolAttribute.ToElement(p.a),
                d = BoolAttribute.n<DataPointXml, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<TrendlineXml, TrendlineModel>(p.r, this.CreateTrendline),
                g = (ErrorBarsListXml)new ErrorBarsListXml().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((ScatterSeriesModel)p).a),
                i = this.CreateNumberDataSource(p.b),
                j = this.CreateNumberDataSource(p.c),
                k = BoolAttribute.ToElement(p.d),
                l = this.CreateExtensionList(p.t),
                m = this.CreateIndexValue(((DataLabelsBase)p).a),
                n = this.CreateIndexValue(((DataLabelsBase)p).b),
                o = this.CreateReferenceData(((DataLabelsBase)p).c),
                p = DrawingXmlPart.CreateShapeProperties(((DataLabelsBase)p).d, null, false)
            };
        }

        /// <summary>
        /// Three booleans (p.a, p.g, p.i) are interleaved with the series, labels, bubble scale p.h
        /// and size mode p.j. The axis ids come from the base group.
        /// </summary>
        private BubbleChartXml CreateBubbleChart(fkm p)
        {
            if (p == null)
            {
                return null;
            }
            return new BubbleChartXml
            {
                j = BoolAttribute.ToElement(p.a),
                k = BoolAttribute.n<BubbleSeriesXml, BubbleSeriesElement>(p.e, this.CreateBubbleSeries),
                l = this.CreateDataLabels(p.f),
                m = BoolAttribute.ToElement(p.g),
                n = this.CreateBubbleScale(p.h),
                o = BoolAttribute.ToElement(p.i),
                p = this.CreateSizeRepresents(p.j),
                q = BoolAttribute.n<IntegerValueXml, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                r = this.CreateExtensionList(p.b)
            };
        }

        /// <summary>
        /// The scale p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private BubbleScaleXml CreateBubbleScale(BubbleScalePercentElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BubbleScaleXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// The size mode p.b is written with ToString.
        /// </summary>
        private SizeRepresentsXml CreateSizeRepresents(SizeRepresentsElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new SizeRepresentsXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Two CreateDoubleValue calls write the members p.h and p.i. The log base and orientation
        /// have their own builders.
        /// </summary>
        private ScalingXml CreateScaling(AxisScaling p)
        {
            if (p == null)
            {
                return null;
            }
            return new ScalingXml
            {
                f = this.CreateLogBase(p.f),
                g = this.CreateOrientation(p.g),
                h = this.CreateDoubleValue(p.h),
                i = this.CreateDoubleValue(p.i),
                j = this.CreateExtensionList(p.j)
            };
        }

        /// <summary>
        /// Wraps the raw base p.b in BoxSizeInfo.c, as CreateDoubleValue does.
        /// </summary>
        private LogBaseXml CreateLogBase(LogBaseElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LogBaseXml { b = new BoxSizeInfo { c = p.b } };
        }

        /// <summary>
        /// The orientation value p.b is written with ToString.
        /// </summary>
        private OrientationXml CreateOrientation(OrientationElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new OrientationXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The position value p.b is written with ToString.
        /// </summary>
        private AxisPositionXml CreateAxisPosition(AxisPositionElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new AxisPositionXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Used for both tick mark slots of every axis. The value p.b is written with ToString.
        /// </summary>
        private TickMarkXml CreateTickMark(TickMarkElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TickMarkXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The label position p.b is written with ToString.
        /// </summary>
        private TickLabelPositionXml CreateTickLabelPosition(TickLabelPositionElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TickLabelPositionXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The crossing value p.b is written with ToString.
        /// </summary>
        private CrossesXml CreateCrosses(CrossesElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new CrossesXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Used only by value axes. The value p.b is written with ToString.
        /// </summary>
        private CrossBetweenXml CreateCrossBetween(CrossBetweenElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new CrossBetweenXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The unit amount p.b goes into BoxSizeInfo.c unconverted.
        /// </summary>
        private AxisUnitXml CreateAxisUnit(AxisUnitElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new AxisUnitXml { b = new BoxSizeInfo { c = p.b } };
        }

        /// <summary>
        /// The custom unit p.e and the built-in unit p.f are both mapped when present, alongside an
        /// optional label p.g.
        /// </summary>
        private DisplayUnitsXml CreateDisplayUnits(DisplayUnits p)
        {
            if (p == null)
            {
                return null;
            }
            return new DisplayUnitsXml
            {
                d = this.CreateDisplayUnitsLabel(p.g),
                e = this.CreateExtensionList(p.h),
                f = this.CreateDoubleValue(p.e),
                g = this.CreateBuiltInUnit(p.f)
            };
        }

        /// <summary>
        /// Reads p.c, not p.b, and writes it with ToString.
        /// </summary>
        private BuiltInUnitXml CreateBuiltInUnit(BuiltInUnitElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new BuiltInUnitXml { b = p.c.ToString() };
        }

        /// <summary>
        /// Has the title-like shape (layout, text, shape and text properties) but no extension
        /// list.
        /// </summary>
        private DisplayUnitsLabelXml CreateDisplayUnitsLabel(DisplayUnitsLabel p)
        {
            if (p == null)
            {
                return null;
            }
            return new DisplayUnitsLabelXml
            {
                e = this.CreateLayout(p.e),
                f = this.CreateText(p.f),
                g = DrawingXmlPart.CreateShapeProperties(p.g, null, false),
                h = DrawingXmlPart.CreateTextProperties(p.h, null)
            };
        }

        /// <summary>
        /// The alignment value p.b is written with ToString.
        /// </summary>
        private LabelAlignmentXml CreateLabelAlignment(LabelAlignmentElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LabelAlignmentXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The offset p.b is written through ElementModel.ToInvariantText.
        /// </summary>
        private LabelOffsetXml CreateLabelOffset(LabelOffsetElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new LabelOffsetXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Used for both skip slots of category and series axes. The value p.b is written through
        /// ElementModel.ToInvariantText.
        /// </summary>
        private SkipXml CreateSkip(SkipElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new SkipXml { b = ElementModel.ToInvariantText(p.b) };
        }

        /// <summary>
        /// Used for the three time-unit slots of a date axis. The value p.b is written with
        /// ToString.
        /// </summary>
        private TimeUnitXml CreateTimeUnit(TimeUnitElement p)
        {
            if (p == null)
            {
                return null;
            }
            return new TimeUnitXml { b = p.b.ToString() };
        }

        /// <summary>
        /// Each entry carries its index p.e, a boolean p.f and text properties p.g. Its extension
        /// list p.h goes into slot e.
        /// </summary>
        private LegendEntryXml CreateLegendEntry(LegendEntry p)
        {
            if (p == null)
            {
                return null;
            }
            return new LegendEntryXml
            {
                d = this.CreateIndexValue(p.e),
                e = this.CreateExtensionList(p.h),
                f = BoolAttribute.ToElement(p.f),
                g = DrawingXmlPart.CreateTextProperties(p.g, null)
            };
        }

        /// <summary>
        /// The entries in p.k are passed with CreateLegendEntry to BoolAttribute.n. The position,
        /// layout, overlay boolean, properties and extensions map one to one.
        /// </summary>
        private LegendXml CreateLegend(Legend p)
        {
            if (p == null)
            {
                return null;
            }
            return new LegendXml
            {
                h = this.CreateLegendPosition(p.j),
                i = BoolAttribute.n<LegendEntryXml, LegendEntry>(p.k, this.CreateLegendEntry),
                j = this.CreateLayout(p.l),
                k = BoolAttribute.ToElement(p.m),
                l = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                m = DrawingXmlPart.CreateTextProperties(p.o, null),
                n = this.CreateExtensionList(p.p)
            };
        }

        /// <summary>
        /// The position value p.b is written with ToString.
        /// </summary>
        private LegendPositionXml CreateLegendPosition(LegendPosition2 p)
        {
            if (p == null)
            {
                return null;
            }
            return new LegendPositionXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The value p.b is written with ToString.
        /// </summary>
        private DisplayBlanksAsXml CreateDisplayBlanksAs(DisplayBlanksAs2 p)
        {
            if (p == null)
            {
                return null;
            }
            return new DisplayBlanksAsXml { b = p.b.ToString() };
        }

        /// <summary>
        /// The relationship text p.d is copied as is. The boolean p.c goes through ToElement.
        /// </summary>
        private ExternalDataXml CreateExternalData(ExternalData p)
        {
            if (p == null)
            {
                return null;
            }
            return new ExternalDataXml
            {
                c = p.d,
                d = BoolAttribute.ToElement(p.c)
            };
        }

        /// <summary>
        /// Print settings combine header and footer, margins and page setup. Each part is null when
        /// its member is.
        /// </summary>
        private PrintSettingsXml CreatePrintSettings(ChartPrintSettings p)
        {
            if (p == null)
            {
                return null;
            }
            return new PrintSettingsXml
            {
                d = this.CreateHeaderFooter(p.e),
                e = this.CreatePageMargins(p.f),
                f = this.CreatePageSetup(p.g)
            };
        }

        /// <summary>
        /// The three ToText calls pass different second arguments: "1" for p.p and "0" for p.q and
        /// p.r. The six text members j to o are each wrapped in a TextContentXml.
        /// </summary>
        private HeaderFooterXml CreateHeaderFooter(HeaderFooter p)
        {
            if (p == null)
            {
                return null;
            }
            return new HeaderFooterXml
            {
                j = BoolAttribute.ToText(p.p, "1"),
                k = BoolAttribute.ToText(p.q, "0"),
                l = BoolAttribute.ToText(p.r, "0"),
                m = new TextContentXml(p.j),
                n = new TextContentXml(p.k),
                o = new TextContentXml(p.l),
                p = new TextContentXml(p.m),
                q = new TextContentXml(p.n),
                r = new TextContentXml(p.o)
            };
        }

        /// <summary>
        /// The six margin values h to m each go unconverted into their own BoxSizeInfo, in a fixed
        /// slot order from g to l.
        /// </summary>
        private PageMarginsXml CreatePageMargins(PageMargins p)
        {
            if (p == null)
            {
                return null;
            }
            return new PageMarginsXml
            {
                g = new BoxSizeInfo { c = p.h },
                h = new BoxSizeInfo { c = p.i },
                i = new BoxSizeInfo { c = p.j },
                j = new BoxSizeInfo { c = p.k },
                k = new BoxSizeInfo { c = p.l },
                l = new BoxSizeInfo { c = p.m }
            };
        }

        /// <summary>
        /// A p.l of zero maps to null, while any other value is written with ToString, so 9 becomes
        /// "9". The three ToText calls all pass "0" as their second argument.
        /// </summary>
        private PageSetupXml CreatePageSetup(ChartPageSetup p)
        {
            if (p == null)
            {
                return null;
            }
            return new PageSetupXml
            {
                l = ElementModel.ToInvariantText(p.j),
                o = ElementModel.ToInvariantText(p.k),
                p = p.l != 0 ? p.l.ToString() : null,
                q = BoolAttribute.ToText(p.m, "0"),
                r = BoolAttribute.ToText(p.n, "0"),
                s = BoolAttribute.ToText(p.o, "0"),
                t = ElementModel.ToInvariantText(p.p),
                u = ElementModel.ToInvariantText(p.q),
                v = ElementModel.ToInvariantText(p.r)
            };
        }

        /// <summary>
        /// CreateChartSpace always passes a newly built reference, so the null branch is not
        /// reached from there.
        /// </summary>
        private UserShapesXml CreateUserShapes(UserShapesReference p)
        {
            if (p == null)
            {
                return null;
            }
            // The relationship id is copied across as is, and may be null.
            return new UserShapesXml { b = p.RelationshipId };
        }
    }
}
