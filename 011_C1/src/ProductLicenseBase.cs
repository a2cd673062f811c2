/*
 * Supplies product details that each edition subclass overrides, reports the version of the
 * running assembly, and lazily builds a comma-separated list of product codes that callers can
 * also assign directly.
 */
using System;
using System.Reflection;
using C1.Util.Licensing;

/// <summary>
/// Base class for the product editions that license this assembly.
/// </summary>
internal class ProductLicenseBase : C1ProductInfo
{
    internal string productCodes;

    public override Guid ProductGuid
    {
        get { return Guid.Empty; }
    }
    public override string ProductName
    {
        get { return string.Empty; }
    }
    public override Version ProductVersion
    {
        get { return Assembly.GetExecutingAssembly().GetName().Version; }
    }
    public virtual string EditionCode
    {
        get { return null; }
    }

    internal string ProductCodes
    {
        get
        {
            // The list is built only on the first read while the field is null, then cached;
            // assigning null through the setter makes the next read rebuild it.
            if (productCodes == null)
            {
                // append codes
                foreach (var info in C1.Util.Licensing.C1ProductInfoAttribute.GetProductInfoAttributes())
                {
                    // Each code is followed by a comma, so codes A and B yield "A,B,".
                    productCodes += info.ProductCode + ",";
                }
                // The field is still null only when no attributes came back, so the subclass
                // edition code is used instead.
                if (productCodes == null)
                {
                    productCodes = EditionCode;
                }
            }
            return productCodes;
        }
        set
        {
            productCodes = value;
        }
    }
}
