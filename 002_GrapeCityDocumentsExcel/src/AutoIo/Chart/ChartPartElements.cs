// The elements of a chart part (xl/charts/chartN.xml) as ChartStylePart builds them from the chart
// model for the automatic XML writer (AutoIoSettings, its Chart entry): one class per element of the
// chart part's schema, each field one attribute or child in schema order, named by the letters the
// writer's schema names them. Values are texts (booleans "1"/"0", numbers in invariant form), child
// elements or lists of them. The shape and text properties (spPr, txPr, rich text) are the drawing
// part's elements that DrawingXmlPart makes from the chart model's shape and text properties, so
// those fields take them as they come.
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Drawing;

namespace GrapeCity.Documents.Excel.AutoIo.Chart
{
    /// <summary>
    /// The chart part as the writer takes it: the chart space (d), the chart's style (e, the
    /// style part's animation settings) and the relationships of its colour style part (f).
    /// </summary>
    internal class ChartModel
    {
        public ehy d;
        public AnimationModel e;
        public dxh f;
    }

    /// <summary>
    /// A list element whose items are made one by one from the chart model's items; b fills it
    /// and returns it.
    /// </summary>
    internal class ChartElementList<TItem> : List<TItem>
    {
        public ChartElementList<TItem> b<T>(IEnumerable<T> items, Func<T, TItem> convert)
        {
            if (items != null)
            {
                foreach (T item in items)
                {
                    this.Add(convert(item));
                }
            }
            return this;
        }
    }

    /// <summary>The string points of a string cache (ChartStylePart.CreateStringCache).</summary>
    internal class eik : ChartElementList<eij>
    {
    }

    /// <summary>The error bars of a series (ChartStylePart's series builders).</summary>
    internal class elo : ChartElementList<eln>
    {
    }

    /// <summary>Made by ChartStylePart.CreateChartSpace.</summary>
    internal class ehy
    {
        public ehz n;
        public ehz o;
        public ehz p;
        public eia q;
        public eib r;
        public eic s;
        public eid t;
        public object u;
        public object v;
        public eqq w;
        public eqr x;
        public eqv y;
        public eir z;
    }

    /// <summary>Made by ChartStylePart.CreateRoundedCorners.</summary>
    internal class ehz
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateStyle.</summary>
    internal class eia
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateColorMapOverride.</summary>
    internal class eib
    {
        public string m;
        public string n;
        public string o;
        public string p;
        public string q;
        public string r;
        public string s;
        public string t;
        public string u;
        public string v;
        public string w;
        public string x;
    }

    /// <summary>Made by ChartStylePart.CreateProtection.</summary>
    internal class eic
    {
        public ehz f;
        public ehz g;
        public ehz h;
        public ehz i;
        public ehz j;
    }

    /// <summary>Made by ChartStylePart.CreateChart.</summary>
    internal class eid
    {
        public eie m;
        public ehz n;
        public ejl o;
        public ejr p;
        public ejr q;
        public ejr r;
        public elj s;
        public eqn t;
        public ehz u;
        public eqp v;
        public ehz w;
        public eir x;
    }

    /// <summary>Made by ChartStylePart.CreateTitle.</summary>
    internal class eie
    {
        public eih g;
        public eiy h;
        public ehz i;
        public object j;
        public object k;
        public eir l;
    }

    /// <summary>Made by ChartStylePart.CreateText.</summary>
    internal class eih
    {
        public eii c;
        public object d;
    }

    /// <summary>Made by ChartStylePart.CreateStringReference.</summary>
    internal class eii
    {
        public dvw d;
        public eil e;
        public eir f;
    }

    /// <summary>Made by ChartStylePart.CreateStringPoint.</summary>
    internal class eij
    {
        public string c;
        public dvw d;
    }

    /// <summary>Made by ChartStylePart.CreateStringCache.</summary>
    internal class eil
    {
        public eim d;
        public eik e;
        public eir f;
    }

    /// <summary>Made by ChartStylePart.CreateAxisId.</summary>
    internal class eim
    {
        public string b;
    }

    internal class eiq
    {
        public dww b;
    }

    internal class eio
    {
        public eip b;
    }

