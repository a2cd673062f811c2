/*
 * Carries the state of one formula evaluation: a sticky first error, an array-context flag tied to
 * that error, a result slot and a stack of named variable scopes. Bounds and position values are
 * read from, and written through to, the wrapped FormulaSheetBase, so contexts over the same sheet
 * share them. Push clears the error state, and Pop drops as many scopes as Level counts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel;
#nullable disable
internal class EvaluationContext : ICalcState
{
  private readonly FormulaSheetBase formulaSheet;
  private CalcError error;
  private bool isArrayContext;
  private bool? isSuspended;
  private bool isTopLevel;
  private object result;
  private Stack<Dictionary<string, RangeReference>> variableScopes;
  private int level;

    public bool IsTopLevel
    {
        get
        {
            return this.isTopLevel;
        }
        set
        {
            this.isTopLevel = value;
        }
    }

    public object Result
  {
    get => this.result;
    set => this.result = value;
  }

  public IWorksheet3 Sheet => this.formulaSheet.Workbook3;

  public IEvaluationOptions Options => this.formulaSheet;

  public int Column => this.formulaSheet.MaxRows + this.formulaSheet.MaxColumns;

  public int Row => this.formulaSheet.MaxRows;

  public int Depth => this.formulaSheet.Limit;

  public int Index
  {
    get => this.formulaSheet.Index1;
    set => this.formulaSheet.Index1 = value;
  }

  public int Count
  {
    get => this.formulaSheet.Index2;
    set => this.formulaSheet.Index2 = value;
  }

  public int CurrentRow
  {
    get => this.formulaSheet.Index3;
    set => this.formulaSheet.Index3 = value;
  }

  public int CurrentColumn
  {
    get => this.formulaSheet.Index4;
    set => this.formulaSheet.Index4 = value;
  }

  public CalcError Error
  {
    get => this.error;
    // Only the first real error sticks: once one is set, later errors are ignored and None cannot
    // clear it, so setting Value then NA leaves Value; only Push resets it.
    set
    {
      if (this.error != CalcError.None || value == CalcError.None)
        return;
      this.error = value;
    }
  }

  public bool IsArrayContext
  {
    // Reads true only while the flag is set and the error is still NA; setting it true writes NA
    // straight to the field, replacing any earlier error.
    get => this.isArrayContext && this.error == CalcError.NA;
    set
    {
      this.isArrayContext = value;
      if (!this.isArrayContext)
        return;
      this.error = CalcError.NA;
    }
  }

  public bool IsSuspended
  {
    get
    {
      if (!this.isSuspended.HasValue)
        this.isSuspended = new bool?(this.Sheet.dl.ji(this.Row, this.Depth));
      return this.isSuspended.Value;
    }
  }

  public EvaluationContext() => this.formulaSheet = new StubSheet();

  /// <summary>
  /// The as cast gives null for options that are not a FormulaSheetBase, and every sheet-backed
  /// member then throws.
  /// </summary>
  public EvaluationContext(IEvaluationOptions options) => this.formulaSheet = options as FormulaSheetBase;

  public void Push()
  {
    this.error = CalcError.None;
    this.isArrayContext = false;
  }

  private Stack<Dictionary<string, RangeReference>> VariableScopes
  {
    get
    {
      if (this.variableScopes == null)
        this.variableScopes = new Stack<Dictionary<string, RangeReference>>();
      return this.variableScopes;
    }
  }

  public void SetVariables(Dictionary<string, RangeReference> variables)
  {
    this.VariableScopes.Push(variables);
  }

  public Dictionary<string, RangeReference> GetVariables()
  {
    // Pops the innermost scope rather than peeking at it; returns null on an empty stack.
    if (this.VariableScopes.Count > 0)
      return this.VariableScopes.Pop();
    return null;
  }

  public RangeReference GetVariable(string name)
  {
    // Stack enumeration runs from the latest push to the oldest, so inner scopes shadow outer
    // ones.
    foreach (Dictionary<string, RangeReference> scope in this.VariableScopes)
    {
      if (scope.ContainsKey(name))
        return scope[name];
    }
    return null;
  }

  public bool HasVariable(string name)
  {
    foreach (Dictionary<string, RangeReference> scope in this.VariableScopes)
    {
      // The innermost match decides: an unflagged entry returns false without checking outer
      // scopes.
      if (scope.ContainsKey(name))
        return scope[name].IsFlagged;
    }
    return false;
  }

  public void Pop()
  {
    // Leaves Level at zero; extra iterations on an empty stack only get null back.
    while (this.Level > 0)
    {
      this.GetVariables();
      this.Level--;
    }
  }

  public bool IsEmpty => this.VariableScopes.Count > 256;

  public int Level
  {
    get => this.level;
    set => this.level = value;
  }
}
