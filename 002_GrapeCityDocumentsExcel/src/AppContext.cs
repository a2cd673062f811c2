// The other version's name for the registry of the services.
global using ApplicationContext = GrapeCity.Documents.Excel.AppContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Where the workbook finds the services it reads, writes and prints with. Workbook's static
    /// constructor registers them (c = new AppServices()); d and Current are the registered services.
    /// </summary>
    internal static class AppContext
    {
        private static AppServices services;

        public static AppServices c
        {
            get => services ?? (services = new AppServices());
            set => services = value;
        }

        public static AppServices d => c;

        public static AppServices Current => c;
    }

    /// <summary>
    /// The services a workbook uses, each looked up with "as" by its user, so one not registered
    /// reads as null: q opens zip packages (<see cref="WorkbookPackage"/>), v exports to PDF
    /// (<see cref="WorkbookPdfExporter"/>), w exports to HTML (<see cref="FormulaTextFormatter"/>);
    /// t (decrypting an encrypted package) and u (the number cache) have no implementation here,
    /// so opening an encrypted package reports that it cannot be opened.
    /// </summary>
    internal class AppServices
    {
        public object q = new WorkbookPackage();

        public object t;

        public object u;

        public object v = new WorkbookPdfExporter();

        public object w = new FormulaTextFormatter();

        public object PackageOpener => q;

        /// <summary>
        /// The services one operation needs: the package opener (Owner), the PDF exporter
        /// (Target) and a print writer (Handle), made when it is first asked for; the caller
        /// disposes it.
        /// </summary>
        public IContextData l()
        {
            return new ServiceContext(q, v);
        }

        public IContextData CreatePrintContext() => l();

        private sealed class ServiceContext : IContextData
        {
            private object handle;

            public ServiceContext(object owner, object target)
            {
                Owner = owner;
                Target = target;
            }

            public object Owner { get; }

            public object Parent => null;

            public object Host => null;

            public object Container => null;

            public object Source => null;

            public object Target { get; }

            public object Context => null;

            public object Handle => handle ?? (handle = new PrintOutPdfWriter());
        }
    }
}
