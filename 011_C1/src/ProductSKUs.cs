using System;

/// <summary>
/// Represents the VelteNor WPF Edition product.
/// </summary>
internal class WpfLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        // This GUID identifies this edition, so it must not change.
        get { return new Guid("c02c28b7-1c24-4109-8eb3-f99c3905f3f1"); }
    }
    public override string ProductName
    {
        get { return "VelteNor WPF Edition"; }
    }
    public override string EditionCode
    {
        get { return "S6"; }
    }
}

/// <summary>
/// Represents the VelteNor WinForms Edition product.
/// </summary>
internal class WinFormsLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("da3d5d14-691f-4908-aa3c-fd3239734232"); }
    }
    public override string ProductName
    {
        get { return "VelteNor WinForms Edition"; }
    }
    public override string EditionCode
    {
        get { return "S8"; }
    }
}

/// <summary>
/// Represents the VelteNor Enterprise products.
/// </summary>
internal class StudioEnterpriseLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("331cf6cd-b73c-429f-ba79-fa2f85eebd68"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Studio Enterprise"; }
    }
    public override string EditionCode
    {
        // This code lists two edition codes separated by a comma.
        get { return "SE,SU"; }
    }
}

/// <summary>
/// Represents the VelteNor Xamarin.iOS Edition product.
/// </summary>
internal class XamarinIosLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("c2e333e5-6dae-4aaf-8903-fa1dc779d32a"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Xamarin.iOS Edition"; }
    }
    public override string EditionCode
    {
        get { return "XI"; }
    }
}

/// <summary>
/// Represents the VelteNor Xamarin.Android Edition product.
/// </summary>
internal class XamarinAndroidLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("18dbecd7-edc0-49d0-95d9-bdb9e5e4827f"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Xamarin.Android Edition"; }
    }
    public override string EditionCode
    {
        get { return "XA"; }
    }
}

/// <summary>
/// Represents the VelteNor Studio for Xamarin product.
/// </summary>
internal class XamarinStudioLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("de2b5824-e24d-4e7f-86d1-a87c1729993c"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Studio for Xamarin"; }
    }
    public override string EditionCode
    {
        get { return "XE"; }
    }
}

/// <summary>
/// Represents the VelteNor Blazor Edition product.
/// </summary>
internal class BlazorLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("6631ee67-fec7-45b0-a771-4ec75cd748e3"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Blazor Edition"; }
    }
    public override string EditionCode
    {
        get { return "BZ"; }
    }
}

/// <summary>
/// Represents the VelteNor UWP Edition product.
/// </summary>
internal class UwpLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("9afa522c-ea0b-47fe-ae14-7d9225612767"); }
    }
    public override string ProductName
    {
        get { return "VelteNor UWP Edition"; }
    }
    public override string EditionCode
    {
        get { return "AJ"; }
    }
}

/// <summary>
/// Represents the VelteNor ASP.NET MVC product.
/// </summary>
internal class AspNetMvcLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("839e1737-f256-46ea-b391-50da451c13a4"); }
    }
    public override string ProductName
    {
        get { return "VelteNor ASP.NET MVC Edition"; }
    }
    public override string EditionCode
    {
        get { return "AH"; }
    }
}

/// <summary>
/// Represents the VelteNor ASP.NET WebForms product.
/// </summary>
internal class AspNetWebFormsLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("66129dc3-6206-4481-af49-00d38c22db2d"); }
    }
    public override string ProductName
    {
        get { return "VelteNor ASP.NET WebForms Edition"; }
    }
    public override string EditionCode
    {
        // Two edition codes are listed for this edition.
        get { return "S9,AW"; }
    }
}

/// <summary>
/// Represents the VelteNor WinUI Edition product.
/// </summary>
internal class WinUiLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("2a3824b1-d97d-4084-9803-135f20af54e6"); }
    }
    public override string ProductName
    {
        get { return "VelteNor WinUI Edition"; }
    }
    public override string EditionCode
    {
        get { return "WU"; }
    }
}

/// <summary>
/// Represents the VelteNor WinUI &amp; MAUI Edition product.
/// </summary>
internal class WinUiMauiLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("3d3dac88-91bd-48be-be2d-c1e72c71a8ae"); }
    }
    public override string ProductName
    {
        get { return "VelteNor WinUI & MAUI Edition"; }
    }
    public override string EditionCode
    {
        get { return "WM"; }
    }
}

/// <summary>
/// Represents the VelteNor Data Services product.
/// </summary>
internal class DataServicesLicense : ProductLicenseBase
{
    public override Guid ProductGuid
    {
        get { return new Guid("c5bb0312-acb6-46b4-9748-9c15cad46228"); }
    }
    public override string ProductName
    {
        get { return "VelteNor Data Services Edition"; }
    }
    public override string EditionCode
    {
        get { return "DS"; }
    }
}
