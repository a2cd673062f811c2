using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Reader;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the extLst part of one sheet: conditional formats, sparkline groups and data
    /// validations. Conditional format rules keep the dxf ids written in the file until aau maps
    /// them onto the book's dxf table.
    /// </summary>
    internal class ExtLstReader : SheetPartBase
    {
        private readonly Worksheet worksheet;
        private FormulaCache formulaCache;
        private IDataValidation dataValidations;
        private Dictionary<string, ConditionalFormatRule> tempConditionalFormats;

        public ExtLstReader(Worksheet sheet, Dictionary<string, ConditionalFormatRule> dictTmpCf)
        {
            worksheet = sheet;
            this.b = "extLst";
            this.formulaCache = worksheet.Cache2;
            this.tempConditionalFormats = dictTmpCf;
            this.dataValidations = worksheet.Charts;
            this.c = 2;
        }
        /// <summary>
        /// Only ext elements are examined, and their children are read from the c_ entry. Every
        /// branch below also requires IncludeStyles, including data validations.
        /// </summary>
        public override void aad(JsonReader reader)
        {
            object list = reader.aan();
            foreach (object w in (list as ReaderList))
            {
                ReaderElement element = w as ReaderElement;
                if (element != null && element.c == "ext")
                {
                    object elementVal = element.e["c_"];
                    if (elementVal != null)
                    {
                        ReaderList content = elementVal as ReaderList;
                        if (content != null)
                        {
                            foreach (object i in content)
                            {
                                if (i is ReaderElement)
                                {
                                    ReaderElement tag = (ReaderElement)i;
                                    if (tag.c == "conditionalFormattings" && this.a.bs.IncludeStyles)
                                    {
                                        this.ReadConditionalFormattings(tag);
                                    }
                                    else if (tag.c == "sparklineGroups" && this.a.bs.IncludeStyles)
                                    {
                                        this.ReadSparklineGroups(tag);
                                    }
                                    else if (tag.c == "dataValidations" && this.a.bs.IncludeStyles)
                                    {
                                        ReadDataValidations(tag);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ReadSparklineGroups(ReaderElement tag)
        {
            // The list is replaced each time a sparklineGroups element is read, so a second
            // element discards the groups read from the first.
            worksheet.CommentStoreItems.rk = new List<SparklineGroup>();
            object tagVal = tag.d;
            if (tagVal != null)
            {
                ReaderList tagD = tagVal as ReaderList;
                if (tagD != null)
                {
                    foreach (object r in tagD)
                    {
                        if (r != null && r is ReaderElement && (r as ReaderElement).c == "sparklineGroup")
                        {
                            SparklineGroup sg = new SparklineGroup(worksheet.CommentStoreItems);
                            // Set before the attributes are read, so a displayEmptyCellsAs value
                            // other than gap or span keeps Zero.
                            sg.DisplayBlanksAs = DisplayBlanksAs.Zero;
                            ReaderList sgAttrs = (r as ReaderElement).e;
                            foreach (object attrItem in sgAttrs)
                            {
                                ReaderProperty attr = attrItem as ReaderProperty;
                                switch (attr.c)
                                {
                                    case "manualMax":
                                        {
                                            sg.ManualMin = attr.f;
                                            break;
                                        }
                                    case "manualMin":
                                        {
                                            sg.ManualMax = attr.f;
                                            break;
                                        }
                                    case "lineWeight":
                                        {
                                            sg.LineWeight = attr.f;
                                            break;
                                        }
                                    case "type":
                                        {
                                            string s = attr.g;
                                            // Any type text other than column or line becomes
                                            // ColumnStacked100.
                                            if (s == "column") { sg.SparkType = SparkType.Column; }
                                            else if (s == "line") { sg.SparkType = SparkType.Line; }
                                            else { sg.SparkType = SparkType.ColumnStacked100; }
                                            break;
                                        }
                                    case "displayEmptyCellsAs":
                                        {
                                            string s = attr.g;
                                            if (s == "gap") { sg.DisplayBlanksAs = DisplayBlanksAs.NotPlotted; }
                                            else if (s == "span") { sg.DisplayBlanksAs = DisplayBlanksAs.Interpolated; }
                                            break;
                                        }
                                    case "markers":
                                        {
                                            int s = attr.e;
                                            sg.ShowFirst = (s == 1);
                                            break;
                                        }
                                    case "high":
                                        {
                                            int s = attr.e;
                                            sg.ShowLast = (s == 1);
                                            break;
                                        }
                                    case "low":
                                        {
                                            int s = attr.e;
                                            sg.ShowNegative = (s == 1);
                                            break;
                                        }
                                    case "first":
                                        {
                                            int s = attr.e;
                                            sg.ShowHigh = (s == 1);
                                            break;
                                        }
                                    case "last":
                                        {
                                            int s = attr.e;
                                            sg.ShowLow = (s == 1);
                                            break;
                                        }
                                    case "negative":
                                        {
                                            int s = attr.e;
                                            sg.ShowMarkers = (s == 1);
                                            break;
                                        }
                                    case "displayXAxis":
                                        {
                                            int s = attr.e;
                                            sg.ShowAxis = (s == 1);
                                            break;
                                        }
                                    case "displayHidden":
                                        {
                                            int s = attr.e;
                                            sg.ShowHiddenData = (s == 1);
                                            break;
                                        }
                                    case "minAxisType":
                                        {
                                            sg.MinScale = attr.g;
                                            break;
                                        }
                                    case "maxAxisType":
                                        {
                                            sg.MaxScale = attr.g;
                                            break;
                                        }
                                    case "rightToLeft":
                                        {
                                            int s = attr.e;
                                            sg.IsCustomized = (s == 1);
                                            break;
                                        }
                                    case "dateAxis":
                                        {
                                            int s = attr.e;
                                            sg.IsRightToLeft = (s == 1);
                                            break;
                                        }
                                    default:
                                        { break; }
                                }
                            }

                            object sgVal = (r as ReaderElement).d;
                            ReaderList s_ = sgVal as ReaderList;
                            List<Sparkline2> sparklines = new List<Sparkline2>();
                            string f = null;
                            foreach (object sgPart in s_)
                            {
                                if (sgPart != null && sgPart is ReaderElement)
                                {
                                    ReaderElement sgNode = sgPart as ReaderElement;
                                    switch (sgNode.c)
                                    {
                                        case "colorSeries":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.SeriesFormat = color;
                                                break;
                                            }
                                        case "colorNegative":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.NegativeFormat = color;
                                                break;
                                            }
                                        case "colorAxis":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.AxisFormat = color;
                                                break;
                                            }
                                        case "colorMarkers":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.FirstMarkerFormat = color;
                                                break;
                                            }
                                        case "colorFirst":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.LastMarkerFormat = color;
                                                break;
                                            }
                                        case "colorLast":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.HighMarkerFormat = color;
                                                break;
                                            }
                                        case "colorHigh":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.LowMarkerFormat = color;
                                                break;
                                            }
                                        case "colorLow":
                                            {
                                                ColorValue color = ExtValueReader.t(sgNode);
                                                sg.MarkerFormat = color;
                                                break;
                                            }
                                        #region formula handling
                                        case "f":
                                            {
                                                if (sgNode.d != null && sgNode.d.Count > 0)
                                                {
                                                    object nd = sgNode.d[0];
                                                    if (nd is string)
                                                    {
                                                        f = nd as string;
                                                    }
                                                }
                                                break;
                                            }
                                        case "sparklines":
                                            {
                                                // Each sparklines node starts a new list, replacing
                                                // any sparklines read from an earlier node in the
                                                // same group.
                                                sg.Sparklines = new List<Sparkline2>();
                                                foreach (object sl in sgNode.d)
                                                {
                                                    if (sl != null && sl is ReaderElement)
                                                    {
                                                        ReaderElement sparklineNode = (ReaderElement)sl;
                                                        if (sparklineNode.c == "sparkline")
                                                        {
                                                            Sparkline2 spark = new Sparkline2(worksheet.CommentStoreItems);
                                                            ReaderList sparkNode = sparklineNode.d;
                                                            // The value is kept per sparkline. An empty string
                                                            // means no f child has been seen yet.
                                                            string s_2 = "";
                                                            foreach (var k in sparkNode)
                                                            {
                                                                if (k != null && k is ReaderElement)
                                                                {
                                                                    ReaderElement sparkPartNode = (ReaderElement)k;
                                                                    if (sparkPartNode.c == "f")
                                                                    {
                                                                        if (sparkPartNode.d != null && sparkPartNode.d.Count > 0)
                                                                        {
                                                                            object sparkValues = sparkPartNode.d[0];
                                                                            if (sparkValues is string)
                                                                            {
                                                                                s_2 = sparkValues as string;
                                                                            }
                                                                        }
                                                                    }
                                                                    else if (sparkPartNode.c == "sqref")
                                                                    {
                                                                        if (sparkPartNode.d != null && sparkPartNode.d.Count > 0)
                                                                        {
                                                                            object sparkRange = sparkPartNode.d[0];
                                                                            if (sparkRange is string)
                                                                            {
                                                                                spark.Range = CellRange.i(sparkRange as string);
                                                                                // Depends on child order. The f child must come
                                                                                // before sqref inside the sparkline; if sqref comes
                                                                                // first, s_2 is still empty and the sparkline's Cell
                                                                                // is never set.
                                                                                if (s_2 != "")
                                                                                {
                                                                                    // The formula is resolved against the sparkline's
                                                                                    // own range, and only the first reference is kept.
                                                                                    // If the result holds no reference, the index
                                                                                    // throws.
                                                                                    CellResult r2 = ((CalcReferenceResult)worksheet.Book.dn.fh(s_2, spark.Range.g, spark.Range.h)).jc.ToList()[0];
                                                                                    // A reference to this same sheet is stored with iwe
                                                                                    // cleared to null, so only references to other
                                                                                    // sheets keep a sheet name.
                                                                                    if (r2.iwe == worksheet.Name) r2.iwe = null;
                                                                                    spark.Cell = r2;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            sg.Sparklines.Add(spark);
                                                        }
                                                    }
                                                }
                                                // The group formula is applied only if its f node
                                                // came before the sparklines node; an f that comes
                                                // later leaves the group's Cell unset. It is
                                                // resolved against the first sparkline's range.
                                                if (f != null && sg.Sparklines.Count > 0)
                                                {
                                                    Sparkline2 d = sg.Sparklines[0];
                                                    CalcReferenceResult w = ((CalcReferenceResult)worksheet.Book.dn.fh(f, d.Range.g, d.Range.h));
                                                    sg.Cell = w.jc.ToList()[0];
                                                    if (d.Cell.iwe == worksheet.Name)
                                                    {
                                                        CellResult nw = sg.Cell;
                                                        nw.iwe = null;
                                                        sg.Cell = nw;
                                                    }
                                                }
                                                break;
                                            }
                                        #endregion
                                        default:
                                            { break; }
                                    }
                                }
                            }
                            worksheet.CommentStoreItems.rk.Add(sg);
                        }
                    }
                    // Groups are collected in file order and then reversed. For example, a file
                    // listing A, B, C ends up with C, B, A.
                    worksheet.CommentStoreItems.rk.Reverse();
                }
            }
        }

        private void ReadConditionalFormattings(ReaderElement tag)
        {
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object i in content)
                    {
                        this.ReadConditionalFormatting(i);
                    }
                }
            }
        }

        private void ReadConditionalFormatting(object i)
        {
            ReaderElement tag = i as ReaderElement;
            if (tag != null && tag.c == "conditionalFormatting")
            {
                // Only one rule survives per conditionalFormatting element. Each cfRule overwrites
                // cf, so the last one read is the rule that gets stored.
                ConditionalFormatRule cf = null;
                CellRange2 tmpRange = null;
                object a = tag.e["c_"];
                if (a != null)
                {
                    ReaderList content = a as ReaderList;
                    if (content != null)
                    {
                        foreach (object j in content)
                        {
                            ReaderElement v = j as ReaderElement;
                            if (v != null)
                            {
                                if (v.c == "cfRule")
                                {
                                    string type = v.e["type"] as string;

                                    string id = v.e["id"] as string;

                                    object priority = v.e["priority"];

                                    // Each supported type is built with its kind and id, and its
                                    // own reader fills in the rest. Any other type leaves cf
                                    // unchanged.
                                    if (type == "dataBar")
                                    {
                                        DataBarRule dataBarCf = new DataBarRule();
                                        dataBarCf.r = ConditionalFormatType.DataBar;
                                        ((ConditionalFormatRule)dataBarCf).d = id;
                                        ReadDataBar(v, dataBarCf);
                                        cf = dataBarCf;
                                    }
                                    else if (type == "iconSet")
                                    {
                                        IconSetRule iconCf = new IconSetRule();
                                        iconCf.r = ConditionalFormatType.IconSet;
                                        ((ConditionalFormatRule)iconCf).d = id;
                                        // Convert.ToInt32 parses the priority text and throws if
                                        // it is not numeric. The same applies to each rule type
                                        // below.
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)iconCf).a = Convert.ToInt32(priority);
                                        }
                                        ReadIconSet(v, iconCf);
                                        cf = iconCf;
                                    }
                                    else if (type == "containsText")
                                    {
                                        TextRule filterCf = new TextRule();
                                        filterCf.r = ConditionalFormatType.ContainsText;
                                        filterCf.a = TextOperator.ContainsText;
                                        filterCf.d = id;
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)filterCf).a = Convert.ToInt32(priority);
                                        }
                                        this.ReadTextRule(filterCf, v);
                                        cf = filterCf;
                                    }
                                    else if (type == "notContainsText")
                                    {
                                        TextRule filterCf = new TextRule();
                                        filterCf.r = ConditionalFormatType.NotContainsText;
                                        filterCf.a = TextOperator.NotContains;
                                        filterCf.d = id;
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)filterCf).a = Convert.ToInt32(priority);
                                        }
                                        this.ReadTextRule(filterCf, v);
                                        cf = filterCf;
                                    }
                                    else if (type == "beginsWith")
                                    {
                                        TextRule filterCf = new TextRule();
                                        filterCf.r = ConditionalFormatType.BeginsWith;
                                        filterCf.a = TextOperator.BeginsWith;
                                        filterCf.d = id;
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)filterCf).a = Convert.ToInt32(priority);
                                        }
                                        this.ReadTextRule(filterCf, v);
                                        cf = filterCf;
                                    }
                                    else if (type == "endsWith")
                                    {
                                        TextRule filterCf = new TextRule();
                                        filterCf.r = ConditionalFormatType.EndsWith;
                                        filterCf.a = TextOperator.EndsWith;
                                        filterCf.d = id;
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)filterCf).a = Convert.ToInt32(priority);
                                        }
                                        this.ReadTextRule(filterCf, v);
                                        cf = filterCf;
                                    }
                                    else if (type == "expression")
                                    {
                                        ExpressionRule exprCf = new ExpressionRule();
                                        exprCf.r = ConditionalFormatType.Expression;
                                        exprCf.d = id;
                                        if (priority != null)
                                        {
                                            ((ConditionalFormatRule)exprCf).a = Convert.ToInt32(priority);
                                        }
                                        this.ReadExpressionRule(exprCf, v);
                                        cf = exprCf;
                                    }
                                    else if (type == "cellIs")
                                    {
                                        CellIsRule cellIsCf = new CellIsRule();
                                        cellIsCf.r = ConditionalFormatType.CellIs;
                                        cellIsCf.d = id;
                                        if (priority != null)
                                        {
                                            cellIsCf.a = Convert.ToInt32(priority);
                                        }
                                        this.ReadCellIsRule(cellIsCf, v);
                                        cf = cellIsCf;
                                    }
                                }
                                else if (v.c == "sqref")
                                {
                                    ReaderList vContent = v.e["c_"] as ReaderList;
                                    if (vContent != null)
                                    {
                                        foreach (object x in vContent)
                                        {
                                            string s = x as string;
                                            if (s != null)
                                            {
                                                // Each string replaces the previous one, so when
                                                // several strings are present, the last one is the
                                                // range the rule gets.
                                                tmpRange = CellRange2.e(s, ListSeparator.Space);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                // A rule with no sqref is dropped here. It is neither registered in
                // tempConditionalFormats nor remapped.
                if (cf != null)
                {
                    // The pivot flag is applied only to the rule that survives, after all its
                    // children have been read.
                    object a_ = tag.e["pivot"]; if (a_ != null) { cf.y = ExtValueReader.k(a_); }
                    if (tmpRange != null)
                    {
                        cf.bu = tmpRange;
                        // Dictionary.Add throws if two rules carry the same id, or if the id
                        // attribute is missing and the key is null.
                        this.tempConditionalFormats.Add(cf.d, cf);
                        // A value of -1 means the rule has no dxf, so there is nothing to remap
                        // for it.
                        if (cf.s != -1)
                        {
                            List<ConditionalFormatRule> cfs;
                            if (this.rulesByDxfId.TryGetValue(cf.s, out cfs))
                            {
                                cfs.Add(cf);
                            }
                            else
                            {
                                List<ConditionalFormatRule> lcf = new List<ConditionalFormatRule> { cf };
                                this.rulesByDxfId.Add(cf.s, lcf);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Groups rules by the dxf id they were read with. Only rules that have a range and whose s
        /// is not -1 are added, and aau repoints exactly these rules.
        /// </summary>
        private Dictionary<int, List<ConditionalFormatRule>> rulesByDxfId = new Dictionary<int, List<ConditionalFormatRule>>();

        /// <summary>
        /// Reads one dataBar element's attributes, colors and thresholds into the rule.
        /// </summary>
        private static void ReadDataBar(ReaderElement tag, DataBarRule cfx)
        {
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object v in content)
                    {
                        ReaderElement node = v as ReaderElement;
                        if (node != null && node.c == "dataBar")
                        {
                            foreach (ReaderProperty attr in node.e)
                            {
                                switch (attr.c)
                                {
                                    case "gradient":
                                        {
                                            // Any value other than the string "0" counts as true,
                                            // including a value that is not a string. For example,
                                            // "1" gives true and "0" gives false. The other flags
                                            // in this switch work the same way.
                                            cfx.au = (attr.d as string) != "0";
                                            break;
                                        }
                                    case "minLength":
                                        {
                                            // Convert.ToInt32 throws if the text is not numeric.
                                            cfx.av = Convert.ToInt32(attr.d);
                                            break;
                                        }
                                    case "maxLength":
                                        {
                                            cfx.aw = Convert.ToInt32(attr.d);
                                            break;
                                        }
                                    case "border":
                                        {
                                            cfx.ax = (attr.d as string) != "0";
                                            break;
                                        }
                                    case "direction":
                                        {
                                            // The match ignores case, and an unknown direction
                                            // throws.
                                            cfx.ay = (DataBarDirection)Enum.Parse(typeof(DataBarDirection), attr.d as string, true);
                                            break;
                                        }
                                    case "negativeBarBorderColorSameAsPositive":
                                        {
                                            cfx.ba = (attr.d as string) != "0";
                                            break;
                                        }
                                    case "negativeBarColorSameAsPositive":
                                        {
                                            cfx.az = (attr.d as string) != "0";
                                            break;
                                        }
                                    case "axisPosition":
                                        {
                                            cfx.bb = (CenterMode)Enum.Parse(typeof(CenterMode), attr.d as string, true);
                                            break;
                                        }
                                    // Child elements arrive as an attribute named c_ alongside the
                                    // real attributes.
                                    case "c_":
                                        {
                                            ReaderList vContent = attr.d as ReaderList;
                                            if (vContent != null)
                                            {
                                                foreach (object x in vContent)
                                                {
                                                    ReaderElement n = x as ReaderElement;
                                                    if (n != null)
                                                    {
                                                        if (n.c == "color")
                                                        {
                                                            cfx.ar = ExtValueReader.t(n);
                                                        }
                                                        else if (n.c == "cfvo")
                                                        {
                                                            ConditionalFormatValue o = new ConditionalFormatValue();
                                                            object co1;
                                                            if ((co1 = n.e["type"]) != null)
                                                            {
                                                                o.iqo = (ValueObjectType)Enum.Parse(typeof(ValueObjectType), co1 as string, true);
                                                            }
                                                            if ((co1 = n.e["val"]) != null)
                                                            {
                                                                o.b = ExtValueReader.l(o.iqo, co1);
                                                            }
                                                            // A value found in the nested c_ content overrides
                                                            // the val attribute read just above.
                                                            object con2 = n.e["c_"];
                                                            if (con2 != null && con2 is ReaderList && (con2 as ReaderList).Count > 0 &&
                                                                    (con2 as ReaderList)[0] != null && (con2 as ReaderList)[0] is ReaderElement)
                                                            {
                                                                object con3 = ((con2 as ReaderList)[0] as ReaderElement).e["c_"];

                                                                if (con3 != null && con3 is ReaderList && (con3 as ReaderList).Count > 0)
                                                                {
                                                                    o.b = ExtValueReader.l(o.iqo, (con3 as ReaderList)[0]);
                                                                }
                                                            }
                                                            // Thresholds are appended in file order.
                                                            cfx.iqp.Add(o);
                                                        }
                                                        else if (n.c == "borderColor")
                                                        {
                                                            cfx.bc = ExtValueReader.t(n);
                                                        }
                                                        else if (n.c == "negativeFillColor")
                                                        {
                                                            cfx.bf = ExtValueReader.t(n);
                                                        }
                                                        else if (n.c == "negativeBorderColor")
                                                        {
                                                            cfx.be = ExtValueReader.t(n);
                                                        }
                                                        else if (n.c == "axisColor")
                                                        {
                                                            cfx.bd = ExtValueReader.t(n);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    default:
                                        { break; }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the icon set name, the custom and showValue flags, the thresholds, and the
        /// per-position icons from the iconSet child.
        /// </summary>
        private static object ReadIconSet(ReaderElement tag, IconSetRule iconCf)
        {
            object t = null;
            object u = tag.e["c_"];
            if (u != null)
            {
                ReaderList content = u as ReaderList;
                if (content != null)
                {
                    foreach (object v in content)
                    {
                        ReaderElement node = v as ReaderElement;
                        if (node != null && node.c == "iconSet")
                        {
                            bool isUserDefined = false;
                            if ((t = node.e["iconSet"]) != null)
                            {
                                iconCf.b = IconSetParser.d(t as string);
                            }
                            if ((t = node.e["custom"]) != null)
                            {
                                isUserDefined = ExtValueReader.k(t);
                            }
                            if ((t = node.e["showValue"]) != null)
                            {
                                iconCf.@as = ExtValueReader.k(t);
                            }
                            ReaderList nodeContent = node.e["c_"] as ReaderList;
                            if (nodeContent != null)
                            {
                                List<ConditionalFormatValue> cfvoList = new List<ConditionalFormatValue>();
                                List<IconSetEntry> custList = new List<IconSetEntry>();
                                foreach (object x in nodeContent)
                                {
                                    ReaderElement n = x as ReaderElement;
                                    if (n != null)
                                    {
                                        if (n.c == "cfvo")
                                        {
                                            ConditionalFormatValue o = new ConditionalFormatValue();
                                            if ((t = n.e["type"]) != null)
                                            {
                                                o.iqo = (ValueObjectType)Enum.Parse(typeof(ValueObjectType), t as string, true);
                                            }
                                            if ((t = n.e["gte"]) != null)
                                            {
                                                // The value must be numeric. 0 gives false, any
                                                // other number gives true, and text that is not a
                                                // number throws.
                                                o.c = Convert.ToBoolean(Convert.ToInt32(t));
                                            }
                                            ReaderList sujContent = n.e["c_"] as ReaderList;
                                            if (sujContent != null)
                                            {
                                                foreach (object z in sujContent)
                                                {
                                                    ReaderElement aa = z as ReaderElement;
                                                    if (aa != null && aa.c == "f")
                                                    {
                                                        ReaderList bb = aa.e["c_"] as ReaderList;
                                                        if (bb != null)
                                                        {
                                                            foreach (object cc in bb)
                                                            {
                                                                string f = cc as string;
                                                                if (f != null)
                                                                {
                                                                    // When the f element holds several strings, the last
                                                                    // one is used.
                                                                    o.b = ExtValueReader.l(o.iqo, f);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            cfvoList.Add(o);
                                        }
                                        else if (n.c == "cfIcon")
                                        {
                                            IconSetEntry cust;
                                            // Starts from the default entry, so a missing iconSet
                                            // or iconId keeps its default.
                                            cust = default(IconSetEntry);
                                            if ((t = n.e["iconSet"]) != null)
                                            {
                                                cust.a = IconSetParser.d(t as string);
                                            }
                                            if ((t = n.e["iconId"]) != null)
                                            {
                                                cust.b = Convert.ToInt32(t);
                                            }
                                            // Icons are kept in file order, one entry per cfIcon,
                                            // and this order decides which position each icon
                                            // fills.
                                            custList.Add(cust);
                                        }
                                    }
                                }
                                // Both lists are replaced only when the iconSet element has
                                // children. An iconSet with no children leaves the earlier values
                                // unchanged.
                                iconCf.iqu = cfvoList;
                                iconCf.d = new IconCriteria(custList.ToArray());
                                // The flag is only ever set to true here, never cleared.
                                if (isUserDefined)
                                {
                                    iconCf.f = true;
                                }
                            }
                        }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Reads the text condition and the dxf id of a text rule. The operator and the type were
        /// already set by the caller.
        /// </summary>
        private void ReadTextRule(TextRule filterCf, ReaderElement tag)
        {
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object v in content)
                    {
                        ReaderElement i = v as ReaderElement;
                        if (i != null)
                        {
                            if (i.c == "f")
                            {
                                object c = i.e["c_"];
                                if (c != null)
                                {
                                    ReaderList vContent = c as ReaderList;
                                    if (vContent != null && vContent.Count > 0)
                                    {
                                        string expr = vContent[0] as string;
                                        // This is an ordinal, case-sensitive substring test. Any
                                        // formula containing SEARCH, LEFT or RIGHT anywhere is
                                        // skipped, and b keeps its previous value. For example,
                                        // NOT(ISERROR(SEARCH(...))) is skipped.
                                        if (!string.IsNullOrEmpty(expr) && expr.IndexOf("SEARCH", StringComparison.Ordinal) <= -1 &&
                                                expr.IndexOf("LEFT", StringComparison.Ordinal) <= -1 &&
                                                expr.IndexOf("RIGHT", StringComparison.Ordinal) <= -1)
                                        {
                                            filterCf.b = expr;
                                        }
                                    }
                                }
                            }
                            else if (i.c == "dxf")
                            {
                                if (i.e["v"] != null)
                                {
                                    // This dxf id is numbered as in the shared dxf list, and aau
                                    // maps it onto the book's table.
                                    filterCf.s = Convert.ToInt32(i.e["v"]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first text item of an f child is read. It is passed through ExtValueReader.m
        /// before being wrapped as a Custom formula value.
        /// </summary>
        private void ReadExpressionRule(ExpressionRule exprCf, ReaderElement tag)
        {
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object v in content)
                    {
                        ReaderElement i = v as ReaderElement;
                        if (i != null)
                        {
                            if (i.c == "f")
                            {
                                object c = i.e["c_"];
                                if (c != null)
                                {
                                    ReaderList vContent = c as ReaderList;
                                    if (vContent != null && vContent.Count > 0)
                                    {
                                        exprCf.a = new FormulaValue((object)ExtValueReader.m(vContent[0] as string), FormatContext.e, ValidationType.Custom);
                                    }
                                }
                            }
                            else if (i.c == "dxf")
                            {
                                if (i.e["v"] != null)
                                {
                                    exprCf.s = Convert.ToInt32(i.e["v"]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the operator, the stopIfTrue flag, the operand formulas and the dxf id of a cellIs
        /// rule.
        /// </summary>
        private void ReadCellIsRule(CellIsRule cellIsCf, ReaderElement tag)
        {
            if (tag.e["operator"] != null)
            {
                string c = tag.e["operator"] as string;
                // An empty or missing operator leaves aa unchanged. An unknown name throws.
                if (!string.IsNullOrEmpty(c))
                {
                    cellIsCf.aa = (CellOperator)Enum.Parse(typeof(CellOperator), c, true);
                }
            }
            if (tag.e["stopIfTrue"] != null)
            {
                cellIsCf.t = ExtValueReader.k(tag.e["stopIfTrue"]);
            }
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object v in content)
                    {
                        ReaderElement i = v as ReaderElement;
                        if (i != null)
                        {
                            if (i.c == "f")
                            {
                                object c = i.e["c_"];
                                if (c != null)
                                {
                                    ReaderList vContent = c as ReaderList;
                                    if (vContent != null && vContent.Count > 0)
                                    {
                                        // Each f child appends one operand in file order, so a
                                        // rule with two operands depends on the first f coming
                                        // first.
                                        cellIsCf.ab.Add(new FormulaValue((object)(vContent[0] as string), FormatContext.e, ValidationType.Custom));
                                    }
                                }
                            }
                            else if (i.c == "dxf")
                            {
                                if (i.e["v"] != null)
                                {
                                    cellIsCf.s = Convert.ToInt32(i.e["v"]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads each dataValidation into a DataValidation3, including its formula1 and formula2
        /// children and a lossless highlight style, then passes it through the formula check.
        /// </summary>
        private void ReadDataValidations(ReaderElement tag)
        {
            object a = tag.e["c_"];
            if (a != null)
            {
                ReaderList content = a as ReaderList;
                if (content != null)
                {
                    foreach (object ii in content)
                    {
                        ReaderElement v = ii as ReaderElement;
                        if (v != null)
                        {
                            if (v.c == "dataValidation")
                            {
                                DataValidation3 dvh = new DataValidation3();
                                // The flags are reset to false first, so a flag that is missing
                                // stays false. A flag that is present is true for any text other
                                // than "0".
                                dvh.p = false;
                                dvh.q = false;
                                dvh.r = false;
                                foreach (ReaderProperty i in v.e)
                                {
                                    if (i.c == "allowBlank")
                                    {
                                        dvh.p = i.g != "0";
                                    }
                                    else if (i.c == "showErrorMessage")
                                    {
                                        dvh.r = i.g != "0";
                                    }
                                    else if (i.c == "showInputMessage")
                                    {
                                        dvh.q = i.g != "0";
                                    }
                                    else if (i.c == "sqref")
                                    {
                                        dvh.y = i.g;
                                    }
                                    else if (i.c == "type")
                                    {
                                        // Enum.Parse ignores case and throws on a name it does not
                                        // know, and so do the other Enum.Parse calls in this
                                        // method.
                                        dvh.m = (ValidationType)Enum.Parse(typeof(ValidationType), i.g, true);
                                    }
                                    else if (i.c == "operator")
                                    {
                                        dvh.n = (ConditionalOperator)Enum.Parse(typeof(ConditionalOperator), i.g, true);
                                    }
                                    else if (i.c == "errorStyle")
                                    {
                                        dvh.t = (ValidationAlertLevel)Enum.Parse(typeof(ValidationAlertLevel), i.g, true);
                                    }
                                    else if (i.c == "imeMode")
                                    {
                                        dvh.o = (IMEModeType)Enum.Parse(typeof(IMEModeType), i.g, true);
                                    }
                                    else if (i.c == "showDropDown")
                                    {
                                        dvh.s = i.g != "0";
                                    }
                                    else if (i.c == "errorTitle")
                                    {
                                        dvh.u = i.g;
                                    }
                                    else if (i.c == "error")
                                    {
                                        dvh.v = i.g;
                                    }
                                    else if (i.c == "promptTitle")
                                    {
                                        dvh.w = i.g;
                                    }
                                    else if (i.c == "prompt")
                                    {
                                        dvh.x = PromptText.s(i.g);
                                    }
                                    else if (i.c == "c_")
                                    {
                                        ReaderList c = i.d as ReaderList;
                                        if (c != null)
                                        {
                                            foreach (object d in c)
                                            {
                                                ReaderElement e = d as ReaderElement;
                                                if (e != null)
                                                {
                                                    if (e.c == "formula2" || e.c == "formula1")
                                                    {
                                                        DataValidationFormulaPart formulaType = DataValidationFormulaPart.Formula1;
                                                        object f = null;
                                                        if (e.c == "formula2")
                                                        {
                                                            formulaType = DataValidationFormulaPart.Formula2;
                                                        }
                                                        foreach (ReaderProperty g in e.e)
                                                        {
                                                            if (g.c == "c_")
                                                            {
                                                                ReaderList k = g.d as ReaderList;
                                                                if (k != null)
                                                                {
                                                                    foreach (object l in k)
                                                                    {
                                                                        ReaderElement m = l as ReaderElement;
                                                                        if (m != null && m.c == "f")
                                                                        {
                                                                            foreach (ReaderProperty n in m.e)
                                                                            {
                                                                                if (n.c == "c_")
                                                                                {
                                                                                    ReaderList o = n.d as ReaderList;
                                                                                    if (o != null)
                                                                                    {
                                                                                        foreach (object p in o)
                                                                                        {
                                                                                            // Only the last text item of the f element is kept.
                                                                                            f = p;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (f is string)
                                                        {
                                                            string strF = f as string;
                                                            strF = FormulaDecoder.ac(strF);
                                                            // The quoted literal is handled according to the
                                                            // validation type. Custom keeps it as a formula by
                                                            // adding "=", so "abc" in quotes becomes ="abc".
                                                            // Other types drop the outer quotes, so "a,b" in
                                                            // quotes becomes a,b. A lone quote character, of
                                                            // length 1, is passed on unchanged.
                                                            if (strF.StartsWith("\"", StringComparison.Ordinal))
                                                            {
                                                                // dvh.m reflects only a type attribute that was seen
                                                                // earlier in this loop. If c_ comes before type, the
                                                                // check below sees the default type.
                                                                if (dvh.m == ValidationType.Custom)
                                                                {
                                                                    strF = "=" + strF;
                                                                }
                                                                else if (strF.Length > 1 && strF.EndsWith("\"", StringComparison.Ordinal))
                                                                {
                                                                    strF = strF.Substring(1, strF.Length - 2);
                                                                }
                                                                dvh.f(formulaType, strF);
                                                            }
                                                            else
                                                            {
                                                                object nf = DataValidationsReader.ParseFormulaValue(dvh, strF);
                                                                dvh.f(formulaType, nf);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A value that is not a string, including null, is
                                                            // stored as it is, without any quote handling.
                                                            dvh.f(formulaType, f);
                                                        }
                                                    }
                                                    else if (e.c == "sqref" && string.IsNullOrEmpty(dvh.y))
                                                    {
                                                        foreach (ReaderProperty g in e.e)
                                                        {
                                                            if (g.c == "c_")
                                                            {
                                                                ReaderList h = g.d as ReaderList;
                                                                if (h != null)
                                                                {
                                                                    foreach (object fd in h)
                                                                    {
                                                                        dvh.y = fd as string;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (i.c == "lossless")
                                    {
                                        ReaderElement q = i.d as ReaderElement;
                                        if (q != null)
                                        {
                                            foreach (ReaderProperty r in q.e)
                                            {
                                                if (r.c == "highlightStyle")
                                                {
                                                    dvh.z = DataValidationsReader.ParseHighlightStyle(r.g);
                                                }
                                            }
                                        }
                                    }
                                }

                                // A validation is added only if the check accepts it. When an
                                // invalid formula is caught, a warning is logged with the sheet
                                // name, the range and the handling mode, and the exception is
                                // attached.
                                if (ConditionalFormatValidator.g(worksheet, dvh, this.a.bs.InvalidFormulaHandling, (e, h) =>
                                {
                                    logger.LogWarning(e,
                                        "Catch InvalidFormulaException in data validation formula: sheet[{SheetName}], range[{Range}], handling[{InvalidFormulaHandling}]",
                                        worksheet.Name, dvh.y, h);
                                }))
                                {
                                    this.dataValidations.Formulas.Add(dvh);
                                }
                            }
                        }
                    }
                }
            }
        }

        static private readonly Microsoft.Extensions.Logging.ILogger logger = LoggerFactory.a<ExtLstReader>();

        /// <summary>
        /// Runs after the rules are read, because it reads the dxf ids that
        /// ReadConditionalFormatting collected in rulesByDxfId; rules read later are not repointed.
        /// The shared dxf text is loaded into a throwaway workbook, and each dxf a rule refers to
        /// is copied into this book's table. Every rule that used it is then given the new
        /// position.
        /// </summary>
        public override void aau(JsonReader writer)
        {
            // Every occurrence of "sharedDxfs" in the text is renamed to "dxfs" before it is
            // loaded as XML. Because this is a plain substring replace, it also changes that word
            // wherever else it appears in the text.
            string strDxf = writer.aan().ToString().Replace("sharedDxfs", "dxfs");
            DxfXmlWriter x1 = new DxfXmlWriter(new Workbook2(new XmlOptions(), null));
            XmlStreamLoader reader = new XmlStreamLoader(x1);
            using (MemoryStream memstreamDxf = new MemoryStream(Encoding.UTF8.GetBytes(strDxf)))
            {
                reader.aaa(memstreamDxf);
            }
            DxfTable dxfs = worksheet.Book.kr.sy;

            // Each key is a dxf id as numbered in the shared list, and each one gets exactly one
            // new entry. Rules that share an id therefore share that entry. For example, ids 3 and
            // 7 appended to a table of 10 become 10 and 11.
            foreach (KeyValuePair<int, List<ConditionalFormatRule>> le in rulesByDxfId)
            {
                CellStyle style = x1.bb.kr.sy.apy(le.Key);
                dxfs.aph(style); // always add
                // The index is read right after the append, so these two steps must stay next to
                // each other. Adding anything to the table between them would point the rules at
                // the wrong style.
                int index = dxfs.ve - 1;
                foreach (ConditionalFormatRule cf in le.Value)
                {
                    // After this loop the rule's s refers to the book's table, not to the shared
                    // list it was read from.
                    cf.s = index;
                }
            }
        }
    }

    internal class DefinedNamesReader : SheetPartBase
    {
        public DefinedNamesReader()
        {
            this.b = "definedNames";
        }

        /// <summary>
        /// Records the starting depth so that the loop ends only at the array closing at that same
        /// depth. Arrays nested inside a name's value do not stop it early.
        /// </summary>
        public override void aaa(JsonReader a)
        {
            a.nv = true;
            int c = a.aah();
            while (a.aai())
            {
                if (a.aaq() == JsonTokenType.EndArray && c == a.aah())
                {
                    break;
                }
                else if (a.aaq() == JsonTokenType.StartObject)
                {
                    // ReadDefinedName reads through to the end of its object, so objects nested
                    // inside a name never reach this loop.
                    this.ReadDefinedName(a);
                }
            }
        }

        /// <summary>
        /// Reads one name object and files it under the sheet id it belongs to. Property names not
        /// listed here are skipped.
        /// </summary>
        private void ReadDefinedName(JsonReader a)
        {
            int nestedLevel = a.aah();
            // A name without localSheetId is filed under -1.
            int id = -1;

            DefinedName dn = new DefinedName();

            while (a.aai())
            {
                // The depth check keeps the EndObject of a nested value from ending the name
                // early.
                if (a.aaq() == JsonTokenType.EndObject && nestedLevel == a.aah())
                {
                    break;
                }
                else if (a.aaq() == JsonTokenType.PropertyName)
                {
                    switch (a.aao() as string)
                    {
                        case "name":
                            dn.l = a.aam();
                            break;
                        case "localSheetId":
                            id = a.aak();
                            break;
                        case "hidden":
                            dn.o = a.aaj();
                            break;
                        case "comment":
                            dn.n = a.aam();
                            break;
                        case "isReadOnly":
                            dn.t = a.aaj();
                            break;
                        case "c_":
                            {
                                dn.m = ExtValueReader.b(a);
                                break;
                            }
                    }
                }
            }
            // Names are appended with no check for duplicates, so the same name read twice is kept
            // twice.
            List<DefinedName> items;
            if (!base.a.bl.TryGetValue(id, out items))
            {
                items = new List<DefinedName>();
                base.a.bl.Add(id, items);
            }
            items.Add(dn);
        }
    }
}
