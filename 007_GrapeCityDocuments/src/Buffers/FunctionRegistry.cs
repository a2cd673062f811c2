/*
 * Maps a function name to a newly built function object through a static table of factory
 * delegates keyed by name. Resolve looks the name up while ignoring letter case, then runs the
 * factory it finds, so each successful call returns a separate instance. An unknown name yields
 * null rather than an exception, and the caller has to handle that.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Buffers
{
    internal sealed class FunctionRegistry
    {
        /// <summary>
        /// The parameterless factory shape lets the table hold a recipe for each function instead
        /// of one shared instance, so no two callers share mutable function state.
        /// </summary>
        private delegate Function FunctionFactory();

        /// <summary>
        /// The ordinal case-insensitive comparer makes a name that differs only in letter case find
        /// the same entry. The collection initializer calls Add, so two keys that are equal under
        /// this comparer would throw while the static table is built, and the class could not be
        /// used at all. The first group of factories passes its key to the constructor, while the
        /// last group builds its object with no arguments.
        /// </summary>
        private static readonly Dictionary<string, FunctionFactory> factories = new Dictionary<string, FunctionFactory>(StringComparer.OrdinalIgnoreCase)
        {
            { FunctionNames.Simple1, () => new SimpleFunction(FunctionNames.Simple1) },
            { FunctionNames.Simple2, () => new SimpleFunction(FunctionNames.Simple2) },
            { FunctionNames.Simple3, () => new SimpleFunction(FunctionNames.Simple3) },
            { FunctionNames.Range1, () => new RangeFunction(FunctionNames.Range1) },
            { FunctionNames.Range2, () => new RangeFunction(FunctionNames.Range2) },
            { FunctionNames.Range3, () => new RangeFunction(FunctionNames.Range3) },
            { FunctionNames.Text1, () => new TextFunction(FunctionNames.Text1) },
            { FunctionNames.Text2, () => new TextFunction(FunctionNames.Text2) },
            { FunctionNames.Text3, () => new TextFunction(FunctionNames.Text3) },
            { FunctionNames.Date1, () => new DateFunction(FunctionNames.Date1) },
            { FunctionNames.Date2, () => new DateFunction(FunctionNames.Date2) },
            { FunctionNames.Date3, () => new DateFunction(FunctionNames.Date3) },
            { FunctionNames.Math1, () => new MathFunction(FunctionNames.Math1) },
            { FunctionNames.Math2, () => new MathFunction(FunctionNames.Math2) },
            { FunctionNames.Math3, () => new MathFunction(FunctionNames.Math3) },
            { FunctionNames.Logical1, () => new LogicalFunction(FunctionNames.Logical1) },
            { FunctionNames.Logical2, () => new LogicalFunction(FunctionNames.Logical2) },
            { FunctionNames.Logical3, () => new LogicalFunction(FunctionNames.Logical3) },
            { FunctionNames.Statistical1, () => new StatisticalFunction(FunctionNames.Statistical1) },
            { FunctionNames.Statistical2, () => new StatisticalFunction(FunctionNames.Statistical2) },
            { FunctionNames.Statistical3, () => new StatisticalFunction(FunctionNames.Statistical3) },
            { FunctionNames.Lookup1, () => new LookupFunction(FunctionNames.Lookup1) },
            { FunctionNames.Lookup2, () => new LookupFunction(FunctionNames.Lookup2) },
            { FunctionNames.Lookup3, () => new LookupFunction(FunctionNames.Lookup3) },
            { FunctionNames.Financial1, () => new FinancialFunction(FunctionNames.Financial1) },
            { FunctionNames.Financial2, () => new FinancialFunction(FunctionNames.Financial2) },
            { FunctionNames.Financial3, () => new FinancialFunction(FunctionNames.Financial3) },
            { FunctionNames.Info1, () => new InfoFunction(FunctionNames.Info1) },
            { FunctionNames.Info2, () => new InfoFunction(FunctionNames.Info2) },
            { FunctionNames.Info3, () => new InfoFunction(FunctionNames.Info3) },
            { FunctionNames.Engineering1, () => new EngineeringFunction(FunctionNames.Engineering1) },
            { FunctionNames.Engineering2, () => new EngineeringFunction(FunctionNames.Engineering2) },
            { FunctionNames.Engineering3, () => new EngineeringFunction(FunctionNames.Engineering3) },
            { FunctionNames.Array, () => new ArrayFunction() },
            { FunctionNames.Constant, () => new ConstantFunction() },
            { FunctionNames.Error, () => new ErrorFunction() },
            { FunctionNames.Named, () => new NamedFunction() },
            { FunctionNames.Database, () => new DatabaseFunction() },
            { FunctionNames.Cube, () => new CubeFunction() },
            { FunctionNames.Compatibility, () => new CompatibilityFunction() }
        };

        /// <summary>
        /// Returns a new function for a known name, or null for an unknown one.
        /// </summary>
        public static Function Resolve(string name)
        {
            // Dictionary.TryGetValue throws ArgumentNullException for a null key, so a null name
            // surfaces as an exception instead of a null result.
            if (!factories.TryGetValue(name, out var factory))
            {
                return null;
            }
            // The factory runs on every call, so resolving the same name twice gives two distinct
            // objects.
            return factory();
        }
    }
}
