/*
 * Maps case-insensitive function names to factories that build Formula objects, and hands out a
 * new instance per lookup. A static constructor fills one shared dictionary once, before first
 * use, and CreateFunction only reads it afterwards. Unknown names return null rather than
 * throwing, so callers must check the result.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Jpeg2000
{
    internal sealed class FunctionRegistry
    {
        /// <summary>
        /// Built once and never modified after the static constructor, so concurrent reads through
        /// CreateFunction share it without copying.
        /// </summary>
        static readonly Dictionary<string, FactoryDelegate> factories;
        static FunctionRegistry()
        {
            // OrdinalIgnoreCase makes lookups match regardless of letter case, with no culture
            // rules. Most factories pass their own key into the constructor, so the created
            // formula carries the name it was registered under. The ZeroArgFormula entries take no
            // argument. Adding a key already present would make the initializer throw when the
            // class is first used.
            factories = new Dictionary<string, FactoryDelegate>(StringComparer.OrdinalIgnoreCase) {
                { FormulaKeys.a, () => new NamedFormula(FormulaKeys.a) },
                { FormulaKeys.k, () => new NamedFormula(FormulaKeys.k) },
                { FormulaKeys.u, () => new NamedFormula(FormulaKeys.u) },
                { FormulaKeys.b, () => new RangeFormula(FormulaKeys.b) },
                { FormulaKeys.l, () => new RangeFormula(FormulaKeys.l) },
                { FormulaKeys.v, () => new RangeFormula(FormulaKeys.v) },
                { FormulaKeys.c, () => new CellFormula(FormulaKeys.c) },
                { FormulaKeys.m, () => new CellFormula(FormulaKeys.m) },
                { FormulaKeys.w, () => new CellFormula(FormulaKeys.w) },
                { FormulaKeys.j, () => new TextFormula(FormulaKeys.j) },
                { FormulaKeys.t, () => new TextFormula(FormulaKeys.t) },
                { FormulaKeys.ag, () => new TextFormula(FormulaKeys.ag) },
                { FormulaKeys.d, () => new DateFormula(FormulaKeys.d) },
                { FormulaKeys.n, () => new DateFormula(FormulaKeys.n) },
                { FormulaKeys.x, () => new DateFormula(FormulaKeys.x) },
                { FormulaKeys.e, () => new LogicalFormula(FormulaKeys.e) },
                { FormulaKeys.o, () => new LogicalFormula(FormulaKeys.o) },
                { FormulaKeys.y, () => new LogicalFormula(FormulaKeys.y) },
                { FormulaKeys.ah, () => new MathFormula(FormulaKeys.ah) },
                { FormulaKeys.ai, () => new MathFormula(FormulaKeys.ai) },
                { FormulaKeys.aj, () => new MathFormula(FormulaKeys.aj) },
                { FormulaKeys.g, () => new StatisticFormula(FormulaKeys.g) },
                { FormulaKeys.q, () => new StatisticFormula(FormulaKeys.q) },
                { FormulaKeys.aa, () => new StatisticFormula(FormulaKeys.aa) },
                { FormulaKeys.h, () => new LookupFormula(FormulaKeys.h) },
                { FormulaKeys.r, () => new LookupFormula(FormulaKeys.r) },
                { FormulaKeys.ab, () => new LookupFormula(FormulaKeys.ab) },
                { FormulaKeys.i, () => new FinancialFormula(FormulaKeys.i) },
                { FormulaKeys.s, () => new FinancialFormula(FormulaKeys.s) },
                { FormulaKeys.ac, () => new FinancialFormula(FormulaKeys.ac) },
                { FormulaKeys.f, () => new ArrayFormula(FormulaKeys.f) },
                { FormulaKeys.p, () => new ArrayFormula(FormulaKeys.p) },
                { FormulaKeys.z, () => new ArrayFormula(FormulaKeys.z) },
                { FormulaKeys.ad, () => new ZeroArgFormulaA() },
                { FormulaKeys.ae, () => new ZeroArgFormulaB() },
                { FormulaKeys.af, () => new ZeroArgFormulaC() },
                { FormulaKeys.ak, () => new ZeroArgFormulaD() },
                { FormulaKeys.al, () => new ZeroArgFormulaE() },
                { FormulaKeys.am, () => new ZeroArgFormulaF() },
                { FormulaKeys.an, () => new ZeroArgFormulaG() } };
        }
        /// <summary>
        /// Returns a new object on every call, so two calls with the same name never share state. A
        /// null name makes the dictionary lookup throw ArgumentNullException rather than return
        /// null.
        /// </summary>
        public static Formula CreateFunction(string name)
        {
            if (!factories.TryGetValue(name, out var factory))
            {
                // A name with no registered factory is reported by null, not by an exception.
                return null;
            }
            return factory();
        }
        /// <summary>
        /// Factories take no arguments, so any data a formula needs must be bound inside the
        /// lambda, as the key is above.
        /// </summary>
        private delegate Formula FactoryDelegate();
    }
}