    internal class eip
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateExtension.</summary>
    internal class ein
    {
        public string e;
        public eiq f;
        public eio h;
        public ehz g;
    }

    /// <summary>Made by ChartStylePart.CreateExtensionList.</summary>
    internal class eir
    {
        public eis b;
    }

    internal class eis
    {
        public List<ein> acx;
    }

    /// <summary>Made by ChartStylePart.CreateLayout.</summary>
    internal class eiy
    {
        public eiz c;
        public eir d;
    }

    /// <summary>Made by ChartStylePart.CreateManualLayout.</summary>
    internal class eiz
    {
        public eja k;
        public ejb l;
        public ejb m;
        public ejb n;
        public ejb o;
        public ejc p;
        public ejc q;
        public ejc r;
        public ejc s;
        public eir t;
    }

    /// <summary>Made by ChartStylePart.CreateLayoutTarget.</summary>
    internal class eja
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLayoutMode.</summary>
    internal class ejb
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDoubleValue.</summary>
    internal class ejc
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateView3D.</summary>
    internal class ejl
    {
        public ejm h;
        public ejn i;
        public ejo j;
        public ejp k;
        public ehz l;
        public ejq m;
        public eir n;
    }

    /// <summary>Made by ChartStylePart.CreateRotationX.</summary>
    internal class ejm
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateHeightPercent.</summary>
    internal class ejn
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateRotationY.</summary>
    internal class ejo
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDepthPercent.</summary>
    internal class ejp
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePerspective.</summary>
    internal class ejq
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSurface.</summary>
    internal class ejr
    {
        public ejs d;
        public object e;
        public eir f;
    }

    /// <summary>Made by ChartStylePart.CreateThickness.</summary>
    internal class ejs
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateValueAxis.</summary>
    internal class ekp
    {
        public epx e;
        public epy f;
        public epy g;
        public eqc h;
        public eir i;
        public eim j;
        public epq k;
        public ehz l;
        public ept m;
        public emm n;
        public emm o;
        public eie p;
        public emj q;
        public epu r;
        public epu s;
        public epv t;
        public object u;
        public object v;
        public eim w;
        public epw x;
        public ejc y;
    }

    /// <summary>Made by ChartStylePart.CreateCategoryAxis.</summary>
    internal class eks
    {
        public ehz e;
        public eqf f;
        public eqg g;
        public eqh h;
        public eqh i;
        public ehz j;
        public eir k;
        public eim l;
        public epq m;
        public ehz n;
        public ept o;
        public emm p;
        public emm q;
        public eie r;
        public emj s;
        public epu t;
        public epu u;
        public epv v;
        public object w;
        public object x;
        public eim y;
        public epw z;
        public ejc aa;
    }

    /// <summary>Made by ChartStylePart.CreateDateAxis.</summary>
    internal class ekv
    {
        public ehz e;
        public eqg f;
        public eqi g;
        public epy h;
        public eqi i;
        public epy j;
        public eqi k;
        public eir l;
        public eim m;
        public epq n;
        public ehz o;
        public ept p;
        public emm q;
        public emm r;
        public eie s;
        public emj t;
        public epu u;
        public epu v;
        public epv w;
        public object x;
        public object y;
        public eim z;
        public epw aa;
        public ejc ab;
    }

    /// <summary>Made by ChartStylePart.CreateSeriesAxis.</summary>
    internal class eky
    {
        public eqh e;
        public eqh f;
        public eir g;
        public eim h;
        public epq i;
        public ehz j;
        public ept k;
        public emm l;
        public emm m;
        public eie n;
        public emj o;
        public epu p;
        public epu q;
        public epv r;
        public object s;
        public object t;
        public eim u;
        public epw v;
        public ejc w;
    }

    /// <summary>Made by ChartStylePart.CreatePlotArea.</summary>
    internal class elj
    {
        public string ba;
        public IReadOnlyList<erf> bb;
    }

