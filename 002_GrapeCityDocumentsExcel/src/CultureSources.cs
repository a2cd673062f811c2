/*
 * Supplies ICultureProvider instances. Default and Fallback are shared singletons that resolve to
 * FormatContext.Default and FormatContext.Invariant, while FromDelegate wraps a caller-supplied
 * function.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    internal static class CultureSources
    {
        public static ICultureProvider Default { get; } = new DefaultCultureSource();

        public static ICultureProvider Fallback { get; } = new FallbackCultureSource();

        public static ICultureProvider FromDelegate(Func<FormatContext> getCulture)
        {
            // The null check runs here, at creation, so a later Culture read never calls a null
            // delegate.
            if (getCulture == null) throw new ArgumentNullException(nameof(getCulture));
            return new DelegateCultureSource(getCulture);
        }
        private sealed class DelegateCultureSource : ICultureProvider
        {
            private readonly Func<FormatContext> getCulture;
            public DelegateCultureSource(Func<FormatContext> getCulture) => this.getCulture = getCulture;

            /// <summary>
            /// The delegate is invoked on every read and nothing is cached, so the culture it
            /// returns can change between reads.
            /// </summary>
            public FormatContext Culture => getCulture();
        }

        private sealed class DefaultCultureSource : ICultureProvider
        {
            public FormatContext Culture => FormatContext.Default;
        }

        private sealed class FallbackCultureSource : ICultureProvider
        {
            public FormatContext Culture => FormatContext.Invariant;
        }
    }
}
