using System;
using System.Reflection;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Fills in the product placeholders of the library's messages (exception texts, the
    /// licence notices and watermarks): {ProductFullName} and {ProductShortName} take this
    /// assembly's product name, {Company} its company (both from its assembly attributes).
    /// Placeholders this build holds no value for ({Mail}, {PhoneNumber}, {PurchaseLink}) stay
    /// as written. A null message gives null.
    /// </summary>
    internal static class avj
    {
        private static readonly string ProductName = ReadAttribute<AssemblyProductAttribute>(a => a.Product);

        private static readonly string CompanyName = ReadAttribute<AssemblyCompanyAttribute>(a => a.Company);

        public static string a(string message)
        {
            if (string.IsNullOrEmpty(message) || message.IndexOf('{') < 0)
            {
                return message;
            }
            StringBuilder text = new StringBuilder(message);
            if (ProductName != null)
            {
                text.Replace("{ProductFullName}", ProductName);
                text.Replace("{ProductShortName}", ProductName);
            }
            if (CompanyName != null)
            {
                text.Replace("{Company}", CompanyName);
            }
            return text.ToString();
        }

        private static string ReadAttribute<T>(Func<T, string> read) where T : Attribute
        {
            T attribute = typeof(avj).Assembly.GetCustomAttribute<T>();
            return attribute == null ? null : read(attribute);
        }
    }
}