    internal class erf
    {
        public eiy x;
        public object @as;
        public eir at;
        public elt y;
        public enh z;
        public eoq ai;
        public eow aj;
        public enn aa;
        public enr ab;
        public ens ac;
        public env ad;
        public enz ae;
        public eof af;
        public eoy ak;
        public eok ah;
        public eoi ag;
        public epg al;
        public epj am;
        public epm an;
        public eks ao;
        public ekv aq;
        public eky ar;
        public ekp ap;
    }

    /// <summary>Made by ChartStylePart.CreateDataPoint.</summary>
    internal class ell
    {
        public eim h;
        public ehz i;
        public ely j;
        public ehz k;
        public eim l;
        public object m;
        public eir n;
    }

    /// <summary>Made by ChartStylePart.CreateTrendline.</summary>
    internal class elm
    {
        public dvw m;
        public object n;
        public emn o;
        public emo p;
        public emp q;
        public ejc r;
        public ejc s;
        public ejc t;
        public ehz u;
        public ehz v;
        public emq w;
        public eir x;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBars.</summary>
    internal class eln
    {
        public emr j;
        public ems k;
        public emt l;
        public ehz m;
        public emw n;
        public emw o;
        public ejc p;
        public object q;
        public eir r;
    }

    /// <summary>Made by ChartStylePart.CreateAreaSeries.</summary>
    internal class elr
    {
        public List<ell> c;
        public emh d;
        public List<elm> e;
        public elo f;
        public enc g;
        public emw h;
        public eir i;
        public eim j;
        public eim k;
        public elx l;
        public object m;
    }

    /// <summary>Made by ChartStylePart.CreateAreaChart.</summary>
    internal class elt
    {
        public List<eim> c;
        public eir d;
        public elu e;
        public ehz f;
        public List<elr> g;
        public emh h;
        public emm i;
    }

    /// <summary>Made by ChartStylePart.CreateGrouping.</summary>
    internal class elu
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateReferenceData.</summary>
    internal class elx
    {
        public eii c;
        public dvw d;
    }

    /// <summary>Made by ChartStylePart.CreateMarker.</summary>
    internal class ely
    {
        public elz e;
        public ema f;
        public object g;
        public eir h;
    }

    /// <summary>Made by ChartStylePart.CreateMarkerStyle.</summary>
    internal class elz
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateMarkerSize.</summary>
    internal class ema
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabel.</summary>
    internal class eme
    {
        public eim e;
        public eir f;
        public ehz g;
        public eiy h;
        public eih i;
        public emj j;
        public object k;
        public object l;
        public emk m;
        public ehz n;
        public ehz o;
        public ehz p;
        public ehz q;
        public ehz r;
        public ehz s;
        public dvw t;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabels.</summary>
    internal class emh
    {
        public List<eme> e;
        public eir f;
        public ehz g;
        public ehz h;
        public emm i;
        public emj j;
        public object k;
        public object l;
        public emk m;
        public ehz n;
        public ehz o;
        public ehz p;
        public ehz q;
        public ehz r;
        public ehz s;
        public dvw t;
    }

    /// <summary>Made by ChartStylePart.CreateNumberFormat.</summary>
    internal class emj
    {
        public string c;
        public string d;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabelPosition.</summary>
    internal class emk
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateChartLines.</summary>
    internal class emm
    {
        public object b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineType.</summary>
    internal class emn
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineOrder.</summary>
    internal class emo
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlinePeriod.</summary>
    internal class emp
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineLabel.</summary>
    internal class emq
    {
        public eiy g;
        public eih h;
        public emj i;
        public object j;
        public object k;
        public eir l;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBarDirection.</summary>
    internal class emr
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBarType.</summary>
    internal class ems
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateErrorValueType.</summary>
    internal class emt
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateNumberDataSource.</summary>
    internal class emw
    {
        public emx c;
        public emz d;
    }

    /// <summary>Made by ChartStylePart.CreateNumberReference.</summary>
    internal class emx
    {
        public dvw d;
        public emz e;
        public eir f;
    }

    /// <summary>Made by ChartStylePart.CreateNumberPoint.</summary>
    internal class emy
    {
        public string d;
        public dvw e;
        public dvw f;
    }

    /// <summary>Made by ChartStylePart.CreateNumberData.</summary>
    internal class emz
    {
        public dvw e;
        public eim f;
        public List<emy> g;
        public eir h;
    }

