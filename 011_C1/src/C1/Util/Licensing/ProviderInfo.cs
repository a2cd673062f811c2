/*
 * Decides whether a component may run and, when it may not, shows a license dialog or throws. A
 * guard attribute first walks the call stack, and if any caller's assembly full name matches one
 * of a set of name and public key token patterns, licensing is bypassed. Otherwise
 * ProviderInfo.ResolveLicense checks whether the entry assembly is a design-time or test host,
 * asks the license manager for a license, shows the dialog on the first unactivated runtime
 * request and caches the result in staticLicense, which the about-box and license-data helpers
 * reuse before resolving again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using GrapeCity.Common;
using System.Globalization;

/// <summary>
/// Each instance on an assembly lists patterns whose presence on the call stack counts as licensed;
/// its constructor runs when the attributes are read by reflection, which is how the patterns reach
/// the shared table.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
sealed class SpreadProductGuardAttribute : Attribute
{
    public SpreadProductGuardAttribute(params string[] publicKeyTokens)
    {
        foreach (var publicKeyToken in publicKeyTokens)
        {
            // Stores each pattern with false, overwriting a true set for the same key by
            // ReadOnlySpreadPublicTokens; false makes Compare skip frames from this very assembly.
            Tokens[publicKeyToken] = false;
        }
    }

    /// <summary>
    /// Each entry is an assembly simple name and a PublicKeyToken segment separated by a semicolon,
    /// which Compare looks for in order within a frame's assembly full name.
    /// </summary>
    private static readonly List<string> SpreadPublicTokensCommon = new List<string>()
    {
        "FarPoint.Win.Spread;PublicKeyToken=327c3516b1b18457",
        "FarPoint.Win.Spread;PublicKeyToken=a5fa960294d899e7",
        "GrapeCity.Spreadsheet.WinForms;PublicKeyToken=327c3516b1b18457",
        "GrapeCity.Spreadsheet.WinForms;PublicKeyToken=a5fa960294d899e7",
        "GrapeCity.Win.Spread;PublicKeyToken=327c3516b1b18457",
        "GrapeCity.Win.Spread;PublicKeyToken=a5fa960294d899e7",
        "FarPoint.SpreadDesigner;PublicKeyToken=327c3516b1b18457",
        "FarPoint.SpreadDesigner;PublicKeyToken=a5fa960294d899e7",
    };

    static IDictionary<string, bool> Tokens { get { return InternalPublicTokens; } }

    private static IDictionary<string, bool> internalPublicTokens = null;
    /// <summary>
    /// Shared by every attribute instance; internalPublicTokens is pointed at this same dictionary
    /// once it is known to be populated, and that field doubles as the cache flag.
    /// </summary>
    private static readonly IDictionary<string, bool> InternalPublicTokens = new Dictionary<string, bool>();

    /// <summary>
    /// The two setup calls must run first so the table holds the common entries with true and the
    /// attribute entries with false before any frame is tested.
    /// </summary>
    internal static bool IsAssemblyLicensed()
    {
        ReadOnlySpreadPublicTokens();

        PopulateInternalPublicTokens();

        // Null here means no guard attribute was found on the executing assembly, so nothing is
        // licensed by this route and the setup repeats on the next call.
        if (internalPublicTokens == null || internalPublicTokens.Count == 0)
            return false;

        var thisAssemblyQualifiedName = Assembly.GetExecutingAssembly().FullName;
        if (string.IsNullOrEmpty(thisAssemblyQualifiedName))
            return false;

        // The token is the tail of the full name from PublicKeyToken= on, e.g. PublicKeyToken=null
        // for an unsigned assembly, so an unsigned name still passes this check.
        var thisAssemblyToken = GetPublicKeyToken(thisAssemblyQualifiedName);
        if (string.IsNullOrEmpty(thisAssemblyToken))
            return false;

        var stackFrames = new StackTrace().GetFrames(); if (stackFrames == null || stackFrames.Length == 0)
            return false;

        return stackFrames.Any(stackFrame => Test(stackFrame, thisAssemblyQualifiedName, thisAssemblyToken)); 
    }
    private static void ReadOnlySpreadPublicTokens()
    {
        // For ForEach, use SpreadPublicTokensCommon that will NOT be modified

        if (internalPublicTokens != null)
            return;

        // Common entries are marked true so they match even when the frame belongs to this
        // assembly itself.
        foreach (var spreadPublicTokenCommon in SpreadPublicTokensCommon)
        {
            Tokens[spreadPublicTokenCommon] = true;
        }
    }

    private static void PopulateInternalPublicTokens()
    {
        // Performance 
        // #1 check
        if (internalPublicTokens != null)
            return;

        SpreadProductGuardAttribute[] attributes = null;
        try
        {
            // Creating the attribute objects runs their constructors, which add their patterns to
            // Tokens as a side effect; an exception leaves attributes null and nothing is cached.
            attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(SpreadProductGuardAttribute), false) as SpreadProductGuardAttribute[];
        }
        catch
        {
            // depending on acceccor(public or internal or private) of this class, you may see an exception if you try to retrieve private or internal attribute
        }
        if (attributes == null || attributes.Length == 0)
            return;
        if (Tokens.Count == 0)
            return;

        // Performance 
        // #2 set
        internalPublicTokens = Tokens;
    }

    private static bool Test(StackFrame stackFrame, string thisAssemblyQualifiedName, string thisAssemblyToken)
    {
        var stackFrameAssemblyQualifiedName = GetStackFrameAssemblyQualifiedName(stackFrame);
        if (string.IsNullOrEmpty(stackFrameAssemblyQualifiedName))
            return false;

        var stackFrameToken = GetPublicKeyToken(stackFrameAssemblyQualifiedName);
        if (string.IsNullOrEmpty(stackFrameToken))
            return false;

        // A frame counts as this assembly only when both its full name and its token equal this
        // assembly's.
        bool stackFrameIsThisAssembly = string.Equals(stackFrameAssemblyQualifiedName, thisAssemblyQualifiedName) && string.Equals(stackFrameToken, thisAssemblyToken);

        // Each table entry's bool is passed as Compare's alwaysTrue argument.
        return internalPublicTokens.Any(token => Compare(token.Key, stackFrameAssemblyQualifiedName, stackFrameIsThisAssembly, token.Value));
    }

    private static string GetStackFrameAssemblyQualifiedName(StackFrame stackFrame)
    {
        // attached debugger or build process has no permission to access callstack and causes a field access exception. 
        try
        {
            var method = stackFrame.GetMethod();
            if (method == null) return null;

            // ReflectedType is null for module-level methods, and any exception such as a denied
            // access yields null, so such a frame simply does not match.
            var type = method.ReflectedType;
            if (type == null) return null;

            var assembly = type.Assembly;
            if (assembly == null) return null;

            return assembly.FullName;
        }
        catch { }
        return null;
    }

    private static string GetPublicKeyToken(string assemblyQualifiedName)
    {
        // LastIndexOf takes the final occurrence, so a name ending in PublicKeyToken=abc gives the
        // string PublicKeyToken=abc.
        var index = assemblyQualifiedName.LastIndexOf("PublicKeyToken=", StringComparison.OrdinalIgnoreCase);
        if (index == -1)
            return null;

        return assemblyQualifiedName.Substring(index);
    }

    private static bool Compare(string currentPublicKeyToken, string stackFrameAssemblyQualifiedName, bool isThisAssembly, bool alwaysTrue)
    {
        // ignore if this assembly contains public key token
        if (isThisAssembly && alwaysTrue == false)
            return false;

        var publicKeyTokens = currentPublicKeyToken.Split(';');
        if (publicKeyTokens == null && publicKeyTokens.Length == 0)
            return false;

        var index = 0;

        // return false if one of them cannot be found in sequence.
        foreach (var publicKeyToken in publicKeyTokens)
        {
            index = stackFrameAssemblyQualifiedName.IndexOf(publicKeyToken, index, StringComparison.OrdinalIgnoreCase);
            if (index == -1)
                break;
            // search any candidate more
            index += publicKeyToken.Length;
        }

        // index must be zero or greater.
        return index >= 0;
    }
}

namespace C1.Util.Licensing
{
	internal class ProviderInfo
	{
        public LicenseResult<ProductLicenseBase> GetLicense(Type type, object instance, bool throwIfUnlicensed)
		{
			return GetLicenseFor(type, instance);
		}

		/// <summary>
		/// Last resolved license, written by both the design-time and runtime paths and read first
		/// by the about-box and license-data helpers.
		/// </summary>
		static LicenseResult<ProductLicenseBase> staticLicense = null;

		internal static LicenseResult<ProductLicenseBase> GetLicenseFor(Type type, object instance)
		{
			return ResolveLicense(type, instance, true);
		}

        #region License Managing
        internal static LicenseResult<ProductLicenseBase> ResolveLicense(Type type, object instance, bool throwOnFailure)
		{
            // A matching caller on the stack returns a result built in place, without touching the
            // cache or the license manager.
            if (SpreadProductGuardAttribute.IsAssemblyLicensed())
                return new LicenseResultImpl<ProductLicenseBase>(null, true, DateTime.MinValue);

            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly()?.FullName;
            // Design time is detected from the entry assembly's full name starting with the host
            // name and ending with the given PublicKeyToken segment.
            bool isDesignTime = IsAssemblyNameMatch(entryAssembly, "DesignToolsServer", "31bf3856ad364e35") ||
                                IsAssemblyNameMatch(entryAssembly, "testhost", "b03f5f7f11d50a3a");

            ActivationState state = ActivationState.NoLicense;

            if (isDesignTime)
            {
                LicenseManager.b_ = providerInfo.ProductCodes;
                var licenseInstance = LicenseManager.g();
                string detail = "";
                if (licenseInstance != null)
                {
                    licenseInstance.k(out state, out detail);
                }
                
                // A null instance or a detail containing Expired fails; only the null case first
                // shows the dialog for a result obtained with a fresh WinFormsLicense, and both
                // then throw.
                if (licenseInstance == null || detail.Contains("Expired"))
                {
                    if (licenseInstance == null)
                    {
                        var forceTrial = LicenseManager.c(new WinFormsLicense(), false);
                        ShowLicenseDialog(forceTrial.Product, forceTrial.g, forceTrial);
                    }
                    throw new System.ComponentModel.LicenseException(type);
                }
                // A design-time success is cached but does not set licensedDialogShown, so a later
                // runtime call still requests again.
                staticLicense = licenseInstance;
                return licenseInstance;
            }

            // The cache is reused only once licensedDialogShown is set, that is after a product
            // activation or after the first unactivated request was handled.
            if (staticLicense != null && licensedDialogShown)
                return staticLicense;			
			var licenseObject = RequestLicense();
			state = licenseObject.g;
			// On the first unactivated request the dialog appears only when throwing is requested
			// and the process is interactive; otherwise p is set instead, and either way the flag
			// becomes true so neither branch runs again.
			if (state != ActivationState.ProductActivated && !licensedDialogShown)
			{
				if (throwOnFailure && Environment.UserInteractive)
				{
					licensedDialogShown = true;
					ShowLicenseDialog(licenseObject.Product, state, licenseObject);
				}
				if (!licensedDialogShown)
				{
					licenseObject.p = true;
				    licensedDialogShown = true;
				}
			}

			staticLicense = licenseObject;

			// Only product or trial activation returns; e.g. a first trial result in an
			// interactive process shows the dialog once, is cached and returned, and later calls
			// get the cache. Any other state throws with h as the exception message.
			switch (state)
			{
				case ActivationState.ProductActivated:
				case ActivationState.TrialActivated:
					licensedDialogShown |= state == ActivationState.ProductActivated;
					return licenseObject;
				default:
					throw new System.ComponentModel.LicenseException(type, instance, licenseObject.h);
			}
		}
        #endregion

		#region About box
        internal static string GetAboutBoxLicenseData(Type type, object instance)
		{
			string licenseData = null;
            // Uses the cache if present; otherwise resolution may show a dialog or throw.
            LicenseResult<ProductLicenseBase> license = staticLicense ?? GetLicenseFor(type, instance);
			if (license != null)
			{
				// Joins product name, g and j() with semicolons; a null license gives a fixed
				// fallback string instead.
				licenseData = license.Product.ProductName + ";" + 
					Convert.ToString(license.g) + ";" + 
					Convert.ToString(license.j()); 
			}
			else
			{
				licenseData = "VelteNor WinForms;NoLicense;-1";
			}

			return licenseData;
		}

        internal static string[] GetLicenseData(Type type, object instance)
        {
            LicenseResult<ProductLicenseBase> license = staticLicense ?? GetLicenseFor(type, instance);
            if (license != null)
            {
                var licenseType = license.GetType();
                // NativeData and BaseDate are looked up by name on the result's runtime type, so
                // either is null when that public property is absent or its value is null.
                var nativeData = licenseType.GetProperty("NativeData", BindingFlags.Instance | BindingFlags.Public)?.GetValue(license)?.ToString();
                var baseDate = licenseType.GetProperty("BaseDate", BindingFlags.Instance | BindingFlags.Public)?.GetValue(license)?.ToString();
                var productName = license.Product.ProductName;
                var productCode = license.Product.ProductGuid.ToString();
                var cultureCode = license.Product.EditionCode;
                return new string[] { nativeData, baseDate, productName, productCode, cultureCode };
            }
            else
                return null;
        }

        internal static void ShowAboutBox(object instance)
		{
			// Nothing is shown when no type in the instance's hierarchy comes from a product
			// assembly; otherwise the dialog uses the license cached by an earlier resolution.
			Type type = FindLicensedType(instance);
			if (type != null)
				ShowAboutBox(type, staticLicense);
		}

		static void ShowAboutBox(Type type, LicenseResult<ProductLicenseBase> license)
		{
			ShowLicenseDialog(providerInfo, license.g, license);
		}
		#endregion

		internal static void ShowLicenseForm(Type type, LicenseResult<ProductLicenseBase> license, bool showNotActivated)
		{
			ShowLicenseDialog(providerInfo, license.g, license);
		}

		/// <summary>
		/// Returns the first type, from the runtime type up through its bases and stopping before
		/// object, whose assembly carries the product attribute; e.g. a subclass in an unmarked
		/// assembly resolves to the product base class it derives from.
		/// </summary>
		internal static Type FindLicensedType(object control)
		{
			Type type = control.GetType();
			while (type != null && type != typeof(object))
			{
				if (HasC1ProductInfoAttribute(type.Assembly))
				{
					return type;
				}
				type = type.BaseType;
			}
			return null;
		}

		private static bool HasC1ProductInfoAttribute(Assembly assembly)
		{
			foreach (Attribute attribute in assembly.GetCustomAttributes(false))
			{
				// Matches by simple type name only, so an attribute of that name from any
				// namespace or assembly counts.
				if (attribute.GetType().Name == "C1ProductInfoAttribute")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Set once the first unactivated runtime request is handled or a product activation is
		/// seen, and never reset here.
		/// </summary>
		private static bool licensedDialogShown = false;

		private static LicenseResult<ProductLicenseBase> RequestLicense()
		{
			// Product codes are assigned to the license manager before each request, as in the
			// design-time path.
			LicenseManager.b_ = providerInfo.ProductCodes;
			return LicenseManager.i(providerInfo);
		}

		private static ProductLicenseBase providerInfo = new WinFormsLicense();

		protected static void ShowLicenseDialog(ProductLicenseBase product, ActivationState state, LicenseResult<ProductLicenseBase> licenseInstance)
		{
			// For the ja-JP UI culture, a ResourceManager over the Japanese resources embedded in
			// this assembly and a ja culture are assigned before the dialog is built.
			if (CultureInfo.CurrentUICulture.Name == "ja-JP")
			{
				GrapeCity.Common.Resources.LicenseResource.aw =
					new System.Resources.ResourceManager("GrapeCity.Common.Resources.ja.LicenseResource", System.Reflection.Assembly.GetExecutingAssembly());
				GrapeCity.Common.Resources.LicenseResource.ax = new CultureInfo("ja");
			}
			// A non-null license supplies the product, overriding the argument; ShowDialog blocks
			// until the dialog closes.
			if (licenseInstance != null)
				product = licenseInstance.Product;
			new LicenseDialog<ProductLicenseBase>(product, licenseInstance, null).ShowDialog();
		}

		#region Diagnostic helper methods

		internal static bool IsAssemblyNameMatch(string assemblyName, string start, string end)
		{
			// Null never matches; e.g. testhost, Version=..., PublicKeyToken= followed by the
			// expected token matches because both ends line up.
			return assemblyName != null && assemblyName.StartsWith(start) && assemblyName.EndsWith("PublicKeyToken=" + end);
		}

		#endregion
	}
}
