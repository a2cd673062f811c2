// The calculation engine stands under two sets of names: the named one (ICalcState, IEvaluationContext,
// RangeReference, CalcValue, CellGrid3, CellRange4, NumberFunction, ...) and a lettered one that the
// function files and the engine's callers use (CalcContext2 with jz for the error, Dependency with
// oo for a number argument, CalcReferenceResult, CalcValue2, ValueGrid, FunctionBase2, ...). They are one
// engine: the members match one to one in declaration order (CalcContext2.jq..kf are ICalcState.Sheet..
// IsSuspended, Dependency.hl..hr and oj..oq are IEvaluationContext.IsInArray..Settings and Nest..GetFlag,
// CalcReferenceResult.iv..ji and kh..km are RangeReference.Dirty..ColumnCount and ValueType..ErrorValue).
// The lettered names are pointed here at the named classes; the letters are in CalcLetters.cs.
global using CalcContext2 = GrapeCity.Documents.Excel.ICalcState;
global using EvalContext = GrapeCity.Documents.Excel.ICalcState;
global using Dependency = GrapeCity.Documents.Excel.IEvaluationContext;
global using ArgumentList = GrapeCity.Documents.Excel.IEvaluationContext;
global using CalcReferenceResult = GrapeCity.Documents.Excel.RangeReference;
global using CalcValue2 = GrapeCity.Documents.Excel.CalcValue;
global using ValueGrid = GrapeCity.Documents.Excel.CellGrid3;
global using ResultArray = GrapeCity.Documents.Excel.CellGrid3;
global using CalcResultCell = GrapeCity.Documents.Excel.CellRange4;
global using ArrayLayout = GrapeCity.Documents.Excel.ZOrderMode;
// A formula's call context (the formula, Formula2, that LAMBDA and LET are made for).
global using ExpressionOptions = GrapeCity.Documents.Excel.IFunctionCallInfo;
// A call's argument operands (the IEvaluationContext the formula side builds).
global using ArgumentList2 = GrapeCity.Documents.Excel.ParamList;
// A sheet's formula service (parse formula text, evaluate a parsed formula at a cell).
global using FormulaFactory = GrapeCity.Documents.Excel.IFormulaService;
// The number reader of cell input (a text as a number and the format it was written in).
global using ValueParseUtil = GrapeCity.Documents.Excel.NumberParser2;
// The formula a template expression is written for (its text and base cell).
global using FormulaContext2 = GrapeCity.Documents.Excel.ParsedFormula;
global using CellResult = GrapeCity.Documents.Excel.CellReference;
// A parsed formula as a sheet feature holds it (FormulaFeature.Formula is its ISelectionState.TableRef;
// SheetFeatureSet and the template writer take it from ICalcEngine.GetTableReference): the table reference.
global using ConditionalFormula = GrapeCity.Documents.Excel.ITableReference;
// A parsed formula's token tree under the names DS.Documents.Excel.Core.cs (ArrayConstant) and the chart
// series files give it: FormulaReference is FormulaToken (ctor(start, end), Clone, Write(FormulaWriter,
// ParsedFormula); m/n its positions, p its arguments, bh its value type), WriteContext the formula written.
global using FormulaReference = GrapeCity.Documents.Excel.FormulaToken;
global using WriteContext = GrapeCity.Documents.Excel.ParsedFormula;
// The array constant token is the first commit's ArrayConstant (DS.Documents.Excel.Core.cs: Values, Clone,
// Write as {1,2;3,4}); the parser and the formula code name it ArrayConstantNode.
global using ArrayConstantNode = GrapeCity.Documents.Excel.ArrayConstant;
// The error texts (#DIV/0!, ...) under the name the readers and ArrayConstant use (a GetErrorText, b TryParseErrorText).
global using ErrorText = GrapeCity.Documents.Excel.CalcErrors;
global using CellResultKind = GrapeCity.Documents.Excel.CellReferenceFlags;
// The function bases by the result they compute first: a number (NumberFunction), a text
// (TextFunction), a range or array (ValueFunction), one element (ElementFunction) or a logical value
// (LogicalFunction); the argument descriptions are FunctionBase's ParameterList of ParameterDescriptor.
global using FunctionBase2 = GrapeCity.Documents.Excel.NumberFunction;
global using TextFunctionBase = GrapeCity.Documents.Excel.TextFunction;
global using ArrayFunctionBase = GrapeCity.Documents.Excel.ValueFunction;
global using ValueFunctionBase = GrapeCity.Documents.Excel.ElementFunction;
global using ArgSpecList = GrapeCity.Documents.Excel.ParameterList;
global using ArgSpec = GrapeCity.Documents.Excel.ParameterDescriptor;
global using ArgType = GrapeCity.Documents.Excel.ExpectedValueTypes;
global using ArgConverter = GrapeCity.Documents.Excel.Functions.NumberConverter;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a calculated operand is, under the names the lettered engine compares with
    /// (CalcReferenceResult.ix): the values of OperandKind, with Const read as Value.
    /// </summary>
    internal enum ResultKind
    {
        Value = OperandKind.Const,
        Reference = OperandKind.Reference,
        Other = OperandKind.Other
    }
}