    /// <summary>Made by ChartStylePart.CreateAxisDataSource.</summary>
    internal class enc
    {
        public end f;
        public emx g;
        public emz h;
        public eii i;
        public eil j;
    }

    /// <summary>Made by ChartStylePart.CreateMultiLevelStringReference.</summary>
    internal class end
    {
        public dvw d;
        public enf e;
        public eir f;
    }

    /// <summary>Made by ChartStylePart.CreateMultiLevelStringCache.</summary>
    internal class enf
    {
        public eim d;
        public List<ene> e;
        public eir f;
    }

    internal class ene
    {
        public List<eij> b;
    }

    /// <summary>Made by ChartStylePart.CreateArea3DChart.</summary>
    internal class enh
    {
        public eni c;
        public List<eim> d;
        public eir e;
        public elu f;
        public ehz g;
        public List<elr> h;
        public emh i;
        public emm j;
    }

    /// <summary>Made by ChartStylePart.CreateGapAmount.</summary>
    internal class eni
    {
        public string b;
    }

    /// <summary>
    /// The elements a line series (c:ser of c:lineChart) and a scatter series (c:ser of
    /// c:scatterChart) share, as ChartStylePart fills them: c marker, d data points, e data
    /// labels, f trendlines, g error bars, h/i the two data sources (cat/val, xVal/yVal),
    /// j smooth, k extension list, l idx, m order, n tx, o spPr.
    /// </summary>
    internal abstract class MarkerSeriesElement
    {
        public ely c;
        public List<ell> d;
        public emh e;
        public List<elm> f;
        public elo g;
        public enc h;
        public emw i;
        public ehz j;
        public eir k;
        public eim l;
        public eim m;
        public elx n;
        public object o;
    }

    /// <summary>Made by ChartStylePart.CreateLineSeries.</summary>
    internal class enl : MarkerSeriesElement
    {
    }

    /// <summary>Made by ChartStylePart.CreateLineChart.</summary>
    internal class enn
    {
        public emm c;
        public eno d;
        public ehz e;
        public ehz f;
        public List<eim> g;
        public eir h;
        public elu i;
        public ehz j;
        public List<enl> k;
        public emh l;
        public emm m;
    }

    /// <summary>Made by ChartStylePart.CreateUpDownBars.</summary>
    internal class eno
    {
        public eni e;
        public enp f;
        public enp g;
        public eir h;
    }

    /// <summary>Made by ChartStylePart.CreateUpDownBar.</summary>
    internal class enp
    {
        public object b;
    }

    /// <summary>Made by ChartStylePart.CreateLine3DChart.</summary>
    internal class enr
    {
        public eni c;
        public List<eim> d;
        public eir e;
        public elu f;
        public ehz g;
        public List<enl> h;
        public emh i;
        public emm j;
    }

    /// <summary>Made by ChartStylePart.CreateStockChart.</summary>
    internal class ens
    {
        public List<enl> h;
        public emh i;
        public emm j;
        public emm k;
        public eno l;
        public List<eim> m;
        public eir n;
    }

    /// <summary>Made by ChartStylePart.CreateRadarSeries.</summary>
    internal class enu
    {
        public ely c;
        public List<ell> d;
        public emh e;
        public enc f;
        public emw g;
        public eir h;
        public eim i;
        public eim j;
        public elx k;
        public object l;
    }

    /// <summary>Made by ChartStylePart.CreateRadarChart.</summary>
    internal class env
    {
        public enw g;
        public ehz h;
        public List<enu> i;
        public emh j;
        public List<eim> k;
        public eir l;
    }

    /// <summary>Made by ChartStylePart.CreateRadarStyle.</summary>
    internal class enw
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateScatterSeries.</summary>
    internal class eny : MarkerSeriesElement
    {
    }

    /// <summary>Made by ChartStylePart.CreateScatterChart.</summary>
    internal class enz
    {
        public eoa g;
        public ehz h;
        public List<eny> i;
        public emh j;
        public List<eim> k;
        public eir l;
    }

