namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A function that formulas show under a localized name (LAMBDA and LET): the name defaults to
    /// the function's first registered name, and a subclass gives the localized one.
    /// </summary>
    internal abstract class LocalizedTag : FunctionBase
    {
        protected LocalizedTag(params string[] names) : base(names)
        {
        }

        public virtual string LocalizedName
        {
            get { return ParameterNames != null && ParameterNames.Length > 0 ? ParameterNames[0] : string.Empty; }
        }

        /// <summary>The name the function is shown under (GROUPBY tells custom lambdas by it).</summary>
        public string Name
        {
            get { return LocalizedName; }
        }
    }
}
