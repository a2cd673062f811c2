using System.Reflection;

namespace GrapeCity.Documents
{
    /// <summary>
    /// One product a license covers (c the name N, d the code C), and the producer string the
    /// library writes into the documents it makes.
    /// </summary>
    internal class ProductInfo
    {
        internal string c;
        internal string d;

        /// <summary>
        /// The library's name and version, as "Name vMajor.Minor.Build", taken from this assembly.
        /// </summary>
        internal static string GetProducer()
        {
            AssemblyName name = typeof(ProductInfo).Assembly.GetName();
            var v = name.Version;
            return v == null ? name.Name : string.Format("{0} v{1}.{2}.{3}", name.Name, v.Major, v.Minor, v.Build);
        }
    }
}
