/*
 * Obsolete static entry point that passes the license key, null included, unchanged to
 * Workbook.SetLicenseKey.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    public partial class LicenseManager
    {
#nullable enable
        [Obsolete("Use Workbook.SetLicenseKey instead.")]
        public static void SetLicense(string? license)
        {
            Workbook.SetLicenseKey(license);
        }
    }
}