    /// <summary>Made by ChartStylePart.CreateScatterStyle.</summary>
    internal class eoa
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePieSeries.</summary>
    internal class eod
    {
        public eim c;
        public List<ell> d;
        public emh e;
        public enc f;
        public emw g;
        public eir h;
        public eim i;
        public eim j;
        public elx k;
        public object l;
    }

    /// <summary>Made by ChartStylePart.CreatePieChart.</summary>
    internal class eof
    {
        public eog c;
        public eir d;
        public ehz e;
        public List<eod> f;
        public emh g;
    }

    /// <summary>Made by ChartStylePart.CreateFirstSliceAngle.</summary>
    internal class eog
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePie3DChart.</summary>
    internal class eoi
    {
        public eir c;
        public ehz d;
        public List<eod> e;
        public emh f;
    }

    /// <summary>Made by ChartStylePart.CreateDoughnutChart.</summary>
    internal class eok
    {
        public eog c;
        public eol d;
        public eir e;
        public ehz f;
        public List<eod> g;
        public emh h;
    }

    /// <summary>Made by ChartStylePart.CreateHoleSize.</summary>
    internal class eol
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBarSeries.</summary>
    internal class eoo
    {
        public ehz c;
        public List<ell> d;
        public emh e;
        public List<elm> f;
        public enc h;
        public emw i;
        public eot j;
        public eir k;
        public eim l;
        public eim m;
        public elx n;
        public object o;
        public elo g;
    }

    /// <summary>Made by ChartStylePart.CreateBarChart.</summary>
    internal class eoq
    {
        public eni c;
        public eou d;
        public List<emm> e;
        public List<eim> f;
        public eir g;
        public eor h;
        public eos i;
        public ehz j;
        public List<eoo> k;
        public emh l;
    }

    /// <summary>Made by ChartStylePart.CreateBarDirection.</summary>
    internal class eor
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBarGrouping.</summary>
    internal class eos
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateShape.</summary>
    internal class eot
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateOverlap.</summary>
    internal class eou
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBar3DChart.</summary>
    internal class eow
    {
        public eni c;
        public eni d;
        public eot e;
        public List<eim> f;
        public eir g;
        public eor h;
        public eos i;
        public ehz j;
        public List<eoo> k;
        public emh l;
    }

    /// <summary>Made by ChartStylePart.CreateOfPieChart.</summary>
    internal class eoy
    {
        public eoz c;
        public eni d;
        public epa e;
        public ejc f;
        public epb g;
        public epc h;
        public List<emm> i;
        public eir j;
        public ehz k;
        public List<eod> l;
        public emh m;
    }

    /// <summary>Made by ChartStylePart.CreateOfPieType.</summary>
    internal class eoz
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSplitType.</summary>
    internal class epa
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCustomSplit.</summary>
    internal class epb
    {
        public List<eim> b;
    }

    /// <summary>Made by ChartStylePart.CreateSecondPieSize.</summary>
    internal class epc
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSurfaceSeries.</summary>
    internal class epe
    {
        public enc c;
        public emw d;
        public eir e;
        public eim f;
        public eim g;
        public elx h;
        public object i;
    }

    /// <summary>Made by ChartStylePart.CreateSurfaceChart.</summary>
    internal class epg
    {
        public List<eim> c;
        public eir d;
        public ehz e;
        public List<epe> f;
        public epi g;
    }

    /// <summary>Made by ChartStylePart.CreateBandFormat.</summary>
    internal class eph
    {
        public eim c;
        public object d;
    }

    /// <summary>Made by ChartStylePart.CreateBandFormats.</summary>
    internal class epi
    {
        public List<eph> b;
    }

    /// <summary>Made by ChartStylePart.CreateSurface3DChart.</summary>
    internal class epj
    {
        public List<eim> c;
        public eir d;
        public ehz e;
        public List<epe> f;
        public epi g;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleSeries.</summary>
    internal class epl
    {
        public ehz c;
        public List<ell> d;
        public emh e;
        public List<elm> f;
        public elo g;
        public enc h;
        public emw i;
        public emw j;
        public ehz k;
        public eir l;
        public eim m;
        public eim n;
        public elx o;
        public object p;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleChart.</summary>
    internal class epm
    {
        public ehz j;
        public List<epl> k;
        public emh l;
        public ehz m;
        public epn n;
        public ehz o;
        public epo p;
        public List<eim> q;
        public eir r;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleScale.</summary>
    internal class epn
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSizeRepresents.</summary>
    internal class epo
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateScaling.</summary>
    internal class epq
    {
        public epr f;
        public eps g;
        public ejc h;
        public ejc i;
        public eir j;
    }

