/*
 * Wraps a color-scale conditional format rule and exposes its stops as a ColorScaleCriteria
 * collection of two or three criteria. The criteria read the rule that is current when they are
 * built. For that reason FromJson rebuilds the collection from the new rule's color count after it
 * puts the parsed rule into the rules list at the old rule's index.
 */
using System;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal class ColorScaleCondition : FormatConditionBase, IColorScale
  {
    private ColorScaleCriteria colorScaleCriteria;

    public ColorScaleCondition(ConditionalFormat2 rule, RangeImpl range, ConditionKind scope, ColorScaleType type)
      : base(rule, range, scope)
    {
      // Only TwoColor gives 2 criteria; every other ColorScaleType gives 3.
      int criteriaCount = type == ColorScaleType.TwoColor ? 2 : 3;
      colorScaleCriteria = new ColorScaleCriteria(criteriaCount, this);
    }

    public IColorScaleCriteria ColorScaleCriteria 
    {
      get 
      {
        return colorScaleCriteria;
      }
    }

    public void FromJson(string json)
    {
      var cond = new ConditionalFormatReader().ReadRule(workbook.SheetDataAccess as Worksheet2, json);

      if (cond.r != ConditionalRuleType.ColorScale)
      {
        throw new InvalidOperationException(string.Format(LocalizedMessages.ImageWatermarkEvaluationLicenseText, FormatConditionType.ColorScale));
      }

      var index = rules.Rules.IndexOf(rule);
      rules.Rules.Remove(rule);
      cond.bu = new CellRangeList(range.bo_);
      rules.Rules.Insert(index, cond);
      rule = cond;
      // A color list of exactly two entries gives 2 criteria; any other count, including 0 or 4,
      // gives 3.
      colorScaleCriteria = new ColorScaleCriteria(((ColorScaleRule)rule).colors.Count == 2 ? 2 : 3, this);
    }

    public string ToJson()
    {
      JsonWriter2 stringWriter = JsonWriterFactory.CreateStringWriter();
      ConditionalFormatReader.WriteRule(workbook.SheetDataAccess as Worksheet2, rule, stringWriter);
      return stringWriter.ToString();
    }
  }
}
