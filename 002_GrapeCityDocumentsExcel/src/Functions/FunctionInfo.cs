/*
 * Describes a method-backed function by reflection. Parameter and return types map to ValueTypes,
 * optional parameters are recognised by their default values, and argument counts are derived from
 * them. Flags come from a FunctionAttribute on the method. GetNames gives the upper-case names,
 * taken from the attribute's Aliases or else from the method name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GrapeCity.Documents.Excel.Functions;

internal class FunctionInfo
{
	public bool IsSpecial;

	public int RequiredArgCount;

	public int ArgCount;

	public ValueTypes ReturnType;

	public bool AcceptsArrays;

	public bool IsVolatile;

	public ReferenceAxis Category;

	public string Description;

	public ParameterDescriptor[] Parameters;

	public MethodInfo Method;

	public static FunctionInfo Create(MethodInfo method)
	{
		List<ParameterDescriptor> list = new List<ParameterDescriptor>();
		ParameterInfo[] parameters = method.GetParameters();
		foreach (ParameterInfo parameterInfo in parameters)
		{
			// IsOptional follows HasDefaultValue. DefaultValue holds the declared default when
			// there is one.
			ParameterDescriptor item = new ParameterDescriptor
			{
				ArgType = GetValueType(parameterInfo.ParameterType),
				IsOptional = parameterInfo.HasDefaultValue,
				DefaultValue = parameterInfo.DefaultValue
			};
			list.Add(item);
		}
		FunctionInfo info = new FunctionInfo();
		info.ReturnType = GetValueType(method.ReturnType);
		info.Parameters = list.ToArray();
		info.Method = method;
		info.RequiredArgCount = 0;
		ParameterDescriptor[] array = info.Parameters;
		// Only Error-typed parameters (CalcError or ref CalcError) are left out of both counts.
		// For (double x, ref CalcError e, bool f = false) this gives ArgCount 2 and
		// RequiredArgCount 1. A parameter mapped to None still counts.
		foreach (ParameterDescriptor parameter in array)
		{
			if (parameter.ArgType != ValueTypes.Error)
			{
				info.ArgCount++;
				if (!parameter.IsOptional)
				{
					info.RequiredArgCount++;
				}
			}
		}
		// The result of qm.b is used only when it is a FunctionAttribute. Without one, IsSpecial,
		// AcceptsArrays, IsVolatile, Category and Description keep their default values.
		FunctionAttribute attribute = qm.b(method, typeof(FunctionAttribute)) as FunctionAttribute;
		if (attribute != null)
		{
			info.IsSpecial = attribute.IsSpecial;
			info.AcceptsArrays = attribute.AcceptsArrays;
			info.IsVolatile = attribute.IsVolatile;
			info.Category = attribute.Category;
			info.Description = attribute.Description;
		}
		return info;
	}

	/// <summary>
	/// Aliases replace the method name entirely and each is upper-cased with the invariant culture.
	/// An empty Aliases array therefore yields an empty list, while a missing attribute or null
	/// Aliases falls back to the method name.
	/// </summary>
	public static IList<string> GetNames(MethodInfo method)
	{
		List<string> list = new List<string>();
		if (qm.b(method, typeof(FunctionAttribute)) is FunctionAttribute attribute && attribute.Aliases != null)
		{
			string[] aliases = attribute.Aliases;
			foreach (string text in aliases)
			{
				list.Add(text.ToUpperInvariant());
			}
		}
		else
		{
			list.Add(method.Name.ToUpperInvariant());
		}
		return list;
	}

	/// <summary>
	/// Exact type matches only. Types such as int or a one-dimensional CalcValue array fall through
	/// to None.
	/// </summary>
	private static ValueTypes GetValueType(System.Type type)
	{
		if (type == typeof(double))
		{
			return ValueTypes.Number;
		}
		if (type == typeof(string))
		{
			return ValueTypes.Text;
		}
		if (type == typeof(bool))
		{
			return ValueTypes.Logical;
		}
		// Both the plain and the by-ref CalcError type map to Error, so a ref CalcError out
		// parameter is recognised too.
		if (type == typeof(CalcError) || type == typeof(CalcError).MakeByRefType())
		{
			return ValueTypes.Error;
		}
		if (type == typeof(CalcValue))
		{
			return ValueTypes.Element;
		}
		if (type == typeof(CalcValue).MakeArrayType(2))
		{
			return ValueTypes.Array;
		}
		if (type == typeof(RangeReference))
		{
			return ValueTypes.Value;
		}
		return ValueTypes.None;
	}
}