    /// <summary>Made by ChartStylePart.CreateLogBase.</summary>
    internal class epr
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateOrientation.</summary>
    internal class eps
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateAxisPosition.</summary>
    internal class ept
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTickMark.</summary>
    internal class epu
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTickLabelPosition.</summary>
    internal class epv
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCrosses.</summary>
    internal class epw
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCrossBetween.</summary>
    internal class epx
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateAxisUnit.</summary>
    internal class epy
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayUnits.</summary>
    internal class eqc
    {
        public eqe d;
        public eir e;
        public ejc f;
        public eqd g;
    }

    /// <summary>Made by ChartStylePart.CreateBuiltInUnit.</summary>
    internal class eqd
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayUnitsLabel.</summary>
    internal class eqe
    {
        public eiy e;
        public eih f;
        public object g;
        public object h;
    }

    /// <summary>Made by ChartStylePart.CreateLabelAlignment.</summary>
    internal class eqf
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLabelOffset.</summary>
    internal class eqg
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSkip.</summary>
    internal class eqh
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTimeUnit.</summary>
    internal class eqi
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLegendEntry.</summary>
    internal class eqm
    {
        public eim d;
        public eir e;
        public ehz f;
        public object g;
    }

    /// <summary>Made by ChartStylePart.CreateLegend.</summary>
    internal class eqn
    {
        public eqo h;
        public List<eqm> i;
        public eiy j;
        public ehz k;
        public object l;
        public object m;
        public eir n;
    }

    /// <summary>Made by ChartStylePart.CreateLegendPosition.</summary>
    internal class eqo
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayBlanksAs.</summary>
    internal class eqp
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateExternalData.</summary>
    internal class eqq
    {
        public string c;
        public ehz d;
    }

    /// <summary>Made by ChartStylePart.CreatePrintSettings.</summary>
    internal class eqr
    {
        public eqs d;
        public eqt e;
        public equ f;
    }

    /// <summary>Made by ChartStylePart.CreateHeaderFooter.</summary>
    internal class eqs
    {
        public string j;
        public string k;
        public string l;
        public dvw m;
        public dvw n;
        public dvw o;
        public dvw p;
        public dvw q;
        public dvw r;
    }

    /// <summary>Made by ChartStylePart.CreatePageMargins.</summary>
    internal class eqt
    {
        public BoxSizeInfo g;
        public BoxSizeInfo h;
        public BoxSizeInfo i;
        public BoxSizeInfo j;
        public BoxSizeInfo k;
        public BoxSizeInfo l;
    }

    /// <summary>Made by ChartStylePart.CreatePageSetup.</summary>
    internal class equ
    {
        public string l;
        public string o;
        public string p;
        public string q;
        public string r;
        public string s;
        public string t;
        public string u;
        public string v;
    }

    /// <summary>Made by ChartStylePart.CreateUserShapes.</summary>
    internal class eqv
    {
        public string b;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Drawing
{
    /// <summary>The relationships of a part (Relationships: its name, namespace and entries), made by
    /// ChartStylePart.CreateColorStyleRelationships.</summary>
    internal class dxh
    {
        public string d;
        public string e;
        public dxg[] f;
    }

    /// <summary>A relationship (Relationship: its element name, id, type and target).</summary>
    internal class dxg
    {
        public string f;
        public string g;
        public string h;
        public string i;
    }

    /// <summary>An element holding one text (a formula, a value, a header or footer).</summary>
    internal class dvw
    {
        public dvw()
        {
        }

        public dvw(string value)
        {
            this.b = value;
        }

        public string b;
    }

    /// <summary>A flag element holding "1" or "0".</summary>
    internal class dww
    {
        public string b;
    }
}
