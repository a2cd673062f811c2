/*
 * Models a formula attached to a cell (FeatureFormula) and a list of objects anchored to a range
 * (AnnotatedItems). FeatureFormula parses its text once, in the constructor. If parsing throws
 * InvalidFormulaException, the workbook's dj setting decides whether to keep the text as a
 * ConstantFormula, drop the formula, or rethrow. CloneForTarget copies the formula to another
 * worksheet and moves the sheet reference with it. Across workbooks it resolves the formula in the
 * target workbook, remapping parameter indexes when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel
{
  /// <summary>表示一个要素单元格及其数据。</summary>
  internal class FeatureFormula : CellItem
  {
    public bool HasDependencies {
      get{
          // Computed once and cached. It is true only when a formula exists and its fv is
          // non-empty, and it is not recomputed if Formula is set later.
          if(hasDependencies==null)
            this.hasDependencies=formula!=null && formula.fv.Count > 0;
          return hasDependencies.Value;
        }
    }

    static readonly Microsoft.Extensions.Logging.ILogger logger=LoggerFactory.a<FeatureFormula>();
    private FormulaBase formula;
    private readonly bool isReadOnly;
    private int row;
    private int column;
    private Worksheet2 sheet;
    private bool? hasDependencies;
    #region 构造函数

    /// <summary>
    /// 
    /// </summary>
    /// <param name="formulaText">表达式内容</param>
    public FeatureFormula(CalcContext context, string formulaText, int row, int column, bool isReadOnly, bool flag = false)
    {
      try
      {
        // The as cast gives null when iu returns something other than a FormulaTarget, which
        // leaves formula null just as Discard does.
        formula=((FormulaFactory)context).iu(formulaText, row, column, flag, false, FormulaKind.General, true, false) as FormulaTarget;
      }
      catch(InvalidFormulaException ex) {
        var option=context.ez.Workbook.dj;
        // Preserve keeps the original text as a constant formula holding an empty CalcValue2, so
        // the cell still carries its text.
        if (option == InvalidFormulaHandling.Preserve)
        {
          logger.LogWarning(ex, "Catch InvalidFormulaException in feature formula {Cell} formula[{Formula}], handling[{Handling}]", new CellRange(row, column, 1,1).ToString(), formulaText, option);
          formula = new ConstantFormula(formulaText, new CalcValue2(), false, FormulaKind.General, FormulaMode.Normal, null, -1);
        }
        else if (option == InvalidFormulaHandling.Discard || option == InvalidFormulaHandling.DiscardFormulaOnly)
        {
          logger.LogWarning(ex, "Catch InvalidFormulaException in feature formula {Cell} formula[{Formula}], handling[{Handling}]", new CellRange(row, column, 1, 1).ToString(), formulaText, option);
          formula = null;
        }
        else
        {
          // Any other handling value aborts construction with an exception that names the cell and
          // includes the parser's message.
          throw new InvalidFormulaException($"The feature formula in {new CellRange(row, column, 1,1).ToString()} is invalid! [{ex.Message}]");
        }
      }
      // These run after the try/catch, so they are also set on the Preserve and Discard paths.
      this.isReadOnly = isReadOnly;
      this.row = row;
      this.column = column;
    }
    #endregion

    public Worksheet2 Sheet {
      get{return sheet;}
      set{sheet = value;}
    }

    public int Row {
      get{return row;}
      set{row = value;}
    }
    public int Column {
      get{return column;}
      set{column = value;}
    }

    public bool IsReadOnly {
      get{return isReadOnly;}
    }

    public FormulaBase Formula {
      get{return formula;}
      set{formula = value;}
    }

    public event EventHandler Changed;
    /// <summary>
    /// Each Raise method invokes its handlers only if any are subscribed.
    /// </summary>
    internal void RaiseChanged(){Changed?.Invoke(this, EventArgs.Empty);}

    public event EventHandler Calculated;
    internal void RaiseCalculated(){Calculated?.Invoke(this, EventArgs.Empty);}

    public event EventHandler Invalidated;
    internal void RaiseInvalidated(){Invalidated?.Invoke(this, EventArgs.Empty);}


    public CellItem CloneForTarget(Worksheet2 source, Worksheet2 target)
    {
      var otherWorkbook=!ReferenceEquals(source.Workbook, target.Workbook);
      var newObj = (FeatureFormula)MemberwiseClone();
      // The copy gets the target sheet only when it was on the source sheet. Across workbooks any
      // other sheet reference becomes null, and within one workbook it is kept.
      if(sheet==source) 
        newObj.sheet=target;
      else if(otherWorkbook) 
        newObj.sheet=null;
      if(formula!=null)
      {
        // When gb is set, nt makes the copy, as it also does for non-gb formulas within one
        // workbook.
        if(formula.gb)
        {
          newObj.formula = formula.nt(source, target);
        }
        else
        {
          var sourceFormula=(FormulaTarget)formula;
          if(otherWorkbook)
          {
            // Remapping is needed when any reference names the source sheet in iwe or iwf, or when
            // fs holds any parameter index.
            bool needsRemap=false;
            foreach(var reference in sourceFormula.ft)
            {
              if(source.Name.Equals(reference.iwe) || source.Name.Equals(reference.iwf))
              {
                needsRemap=true;
                break;
              }
            }
            if(!needsRemap && sourceFormula.fs.Any())
            {
              needsRemap=true;
            }
            // Without remapping, the source formula itself is looked up in the target workbook.
            var converted = sourceFormula;
            if(needsRemap) 
            {
              converted = (FormulaTarget)converted.s(source, target);
              // df belongs to the source workbook and persists, so each parameter index is
              // converted by eo for the current target and stored there before oa reads it.
              var formulaIndexDic = source.Workbook.df;
              foreach(var paramIndex in converted.fs)
              {
                {
                  var newParamIndex = source.Workbook.eo(paramIndex, target.Workbook);
                  formulaIndexDic[paramIndex] = newParamIndex;
                }
              }
              converted.oa(formulaIndexDic);
            }
            // The formula found in the target's da replaces the shallow-copied one on the new
            // object.
            var newFormulaIndex=target.Workbook.da.FindFormulaIndex(converted.gi, converted.gf);
            newObj.Formula=target.Workbook.da.GetFormula(newFormulaIndex);
          }
          else
          {
            newObj.formula=formula.nt(source, target);
          }
        }
      }
      // MemberwiseClone copies the event delegates, so clearing these keeps events raised on the
      // copy from reaching the original's listeners. Calculated handlers stay shared.
      newObj.Changed=null;
      newObj.Invalidated=null;
      return newObj;
    }
  }

 /// <summary>
 /// Holds an anchor range and a list of arbitrary objects. The list starts empty and can be
 /// replaced only inside the class.
 /// </summary>
 internal class AnnotatedItems : ItemBase
  {
    private CellRange3 anchor;
    private List<object> items;

    public CellRange3 Anchor {
      get {
        return anchor;
      }
      set {
        anchor=value;
      }
    }
    public List<object> Items {
      get {
        return items;
      }
      private set {
        items=value;
      }
    }
    public AnnotatedItems()
    {
      this.Items=new();
    }
    /// <summary>
    /// Returns the Items list itself, not a copy, so callers see later changes to it.
    /// </summary>
    public IEnumerable<object> GetItems(Worksheet2 sheet)
    {
      return Items;
    }
  }
}
