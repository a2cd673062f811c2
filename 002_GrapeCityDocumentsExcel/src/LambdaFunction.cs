/*
 * Represents a LAMBDA formula function: a body operand plus named parameters, built either from
 * parsed formula nodes or from a list of names. Every typed Evaluate override calls Invoke and
 * converts its result. Invoke checks the argument count and binds each parameter name to its
 * evaluated argument or a placeholder cell. It passes those bindings to the context, resolves the
 * body, then calls rk and rl. With no parameters and a body wrapping a non-lambda function call,
 * the arguments go straight to that call instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
internal partial class LambdaFunction : LocalizedTag
{
readonly Operand body;
List<string> parameterNames;
List<LambdaParameter> parameters;
bool? isRangeBased;
readonly ExpressionOptions options;
public override string LocalizedName
{
get
{
// With no parameters and a body that wraps a non-lambda function, the wrapped function's name is
// reported; every other case uses the custom lambda name.
if (ParameterNames.Count == 0)
{
CachedFormula cached = body as CachedFormula;
if (cached != null)
{
if (!(cached.Function is LambdaFunction))
{
return cached.GetName();
}

return GrapeCity.Documents.Excel.Resources.ResourceStrings.FuncLambdaNameAsCustom(options.hk.ia);
}
}

return(GrapeCity.Documents.Excel.Resources.ResourceStrings.FuncLambdaNameAsCustom(options.hk.ia));
}
}

static string LambdaSymbol => "λ";
public override string ToString()
{
if (ParameterNames.Count == 0)
{
CachedFormula cached = body as CachedFormula;
if (cached != null)
{
if (!(cached.Function is LambdaFunction))
{
return cached.GetName();
}
}
}

return LambdaSymbol;
}

public override int MinArgs
{
get
{
// A range-based lambda takes its minimum from the body's argument count rather than from its own
// parameters.
if (IsRangeBased)
{
return(body.ArgumentCount);
}
else
{
return RequiredParameterCount;
}
}
}

/// <summary>
/// For parameters (x, optional y) this yields 1.
/// </summary>
public int RequiredParameterCount => (Parameters.Count(parameter => !parameter.IsOptional));
internal List<string> ParameterNames
{
get
{
if (parameterNames == null)
{
parameterNames = new List<string>();
}

return parameterNames;
}
}

List<LambdaParameter> Parameters
{
get
{
if (parameters == null)
{
parameters = new List<LambdaParameter>();
}

return parameters;
}
}

/// <summary>
/// Pairs the wrapped function's MinArgs with its he value; null when the body is not a
/// CachedFormula.
/// </summary>
public(int, int)? ArgumentRange
{
get
{
CachedFormula cached = body as CachedFormula;
if (cached != null)
{
return (cached.Function.MinArgs, cached.Function.he);
}

return null;
}
}

public bool IsRangeBased
{
get
{
// An unset flag reads as false.
return isRangeBased == true;
}

set
{
isRangeBased = value;
}
}

public bool AcceptsArgumentCount(int count)
{
// With parameters (x, optional y), counts 1 and 2 are accepted and 0 or 3 are rejected.
if (ParameterNames.Count != 0)
{
return count >= RequiredParameterCount && count <= ParameterNames.Count;
}

if (IsRangeBased)
{
if (ArgumentRange != null)
{
if (count >= ArgumentRange.Value.Item1)
{
return((count) <= ArgumentRange.Value.Item2);
}

return false;
}
}

// At this point there are no parameter names, so only zero arguments pass, including for a
// range-based lambda whose ArgumentRange is null.
return ParameterNames.Count == count;
}

public override bool IsDeterministic => false;
public LambdaFunction(ExpressionOptions options, List<Operand> nodes) : base("LAMBDA")
{
gy = LookupResultMode.CalclateAsArrayInArrayFormula;
gx = true;
this.options = options;
// The last node is the body; each earlier node is read as a NameOperand naming one parameter.
body = (nodes.Last());
body.Context = options;
for (int i = 0; i < nodes.Count - 1; i++)
{
var reference = nodes[i] as NameOperand;
AddParameter(reference.Name, reference.IsHidden);
}

var cached = body as CachedFormula;
if (cached != null)
{
gv = cached.Function.gv;
}
}

public LambdaFunction(ExpressionOptions options, Operand body, List<string> names) : base("LAMBDA")
{
gy = LookupResultMode.CalclateAsArrayInArrayFormula;
gx = true;
this.options = options;
this.body = body;
this.body.Context = options;
if (names != null)
{
for (int i = 0; i < names.Count; i++)
{
AddParameter(names[i], false);
}
}

var cached = this.body as CachedFormula;
if (cached != null)
{
gv = cached.Function.gv;
}
}

void AddParameter(string name, bool isOptional)
{
ParameterNames.Add(name);
Parameters.Add(new LambdaParameter(name, isOptional));
}

public override bool EvaluateBool(CalcContext2 context, Dependency arguments)
{
return Invoke(context, arguments).rr(context);
}

public override string EvaluateText(CalcContext2 context, Dependency arguments)
{
return Invoke(context, arguments).rq(context);
}

public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency arguments)
{
return Invoke(context, arguments);
}

protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency arguments)
{
return Invoke(context, arguments).a(context);
}

protected override double EvaluateNumber2(CalcContext2 context, Dependency arguments)
{
return Invoke(context, arguments).rp(context);
}

CalcReferenceResult Invoke(CalcContext2 context, Dependency arguments)
{
Operand node = body;
CachedFormula cached = node as CachedFormula;
// Shortcut path: the supplied arguments are handed to the wrapped call, which is resolved directly
// without any name binding.
if (cached != null && !(cached.Function is LambdaFunction) &&
ParameterNames.Count == 0 && arguments.hn > 0)
{
PrepareArguments((ArgumentList2)arguments, cached, context);
return cached.Resolve(context);
}

// A rejected count produces a #VALUE! error cell instead of evaluating the body.
if (!AcceptsArgumentCount(arguments.hn))
{
context.jz = CalcError.Value;
var error = new CalcResultCell(arguments.hr, true);
error.qz(context.jz);
return error;
}

var boundArguments = new Dictionary<string, CalcReferenceResult>();
for (int i = 0; i < ParameterNames.Count; i++)
{
string name = ParameterNames[i];
// Parameters beyond the supplied arguments, and null arguments, are bound to a placeholder cell
// with e set.
var value = i < arguments.hn ? (CalcReferenceResult) arguments.ol(context, i) : null;
if (value == null)
{
value = new CalcResultCell(context.jr, true);
value.e = true;
}

// An error left in context.jz by evaluation is carried into this parameter's value and then
// cleared with ri.
if (context.jz != 0)
{
value = new CalcResultCell(context.jr, true);
value.qz(context.jz);
context.ri();
}

// Names are upper-cased before keying; a repeated name makes Dictionary.Add throw.
boundArguments.Add(name.ToUpper(context.jq.Workbook.Styles), value);
}

context.rj(boundArguments);
CachedFormula nested = node as CachedFormula;
// A body that is itself a lambda is not resolved here; it is returned wrapped as a value, and rk
// and rl are skipped on this path.
if (nested != null && nested.Function is LambdaFunction)
{
context.kc++;
var lambdaResult = new CalcResultCell(context.jr, true);
lambdaResult.ra(new CalcValue2()
{
q = node
}
);
return lambdaResult;
}

var result = node.Resolve(context);
context.rk();
context.rl();
return result;
}

static void PrepareArguments(ArgumentList2 arguments, CachedFormula formula, CalcContext2 context)
{
// Marks each argument node whose value has iz set while the target parameter expects a single
// value, and switches the formula to StrongArray mode if any is marked.
var nodes = arguments.d as List<Operand>;
IFunctionInvoker function = formula.Function;
bool hasArray = false;
for (int i = 0; i < nodes.Count; i++)
{
CalcReferenceResult value = arguments.GetValue(context, i);
ArgSpec spec = function.oe(i);
if (value != null && value.iz && ValueKindExtensions.IsSingleValue((ValueTypes)Convert.ToInt32(spec.Type)))
{
nodes[i].IsEnabled = true;
hasArray = true;
}
}

formula.Arguments = arguments;
if (hasArray)
{
formula.ArrayMode = ArrayKind.StrongArray;
}
}

sealed class LambdaParameter
{
readonly string name;
readonly bool isOptional;
public LambdaParameter(string name, bool isOptional)
{
this.name = name;
this.isOptional = isOptional;
}

public string Name => name;
public bool IsOptional => isOptional;
}

}
}
