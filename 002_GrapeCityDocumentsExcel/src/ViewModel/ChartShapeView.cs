// The chart item of the view model (ViewModel.ChartShape), which PdfExporter.DrawChart
// and SheetLayoutRenderer.DrawChart make and ViewModelRenderer.DrawChart hands the charting engine.
using System.Collections.Generic;
using GrapeCity.DataVisualization.Chart;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A chart on a page: its box (Box), the engine's options built from the chart (fy, ChartOptions),
    /// the chart model they were built from (fz, ChartModel; the renderer reads its type, series and
    /// legend), and the plugins registered with the engine while it draws the chart: the text
    /// styles of the chart's texts (TextStylesPlugin), the options the builder added beside the chart's own (ExtraOptionsPlugin),
    /// the rules that restyle points (RuleActionsPlugin), and the sheet the chart's numbers are formatted for (SheetPlugin).
    /// </summary>
    internal class ChartShape : RichTextNode
    {
        public IDvOption fy;

        public Chart2 fz;

        public IPlugin RuleActionsPlugin;

        public IPlugin SheetPlugin;

        public IPlugin ExtraOptionsPlugin;

        public IPlugin TextStylesPlugin;

        public ChartShape(RectD bounds, WorksheetImpl sheet, List<ITextStyleOption> textStyles, List<IOption> extraOptions, List<IRuleActionPropertyOption> ruleActions)
        {
            this.Box = bounds;
            this.Sheet = sheet;
            this.TextStylesPlugin = new ChartTextStylesPlugin(textStyles);
            this.ExtraOptionsPlugin = new ChartExtraOptionsPlugin(extraOptions);
            this.RuleActionsPlugin = new ChartRuleActionsPlugin(ruleActions);
            this.SheetPlugin = new ChartSheetPlugin(sheet);
        }

        /// <summary>The sheet the chart stands on.</summary>
        public WorksheetImpl Sheet { get; }

        public IDvOption ChartOptions
        {
            get { return this.fy; }
            set { this.fy = value; }
        }

        public Chart2 ChartModel
        {
            get { return this.fz; }
            set { this.fz = value; }
        }
    }

    /// <summary>The text styles of a chart's titles, labels and legend, handed to the engine by name.</summary>
    internal sealed class ChartTextStylesPlugin : IPlugin
    {
        public ChartTextStylesPlugin(List<ITextStyleOption> styles)
        {
            this.Styles = styles ?? new List<ITextStyleOption>();
        }

        public string name => "ExcelTextStylesPlugin";

        public List<ITextStyleOption> Styles { get; }
    }

    /// <summary>The options the chart builder made beside the chart's own (extra plots, overlays).</summary>
    internal sealed class ChartExtraOptionsPlugin : IPlugin
    {
        public ChartExtraOptionsPlugin(List<IOption> options)
        {
            this.Options = options ?? new List<IOption>();
        }

        public string name => "ExcelExtraOptionsPlugin";

        public List<IOption> Options { get; }
    }

    /// <summary>The rules that restyle a chart's points (the builder's rule actions).</summary>
    internal sealed class ChartRuleActionsPlugin : IPlugin
    {
        public ChartRuleActionsPlugin(List<IRuleActionPropertyOption> actions)
        {
            this.Actions = actions ?? new List<IRuleActionPropertyOption>();
        }

        public string name => "ExcelRuleActionsPlugin";

        public List<IRuleActionPropertyOption> Actions { get; }
    }

    /// <summary>The sheet a chart stands on: the culture and number formats its values are written in.</summary>
    internal sealed class ChartSheetPlugin : IPlugin
    {
        public ChartSheetPlugin(WorksheetImpl sheet)
        {
            this.Sheet = sheet;
        }

        public string name => "ExcelSheetPlugin";

        public WorksheetImpl Sheet { get; }
    }
}
